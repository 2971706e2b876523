/*
 * Drives a remove-ads purchase popup. Showing it asks the store provider to fetch the item and
 * covers the popup with a loading panel until OnItemFetched either fills in the price or closes
 * with an error popup. The buy button starts a purchase with three callbacks, and the granting
 * paths enable remove-ads, refresh the remove-ads button and persist player data. A completed
 * purchase is also handed to a PurchaseVerifier.
 */
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.UI.Views;
using BrataRen.DungeonRaiders.Shopping;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.UI;
using UnityEngine;

namespace BrataRen.CityMerge.UI
{
	public class RemoveAdsPanelController : IUIController
	{
		UINavigationController navigationController;
		RemoveAdsPanelView panelView;
		GameDataContext gameDataContext;
		DataProvider dataProvider;
		/// <summary>
		/// Store product id used for the purchase, the price lookup and the restore match.
		/// </summary>
		string itemId = "mergegems_removeads";
		RemoveAdsPanelController _fasterCratesController;
		private StoreProvider storeProvider;
		private PurchaseVerifier verifier;

		public RemoveAdsPanelController(UINavigationController navigationController, GameDataContext gameDataContext)
		{
			this.gameDataContext = gameDataContext;
			this.navigationController = navigationController;
			// Both services are resolved once here, not on each call.
			this.storeProvider = ServiceLocator.Instance.GetService<StoreProvider>();
			this.dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

			panelView = navigationController.GetRegisteredView<RemoveAdsPanelView>("remove_ads_popup");
			navigationController.RegisterController(this, "remove_ads_popup");
			
			verifier = new PurchaseVerifier();

			panelView.BindOnCloseButton(OnPanelClose);
			panelView.BindOnBuyRemoveAdsButton(OnRemoveAds);
		}

		void OnPanelClose()
		{
			navigationController.CloseView(panelView.viewId, animated: false);
		}

		void OnRemoveAds()
		{
			// The loading panel is closed again by OnPurchaseComplete or OnItemPurchaseFailure;
			// OnItemCompletePurchase does not close it.
			navigationController.PushView("loading_panel", animated: false);
			storeProvider.PurchaseStoreItemWithID(itemId, OnItemCompletePurchase, OnItemPurchaseFailure, OnPurchaseComplete);
		}
		
		bool ConfirmCallback(StoreItemData storeItem)
		{
			return true;
		}
		
		private void OnPurchaseComplete(StoreItemData product, string transactionId)
		{
			StoreFunnelTracker.Track("success");
			
			navigationController.CloseView("loading_panel", animated: false);
			
			VerifyPurchase(product, transactionId);
		}
		
		private void OnItemPurchaseFailure(StoreError storeError)
		{
			StoreFunnelTracker.Track("fail");
			
			navigationController.CloseView("loading_panel", animated: false);
			
			gameDataContext.SetInfoPopup("Purchase Failed!", "Sorry, purchase failed.");
			navigationController.PushView("info_panel", animated: false);
		}
		
		private bool OnItemCompletePurchase(StoreItemData product)
		{
			// Remove-ads is granted only for this product id; for any other product the popup is
			// still closed and true is returned.
			if(product.id == "mergegems_removeads")
			{
				gameDataContext.SetInfoPopup("SUCCESS", "PURCHASED REMOVE ADS");
				navigationController.PushView("info_panel", animated: false);

				dataProvider.EnableRemoveAds();
				gameDataContext.UpdateRemoveAdsButton();
					
				// Saving right after setting the flag keeps the purchase across sessions.
				dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
			}
			
			navigationController.CloseView(panelView.viewId, animated: false);
			
			return true;
		}
		
		private void OnItemFetched(bool success)
		{
			navigationController.CloseView("loading_panel", animated: false);
			
			if(!success)
			{
				OnPanelClose();
				
				gameDataContext.SetInfoPopup("ERROR", "COULD NOT FETCH\nDATA FROM STORE");
				navigationController.PushView("info_panel", animated: false);
			}
			else
			{
				Debug.Log("@@@ Restored items!");
				StoreItemData storeItemData = storeProvider.GetStoreItemWithID(itemId);
				panelView.priceText.text = storeItemData.priceText;
			}
		}
		
		/// <summary>
		/// Restore handler given to FetchStoreItem; grants remove-ads like a purchase, but only
		/// when the id equals itemId and without a popup.
		/// </summary>
		private void ProcessRestoredItem(string restoredId)
		{
			Debug.Log("Resting items with id: " + restoredId);
			
			if(restoredId == itemId)
			{
				Debug.Log("Processing restored item with id: " + itemId);
				
				dataProvider.EnableRemoveAds();
				gameDataContext.UpdateRemoveAdsButton();
					
				dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
			}
		}
		
		void VerifyPurchase(StoreItemData storeItem, string transactionId)
		{
			GGLogger.GetLogWriter("Global").Info("VerifyPurchase");
			// The callback receives a bool: true is only logged, while false marks the player
			// through TrackerPayload.
			verifier.VerifyPurchase(storeItem, transactionId, (obj) =>
			{
				if(obj)
				{
					GGLogger.GetLogWriter("Global").Info("Purchase verified");
				}
				else
				{
					TrackerPayload.MarkAsRevenueCheater();
				}
			});
		}
		
		public void OnViewAppear()
		{
			// The fetch starts before the loading panel is pushed; OnItemFetched closes that panel
			// on both success and failure.
			storeProvider.FetchStoreItem(OnItemFetched, ProcessRestoredItem);
			navigationController.PushView("loading_panel", animated: false);
		}

		public void OnViewDisappear()
		{
			
		}
	}
}
