/*
 * Runs a freeze cycle that keeps one building at a time as the tracked freezing house. The tracked
 * house is first taken from saved states, then replaced when a crate opens with none tracked, when
 * a merge involves a building in any freeze state, or when Execute finds the house Frozen, None or
 * missing. Execute itself runs at most once per 100 ms. FreezeBuilding picks a None building from
 * the lowest level that has one, stamps cooldown, begin and end ticks on its component, copies
 * them into the saved player building record and persists. FreezeOfflineBuilding replays this
 * chain from a quit time, so freezes missed while the game was closed follow one another with the
 * cooldown between them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Entitas;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Components;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;
using SRF;
using UnityEngine;

namespace Game.Scripts.Controllers
{
    public class FrozenHouseController
    {
        private readonly World _world;
        private readonly DataProvider _dataProvider;

        /// <summary>
        /// Minutes between stamping CoolDownTime and the freeze's BeginTime. It is applied with
        /// AddMinutes.
        /// </summary>
        private const int CoolDownTime = 2;

        /// <summary>
        /// Ticks of the last Execute run. -1 means Execute has not run yet, so the first call is
        /// never throttled.
        /// </summary>
        private long _lastExecuteTime = -1;
        private long _printTime = -1;
        /// <summary>
        /// Building currently in the cycle. Null when no candidate was found or none has been
        /// picked yet.
        /// </summary>
        private Entity _freezingHouse;

        public FrozenHouseController(World world)
        {
            _world = world;
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        public void Initialize()
        {
            // Moves are subscribed, but OnMoveHandler does nothing.
            _world.GameController.BuildingMergeEvent +=OnMergeHandler;
            _world.GameController.BuildingMoveEvent += OnMoveHandler;
            _world.CrateOpenerController.CrateOpenEvent += OnCrateOpenHandler;

            AssignFreezingBuilding();
        }
        private void AssignFreezingBuilding()
        {
            // The first building in list order that is Freezing or CoolDown wins. Otherwise the
            // first None building is taken. If every building is Frozen, the field stays null.
            foreach (var entity in BuildingEntities)
            {
                if (entity.frozenHouse.State == FrozenHouseState.Freezing)
                {
                    _freezingHouse = entity;
                    break;
                }

                if (entity.frozenHouse.State == FrozenHouseState.CoolDown)
                {
                    _freezingHouse = entity;
                    break;
                }
            }

            if (_freezingHouse == null)
            {
                foreach (var entity in BuildingEntities)
                {
                    if(entity.frozenHouse.State == FrozenHouseState.None)
                    {
                        _freezingHouse = entity;
                        break;
                    }
                }
            }
        }

        private void OnCrateOpenHandler(Entity building)
        {
            // Acts only when nothing is tracked. The opened building is not necessarily the one
            // frozen, because FreezeBuilding chooses its own candidate.
            if (building != null && building.hasFrozenHouse && _freezingHouse == null) 
                FreezeBuilding(DateTime.Now);
        }

        private void FreezeBuilding(DateTime now)
        {
            var nextHouse = FindNextFreezingBuilding();

            if (nextHouse != null)
            {
                // With now at 12:00:00, CoolDownTime is 12:00:00 and BeginTime is 12:02:00, both
                // stored as ticks.
                nextHouse.frozenHouse.CoolDownTime = now.Ticks;
                nextHouse.frozenHouse.BeginTime = now.AddMinutes(CoolDownTime).Ticks;

                var cooldown = GetFreezeCooldown(nextHouse.view.entityId);

                // GetFreezeCooldown returns -1 when no building data matches. In that case EndTime
                // is left unchanged and nothing is saved, but the entity keeps the new cooldown
                // and begin ticks.
                if (cooldown != -1)
                {
                    // EndTime counts from now, not from BeginTime. A freezeTime of 300 gives
                    // 12:05:00, which is three minutes after a 12:02:00 begin.
                    nextHouse.frozenHouse.EndTime = now.AddSeconds(cooldown).Ticks;

                    foreach (var building in Buildings)
                    {

                        if (building.EntityId == nextHouse.view.entityId)
                        {
                            // The integer Range excludes its upper bound, so this picks freeze1,
                            // freeze2 or freeze3.
                            var soundIndex = UnityEngine.Random.Range(1, 4);
                            AudioController.Inst.PlayEffect("freeze"+soundIndex);

                            // Copying the ticks into the player data record is what makes the
                            // schedule survive PersistPlayerData.
                            building.FreezeCooldown = nextHouse.frozenHouse.CoolDownTime;
                            building.FreezeBegin = nextHouse.frozenHouse.BeginTime;
                            building.FreezeEnd = nextHouse.frozenHouse.EndTime;
                            break;
                        }
                    }

                    _dataProvider.PersistPlayerData();
                }
            }

            // Assigned even when null, so CheckForNewFreezingHouse keeps retrying on every
            // throttled Execute.
            _freezingHouse = nextHouse;
        }

        private void OnMoveHandler(Entity building, CityIntVector2 oldposition)
        {

        }

        private void OnMergeHandler(Entity dragged, Entity collided)
        {
            // True if either side of the merge is in any state but None.
            var involvesFrozenHouse = (dragged.hasFrozenHouse && dragged.frozenHouse.State != FrozenHouseState.None)
            || (collided.hasFrozenHouse && collided.frozenHouse.State != FrozenHouseState.None);

            if (involvesFrozenHouse)
            {
                var soundIndex = UnityEngine.Random.Range(1, 4);
                AudioController.Inst.PlayEffect("break" + soundIndex.ToString());

                var breakFX = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("breakFX");
                breakFX.transform.position = collided.view.view.transform.position;
                // The effect's scale follows the camera zoom. An orthographic size of 8 gives a
                // scale of 1.
                breakFX.transform.localScale = (Vector3.one / 8) * Camera.main.orthographicSize;

                // Starts the next freeze and replaces the tracked house, even when one was still
                // tracked.
                FreezeBuilding(DateTime.Now);
            }
        }

        public void Execute()
        {
            if (_lastExecuteTime != -1)
            {
                // Skips the whole update if 100 ms or less have passed since the last run.
                if (DateTime.Now.Subtract(new DateTime(_lastExecuteTime)).TotalMilliseconds <= 100) return;
            }


            _lastExecuteTime = DateTime.Now.Ticks;

            UpdateFreezeAnimation();
            CheckForNewFreezingHouse();
        }

        private void PrintBuildingFreezingStates()
        {
            // The first call only records the time. Later calls log all states at most once per
            // second, and only while a house is tracked.
            if (_printTime == -1)
            {
                _printTime = DateTime.Now.Ticks;
                return;
            }

            if (_freezingHouse == null)
                return;

            var time = new DateTime(_printTime);

            if (DateTime.Now.Subtract(time).TotalSeconds >= 1)
            {
                _printTime = DateTime.Now.Ticks;

                Debug.Log("---- [FREEZING STATE] -----------------------------------------------");

                if (_freezingHouse != null)
                {
                    Debug.Log("---- [FREEZING STATE] freezingHouse_id: " + _freezingHouse.view.entityId+" "+_freezingHouse.building.id);
                }
                foreach (var entity in BuildingEntities)
                {
                    string state = String.Format("---- [FREEZING STATE] id: {0}, state: {1}, cooldown: {2}",
                        entity.view.entityId,
                        entity.frozenHouse.State,
                        new DateTime(entity.frozenHouse.CoolDownTime));
                    Debug.Log(state);
                }

                Debug.Log("---- [FREEZING STATE] -----------------------------------------------");
            }
        }

        private void CheckForNewFreezingHouse()
        {
            // A new freeze starts when nothing is tracked, or when the tracked house has finished
            // (Frozen) or is back to None.
            if (_freezingHouse == null ||
                (_freezingHouse.hasFrozenHouse && (_freezingHouse.frozenHouse.State == FrozenHouseState.Frozen
                || _freezingHouse.frozenHouse.State == FrozenHouseState.None)))
            {
                FreezeBuilding(DateTime.Now);
            }
        }

        private List<Entity> BuildingEntities
        {
            get
            {
                var entities = _world.WorldManager.GetAllBuildingEntities(_world.Type);
                // Only buildings with a freeze component, and not crates or mystery boxes, can
                // freeze. A new filtered list is built on every access.
                return entities.Where(entity => !entity.hasCrate && !entity.hasMysteryBox && entity.hasFrozenHouse).ToList();
            }
        }

        private int GetFreezeCooldown(int entityId)
        {
            string id = null;

            // Maps the entity id to the building type id through the saved player buildings.
            foreach (var building in Buildings)
            {
                if (building.EntityId == entityId)
                {
                    id = building.BuildingId;
                    break;
                }
            }

            if (id != null)
            {
                // The matching freezeTime is later used as seconds.
                var data = _dataProvider.GetSingleData<BuildingData>("Data/Buildings/building_data", null).buildingData;
                foreach (var building in data)
                {
                    if (id.Equals(building.id))
                        return building.freezeTime;
                }
            }

            // Returned when either the player record or the building data entry is missing.
            return -1;
        }

        /// <summary>
        /// Saved buildings of this world, indexed by the world type's integer value.
        /// </summary>
        private List<PlayerBuilding> Buildings => _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null)
            .NewWorldData[(int) _world.Type].Buildings;

        /// <summary>
        /// Binalardan rastgele bir tanesini donduruyor
        /// </summary>
        private Entity FindNextFreezingBuilding()
        {
            Entity entity = null;
            List<Entity> buildingsByLevel = new List<Entity>();

            // Sorted by level ascending, so candidates come from the lowest level that still has a
            // None building.
            var buildingEntities = BuildingEntities.OrderBy(b => b.building.level).ToList();
            int level = -1;
            foreach (Entity building in buildingEntities)
            {
                
                // The level moves up only while no candidate has been collected. Once one is
                // found, higher levels are never added.
                if (level == -1)
                    level = building.building.level;
                else if (level != -1 && level != building.building.level && buildingsByLevel.Count == 0)
                {
                    level = building.building.level;
                }
          

                // For example, with levels 1 Frozen, 2 None, 2 None and 3 None, the two level-2
                // buildings become candidates. Any Freezing or CoolDown building anywhere in the
                // list clears the candidates and the result is null.
                if (level == building.building.level &&
                    building.frozenHouse.State == FrozenHouseState.None)
                {
                    buildingsByLevel.Add(building);
                }
                else if (building.frozenHouse.State == FrozenHouseState.Freezing
                        || building.frozenHouse.State == FrozenHouseState.CoolDown)
                {
                    buildingsByLevel.Clear();
                    break;
                }
            }

            // One candidate is chosen at random from the collected list.
            if (buildingsByLevel.Count != 0)
                entity = buildingsByLevel.Random();

            return entity;
        }

        private void UpdateFreezeAnimation()
        {
            var entities = BuildingEntities;

            foreach (var entity in entities)
            {
                var progress = entity.frozenHouse.Progress;

                // Buildings with zero progress keep their view unchanged.
                if (progress > 0)
                    entity.view.UpdateFreezeAnimation(progress);
            }
        }

        public void FreezeOfflineBuilding(DateTime quitTime)
        {
            // Returns when the quit time is now or in the future.
            if ((DateTime.Now - quitTime).TotalMilliseconds <= 0) return;
            Entity freezingEntity = null;
            bool hasUnfrozenHouse = false;

            FrozenHouseState state = FrozenHouseState.None;
            // state ends up reflecting the last CoolDown, Freezing or Frozen building in list
            // order, and freezingEntity points to that same building.
            foreach (var entity in BuildingEntities)
            {
                if (entity.hasFrozenHouse)
                {
                    switch (entity.frozenHouse.State)
                    {
                        case FrozenHouseState.None:
                            hasUnfrozenHouse = true;
                            break;
                        case FrozenHouseState.CoolDown:
                        case FrozenHouseState.Freezing:
                            freezingEntity = entity;

                            var progress = entity.frozenHouse.Progress;
                            if (progress > 0)
                                entity.view.UpdateFreezeAnimation(progress);
                            // A house still in progress counts as Freezing while progress is below
                            // 1, and as Frozen once it reaches 1.
                            state = progress < 1 ? FrozenHouseState.Freezing : FrozenHouseState.Frozen;
                                
                            break;
                        case FrozenHouseState.Frozen:
                            state = FrozenHouseState.Frozen;
                            freezingEntity = entity;
                            break;
                    }
                }
            }

            // Nothing is replayed when no None building remains, or when a house is still
            // freezing.
            if (hasUnfrozenHouse)
            {
                if (state == FrozenHouseState.None)
                {
                    // With no house in the cycle, a freeze starts at the quit time, then the scan
                    // repeats against the new state.
                    FreezeBuilding(quitTime);
                    FreezeOfflineBuilding(quitTime);
                }
                else if (state == FrozenHouseState.Frozen)
                {
                    // The next start is the quit time plus the cooldown plus the finished freeze's
                    // length. For a 10:00 quit and a three-minute freeze, the next freeze begins
                    // at 10:05, then the method recurses.
                    var timeSpan = new DateTime(freezingEntity.frozenHouse.EndTime).Subtract(new DateTime(freezingEntity.frozenHouse.BeginTime));
                    quitTime = quitTime.AddMinutes(CoolDownTime).Add(timeSpan);
                    FreezeBuilding(quitTime);
                    FreezeOfflineBuilding(quitTime);
                }
            }
        }
    }
}
