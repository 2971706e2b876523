using System.Collections.Generic;
using System.Linq;
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using Game.Scripts.Data.GAchievement;
using Game.Scripts.Controllers.GAchievement;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.CityMerge.WorldArea;
using Game.Scripts.Controllers;

namespace BrataRen.CityMerge.UI
{
    /// <summary>
    /// Controls the shop panel in the game
    /// </summary>
    public class ShopPanelController : IUIController
    {
        private DataProvider dataProvider;
        private GameDataContext gameDataContext;
        private UINavigationController navigationController;
        private readonly ShopPanelView[] _shopPanelViews;
        private Vector2 scrollViewInitPos;
        private BuildingType currentTab = BuildingType.Residential;
        private readonly bool[] _isFirstTime = { true, true, true };

        private readonly World[] _worlds;

        /// <summary>
        /// Builds one shop view per world (three) and registers this single controller for all of
        /// them, so every handler below serves whichever world is active.
        /// </summary>
        public ShopPanelController(GameDataContext gameDataContext, World[] worlds)
        {
            this.gameDataContext = gameDataContext;
            _worlds = worlds;
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            navigationController = Object.FindObjectOfType<UINavigationController>();
            _shopPanelViews = new ShopPanelView[3];
            var viewId = "shop_panel_view";
            _shopPanelViews[0] = navigationController.GetRegisteredView<ShopPanelView>(viewId);
            _shopPanelViews[0].GameDataContext = gameDataContext;
            // Closing is ignored until a view reports its items loaded. A load from any of the
            // three views enables closing for all of them.
            _shopPanelViews[0].ShopItemsLoaded += items =>
            {
                _canClose = true;
            };

            var viewId2 = "shop_panel_view_Second";
            _shopPanelViews[1] = navigationController.GetRegisteredView<ShopPanelView>(viewId2);
            _shopPanelViews[1].GameDataContext = gameDataContext;
            _shopPanelViews[1].ShopItemsLoaded += items =>
            {
                _canClose = true;
            };

            var viewId3 = "shop_panel_view_Third";
            _shopPanelViews[2] = navigationController.GetRegisteredView<ShopPanelView>(viewId3);
            _shopPanelViews[2].GameDataContext = gameDataContext;
            _shopPanelViews[2].ShopItemsLoaded += items =>
            {
                _canClose = true;
            };


            // The same controller is registered under all three view ids, so appear/disappear
            // callbacks arrive here for every world's panel.
            navigationController.RegisterController(this, viewId);
            navigationController.RegisterController(this, viewId2);
            navigationController.RegisterController(this, viewId3);
            BindTabButtonHandlers();

            // The scroll start is read from the first view only and later restored onto whichever
            // panel is current.
            scrollViewInitPos = _shopPanelViews[0].scrollViewContent.anchoredPosition;
        }

        /// <summary>
        /// Resolved on every access from the active world, so calls after a world switch go to the
        /// new world's spawner.
        /// </summary>
        private CrateSpawnController CrateSpawnController
        {
            get
            {
                return _worlds[(int)World.ActiveWorld].CrateSpawnController;
            }
        }

        private void BindTabButtonHandlers()
        {
            foreach (ShopPanelView item in _shopPanelViews)
            {
                item.BindResidentialButtonHandler(OnResidentialTabPressed);
                item.BindServicesButtonHandler(OnServicesTabPressed);
                item.BindCommercialButtonHandler(OnCommercialButtonPressed);
                item.BindCloseButtonHandler(OnCloseButtonPressed);
                item.BindOnItemClickedHandler(OnShopItemClicked);
                item.BindOnItemRewardedClickedHandler(OnShopRewardedClicked);
                item.BindOnMysteryBoxClickedHandler(OnMysteryBoxClicked);
            }

        }

        /// <summary>
        /// Land is checked first. With land but no claimable gift box, the click does nothing and
        /// shows no popup.
        /// </summary>
        private void OnMysteryBoxClicked()
        {

            BuildingVO data = dataProvider.GetBuildingById("residential_0");
            int rubyCost = dataProvider.GetMysteryBoxShopCost();

            if (CrateSpawnController.CanSpawnBuilding(data, true))
            {

                if (GiftBoxReplenishController.ReadyForClaim)
                {
                    // The crate is spawned before the box is claimed, so the claim is only
                    // consumed once a crate exists.
                    CrateSpawnController.SpawnCrate(data, true, DataProvider.GIFT_BOX_SHOP_ID, false);
                    GiftBoxReplenishController.ClaimMysteryBox();

                    dataProvider.SetPlayerRewardedVideoFlag();
                    gameDataContext.SetInfoPopup("SUCCESS!", "You just received your free\ngift box. Come back\nlater for another!", "onGift");
                    navigationController.PushView("info_panel", true);
                }
            }
            else
            {
                gameDataContext.SetInfoPopup("SORRY!", "NOT ENOUGH LAND!", "off");
                navigationController.PushView("info_panel", false);
            }
        }

        public GiftBoxReplenishController GiftBoxReplenishController
        {
            get
            {
                return _worlds[(int)World.ActiveWorld].GiftBoxReplenishController;
            }
        }

        private void OnShopItemClicked(ShopItemController itemController)
        {
            var Id = gameDataContext.GetValue<string>(itemController.ContextPath + ".id");
            if (!dataProvider.IsBuildingUnlocked(Id))
            {
                GGLogger.GetLogWriter("Global").Info($"This building has not been unlocked. Can't build. {Id}");
                return;
            }
            GGLogger.GetLogWriter("Global").Info($"Attempting to purchase the item with id: {Id}");
            BuildingVO buildingVo = dataProvider.GetBuildingDataById(Id);
            // Land is checked before gold is spent, so a purchase with no free land never takes
            // gold.
            if (CrateSpawnController.CanSpawnBuilding(buildingVo, true))
            {
                var purchaseCostOfBuildingId = dataProvider.GetPurchaseCostOfBuildingId(buildingVo.id);
                // A false result means the spend did not happen; only then is the not-enough-gold
                // popup shown.
                if (dataProvider.SpendGold(purchaseCostOfBuildingId, World.ActiveWorld))
                {
                    CrateSpawnController.SpawnCrate(buildingVo, true, dataProvider.GetCrateDataForBuildingType(buildingVo).id, true);
                    dataProvider.AddBuildingIdPurchaseCount(buildingVo.id, 1);
                    Audio.AudioController.Inst.PlayEffect("goldSpend", false, 1, 1);
                    // Refreshes the current tab after the purchase count changes, so the shown
                    // data reflects the new count.
                    UpdateTabData();
                    // The level is reported one higher than the stored value, e.g. level 0 is
                    // tracked as 1.
                    CityMerge.Trackers.EconomyTracker.SpendSoftCurrency(buildingVo.buildingType, buildingVo.id,
                        buildingVo.level + 1,
                        purchaseCostOfBuildingId);
                    AchievementManager.Instance.Update(AchievementType.Buy, World.ActiveWorld, 1);

                }
                else
                {
                    gameDataContext.SetInfoPopup("SORRY!", "NOT ENOUGH GOLD!", "off");
                    navigationController.PushView("info_panel", false);
                }
            }
            else
            {
                gameDataContext.SetInfoPopup("SORRY!", "NOT ENOUGH LAND!", "off");
                navigationController.PushView("info_panel", false);
            }
        }

        private void OnShopRewardedClicked(ShopItemController itemController)
        {

            var Id = gameDataContext.GetValue<string>(itemController.ContextPath + ".id");
            if (!dataProvider.IsBuildingUnlocked(Id))
            {
                GGLogger.GetLogWriter("Global").Info($"This building has not been unlocked. Can't build. {Id}");
                return;
            }
            GGLogger.GetLogWriter("Global").Info($"Attempting to purchase the item with id: {Id}");
            BuildingVO data = dataProvider.GetBuildingDataById(Id);
            if (CrateSpawnController.CanSpawnBuilding(data, true))
            {
                // While the ad manager is busy, the click is ignored silently with no popup.
                if (!CityMergeServices.GetAdManager().IsProcessing())
                {
                    if (CityMergeServices.GetAdManager().CanShowRewardedVideo())
                    {
                        // Static flag shared across instances; it is cleared in the success
                        // callback or in OnRewardedFailedToPlay.
                        IsWatchingRewardingVideo = true;
                        // A failure listener is added on each attempt, before the video is
                        // requested.
                        CityMergeServices.GetAdManager().AddFailedToPlayListener(OnRewardedFailedToPlay)
                            .ShowRewardedVideo(
                                () =>
                                {
                                    CrateSpawnController.SpawnCrate(data, true,
                                        DataProvider.MOVIE_BOX_SPAWN_ID, true);
                                    dataProvider.AddBuildingIdPurchaseCount(data.id, 1);
                                    UpdateTabData();
                                    navigationController.CloseView(CurrentPanel().viewId, false);
                                    gameDataContext.SetInfoPopup("SUCCESS!",
                                        "You just received your \n FREE " + data.displayName,
                                        "onMovie");
                                    navigationController.PushView("info_panel", true);
                                    gameDataContext.NextPlayerRewardedState();
                                    // The analytics event fires only when the success popup is
                                    // closed, not when the reward is granted.
                                    InfoPanelController.Instance.AddCloseEventHandler(() =>
                                    {
                                        IAnalyticsService analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
                                        string eventType = "rewarded_building_success";
                                        string screen = "rewarded_building_popup";
                                        string gameEventType = "ui";
                                        analytics.TrackEvent(gameEventType, new Dictionary<string, string>() {
                                            { "type", eventType },
                                            { "screen", screen }
                                        });
                                    });

                                    IsWatchingRewardingVideo = false;


                                });
                    }
                    else
                    {
                        ErrorPanelController.Show(navigationController, gameDataContext, false);
                    }
                }
            }
            else
            {
                gameDataContext.SetInfoPopup("SORRY!", "NOT ENOUGH LAND!", "off");
                navigationController.PushView("info_panel", false);
            }
        }

        private void OnRewardedFailedToPlay()
        {
            IsWatchingRewardingVideo = false;
            ErrorPanelController.Show(navigationController, gameDataContext, true);
        }

        private void UpdateTabData()
        {
            gameDataContext.UpdateAllShopDataForBuildingType(currentTab);
        }

        /// <summary>
        /// isOn is not checked, so every call refreshes the data and sets the tab.
        /// </summary>
        private void OnResidentialTabPressed(bool isOn)
        {
            gameDataContext.UpdateAllShopDataForBuildingType(BuildingType.Residential);
            currentTab = BuildingType.Residential;
        }

        private void OnServicesTabPressed(bool isOn)
        {
            gameDataContext.UpdateAllShopDataForBuildingType(BuildingType.Service);
            currentTab = BuildingType.Service;
        }

        private void OnCommercialButtonPressed(bool isOn)
        {
            gameDataContext.UpdateAllShopDataForBuildingType(BuildingType.Commercial);
            currentTab = BuildingType.Commercial;
        }

        private void OnCloseButtonPressed()
        {
            if (_canClose)
            {
                navigationController.CloseView(CurrentPanel().viewId);
            }
        }

        public void OnViewAppear()
        {
            // Only the active world clears its new-item flag. Every other world just hides its
            // shop notification.
            foreach (var world in _worlds)
            {
                if (world.Type == WorldArea.World.ActiveWorld)
                {
                    world.SoftCurrGenController.HasNewItemInShop = false;
                }
                else
                {
                    world.SoftCurrGenController.HideShopNotification();
                }
            }
            gameDataContext.UpdateMysteryBoxData();
            gameDataContext.UpdateAllShopDataForBuildingType(currentTab);
            // Must run after the mystery box data is refreshed, and it receives the active world's
            // panel.
            GiftBoxReplenishController.OnViewOpened(CurrentPanel());
            GGLogger.GetLogWriter("Global").Info(CurrentPanel().viewId + " appeared");
            AdjustScroller();
            _shopPanelViews[(int)World.ActiveWorld].UpdateShopBuildings();
            IPersistencyService persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
            if (_canClose == false)
            {
                _canClose = false;
            }
        }

        //Auto move scroller
        private void AdjustScroller()
        {
            // Always counts residential buildings in the active world, whatever tab is selected.
            int buildingsCount = gameDataContext.GetAvailableBuildingsCount(BuildingType.Residential, World.ActiveWorld);
            // Four items fit without scrolling. For example, 7 buildings give 3, and the content
            // moves to y = 253 * 3 = 759.
            float autoMoveCount = buildingsCount - 4;
            if (autoMoveCount > 0)
            {
                // The first open per world waits one second before scrolling. Later opens scroll
                // immediately. The array has one entry per world index.
                float delayTime = _isFirstTime[(int)World.ActiveWorld] ? 1 : 0;
                _isFirstTime[(int)World.ActiveWorld] = false;

                LeanTween.delayedCall(delayTime,
                    () =>
                    {
                        CurrentPanel().scrollViewContent.anchoredPosition = new Vector2(0, 253 * autoMoveCount);
                    });
            }
        }

        /// <summary>
        /// Depends on the world enum's integer value being 0 to 2, matching the view array order.
        /// </summary>
        public ShopPanelView CurrentPanel()
        {
            return _shopPanelViews[(int)World.ActiveWorld];
        }

        public void OnViewDisappear()
        {
            GGLogger.GetLogWriter("Global").Info(CurrentPanel().viewId + " disappeared");
            // Resets the scroll so the next open starts from the stored position before
            // AdjustScroller moves it.
            CurrentPanel().scrollViewContent.anchoredPosition = scrollViewInitPos;
            GiftBoxReplenishController.OnViewClosed();

            foreach (var shopItemController in _shopPanelViews[(int)World.ActiveWorld].shopItems)
            {
                // Not every item has a new-badge, so a null one is skipped. Badges are hidden on
                // close, so they show for one visit only.
                if (shopItemController.NewImage != null)
                {
                    shopItemController.NewImage.SetActive(false);
                }
            }

            OnShopCloseHandler();
        }

        public static bool IsWatchingRewardingVideo = false;
        public event ShopCloseDelegate ShopCloseHandler;
        private bool _canClose;

        public void UpdateNewShopBuildings(List<BuildingVO> newbuildings, WorldType worldType)
        {
            foreach (ShopItemController shopItemController in _shopPanelViews[(int)worldType].shopItems)
            {
                var buildingId = gameDataContext.GetValue<string>(shopItemController.ContextPath + ".id");
                // An item is marked only when both the id and the world type match, so a shared id
                // in another world does not light it.
                if (newbuildings.Any(buildingVo => buildingVo.id == buildingId && buildingVo.worldType == worldType))
                {
                    shopItemController.NewImage.SetActive(true);
                }
            }
        }

        protected virtual void OnShopCloseHandler()
        {
            // Copying to a local avoids a race where the last subscriber is removed between the
            // null check and the call.
            ShopCloseDelegate handler = ShopCloseHandler;
            if (handler != null) handler();
        }
    }
}
