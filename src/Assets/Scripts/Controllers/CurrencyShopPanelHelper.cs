using System;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using Entitas;
using Game.Scripts.Controllers.UI.Panels;

/// <summary>
/// Listens to both the currency shop and the starter pack, so a purchase from either one upgrades
/// the crates.
/// </summary>
public class CurrencyShopPanelHelper
{

    private readonly World[] _worlds;
    private readonly GameDataContext _gameDataContext;



    public CurrencyShopPanelHelper(CurrencyShopPanelController currencyShopPanelController, World[] worlds, StarterPackPanelController starterPackPanelController, GameDataContext gameDataContext) {
        _worlds = worlds;
        _gameDataContext = gameDataContext;
        currencyShopPanelController.OnBetterCratesPurchaseHandler += OnBetterCratePurchased;
        starterPackPanelController.OnBetterCratesPurchaseHandler += OnBetterCratePurchased;
    }

    public void OnBetterCratePurchased(BetterCrateType type)
    {
        var dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        BetterCrateType currCrateType = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData").BetterCrateType;
        // Tiers below the stored BetterCrateType are ignored. BetterCrateType values must be
        // ordered by tier, because both the comparison and the (int) casts depend on it.
        if (type >= currCrateType)
        {
            ReOrganizeCrates(type);
        }

        //Checks to see if image should be greyed out depending on purchase. This is a shared helper class so do it here e.g if it's the last upgrade available from the shop
        _gameDataContext.UpdateStarterpackButtonActive();

    }


    void ReOrganizeCrates(BetterCrateType type) {
        var dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

        foreach (World world in _worlds) {
            //Add all residential buildings to the unlocked ones.
            for (int i = 0; i < (int)type + 1; i++) {
                var id = "residential_" + i;
                if (world.Type == WorldType.Second)
                    id = "sunset_" + id;
                else if (world.Type == WorldType.Third) {
                    id = "winter_" + id;
                }

                dataProvider.AddUnlockedBuilding(id, world.Type);
            }

            //Update all the crates in this world
            var crates = world.GetAllCrateEntities();
            foreach (Entity crate in crates) {
                // Mystery boxes keep their contents.
                if (crate.hasMysteryBox) continue;

                //All buildings here are residential, but level differs
                if (crate.crate.buildingData.level < (int)type) { //We update the crate build level with the crateType
                    // Levels are only raised to the tier, never lowered.
                    crate.crate.buildingData = dataProvider.GetBuildingDataByTypeAndLevel(crate.crate.buildingData.buildingType, world.Type, (int)type);
                }
            }

            var buildings = world.GetAllBuildingEntities();

            //Update all the buildings in this world if needed
            foreach (var building in buildings) {
                if (building.hasBuilding && building.building.level < (int)type) {
                    Entity newBuilding = dataProvider.GetBuildingByTypeAndLevel(building.building.buildingType, world.Type, (int)type, false);
                    // The old entity is removed first so its cell is free for the replacement. It
                    // is destroyed last because its grid position is read when placing the new
                    // building.
                    world.WorldManager.RemoveEntity(building);
                    world.GridController.PositionEntity(newBuilding, building.grid.gridPosition.x, building.grid.gridPosition.y);
                    world.WorldManager.DestroyEntity(building);
                }
            }
        }
    }
}
