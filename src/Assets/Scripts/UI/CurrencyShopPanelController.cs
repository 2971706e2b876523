/*
 * Runs the real-money currency shop. Opening the view fetches the store catalog, with
 * ProcessRestoredItem as the callback for restored ids. Tapping an item starts a purchase behind a
 * loading panel, and the store callbacks grant permanent upgrades. Purchase and restore both write
 * the PlayerData stored under "Data/defaultPlayerData", enable ad removal and, where the crate
 * tier changes, raise OnBetterCratesPurchaseHandler. After a purchase completes, PurchaseVerifier
 * checks it and marks the tracker payload as a revenue cheater if verification fails. _ignorePopup
 * lets RestorePurchases reuse the fetch path without the loading panel or error popup.
 */
using System;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.Tutorial;
using BrataRen.CityMerge.UI.Views;
using BrataRen.DungeonRaiders.Shopping;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace BrataRen.CityMerge.UI
{
    public class CurrencyShopPanelController : IUIController
    {
        private DataProvider dataProvider;
        private GameDataContext gameDataContext;
        private UINavigationController navigationController;
        private StoreProvider storeProvider;
        
        private CurrencyShopPanelView currShopView;
        private PurchaseVerifier verifier;

        /// <summary>
        /// RestorePurchases sets this to true so that the next OnItemFetched neither closes the
        /// loading panel nor shows the fetch error popup; OnItemFetched, the close button and
        /// OnViewDisappear reset it to false.
        /// </summary>
        private bool _ignorePopup;

        public CurrencyShopPanelController(GameDataContext gameDataContext)
        {
            this.gameDataContext = gameDataContext;
            this.storeProvider = ServiceLocator.Instance.GetService<StoreProvider>();
            this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            this.navigationController = UnityEngine.Object.FindObjectOfType<UINavigationController>();
            this.currShopView = navigationController.GetRegisteredView<CurrencyShopPanelView>("currency_shop_view");
            navigationController.RegisterController(this, "currency_shop_view");
            this.verifier = new PurchaseVerifier();

            BindButtonHandlers();
        }

        /// <summary>
        /// Raised with the BetterCrateType read back from PlayerData after a crate-tier purchase,
        /// after a starter pack restore, and once at the end of every restored id. Each raise is
        /// null-checked, so having no subscribers is fine.
        /// </summary>
        public event OnBetterCratesPurchase OnBetterCratesPurchaseHandler;

        /// <summary>
        /// ProcessRestoredItem calls this without a null check, so it must be assigned before any
        /// fetch delivers a restored id.
        /// </summary>
        public TutorialScriptLibrary TutorialScriptLibrary { get; set; }
        private void BindButtonHandlers()
        {
            this.currShopView.BindOnItemClickedHandler(OnShopItemClicked);
            this.currShopView.BindCloseButtonHandler(OnCloseButtonPressed);
        }

        /// <summary>
        /// The item's id is read from the data context at the item's ContextPath plus ".id", then
        /// set on StoreFunnelTracker and tracked as "itemClicked" before the currency type is
        /// checked.
        /// </summary>
        private void OnShopItemClicked(ShopItemController itemController)
        {
            // load item id from data context
            string itemId = this.gameDataContext.GetValue<string>(itemController.ContextPath + ".id");
            GGLogger.GetLogWriter("Global").Info("Attempting to purchase the item with id: " + itemId);
            StoreFunnelTracker.item = itemId;
            StoreFunnelTracker.Track("itemClicked");
            // Only RealMoney items start a store purchase; any other currency type leaves the
            // switch with nothing done beyond the click tracking.
            switch (this.dataProvider.GetItemCurrencyType(itemId))
            {
                case PriceCurrency.RealMoney:
                DoShopPurchaseProcess(itemId);
                    break;
            }
        }

        private void DoShopPurchaseProcess(string itemId)
        {
            // The loading panel is pushed before the store call; each of the three callbacks
            // passed below closes it again.
            this.navigationController.PushView("loading_panel");
            // OnItemCompletePurchase grants the content, OnItemPurchaseFailure reports the
            // failure, and OnPurchaseComplete tracks success and starts verification.
            storeProvider.PurchaseStoreItemWithID(itemId, OnItemCompletePurchase, OnItemPurchaseFailure, OnPurchaseComplete);
        }
       
        /// <summary>
        /// Verification does not undo the grant; its result is only logged or used to mark the
        /// tracker payload.
        /// </summary>
        private void OnPurchaseComplete(StoreItemData product, string transactionId)
        {
            StoreFunnelTracker.Track("success");
            this.navigationController.CloseView("loading_panel");
            VerifyPurchase(product, transactionId);
        }

        /// <summary>
        /// The StoreError is not inspected; every failure shows the same "Purchase Failed!" info
        /// popup after the loading panel is closed.
        /// </summary>
        private void OnItemPurchaseFailure(StoreError storeError){
            StoreFunnelTracker.Track("fail");
            this.navigationController.CloseView("loading_panel");
            this.gameDataContext.SetInfoPopup("Purchase Failed!","Sorry, purchase failed.","off");
            this.navigationController.PushView("info_panel");
        }

        /// <summary>
        /// Grants content by product id. Each listed case shows a success popup, updates PlayerData
        /// through DataProvider, refreshes the progress button indicator and enables ad removal. An
        /// unknown id skips the switch but still runs the shared tail below. Always returns true.
        /// </summary>
        private bool OnItemCompletePurchase(StoreItemData product)
        {
            // This cast requires the scene's UINavigationController to be a
            // MergeCityNavigationController; any other type throws InvalidCastException before
            // anything is granted.
            MergeCityNavigationController navController = (MergeCityNavigationController)this.navigationController;
            var persistency = ServiceLocator.Instance.GetService<IPersistencyService>();
            this.navigationController.CloseView("loading_panel");
            switch (product.id)
            {
                // The 2x and 4x crate products set separate flags through their own DataProvider
                // setters.
                case "mergegems_permanent_crate_2x":
                        this.gameDataContext.SetInfoPopup("SUCCESS","PURCHASED PERMANENT\nFASTER CRATES","off");
                        this.navigationController.PushView("info_panel");
                        dataProvider.SetPurchasedDropIncrease(true);
                        navController.CheckProgressButtonIndicatorState();
			            dataProvider.EnableRemoveAds();
                        break;

                case "mergegems_permanent_crate_4x":
                        this.gameDataContext.SetInfoPopup("SUCCESS","PURCHASED PERMANENT\nFASTER CRATES","off");
                        this.navigationController.PushView("info_panel");
                        dataProvider.SetPurchasedDropIncrease4X(true);
                        navController.CheckProgressButtonIndicatorState();
			            dataProvider.EnableRemoveAds();
                        break;
                        
                // The first mystery tier sets the flag directly on the cached PlayerData and
                // persists it, while tier2 goes through SetPurchasedMoreMystery75 before the same
                // persist.
                case "mergegems_permanent_mystery_chance":
                        this.gameDataContext.SetInfoPopup("SUCCESS","PURCHASED PERMANENT\nMORE MYSTERY","off");
                        this.navigationController.PushView("info_panel");
                        dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).PurchasedMoreMysteryBooster = true;
                        dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                        navController.CheckProgressButtonIndicatorState();
			            dataProvider.EnableRemoveAds();
                        break;

                case "mergegems_permanent_mystery_chance_tier2":
                        this.gameDataContext.SetInfoPopup("SUCCESS","PURCHASED PERMANENT\nMORE MYSTERY","off");
                        this.navigationController.PushView("info_panel");
                        dataProvider.SetPurchasedMoreMystery75(true);
                        dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                        navController.CheckProgressButtonIndicatorState();
			            dataProvider.EnableRemoveAds();
                        break;
                        
                // Crate tier cases 2 through 7 overwrite BetterCrateType with the purchased tier
                // outright, unlike the restore path, which only raises it. They also set
                // "unlockMoreMysteryNotification", which OnViewAppear clears the next time the
                // shop opens.
                case "mergegems_permanent_crate_tier2":

                        this.gameDataContext.SetInfoPopup("SUCCESS", "PURCHASED PERMANENT\nBETTER CRATES", "off");
                        this.navigationController.PushView("info_panel");
                        dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = BetterCrateType.TierTwo;
                        dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                        navController.CheckProgressButtonIndicatorState();
                        dataProvider.EnableRemoveAds();
                        persistency.SetBool("unlockMoreMysteryNotification", true);
                        // The event receives the tier read back from PlayerData after it was
                        // persisted.
                        if (OnBetterCratesPurchaseHandler != null)
                        {
                            OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType);
                        }
                        break;
                        
                case "mergegems_permanent_crate_tier3":

                        this.gameDataContext.SetInfoPopup("SUCCESS", "PURCHASED PERMANENT\nBETTER CRATES", "off");
                        this.navigationController.PushView("info_panel");
                        dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = BetterCrateType.TierThree;
                        dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                        navController.CheckProgressButtonIndicatorState();
                        dataProvider.EnableRemoveAds();
                        persistency.SetBool("unlockMoreMysteryNotification", true);
                        if (OnBetterCratesPurchaseHandler != null)
                        {
                            OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType);
                        }
                        break;
                        
                case "mergegems_permanent_crate_tier4":

                        this.gameDataContext.SetInfoPopup("SUCCESS", "PURCHASED PERMANENT\nBETTER CRATES", "off");
                        this.navigationController.PushView("info_panel");
                        dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = BetterCrateType.TierFour;
                        dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                        navController.CheckProgressButtonIndicatorState();
                        dataProvider.EnableRemoveAds();
                        persistency.SetBool("unlockMoreMysteryNotification", true);
                        if (OnBetterCratesPurchaseHandler != null)
                        {
                            OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType);
                        }
                        break;
                        
                case "mergegems_permanent_crate_tier5":

                        this.gameDataContext.SetInfoPopup("SUCCESS", "PURCHASED PERMANENT\nBETTER CRATES", "off");
                        this.navigationController.PushView("info_panel");
                        dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = BetterCrateType.TierFive;
                        dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                        navController.CheckProgressButtonIndicatorState();
                        dataProvider.EnableRemoveAds();
                        persistency.SetBool("unlockMoreMysteryNotification", true);
                        if (OnBetterCratesPurchaseHandler != null)
                        {
                            OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType);
                        }
                        break;
                        
                case "mergegems_permanent_crate_tier6":

                        this.gameDataContext.SetInfoPopup("SUCCESS", "PURCHASED PERMANENT\nBETTER CRATES", "off");
                        this.navigationController.PushView("info_panel");
                        dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = BetterCrateType.TierSix;
                        dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                        navController.CheckProgressButtonIndicatorState();
                        dataProvider.EnableRemoveAds();
                        persistency.SetBool("unlockMoreMysteryNotification", true);
                        if (OnBetterCratesPurchaseHandler != null)
                        {
                            OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType);
                        }
                        break;
                        
                case "mergegems_permanent_crate_tier7":

                        this.gameDataContext.SetInfoPopup("SUCCESS", "PURCHASED PERMANENT\nBETTER CRATES", "off");
                        this.navigationController.PushView("info_panel");
                        dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = BetterCrateType.TierSeven;
                        dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                        navController.CheckProgressButtonIndicatorState();
                        dataProvider.EnableRemoveAds();
                        persistency.SetBool("unlockMoreMysteryNotification", true);
                        if (OnBetterCratesPurchaseHandler != null)
                        {
                            OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType);
                        }
                        break;
            }

            // Shared tail for every product id: closes the shop view, refreshes the store list,
            // persists PlayerData again and updates the starter pack button image.
            navigationController.CloseView(this.currShopView.viewId);
            this.gameDataContext.UpdateCurrencyStoreList();
	        dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
            this.gameDataContext.SetStarterpackButtonImageState();
            return true;
        }

        /// <summary>
        /// Called by the store for each restored id during a fetch. It shows no popups and, for
        /// crate tiers, never lowers the tier already held.
        /// </summary>
        private void ProcessRestoredItem(string restoredId)
        {
            MergeCityNavigationController navController = (MergeCityNavigationController)navigationController;
            var persistency = ServiceLocator.Instance.GetService<IPersistencyService>();
            Debug.Log("Resting items with id: " + restoredId);
            // The current tier is read once before the switch. Each crate case keeps the higher of
            // the current tier and the restored tier, compared by the enum's int values, so the
            // enum must be declared in ascending tier order. For example, a player at TierFive who
            // restores tier3 stays at TierFive, while a player at TierTwo who restores tier4 moves
            // to TierFour.
            BetterCrateType type = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType;
            switch (restoredId)
            {
                case "mergegems_permanent_crate_2x":
                    dataProvider.SetPurchasedDropIncrease(true);
                    navController.CheckProgressButtonIndicatorState();
                    dataProvider.EnableRemoveAds();
                    break;
                case "mergegems_permanent_crate_4x":
                    dataProvider.SetPurchasedDropIncrease4X(true);
                    navController.CheckProgressButtonIndicatorState();
                    dataProvider.EnableRemoveAds();
                    break;
                case "mergegems_permanent_mystery_chance":
                    dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).PurchasedMoreMysteryBooster = true;
                    dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                    navController.CheckProgressButtonIndicatorState();
                    dataProvider.EnableRemoveAds();
                    break;
                case "mergegems_permanent_mystery_chance_tier2":
                    dataProvider.SetPurchasedMoreMystery75(true);
                    dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                    navController.CheckProgressButtonIndicatorState();
                    dataProvider.EnableRemoveAds();
                    break;
                case "mergegems_permanent_crate_tier2":

                    type = (int)type < (int)BetterCrateType.TierTwo ? BetterCrateType.TierTwo : type;
                    dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = type;
                    dataProvider.EnableRemoveAds();
                    break;
                case "mergegems_permanent_crate_tier3":

                    type = (int)type < (int)BetterCrateType.TierThree ? BetterCrateType.TierThree : type;
                    dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = type;
                    dataProvider.EnableRemoveAds();
                    break;
                case "mergegems_permanent_crate_tier4":

                    type = (int)type < (int)BetterCrateType.TierFour ? BetterCrateType.TierFour : type;
                    dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = type;
		            dataProvider.EnableRemoveAds();
                    break;
                case "mergegems_permanent_crate_tier5":

                    type = (int)type < (int)BetterCrateType.TierFive ? BetterCrateType.TierFive : type;
                    dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = type;
                    dataProvider.EnableRemoveAds();
                    break;
                case "mergegems_permanent_crate_tier6":

                    type = (int)type < (int)BetterCrateType.TierSix ? BetterCrateType.TierSix : type;
                    dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = type;
                    dataProvider.EnableRemoveAds();
                    break;
                case "mergegems_permanent_crate_tier7":

                    type = (int)type < (int)BetterCrateType.TierSeven ? BetterCrateType.TierSeven : type;
                    dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = type;
                    dataProvider.EnableRemoveAds();
                    break;
                // The remove-ads and pack ids are handled only in this restore switch.
                case "mergegems_removeads":
		            dataProvider.EnableRemoveAds();
                    gameDataContext.UpdateRemoveAdsButton();
                    break;
                // The starter pack raises the tier to at least TierThree (TierTwo becomes
                // TierThree, TierSix stays TierSix) and raises the crate event here, and the event
                // is raised again after the switch.
                case "mergegems_starterpack":
                    dataProvider.SetPurchasedStarterpack(true);
                    gameDataContext.UpdateStarterpackButtonActive();
                    dataProvider.EnableRemoveAds();
                    type = (int)type < (int)BetterCrateType.TierThree ? BetterCrateType.TierThree : type;
                    dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = type;
                    navController.CheckProgressButtonIndicatorState();
                    dataProvider.EnableRemoveAds();
                    persistency.SetBool("unlockMoreMysteryNotification", true);
                    if (OnBetterCratesPurchaseHandler != null)
                    {
                        OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType);
                    }
                    dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
                    break;
                // The speedy gems and explorer packs persist through PersistPlayerData rather than
                // the path-keyed PersistSingleData call used by the other cases.
                case "mergegems_speedygems":
                    dataProvider.SetPurchasedStarterpack(true);
                    dataProvider.SetPurchasedCityPack(true);
                    gameDataContext.UpdateStarterpackButtonActive();
                    dataProvider.EnableRemoveAds();
                    dataProvider.SetPurchasedDropIncrease4X(true);
                    navController.CheckProgressButtonIndicatorState();
                    dataProvider.PersistPlayerData();
                    break;
                case "mergegems_explorerpack":
                    dataProvider.SetPurchasedStarterpack(true);
                    dataProvider.SetPurchasedMayorOffer(true);
                    gameDataContext.UpdateStarterpackButtonActive();
                    dataProvider.EnableRemoveAds();
                    dataProvider.SetPurchasedMoreMystery75(true);
                    navController.CheckProgressButtonIndicatorState();
                    dataProvider.PersistPlayerData();
                    break;
            }
            
            // This runs after every restored id, unknown ones included: it raises the crate event
            // with the current tier, refreshes the remove-ads button and reports the
            // "Shop_completed" tutorial step.
            if (OnBetterCratesPurchaseHandler != null)
            {
                OnBetterCratesPurchaseHandler(dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType);
            }
            this.gameDataContext.UpdateRemoveAdsButton();
            TutorialScriptLibrary.OnTutorialComplete("Shop_completed");
        }

        /// <summary>
        /// Besides closing the view, this refreshes the shop button and clears _ignorePopup, so
        /// OnItemFetched's failure path, which calls this, also resets the flag.
        /// </summary>
        private void OnCloseButtonPressed()
        {
            this.navigationController.CloseView(this.currShopView.viewId);
            this.gameDataContext.UpdateShopButton();
            _ignorePopup = false;
        }

        /// <summary>
        /// Shared fetch result handler for OnViewAppear and RestorePurchases. On a visible fetch it
        /// closes the loading panel, and on failure it also closes the shop and shows an error
        /// popup. On a silent restore fetch a failure is only logged. Success refreshes the store
        /// list in both cases.
        /// </summary>
        private void OnItemFetched(bool success)
        {
            if (!_ignorePopup)
            {
                this.navigationController.CloseView("loading_panel");
            }

            if (!success)
            {
                if (!_ignorePopup)
                {
                    OnCloseButtonPressed();
                    gameDataContext.SetInfoPopup("ERROR", "COULD NOT FETCH\nDATA FROM STORE", "off");
                    this.navigationController.PushView("info_panel");
                }
                UnityEngine.Debug.Log("------ Restore Purchase not Fetched " + _ignorePopup);
            }
            else
            {
                this.gameDataContext.UpdateCurrencyStoreList();
            }
            // The flag is reset after every result, so each RestorePurchases call silences only
            // the one fetch it starts.
            _ignorePopup = false;
        }
        /// <summary>
        /// The verifier's callback receives a bool: true only logs, false marks the tracker payload
        /// as a revenue cheater.
        /// </summary>
        private void VerifyPurchase(StoreItemData storeItem, string transactionId)
        {
            GGLogger.GetLogWriter("Global").Info("VerifyPurchase");
            verifier.VerifyPurchase(storeItem, transactionId, (obj) =>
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

        /// <summary>
        /// Each time the shop appears it tracks "storeOpen", shows the loading panel until
        /// OnItemFetched closes it, refetches the catalog, and clears both notification flags.
        /// </summary>
        public void OnViewAppear()
        {
            StoreFunnelTracker.Track("storeOpen");
            this.navigationController.PushView("loading_panel");
            storeProvider.FetchStoreItem(OnItemFetched, ProcessRestoredItem);
            var persistency = ServiceLocator.Instance.GetService<IPersistencyService>();
            // Each flag is written only when it is set, which leaves both flags false, the same
            // result as clearing them unconditionally.
            if (persistency.GetBool("unlockMoreMysteryNotification", false))
            {
                persistency.SetBool("unlockMoreMysteryNotification", false);
            }
            if (persistency.GetBool("unlockFasterCratesNotification", false))
            {
                persistency.SetBool("unlockFasterCratesNotification", false);
            }
        }
        public void OnViewDisappear()
        {
            _ignorePopup = false;
        }
        /// <summary>
        /// A silent refetch that pushes no loading panel; the flag is set before the fetch so that
        /// OnItemFetched skips closing a panel and skips the error popup.
        /// </summary>
        public void RestorePurchases()
        {
            _ignorePopup = true;
            storeProvider.FetchStoreItem(OnItemFetched, ProcessRestoredItem);
        }
    }
}
