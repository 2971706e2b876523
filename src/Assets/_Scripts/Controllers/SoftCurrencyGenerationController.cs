/*
 * Runs every frame as an Entitas system. It first drives the world's party-house or frozen-house
 * controller, then pays out soft currency from each generator entity of this world whose timer is
 * due, showing a floating amount for each payout. Any payout flags a shop refresh, which runs at
 * most once per second and recomputes residential costs and availability. In the active world, the
 * refresh then compares the purchasable buildings with a baseline taken on the first check or when
 * the shop closes, and raises the banner event for new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Scripts.Utils;
using UnityEngine;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Components;
using BrataRen.CityMerge.Data;
using Entitas;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;
using SRF;

namespace BrataRen.CityMerge.Controllers
{
    public class SoftCurrencyGenerationController : IInitializeSystem, IExecuteSystem
    {
        private WorldManager worldManager;

        private readonly DataProvider dataProvider;

        private float nextShopUpdateTime;

        // set to true if any money if generated, if true then a shop update occurs.
        private bool needShopUpdate;
        private readonly World _world;
        private GameDataContext gameDataContext;
        /// <summary>
        /// Minimum seconds between shop refreshes.
        /// </summary>
        private const float updateTimePeriod = 1f;

        /// <summary>
        /// Baseline of purchasable buildings used to spot new entries, set on the first
        /// notification check and replaced in OnShopClosed.
        /// </summary>
        private List<BuildingVO> _availableBuildings;
        private bool _hasNewItemInShop;

        private GameObject fx;

        public SoftCurrencyGenerationController(World world, GameDataContext gameDataContext)
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            _world = world;
            worldManager = _world.WorldManager;
            this.gameDataContext = gameDataContext;
        }

        public event UpdateNewShopBuildingsBanners UpdateNewShopBuildingsBanners;

        public void Initialize()
        {
            nextShopUpdateTime = Time.time + updateTimePeriod;
        }
        /// <summary>
        /// Setting it also pushes the value to the shop button notice image.
        /// </summary>
        public bool HasNewItemInShop
        {
            get
            {
                return _hasNewItemInShop;
            }
            set
            {
                _hasNewItemInShop = value;
                gameDataContext.SetShopButtonNoticationImage(_hasNewItemInShop);
            }
        }
        public void HideShopNotification()
        {
            gameDataContext.SetShopButtonNoticationImage(false);
        }
        public void Execute()
        {
            // The party controller is ticked here for the second world and the frozen controller
            // for the third, once per Execute.
            if (_world.Type == WorldType.Second && _world.PartyHouseController != null)
            {
                _world.PartyHouseController.CheckForUpdate();
            }
            if (_world.Type == WorldType.Third && _world.FrozenHouseController != null)
            {
                _world.FrozenHouseController.Execute();
            }

            List<Entity> entities = worldManager.GetAllSoftCurrGenEntities();

            foreach (Entity e in entities)
            {
                // Generator entities of every world come back together, so those of other worlds
                // are skipped.
                if (e.world.WorldType != _world.Type) continue;

                SoftCurrencyGenerator gen = e.softCurrencyGenerator;

                double generate = SoftCurrencyGenFactory.Instance.GetSoftCurrencyGen(e, _world.Type);

                // With gold production enabled for this world, the first and third worlds pay
                // double; the second world's amount is unchanged.
                if (CityMergeServices.GetStackableService().EnableGoldProduction[(int) _world.Type])
                {
                    if (_world.Type == WorldType.First || _world.Type == WorldType.Third)
                    {
                        generate *= 2;
                    }
                }

                // Pays only when the timer is due, the amount is not negative and the entity is
                // not a crate or mystery box; the next payout is one generation period later.
                if (Time.time >= gen.nextSoftCurrGenTime && generate >= 0 && !e.hasCrate && !e.hasMysteryBox)
                {
                    // add the product to the real world
                    dataProvider.AddSoftCurrency(generate, _world.Type);
                    gen.nextSoftCurrGenTime = Time.time + gen.softCurrencyGenPeriod;

                    var amountColor = new Color32(255, 255, 255, 255);

                    // The effect prefab depends on the world. Partying second-world buildings get
                    // their own variant, and in the third world frozen houses take precedence over
                    // double production.
                    switch (_world.Type)
                    {
                        case WorldType.First:
                            fx = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("floatingCoinFX");
                            break;
                        case WorldType.Second:
                            var bucksFxId = e.hasPartyHouse && e.partyHouse.HavingFun ? "floatingPartyBucksFX" : "floatingBucksFX";
                            fx = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject(bucksFxId);
                            break;
                        case WorldType.Third:
                            var isDoubleProductionRunning = CityMergeServices.GetStackableService().RemainingTime[(int) _world.Type] > 0;
                            var coinFxId = e.hasFrozenHouse && e.frozenHouse.State == FrozenHouseState.Frozen ? "floatingWinterCoinLowFX" : (isDoubleProductionRunning ? "floatingWinterCoinHighFX" : "floatingWinterCoinFX");
                            fx = ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject(coinFxId);
                            break;
                    }

                    var startingPoint = e.view.view.transform.position;
                    // Puts the effect one unit along z from the camera.
                    startingPoint.z = Camera.main.transform.position.z + 1;
                    fx.transform.position = startingPoint;
                    var floatingObject = fx.GetComponent<FloatingGameObject>();
                    floatingObject.SetDoubleCoinProduction(CityMergeServices.GetStackableService().EnableGoldProduction[(int) _world.Type]);
                    var scaledAmount = generate;
                    // GetFormattedValue returns the unit suffix and sets scaledAmount through ref.
                    // Zero is written separately because "#.##" prints nothing for 0, and other
                    // values show at most two decimals.
                    var unit = Utils.GetFormattedValue(generate, ref scaledAmount);
                    floatingObject.SetText((scaledAmount == 0 ? 0.ToString():scaledAmount.ToString("#.##")) + unit, amountColor);
                    floatingObject.Animate();

                    e.animator.animator.SetTrigger("CoinPop");

                    // Generation sound
                    if (World.ActiveWorld == _world.Type)
                    {
                        AudioController.Inst.PlayEffect("goldGain");

                    }
                    needShopUpdate = true;
                }
            }

            // if product is generated then check if shop needs update.
            if (needShopUpdate && Time.time > nextShopUpdateTime)
            {
                gameDataContext.UpdateBuildingCostsForShop(BuildingType.Residential);
                gameDataContext.SetItemsAvailableInShop(BuildingType.Residential);
                nextShopUpdateTime = Time.time + updateTimePeriod;
                needShopUpdate = false;


                UpdateShopNotification();
            }
        }

        /// <summary>
        /// Only the active world runs this, and the first call takes the current list as baseline,
        /// so nothing counts as new until the list changes. A count differing from a non-empty
        /// baseline turns the notice on, and it stays on until OnShopClosed. Example: baseline 4
        /// and now 5 turns it on, and the fifth building goes to the banner event unless its id is
        /// residential_1.
        /// </summary>
        private void UpdateShopNotification()
        {
            if (World.ActiveWorld == _world.Type)
            {
                var purchasableBuildings = gameDataContext.GetPurchasableBuildings(BuildingType.Residential, _world.Type);
            
                if (_availableBuildings == null)
                {
                    _availableBuildings = purchasableBuildings;
                }

                var count = _availableBuildings == null ? 0 : _availableBuildings.Count;
                if (!HasNewItemInShop && count != 0 && count != purchasableBuildings.Count)
                {
                    HasNewItemInShop = true;
                }
                else if (HasNewItemInShop)
                {
                    gameDataContext.SetShopButtonNoticationImage(true);
                }
                else if (count != 0)
                {
                    gameDataContext.SetShopButtonNoticationImage(false);
                }

                if (HasNewItemInShop && _availableBuildings != null)
                {
                    var newAvailableBuildings = purchasableBuildings.Select(availableBuilding => new
                    {
                        availableBuilding,
                        isIn = _availableBuildings.Any(buildingVo => buildingVo.id == availableBuilding.id)
                    }).Where(a => !a.isIn && a.availableBuilding.id != "residential_1").Select(a => a.availableBuilding).ToList();


                    OnUpdateNewShopBuildingsBanners(newAvailableBuildings, _world.Type);
                }
            }
        }

        protected virtual void OnUpdateNewShopBuildingsBanners(List<BuildingVO> newbuildings, WorldType worldtype)
        {
            var handler = UpdateNewShopBuildingsBanners;
            if (handler != null) handler(newbuildings, worldtype);
        }

        /// <summary>
        /// Treats everything currently purchasable as seen and clears the notice.
        /// </summary>
        public void OnShopClosed()
        {
            _availableBuildings = gameDataContext.GetPurchasableBuildings(BuildingType.Residential, _world.Type);
            HasNewItemInShop = false;
        }
    }
}
