/*
 * Tracks the highest-level building in a world as the party house. While a party is active, it
 * marks the buildings in the 3x3 grid square around that house as having fun, both on the entities
 * and in the saved player data. Merge, move, crate-open and better-crate events re-scan through
 * Refresh, which keeps the previous house so its visuals can be removed when another building
 * takes over. CheckForUpdate is polled each frame and switches the active state from the stored
 * party end time. While the party is active, it also sends a note effect from the house to a
 * random partying building.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.Utils;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;
using Entitas;
using SRF;
using UnityEngine;

namespace Game.Scripts.Controllers
{
    public class PartyHouseController
    {
        /// <summary>
        /// Half-width of the party area in grid cells: 1 gives a 3x3 square centred on the party
        /// house, with the house itself included.
        /// </summary>
        private const int AuraRange = 1;
        private readonly World _world;
        public bool Abort;
        private Entity _partyHouse;
        /// <summary>
        /// Set once FindPartyHouse sees a building above level zero and never cleared;
        /// UpdatePartyHouses does nothing until then.
        /// </summary>
        private bool _isReady;
        private bool _isActive;
        private readonly DataProvider _dataProvider;
        /// <summary>
        /// Party house from before the latest Refresh; FindPartyHouse compares its pick with it to
        /// tell when the role has moved.
        /// </summary>
        private Entity _oldPartyHouse;
        /// <summary>
        /// UTC ticks of the last note launch or active-state change; the next launch waits until
        /// 1.5 seconds have passed since then.
        /// </summary>
        private long _launchFireWorkTime;


        public PartyHouseController(World world)
        {
            _world = world;
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        /// <summary>
        /// Side effects run only on a real change. Turning on pushes an expired party end time
        /// forward, turning off clears and saves every building's party flags, and either way the
        /// current house's view is updated.
        /// </summary>
        private bool IsActive
        {
            get { return _isActive; }
            set
            {
                var old = _isActive;
                _isActive = value;
                if (old != _isActive)
                {
                    if (_isActive)
                    {
                        UpdatePartyHouseTimer();
                    }
                    else
                    {
                        ClearPartyHouses();
                    }

                    if (_partyHouse != null)
                    {
                        _partyHouse.view.SetPartyHouse(_isActive);
                    }
                }
            }
        }

        /// <summary>
        /// An end time already in the past is moved three years ahead, which keeps CheckForUpdate
        /// reporting active for that span; a future end time is left as it is.
        /// </summary>
        private void UpdatePartyHouseTimer()
        {
            var partyEndTime = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").PartyEndTime;
            if (partyEndTime < DateTime.Now.Ticks)
            {
                _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").PartyEndTime = DateTime.Now.AddYears(3).Ticks;
            }
        }

        /// <summary>
        /// Picks the building with the strictly highest level, so ties go to the first one seen and
        /// the result is null when no level exceeds zero. A max-level pick forces IsActive on. When
        /// the pick differs from _oldPartyHouse, the old house loses its visuals and flag. The new
        /// one hides its play node if ready but inactive, and otherwise shows its party state.
        /// </summary>
        private Entity FindPartyHouse()
        {
            Entity max = null;

            
            var allBuildings = _world.GetAllBuildingEntities();
            if (allBuildings != null)
            {
                var maxLvl = 0;
                var buildingList = allBuildings as Entity[] ?? allBuildings.ToArray();
                foreach (var building in buildingList)
                {
                    if (building.building.level > maxLvl)
                    {
                        maxLvl = building.building.level;
                        max = building;
                        _isReady = true;
                    }
                }
            }

            if (max != null)
            {
                var dataBuilding = _dataProvider.GetPlayerBuilding(max.building.id, _world.Type);
                if (dataBuilding.IsMaxLevel)
                {
                    IsActive = true;
                }

                if (_oldPartyHouse != max)
                {
                    if (_oldPartyHouse != null)
                    {
                        _oldPartyHouse.view.RemovePartyHouse();
                        _oldPartyHouse.partyHouse.HavingFun = false;
                    }

                    if (_isReady && !IsActive)
                    {
                        max.view.SetPlayNode(false);
                    }
                    else
                    {
                        max.view.SetPartyHouse(IsActive);
                    }
                }
            }
            return max;
        }

        /// <summary>
        /// Move, crate-open and better-crate events all do the same thing: find a house if none is
        /// known, then Refresh.
        /// </summary>
        private void OnMoveHandler(Entity building, CityIntVector2 oldposition)
        {
            if (_partyHouse == null)
            {
                _partyHouse = FindPartyHouse();
            }
            Refresh();
        }

        /// <summary>
        /// A merge involving the party house turns the party on if it was off and plays the merge
        /// sound in both cases. Other merges only refresh, and nothing happens while no house can
        /// be found.
        /// </summary>
        private void OnMergeHandler(Entity dragged, Entity collided)
        {
            if (_partyHouse == null)
            {
                _partyHouse = FindPartyHouse();
            }
            if (_partyHouse != null)
            {
                if (!IsActive)
                {
                    if (dragged == _partyHouse || collided == _partyHouse)
                    {
                        IsActive = true;
                        AudioController.Inst.PlayEffect("MergePartyHouse");
                    }
                }
                else
                {
                    if (dragged == _partyHouse || collided == _partyHouse)
                    {
                        AudioController.Inst.PlayEffect("MergePartyHouse");
                    }
                }
                Refresh();
            }
        }

        private void Refresh()
        {
            // Must be captured before FindPartyHouse runs, because that method compares its new
            // pick with _oldPartyHouse.
            _oldPartyHouse = _partyHouse;
            _partyHouse = FindPartyHouse();
            UpdatePartyHouses();
        }

        /// <summary>
        /// Subscribes to the world's events, then sets the starting state: it finds the house,
        /// evaluates the timer, clears stale flags if the party is off, and applies the area if the
        /// party is on.
        /// </summary>
        public void Initialize()
        {
            _world.GameController.BuildingMergeEvent += OnMergeHandler;
            _world.GameController.BuildingMoveEvent += OnMoveHandler;
            _world.CrateOpenerController.CrateOpenEvent += OnCrateOpenHandler;
            _partyHouse = FindPartyHouse();
            CheckForUpdate(true);
            if (!IsActive && _partyHouse != null)
            {
                ClearPartyHouses();
            }
            InitPartyHouses();
        }

        /// <summary>
        /// Flags and animates every in-range building without the already-partying check used in
        /// UpdatePartyHouses. It then copies the flags into this world's saved buildings by
        /// matching view entityId to EntityId, and persists them.
        /// </summary>
        private void InitPartyHouses()
        {
            if (_partyHouse != null && IsActive)
            {
                var allBuildings = _world.GetAllBuildingEntities();
                var buildingList = allBuildings as Entity[] ?? allBuildings.ToArray();
                var inRangeBuildings = GetInRangeBuildings(buildingList);
                
                
                foreach (var building in buildingList)
                {
                    var inRange = inRangeBuildings.Contains(building);
                    if (inRange)
                    {
                        building.view.SetPartyAnimation(true);
                    }
                    building.partyHouse.HavingFun = inRange;
                }
                
                var dataBuildings = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").NewWorldData[(int) _world.Type].Buildings;
                foreach (var playerBuilding in dataBuildings)
                {
                    playerBuilding.HavingFun = false;
                    foreach (var building in inRangeBuildings)
                    {
                        if (building.view.entityId == playerBuilding.EntityId)
                        {
                            playerBuilding.HavingFun = true;
                            break;
                        }
                    }
                }
                _dataProvider.PersistPlayerData();
            }
            SetPartyParticle();
        }

        private void OnCrateOpenHandler(Entity building)
        {
            if (_partyHouse == null)
            {
                _partyHouse = FindPartyHouse();
            }
            Refresh();
        }

        /// <summary>
        /// Active while now is at or before the stored end time. Example: an end time five minutes
        /// ahead gives a negative difference, so active, while one minute past gives a positive
        /// difference, so inactive. The state is left unchanged when the house has both components
        /// and its data says max level. A state change only restarts the launch clock; launches
        /// need the state to stay active.
        /// </summary>
        public void CheckForUpdate(bool fromInit = false)
        {
            if (Abort)
            {
                return;
            }
            var partyEndTime = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").PartyEndTime;
            var timeDifference = DateTime.Now.Subtract(new DateTime(partyEndTime));
            var isMaxLevel = false;
            var old = IsActive;
            if (_partyHouse != null)
            {
                if (_partyHouse.hasBuilding && _partyHouse.hasPartyHouse)
                {
                    var dataBuilding = _dataProvider.GetPlayerBuilding(_partyHouse.building.id, _world.Type);
                    if (dataBuilding != null) isMaxLevel = dataBuilding.IsMaxLevel;
                }
            }

            if (_partyHouse == null || !isMaxLevel) IsActive = timeDifference.TotalMilliseconds <= 0;
            
            if (IsActive != old)
            {
                _launchFireWorkTime = DateTime.UtcNow.Ticks;
            }
            else if (IsActive)
            {
                var timeDifference2 = DateTime.UtcNow.Subtract(new DateTime(_launchFireWorkTime));
                if (timeDifference2.TotalSeconds > 1.5)
                {
                    _launchFireWorkTime = DateTime.UtcNow.Ticks;
                    var target = DetectTheTarget();
                    if (target != null)
                    {
                        LaunchTheFireWork(target.view.view.transform.position);
                    }
                }
            }
        }

        /// <summary>
        /// Plays a floating party-note icon and a merge burst at the party house, plus a note
        /// object that flies to the destination. Nothing is played when the floating object has no
        /// note object.
        /// </summary>
        private void LaunchTheFireWork(Vector3 destination)
        {
            if (_partyHouse == null)
            {
                return;
            }

            Vector3 launchPosition = _partyHouse.view.view.transform.position;

            var iconFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("floatingPartyNotesFX");
            GameObject icon = null;
            if (iconFX != null)
            {
                icon = iconFX.GetComponent<FloatingGameObject>().partyNoteObj;
            }
            if (icon != null)
            {
                var fx = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("partyMergeFX");
                var newPosition = launchPosition;
                // Effects sit one unit along z from the camera and scale with its orthographic
                // size, so size 10 gives scale 1.
                newPosition.z = Camera.main.transform.position.z + 1;
                iconFX.transform.position = newPosition;
                iconFX.transform.localScale = Vector3.one/10f*Camera.main.orthographicSize;
                var fxController = iconFX.GetComponent<FloatingGameObject>();
                if (fxController.partyNoteObj != null)
                {
                    fxController.partyNoteObj.SetActive(false);
                }
                fxController.SetImageType(FloatingGameObjectType.PartyNote);
                fxController.Animate();
                fx.transform.position = newPosition;
                fx.transform.localScale = Vector3.one / 10f * Camera.main.orthographicSize;
                const float movementTime = 1f;

                var noteFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("noteFX");
                noteFX.transform.position = launchPosition;
                noteFX.transform.localScale = Vector3.one / 8f * Camera.main.orthographicSize;

                // The note arrives after one second and is deactivated one second later.
                LeanTween.move(noteFX, destination, movementTime).setOnComplete(() => { LeanTween.delayedCall(movementTime, () => { noteFX.SetActive(false); }); });
                // When the flight time is up, the icon cancels its running tweens and pops from
                // scale 1 to 2 and back, taking 0.15 seconds each way.
                LeanTween.delayedCall(movementTime, () =>
                {
                    LeanTween.cancel(icon);
                    icon.transform.localScale = Vector3.one;
                    LeanTween.scale(icon, Vector3.one * 2f, 0.15f).setEase(LeanTweenType.easeOutCubic).setOnComplete(() =>
                    {
                        LeanTween.scale(icon, Vector3.one, 0.15f).setEase(LeanTweenType.easeInCubic);
                    });
                });
            }
        }

        /// <summary>
        /// Random flagged building other than the house itself; the caller skips the launch when
        /// this is null.
        /// </summary>
        private Entity DetectTheTarget()
        {
            Entity target = null;
            if (_partyHouse != null)
            {
                var allBuildings = _world.GetAllBuildingEntities();
                var buildingList = allBuildings as Entity[] ?? allBuildings.ToArray();
                target = buildingList.Where(entity => _partyHouse != entity && entity.hasPartyHouse && entity.partyHouse.HavingFun).ToList().RandomOrDefault();
            }
            return target;
        }

        /// <summary>
        /// Buildings entering the area start animating only if they were not already flagged, and
        /// those outside stop. The flags are then copied to the saved data and persisted, and the
        /// cell highlight is redrawn.
        /// </summary>
        private void UpdatePartyHouses()
        {
            if (!_isReady) return;
            if (IsActive)
            {
                var allBuildings = _world.GetAllBuildingEntities();
                var buildingList = allBuildings as Entity[] ?? allBuildings.ToArray();
                var inRangeBuildings = GetInRangeBuildings(buildingList);
                var data = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").NewWorldData[(int) _world.Type].Buildings;
                foreach (var building in buildingList)
                {
                    var inRange = inRangeBuildings.Contains(building);
                    if (inRange)
                    {
                        if (!building.partyHouse.HavingFun)
                        {
                            building.view.SetPartyAnimation(true);
                        }
                    }
                    else
                    {
                        building.view.SetPartyAnimation(false);
                    }
                    building.partyHouse.HavingFun = inRange;
                }
                foreach (var playerBuilding in data)
                {
                    playerBuilding.HavingFun = false;
                    foreach (var building in inRangeBuildings)
                    {
                        if (building.view.entityId == playerBuilding.EntityId)
                        {
                            playerBuilding.HavingFun = true;
                            break;
                        }
                    }
                }
                _dataProvider.PersistPlayerData();
                SetPartyParticle();
            }
        }
        
        /// <summary>
        /// Stops the animation only on buildings that were partying, resets all flags on the
        /// entities and in the saved data, and persists.
        /// </summary>
        private void ClearPartyHouses()
        {
            var allBuildings = _world.GetAllBuildingEntities();
            var buildingList = allBuildings as Entity[] ?? allBuildings.ToArray();
            var data = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").NewWorldData[(int) _world.Type].Buildings;
            foreach (var building in buildingList)
            {
                if (building.hasPartyHouse && building.partyHouse.HavingFun)
                {
                    building.view.SetPartyAnimation(false);
                }
                building.partyHouse.HavingFun = false;
            }
            foreach (var playerBuilding in data)
            {
                playerBuilding.HavingFun = false;
            }
            _dataProvider.PersistPlayerData();
        }

        /// <summary>
        /// Inclusive square on grid coordinates that skips crates and mystery boxes. Example: a
        /// house at (4,2) keeps x 3 to 5 and y 1 to 3, itself included. Requires _partyHouse to be
        /// non-null.
        /// </summary>
        private List<Entity> GetInRangeBuildings(IEnumerable<Entity> entities)
        {
            var xLow = _partyHouse.grid.gridPosition.x - AuraRange;
            var xHigh = _partyHouse.grid.gridPosition.x + AuraRange;
            var yLow = _partyHouse.grid.gridPosition.y - AuraRange;
            var yHigh = _partyHouse.grid.gridPosition.y + AuraRange;
            return entities.Where(entity => !entity.hasCrate && !entity.hasMysteryBox).Select(entity => new
            {
                entity,
                x = entity.grid.gridPosition.x
            }).Select(a => new
            {
                entity = a.entity,
                x = a.x,
                y = a.entity.grid.gridPosition.y
            }).Where(a => a.x <= xHigh && a.x >= xLow && a.y <= yHigh && a.y >= yLow).Select(a => a.entity)
                       .ToList();
        }

        public void OnBetterCratesPurchased(BetterCrateType type)
        {
            if (_partyHouse == null)
            {
                _partyHouse = FindPartyHouse();
            }
            Refresh();
        }

        /// <summary>
        /// Highlights the cells GetPartyCells returns for the house position and clears all other
        /// cells. It returns early without a house or an active party, which leaves earlier
        /// highlights untouched.
        /// </summary>
        private void SetPartyParticle()
        {
            if (_partyHouse == null || !IsActive)
            {
                return;
            }
            var cells = _world.GridController.GetPartyCells(AuraRange, _partyHouse.grid.gridPosition);
            foreach (var cell in _world.GridController.Cells)
            {
                var cellController = cell.view.GetComponent<GridCellController>();
                cellController.SetAsPartyHouse(cells.Contains(cell));
            }
        }
    }
}
