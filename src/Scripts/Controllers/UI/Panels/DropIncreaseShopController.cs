/*
 * Runs the in-app purchase panel for the permanent crate drop increase item. Opening the panel
 * pushes a loading panel and fetches store data, which either sets the shown price or replaces the
 * panel with an error popup. Buying pushes the loading panel again and hands the purchase to the
 * StoreProvider. On success the purchase is recorded in player data, saved and then verified in
 * the background; on failure an error popup is shown. Each step is reported to
 * DropBoostFunnelTracker.
 */
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.UI.Views;
using BrataRen.DungeonRaiders.Shopping;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI
{
    public class DropIncreaseShopController : IUIController
    {
        /// <summary>
        /// Store product id used for fetching, buying and matching restored purchases.
        /// </summary>
        public const string itemId = "mergegems_permanent_crate_2x";

        private readonly UINavigationController navigationController;
        private readonly DropIncreaseShopView panelView;

        private GameDataContext gameDataContext;
        private StoreProvider storeProvider;
        private DataProvider dataProvider;
        private PurchaseVerifier verifier;

        public DropIncreaseShopController(UINavigationController navigationController,
            GameDataContext gameDataContext)
        {
            this.gameDataContext = gameDataContext;
            this.navigationController = navigationController;

            panelView = navigationController.GetRegisteredView<DropIncreaseShopView>("drop_increase_shop_panel");
            navigationController.RegisterController(this, "drop_increase_shop_panel");

            storeProvider = ServiceLocator.Instance.GetService<StoreProvider>();
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            verifier = new PurchaseVerifier();

            panelView.BindOnCloseButton(OnPanelClose);
            panelView.BindOnPurchaseButton(OnPurchase);
        }

        private void OnPanelClose()
        {
            DropBoostFunnelTracker.Track("cancel");
            
            navigationController.CloseView(panelView.viewId, false);
        }

        private void OnPurchase()
        {
            DropBoostFunnelTracker.Track("itemClicked");
            
            // The loading panel stays up until the failure or success callback closes it.
            navigationController.PushView("loading_panel", false);

            storeProvider.PurchaseStoreItemWithID(itemId, ConfirmCallback, FailureCallback, SuccessCallabck);
        }

        public void OnViewAppear()
        {
            GGLogger.GetLogWriter("Global").Critical("@@@ DROP INCREASE FETCH!");
            DropBoostFunnelTracker.Track("storeOpen");
            
            navigationController.PushView("loading_panel", false);
            // ProcessRestoredItem is passed as the second callback and receives the ids of
            // restored purchases.
            storeProvider.FetchStoreItem(OnItemFetched, ProcessRestoredItem);
        }

        public void OnViewDisappear()
        {
        }

        #region Inapp code

        private void OnItemFetched(bool success)
        {
            // Both outcomes close the loading panel pushed in OnViewAppear.
            navigationController.CloseView("loading_panel", false);

            if (!success)
            {
                Debug.Log("@@@ Restored items fail!");
                
                navigationController.CloseView(panelView.viewId, false);
                DropBoostFunnelTracker.Track("fail");

                gameDataContext.SetInfoPopup("ERROR", "COULD NOT FETCH\n" + "DATA FROM STORE", "off");
                navigationController.PushView("info_panel", false);
            }
            else
            {
                // Copies the fetched item's price text into the data context for the view to
                // display.
                var item = storeProvider.GetStoreItemWithID(itemId);
                gameDataContext.SetDropIncreaseCost(item.priceText);
            }
        }
        
        void ProcessRestoredItem(string restoredId)
        {
            Debug.Log("Resting items with id: " + restoredId);

            // Only this item's id grants the drop increase; any other restored id is logged and
            // ignored.
            if (restoredId == itemId)
            {
                Debug.Log("Processing restored item with id: " + itemId);
                
                dataProvider.SetPurchasedDropIncrease(true);
                dataProvider.EnableRemoveAds();
            }
        }
        
        /// <summary>
        /// Returns true for every item, so each purchase goes ahead without a further confirmation
        /// step.
        /// </summary>
        private bool ConfirmCallback(StoreItemData storeItem)
        {
            return true;
        }

        private void FailureCallback(StoreError error)
        {
            DropBoostFunnelTracker.Track("fail");
            
            navigationController.CloseView("loading_panel", false);
            navigationController.CloseView(panelView.viewId, false);

            gameDataContext.SetInfoPopup("ERROR", "SOMETHING WENT\n" + "WRONG", "off");
            navigationController.PushView("info_panel", false);
        }

        /// <summary>
        /// Closes the loading panel and this panel before pushing the success popup, so the info
        /// panel replaces both.
        /// </summary>
        private void SuccessCallabck(StoreItemData storeItem, string receipt)
        {
            navigationController.CloseView("loading_panel", false);
            navigationController.CloseView(panelView.viewId, false);

            gameDataContext.SetInfoPopup("SUCCESS", "PURCHASED PERMANENT\n" + "DROP INCREASE", "off");
            navigationController.PushView("info_panel", false);

            // The purchase flag and ad removal are set on the player data and then persisted under
            // Data/defaultPlayerData.
            dataProvider.SetPurchasedDropIncrease(true);
            dataProvider.EnableRemoveAds();

            dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");

            // The navigation controller passed to the constructor must be a
            // MergeCityNavigationController here, or this cast throws InvalidCastException.
            MergeCityNavigationController navigation = (MergeCityNavigationController) navigationController;
            navigation.CheckProgressButtonIndicatorState();

            DropBoostFunnelTracker.Track("success");

            // Verification runs after the purchase has already been granted and saved, and its
            // result does not reverse that.
            VerifyPurchase(storeItem, receipt);
        }

        private void VerifyPurchase(StoreItemData storeItem, string receiptId)
        {
            GGLogger.GetLogWriter("Global").Info("VerifyPurchase");

            // A false result marks the player as a revenue cheater in the tracker payload; a true
            // result is only logged.
            verifier.VerifyPurchase(storeItem, receiptId, (obj) =>
            {
                if (obj)
                {
                    GGLogger.GetLogWriter("Global").Info("Purchase verified");
                }
                else
                {
                    TrackerPayload.MarkAsRevenueCheater();
                }
            });
        }
        #endregion
    }
}
