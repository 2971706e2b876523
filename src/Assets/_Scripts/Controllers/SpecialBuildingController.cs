/*
 * After a merge, rolls for a chance to spawn a special building in a crate. TrySpawn tests the
 * configured percentage for the merge id, and ChooseSpecialBuilding picks a result by weight among
 * those unlocked by the player's first-world level.
 */
using System.Collections.Generic;
using UnityEngine;
using BrataRen.CityMerge.Data;
using Entitas;
using BrataRen.CityMerge.WorldArea;

namespace BrataRen.CityMerge.Controllers
{
    public class SpecialBuildingController : IInitializeSystem
    {
        private CrateSpawnController crateSpawnController;

        private DataProvider dataProvider;

        private List<BuildingSpawnChance> buildingSpawnChance;
        private List<BuildingSpawnResult> buildingSpawnResults;
        public SpecialBuildingController(CrateSpawnController crateSpawnController)
        {
            this.crateSpawnController = crateSpawnController;
            dataProvider = Framework.Services.ServiceLocator.Instance.GetService<DataProvider>();

            buildingSpawnChance = dataProvider.GetSingleData<BuildingSpawnChanceRoot>(@"Data/Buildings/building_spawn_chance_data").buildingSpawnChance;
            
            buildingSpawnResults = dataProvider.GetSingleData<BuildingSpawnResultRoot>(@"Data/Buildings/building_spawn_result_data").buildingSpawnResult;
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// spawnChance is a percentage: a value of 25 succeeds when the roll between 0 and 100 is
        /// below 25. Entries sharing a merge id keep rolling until one succeeds.
        /// </summary>
        public void TrySpawn(string mergeId)
        {
            foreach (BuildingSpawnChance bsp in buildingSpawnChance)
            {
                if (string.Equals(mergeId, bsp.mergeId))
                {
                    if (bsp.spawnChance > 0)
                    {
                        if (bsp.spawnChance > Random.Range(0f, 100.0f))
                        {
                            ChooseSpecialBuilding(bsp.mergeId);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Weighted pick: with weights 1 and 3 the roll lies between 0 and 4, and below 1 selects
        /// the first while 1 up to below 4 selects the second. With no eligible results nothing
        /// spawns. The crate id depends on whether tier two better crates were bought.
        /// </summary>
        private void ChooseSpecialBuilding(string mergeId)
        {
            List<BuildingSpawnResult> results = new List<BuildingSpawnResult>();

            float weightTotal = 0f;

            foreach (BuildingSpawnResult bsp in buildingSpawnResults)
            {
                if (string.Equals(mergeId, bsp.mergeId) && bsp.minLevel <= dataProvider.GetPlayerLevel(WorldType.First))
                {
                    results.Add(bsp);

                    weightTotal += bsp.weight;
                }
            }

            float rand = Random.Range(0f, weightTotal);
            weightTotal = 0f;

            foreach (BuildingSpawnResult bre in results)
            {
                weightTotal += bre.weight;

                if (rand < weightTotal)
                {
                    BuildingVO buildingVo = dataProvider.GetBuildingById(bre.resultId);
                    var crateId = dataProvider.HasPurchasedTierTwoBetterCratesIncrease() ? DataProvider.CRATE_NORMAL_RESIDENTIAL_ID2 : DataProvider.CRATE_NORMAL_RESIDENTIAL_ID;
                    crateSpawnController.SpawnCrate(buildingVo, true, crateId, false);
                    break;
                }
            }
        }
    }
}
