/*
 * Spawns crates on a timer in one world and offers calls that place crates on demand. Each frame,
 * while the stored TapUICrate flag is true and Pause is off, Execute advances timeCounter as long
 * as the world is below maxCrates and has a free cell. It spawns a weighted crate when the counter
 * passes the spawn time and publishes the timer and max-crate state for the active world.
 * SpawnWeightedCrate chooses the building and crate id, SpawnCrate picks a random free cell, and
 * SpawnCrateAt creates, animates and counts the crate. Initialize must run before Execute.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.WorldArea;
using UnityEngine;
using Entitas;
using BrataRen.Framework.Services;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services.Database;
using Game.Scripts.Controllers;

namespace BrataRen.CityMerge.Controllers {
    public class CrateSpawnController : IInitializeSystem, IExecuteSystem {
        /// <summary>
        /// The field is static, so setting it pauses spawning in every world's controller at once
        /// and also clears showTapHand.
        /// </summary>
        public static bool Pause = false;

        private DataProvider dataProvider;
        private GameConfig gameConfig;
        private BuildingSpawning buildingSpawning;
        private readonly World _world;
        private readonly GameDataContext gameDataContext;
        private FasterCratesController _fasterCratesController;

        IPersistencyService database;
        /// <summary>
        /// Seconds accumulated toward the next spawn. The counter is not reset when the spawn time
        /// changes, so a shorter spawn time can trigger a spawn on the next frame.
        /// </summary>
        float timeCounter;

        public CrateSpawnController(World world, GameDataContext gameDataContext, FasterCratesController fasterCratesController) {
            _world = world;
            this.gameDataContext = gameDataContext;
            _fasterCratesController = fasterCratesController;
        }

        public void Initialize() {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            database = ServiceLocator.Instance.GetService<IPersistencyService>();
            gameConfig = _world.WorldConfig;
            buildingSpawning = dataProvider.GetSingleData<BuildingSpawning>("Data/buildingSpawning");
            gameDataContext.SetSpawnCrateTime(0);
        }

        public void Execute() {
            // Disable crate spawning and timer bar to help tutorial
            if (database.GetBool("TapUICrate") && !Pause)
            {
                gameDataContext.SetValue("showTapHand", true, WorldType.First);

                int crateCount = _world.GetCrateCount(_world.Type);

                // The free-space test uses a 1x1 footprint. At the limit the timer is not
                // advanced, so counting resumes from where it stopped once there is room again.
                if (crateCount >= gameConfig.maxCrates || !HasFreeSpawnPoint(new CityIntVector2(1, 1))) {
                    // stop updating the timer text
                    if (_world.Type == World.ActiveWorld) {
                        gameDataContext.SetHasHitMaxCrates(true);
                    }
                }
                else {
                    bool hasPurchasedDropIncrease = dataProvider.HasPurchasedDropIncrease();
                    // The speed-ups multiply. For example, a crateSpawnTime of 60 becomes 30 with
                    // the drop increase, 15 with the 4X purchase as well, and 7.5 in the Second
                    // world while faster crates have time remaining.
                    float spawnTime = hasPurchasedDropIncrease ?
                        gameConfig.crateSpawnTime * .5f :
                        gameConfig.crateSpawnTime;

                    spawnTime *= dataProvider.HasPurchasedDropIncrease4X() ? 0.5f : 1;
                    bool isFastCrateActive = false;
                    //Faster Crates (Welcome to Sunset ability)
                    if (_world.Type == WorldType.Second) {
                        isFastCrateActive = _fasterCratesController.RemainingTime > 0;
                        spawnTime = isFastCrateActive ? spawnTime * 0.5f : spawnTime;
                    }

                    // The check comes before the increment, so the spawn happens on the first
                    // frame after the counter exceeds spawnTime, and the counter then restarts
                    // from this frame's delta. SpawnWeightedCrate's result is not checked, so the
                    // timer resets even if no crate was placed.
                    if (timeCounter > spawnTime) {
                        timeCounter = 0.0f;
                        SpawnWeightedCrate();
                    }
                    timeCounter += Time.deltaTime;

                    if (_world.Type == World.ActiveWorld) {
                        gameDataContext.SetHasHitMaxCrates(false);
                        gameDataContext.SetSpawnCrateTimeNormalised(timeCounter, spawnTime);
                        gameDataContext.SetSpawnCrateTime(spawnTime - timeCounter, isFastCrateActive);
                    }
                }
            }else {
                gameDataContext.SetValue("showTapHand", false, WorldType.First);
            }
        }

        public void SpawnTutorialCrateAt(CityIntVector2 gridPos) {
            // ignoreCrateCount is true, so the tutorial crate appears even at maxCrates and is not
            // added to crate_count. It uses the base residential id, which SpawnCrateAt maps for
            // each world.
            SpawnCrateAt(gridPos, GetWeightedCrate(), true, DataProvider.CRATE_NORMAL_RESIDENTIAL_ID);
        }

        public void SubtractTimeFromSpawnTime(float time) {
            // Adding to the counter shortens the wait: with a spawnTime of 30 and a counter of 10,
            // adding 15 leaves 5 seconds. The call is skipped while the maxCrates value is set.
            if (gameDataContext.GetValue<bool>("maxCrates")) return;

            timeCounter += time;
        }

        //if enough space spawn a new crate returns false if not
        public bool SpawnWeightedCrate() {

            var crateData = GetWeightedCrate();
            string crateType;

            // The upgrades are checked in a fixed order. A mystery roll with the more-mystery
            // purchase gives ID2, or ID75 if that purchase is also owned. Otherwise the first
            // owned tier from two to seven wins, so tier two takes precedence over higher tiers. A
            // mystery roll without the purchase fails every tier test and ends with the plain
            // mystery id.
            bool isMystery = dataProvider.RollForMysteryBox(DataProvider.MYSTERY_BOX_SPAWN_ID, _world.Type);

            if (isMystery && dataProvider.HasPurchasedMoreMystery())
            {
                crateType = DataProvider.MYSTERY_BOX_SPAWN_ID2;
                if (dataProvider.HasPurchasedMoreMystery75())
                {
                    crateType = DataProvider.MYSTERY_BOX_SPAWN_ID75;
                }
            }
            else if (dataProvider.HasPurchasedTierTwoBetterCratesIncrease() && !isMystery)
            {
                crateType = DataProvider.CRATE_NORMAL_RESIDENTIAL_ID2;
            }
            else if (dataProvider.HasPurchasedTierThreeBetterCratesIncrease() && !isMystery)
            {
                crateType = DataProvider.CRATE_NORMAL_RESIDENTIAL_ID3;
            }
            else if (dataProvider.HasPurchasedTierFourBetterCratesIncrease() && !isMystery)
            {
                crateType = DataProvider.CRATE_NORMAL_RESIDENTIAL_ID4;
            }
            else if (dataProvider.HasPurchasedTierFiveBetterCratesIncrease() && !isMystery)
            {
                crateType = DataProvider.CRATE_NORMAL_RESIDENTIAL_ID5;
            }
            else if (dataProvider.HasPurchasedTierSixBetterCratesIncrease() && !isMystery)
            {
                crateType = DataProvider.CRATE_NORMAL_RESIDENTIAL_ID6;
            }
            else if (dataProvider.HasPurchasedTierSevenBetterCratesIncrease() && !isMystery)
            {
                crateType = DataProvider.CRATE_NORMAL_RESIDENTIAL_ID7;
            }
            else
            {
                crateType = isMystery ? DataProvider.MYSTERY_BOX_SPAWN_ID : DataProvider.CRATE_NORMAL_RESIDENTIAL_ID;
            }

            return SpawnCrate(crateData, false, crateType);                
        }

        public bool SpawnCrate(BuildingVO buildingData, bool ignoreCrateCount, string crateId, bool wasPurchased = false) {
            CityIntVector2 gridPosition = GetFreeSpawnPoint(buildingData.dimensions);
            return SpawnCrateAt(gridPosition, buildingData, ignoreCrateCount, crateId, wasPurchased);
        }

        public bool SpawnCrateAt(CityIntVector2 gridPosition, BuildingVO buildingData, bool ignoreCrateCount, string crateId, bool wasPurchased = false) {
            var crateCount = _world.GetCrateCount(_world.Type);
            WGridController gridController = _world.GridController;
            if (gridController.IsValidX(gridPosition.x) && gridController.IsValidY(gridPosition.y)) {
                if (crateCount < gameConfig.maxCrates || ignoreCrateCount) {
                    crateId = ArrangeCrateId(crateId);
                    var crateData = dataProvider.GetCrateDataById(crateId);

                    var newCrateEntity = crateData.CreateEntity(buildingData, wasPurchased);

                    var pos = gridController.GetCellPosition(gridPosition.x, gridPosition.y);
                    // The crate starts 10 units above its cell and is lerped down onto it, with
                    // its view layer order raised to 20.
                    pos.y += 10;
                    newCrateEntity.view.view.transform.position = pos;
                    gridController.LerpEntityToPosition(newCrateEntity, gridPosition.x, gridPosition.y, true);
                    newCrateEntity.view.SetViewLayerOrder(20);

                    var fxGhost = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("crateOpenFX");
                    fxGhost.transform.position = newCrateEntity.view.view.transform.position;

                    if( _world.Type == World.ActiveWorld )
                        AudioController.Inst.PlayEffect( "crateAppeared" );

                    // The count is taken from the world's crate entities before this crate exists
                    // and is then written as crate_count plus one. Crates spawned with
                    // ignoreCrateCount leave crate_count unchanged.
                    if (!ignoreCrateCount) {
                        crateCount++;
                        dataProvider.OverrideData("crate_count", crateCount);
                    }

                    // Once the last empty cell is taken, the world's full flag in GameDataContext
                    // is raised; only the three listed world types are handled.
                    if (gridController.GetNumEmptyCells() == 0) {
						switch(_world.Type)
						{
							case WorldType.Second:
								gameDataContext.UpdateSunsetIsFull(true);
								break;
							case WorldType.First:
								gameDataContext.UpdateGreenlandIsFull(true);
								break;
							case WorldType.Third:
								gameDataContext.UpdateWinterIsFull(true);
								break;
						}
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only the base residential id is swapped for the Sunset or Winter variant. Tier and
        /// mystery ids pass through unchanged, and the First world keeps the base id.
        /// </summary>
        private string ArrangeCrateId(string crateId) {
            if (crateId == DataProvider.CRATE_NORMAL_RESIDENTIAL_ID) {
                if (_world.Type == WorldType.Second) {
                    crateId = DataProvider.CRATE_NORMAL_RESIDENTIAL_SUNSET_ID;
                }
                else if (_world.Type == WorldType.Third){
                    crateId = DataProvider.CRATE_NORMAL_RESIDENTIAL_WINTER_ID;
                }
            }

            return crateId;
        }

        private BuildingVO GetWeightedCrate() {
          
            float totalWeight = 0;
            // Roulette selection: for example, weights 3 and 1 give a total of 4, and a roll of
            // 3.5 passes the first entry (cumulative 3) and picks the second (cumulative 4).
            foreach (var cargo in buildingSpawning.buildings) {
                totalWeight = totalWeight + cargo.weight;
            };

            float rand = Random.Range(0.0f, totalWeight);
            float cumulativeWeight = 0.0f;

            foreach (var cargo in buildingSpawning.buildings) {
                cumulativeWeight += cargo.weight;
                //Building level changes if player has the upgrade
                if(dataProvider.HasPurchasedTierTwoBetterCratesIncrease())
                {
                    BuildingVO buildingData1 = dataProvider.GetBuildingDataByTypeAndLevel(cargo.type, _world.Type, 1);
                    buildingData1.worldType = _world.Type;
                    return buildingData1;
                }
                if(dataProvider.HasPurchasedTierThreeBetterCratesIncrease())
                {
                    BuildingVO buildingData2 = dataProvider.GetBuildingDataByTypeAndLevel(cargo.type, _world.Type, 2);
                    buildingData2.worldType = _world.Type;
                    return buildingData2;
                }
                if(dataProvider.HasPurchasedTierFourBetterCratesIncrease())
                {
                    BuildingVO buildingData3 = dataProvider.GetBuildingDataByTypeAndLevel(cargo.type, _world.Type, 3);
                    buildingData3.worldType = _world.Type;
                    return buildingData3;
                }
                if(dataProvider.HasPurchasedTierFiveBetterCratesIncrease())
                {
                    BuildingVO buildingData4 = dataProvider.GetBuildingDataByTypeAndLevel(cargo.type, _world.Type, 4);
                    buildingData4.worldType = _world.Type;
                    return buildingData4;
                }
                if(dataProvider.HasPurchasedTierSixBetterCratesIncrease())
                {
                    BuildingVO buildingData5 = dataProvider.GetBuildingDataByTypeAndLevel(cargo.type, _world.Type, 5);
                    buildingData5.worldType = _world.Type;
                    return buildingData5;
                }
                if(dataProvider.HasPurchasedTierSevenBetterCratesIncrease())
                {
                    BuildingVO buildingData6 = dataProvider.GetBuildingDataByTypeAndLevel(cargo.type, _world.Type, 6);
                    buildingData6.worldType = _world.Type;
                    return buildingData6;
                }

                //Crate in this case is selected randomly from all of the available crates.
                if (cumulativeWeight > rand) {
                    BuildingVO buildingData = dataProvider.GetBuildingDataByTypeAndLevel(cargo.type, _world.Type, cargo.level);
                    buildingData.worldType = _world.Type;
                    return buildingData;
                }
            }
            // This is reached when the list is empty or all weights are zero, since no cumulative
            // sum can then exceed the roll.
            throw new System.InvalidProgramException("Something went wrong with the weight calculations");
        }

        public bool HasFreeSpawnPoint(CityIntVector2 dimensions) {
            var gridPos = GetFreeSpawnPoint(dimensions);
            // The random pick is checked against the given dimensions, while the pick itself only
            // needs one empty unlocked cell.
            return _world.GridController.IsValidPosition(gridPos.x, gridPos.y, dimensions);
        }

        /// <summary>
        /// Runs the same position and limit tests as SpawnCrateAt without spawning. The free cell
        /// is chosen at random, so a later spawn may land on a different cell.
        /// </summary>
        public bool CanSpawnBuilding(BuildingVO building, bool ignoreCrateCount) {
            var gridPos = GetFreeSpawnPoint(building.dimensions); //Returns (-1, -1) if no space is available
            int crateCount = _world.GetCrateCount(_world.Type);
            if (_world.GridController.IsValidX(gridPos.x) && _world.GridController.IsValidY(gridPos.y)) {
                if (crateCount < gameConfig.maxCrates || ignoreCrateCount) {
                    return true;
                }
            }
            return false;
        }

        public CityIntVector2 GetFreeSpawnPoint(CityIntVector2 buildingDimension) {
            WGridController gridController = _world.GridController;
            var cells = gridController.Cells;
            var freeCells = new System.Collections.Generic.List<Cell>(); //Faster than calculating available space multiple times

            foreach (var cell in cells) {
                bool containsEntity = gridController.GetEntity(cell.coordinate.x, cell.coordinate.y) != null;
                // A cell qualifies only when it is unlocked and holds no entity.
                if (!containsEntity && cell.isUnlocked) {
                    freeCells.Add(cell);
                }
            }

            if (freeCells.Count > 0) {
                // The integer Random.Range excludes its upper bound, so the index stays in range
                // and each free cell is equally likely.
                int index = Random.Range(0, freeCells.Count);
                return freeCells[index].coordinate;
            }

            return new CityIntVector2(-1, -1); //Error
        }
    }
}
