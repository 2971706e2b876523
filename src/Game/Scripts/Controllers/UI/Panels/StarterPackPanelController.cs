/*
 * Runs the starter-pack offer panel: it picks which store product the buy button purchases, starts
 * the purchase, and applies the rewards when the store reports success. The constructor wires the
 * view's buttons and registers this controller under "starter_pack_panel". OnViewAppear prunes
 * bought packs, sets the title and description, and fetches store data while a loading panel is
 * shown; OnItemFetched closes it. The buy path pushes the same loading panel, which
 * OnPurchaseComplete or OnItemPurchaseFailure closes. Player data is read again through
 * `_dataProvider` on each use rather than cached.
 */
using BrataRen.Framework.UI;
using UnityEngine.Events;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Services.Database;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.Framework.Logger;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge;
using BrataRen.CityMerge.WorldArea;

using BrataRen.DungeonRaiders.Shopping;

using System.Linq;

namespace Game.Scripts.Controllers.UI.Panels
{
	public class StarterPackPanelController : IUIController 
	{

		/// <summary>
		/// Raised only from the starter-pack purchase branch, and only when the crate tier was
		/// below TierThree; it receives the new tier.
		/// </summary>
		public event OnBetterCratesPurchase OnBetterCratesPurchaseHandler;
		private readonly UINavigationController _navigationController;
		private readonly GameDataContext _gameDataContext;
		private readonly StarterPackPanelView _starterPackPanelView;

		private readonly DataProvider _dataProvider;

		/// <summary>
		/// The base pack's product id. It is also the id compared in OnItemCompletePurchase,
		/// OnItemFetched and ProcessRestoredItem, so those only react to this product.
		/// </summary>
		private readonly string _itemId = "mergegems_starterpack";

		private StoreProvider storeProvider;
		private readonly StarterPackController _starterPackController;
		/// <summary>
		/// Index 0 is the first last-chance title. Index i+1 is the title for `_itemIds[i]`, so
		/// OnViewAppear uses `IterateLoopCount + 1` to pair a title with the product that
		/// OnShopItemClicked buys.
		/// </summary>
		private readonly string[] _lastChanceLoopTitles = new string[] { "LAST CHANCE\nPACK", "Speedy Gems Pack", "Explorer Pack", "Bigger Better Pack" };

		/// <summary>
		/// Indexed directly by `_gameDataContext.IterateLoopCount` once the offer has reached the
		/// last-chance state.
		/// </summary>
		private readonly string[] _itemIds = new string[]{"mergegems_speedygems", "mergegems_explorerpack", "mergegems_starterpack"};
		private PurchaseVerifier verifier = new PurchaseVerifier();

		/// <summary>
		/// The StoreProvider and DataProvider come from the ServiceLocator, so both must be
		/// registered before this controller is constructed.
		/// </summary>
		public StarterPackPanelController(UINavigationController navigationController, 
			GameDataContext gameDataContext, StarterPackController starterPackController)
		{

			this.storeProvider = ServiceLocator.Instance.GetService<StoreProvider>();
			this._navigationController = navigationController;
			this._gameDataContext = gameDataContext;

			this._dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			this._starterPackController = starterPackController;

			this._starterPackPanelView = navigationController.GetRegisteredView<StarterPackPanelView>("starter_pack_panel");
			navigationController.RegisterController(this, "starter_pack_panel");

			// Each view bind also adds a click-sound listener ahead of the callback.
			this._starterPackPanelView.BindOnCancelButton(new UnityAction(this.OnPanelCancel));
			this._starterPackPanelView.BindOnBuyButton(new UnityAction(this.OnShopItemClicked));
			this._starterPackPanelView.Init();
		}

		private void OnPanelCancel()
		{
			this._navigationController.CloseView(this._starterPackPanelView.viewId, false);
		}

		private void OnShopItemClicked()
		{
			string itemIdToPurchase = this._itemId;
			PlayerData playerData = this._dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
			// Example: with State at LastChance or later and LoopCount 0, an IterateLoopCount of 1
			// buys "mergegems_explorerpack". Below LastChance, the base starter-pack id is kept.
			if (playerData.StarterPackData.State >= StarterPackState.LastChance && playerData.StarterPackData.LoopCount >= 0)
			{
				itemIdToPurchase = this._itemIds[this._gameDataContext.IterateLoopCount];
			}

			GGLogger.GetLogWriter("Global").Info(string.Format("Attempting to purchase the item with id: {0}", itemIdToPurchase));
			
			OffersGameTracker.SendEvent("button_click");
			StoreFunnelTracker.item = itemIdToPurchase;
			StoreFunnelTracker.Track ("itemClicked");

			// The loading panel stays up until one of the store callbacks closes it.
			this._navigationController.PushView("loading_panel", false);
			// The callbacks go in the order complete-check, failure, then success.
			storeProvider.PurchaseStoreItemWithID(
				itemIdToPurchase, 
				OnItemCompletePurchase, OnItemPurchaseFailure, this.OnPurchaseComplete);
		}

		private bool ConfirmCallback(StoreItemData storeItem)
		{
			return true;
		}

		/// <summary>
		/// Shows the success popup, grants currency and the product's flags, and removes the
		/// matching pack. It then hides the starter-pack button and verifies the receipt. An id
		/// that matches no case skips straight to those last two steps.
		/// </summary>
		private void OnPurchaseComplete(StoreItemData product, string transactionId)
		{
			StoreFunnelTracker.Track ("success");
			this._navigationController.CloseView("loading_panel", false);
			MergeCityNavigationController _MCNC = (MergeCityNavigationController)this._navigationController;
			IPersistencyService persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
			PlayerData data = this._dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
		
			switch (product.id) 
			{
			case "mergegems_starterpack":
				var titleText = "STARTER\nPACK";
				if(data.StarterPackData.State >= StarterPackState.LastChance)
				{
					// The first last-chance loop (LoopCount 0) gets "LAST CHANCE\nPACK". Any later
					// loop gets "Bigger Better Pack".
					var index = data.StarterPackData.LoopCount == 0 
								? 0 
								: 3;
					titleText = _lastChanceLoopTitles[index];
				}
				this._gameDataContext.SetInfoPopup("SUCCESS", titleText, "off");

				OffersGameTracker.SendEvent ("purchase_completed");
				this._navigationController.PushView("info_panel", false);

				GiveCurrency(data);

				this._dataProvider.SetPurchasedStarterpack(true);
				this._gameDataContext.UpdateStarterpackButtonActive();
				this._dataProvider.EnableRemoveAds();

				// The tier is only ever raised to TierThree here, never lowered, and listeners are
				// told the new value.
				if(this._dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType < BetterCrateType.TierThree)
				{
					this._dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType = BetterCrateType.TierThree;
					if (this.OnBetterCratesPurchaseHandler != null)
					{
						this.OnBetterCratesPurchaseHandler(this._dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).BetterCrateType);
					}
				}

				_MCNC.CheckProgressButtonIndicatorState();

					this._dataProvider.EnableRemoveAds();
					persistencyService.SetBool("unlockMoreMysteryNotification", true);

					this._gameDataContext.RemovePack(PackState.Starter);

				break;
			// Beyond the shared rewards, the speedy-gems product sets the city-pack and 4x
			// drop-increase flags and persists player data.
			case "mergegems_speedygems":
				titleText = "STARTER\nPACK";
				if(data.StarterPackData.State >= StarterPackState.LastChance)
				{
					titleText = _lastChanceLoopTitles[1];
				}

				this._gameDataContext.SetInfoPopup("SUCCESS", titleText, "off");

				OffersGameTracker.SendEvent ("purchase_completed");
				this._navigationController.PushView("info_panel", false);
				GiveCurrency(data);

				this._dataProvider.SetPurchasedCityPack(true);
				this._gameDataContext.UpdateStarterpackButtonActive();
				this._dataProvider.EnableRemoveAds();

				this._dataProvider.SetPurchasedDropIncrease4X(true);

				_MCNC.CheckProgressButtonIndicatorState();
				this._dataProvider.PersistPlayerData();


				this._gameDataContext.RemovePack(PackState.City);
				break;
			// Beyond the shared rewards, the explorer product sets the mayor-offer and
			// more-mystery-75 flags and persists player data.
			case "mergegems_explorerpack":
				titleText = "STARTER\nPACK";
				if(data.StarterPackData.State >= StarterPackState.LastChance)
				{
					titleText = _lastChanceLoopTitles[2];
				}
				this._gameDataContext.SetInfoPopup("SUCCESS", titleText, "off");

				OffersGameTracker.SendEvent ("purchase_completed");
				this._navigationController.PushView("info_panel", false);
				GiveCurrency(data);

				this._dataProvider.SetPurchasedMayorOffer(true);
				this._gameDataContext.UpdateStarterpackButtonActive();
				this._dataProvider.EnableRemoveAds();

				this._dataProvider.SetPurchasedMoreMystery75(true);

				_MCNC.CheckProgressButtonIndicatorState();
				this._dataProvider.PersistPlayerData();

				this._gameDataContext.RemovePack(PackState.Mayor);

				break;
			}

			this.UpdateButton();

			// Verification starts only after the rewards have been granted. Its result only logs
			// or marks the tracker payload and does not undo anything.
			this.VerifyPurchase(product, transactionId);
		}

		private void UpdateButton()
		{
			this._gameDataContext.SetValue("ui.starterpack.button.active", false, WorldType.First);
		}

		/// <summary>
		/// Grants a fixed span of each world's gold income: 7200 seconds with remove-ads, otherwise
		/// 5400. Example: 10 gold per second in the first world gives 54000, or 72000 with
		/// remove-ads.
		/// </summary>
		private void GiveCurrency(PlayerData playerData)
		{
			float colTime = this._dataProvider.IsRemoveAds() ? 7200f : 5400f;
			this._dataProvider.AddSoftCurrency((this._gameDataContext.GetCurrentGoldPerSecond(WorldType.First) * colTime), WorldType.First);
			
			// The second and third worlds are paid only once the player has some experience in
			// them. The first world is always paid.
			if(playerData.GetExperience(WorldType.Second) > 0)
			{
				this._dataProvider.AddSoftCurrency((this._gameDataContext.GetCurrentGoldPerSecond(WorldType.Second) * colTime), WorldType.Second);	
			}
			
			if(playerData.GetExperience(WorldType.Third) > 0)
			{
				this._dataProvider.AddSoftCurrency((this._gameDataContext.GetCurrentGoldPerSecond(WorldType.Third) * colTime), WorldType.Third);	
			}
		}

		/// <summary>
		/// Closes the loading panel and replaces it with a failure info popup. No purchase flags
		/// are changed.
		/// </summary>
		private void OnItemPurchaseFailure(StoreError storeError)
		{
			StoreFunnelTracker.Track ("fail");
			OffersGameTracker.SendEvent ("purchase_failed");
			this._navigationController.CloseView("loading_panel", false);
			this._gameDataContext.SetInfoPopup("Purchase Failed!", "Sorry, purchase failed.", "off");

			this._navigationController.PushView("info_panel", false);
		}

		/// <summary>
		/// For the base pack it shows a success popup and persists player data. Any product closes
		/// the offer panel, and the store is always told true.
		/// </summary>
		private bool OnItemCompletePurchase(StoreItemData product)
		{
			if (product.id == this._itemId) 
			{
				this._gameDataContext.SetInfoPopup("SUCCESS", "PURCHASED STARTER PACK", "off");
				this._navigationController.PushView("info_panel", false);

				this._dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
			}

			this._navigationController.CloseView(this._starterPackPanelView.viewId, false);
			return true;
		}

		/// <summary>
		/// Closes the loading panel that OnViewAppear pushed. A failure closes the offer and shows
		/// an error. A success updates the price label only when the store returns an item for the
		/// base id.
		/// </summary>
		private void OnItemFetched(bool success)
		{
			this._navigationController.CloseView("loading_panel", false);
			if (!success) 
			{
				this.OnPanelCancel();
				this._gameDataContext.SetInfoPopup("ERROR", "COULD NOT FETCH\nDATA FROM STORE", "off");
				this._navigationController.PushView("info_panel", false);
			} 
			else 
			{
				UnityEngine.Debug.Log("@@@ Restored items!");
				StoreItemData storeItemData = this.storeProvider.GetStoreItemWithID(this._itemId);
				if (storeItemData != null) {
					this._starterPackPanelView.priceText.text = storeItemData.priceText;
				}
			}
		}

		/// <summary>
		/// Only the base starter-pack id triggers persisting player data. Other restored ids are
		/// just logged.
		/// </summary>
		private void ProcessRestoredItem(string restoredId)
		{
			UnityEngine.Debug.Log("Resting items with id: " + restoredId);
			if (restoredId == this._itemId) 
			{
				UnityEngine.Debug.Log("Processing restored item with id: " + this._itemId);
				this._dataProvider.PersistSingleData<PlayerData>("Data/defaultPlayerData");
			}
		}

		/// <summary>
		/// A false result from the verifier marks the tracker payload as a revenue cheater. A true
		/// result only logs.
		/// </summary>
		private void VerifyPurchase(StoreItemData storeItem, string transactionId)
		{
			GGLogger.GetLogWriter ("Global").Info ("VerifyPurchase");
			verifier.VerifyPurchase (storeItem, transactionId, delegate(bool obj) {
				if(obj)
				{
					GGLogger.GetLogWriter ("Global").Info ("Purchase verified");
				}else
				{
					TrackerPayload.MarkAsRevenueCheater ();
				}
			});
		}

		/// <summary>
		/// UpdatePacks runs first, so packs bought elsewhere are removed before the emptiness check
		/// below.
		/// </summary>
		public void OnViewAppear()
		{
			this.UpdatePacks();

			// With no packs left, nothing is fetched and no loading panel is pushed.
			if(!this._gameDataContext.AvailablePacks.Any())
			{
				return;
			}
			var starterpackData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null).StarterPackData;
			var state = starterpackData.State;
			// The cooldown state is shown and tracked the same way as last chance.
			if(state == StarterPackState.LastChanceCooldown)
				state = StarterPackState.LastChance;

			// SET THE PANEL'S TITLE
			var titleText = state == StarterPackState.LastChance ? "LAST CHANCE PACK" : "STARTER PACK";

			var data = this._dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);
			// This check uses the raw state, so the cooldown and any later states also get loop
			// titles.
			if(starterpackData.State >= StarterPackState.LastChance)
			{
				var loopcount = data.StarterPackData.LoopCount;
				// Example: LoopCount 2 with IterateLoopCount 0 gives "Speedy Gems Pack", the title
				// paired with `_itemIds[0]`.
				titleText = loopcount > 0 
							? _lastChanceLoopTitles[_gameDataContext.IterateLoopCount + 1] 
							: _lastChanceLoopTitles[0];
		 	}

			// The fetch is started before the loading panel is pushed, and OnItemFetched closes
			// that panel.
			this.storeProvider.FetchStoreItem(this.OnItemFetched, this.ProcessRestoredItem);
			this._navigationController.PushView("loading_panel", false);

			var _persistenceService = ServiceLocator.Instance.GetService<IPersistencyService>();
			
			// Each persisted flag makes the "first_pop_up" event fire at most once for its state.
			if(!_persistenceService.GetBool( "firstStarterPackShow", false) && state == StarterPackState.Normal)
			{
				OffersGameTracker.SendEvent ("first_pop_up");
				_persistenceService.SetBool("firstStarterPackShow", true);
			}
			if(!_persistenceService.GetBool( "firstLastChancePackShow", false) && state == StarterPackState.LastChance)
			{
				OffersGameTracker.SendEvent ("first_pop_up");
				_persistenceService.SetBool("firstLastChancePackShow", true);
			}

			// CREATE New PUP
			var hasRemoveAds = _dataProvider.IsRemoveAds(); 

			var description = default(string);
			// The description stays null on the first loop or for any pack other than City and
			// Mayor. The variant depends on whether remove-ads is already owned.
			if(data.StarterPackData.LoopCount > 0)
			{
				switch((PackState)_gameDataContext.IterateLoopCount)
				{
				case PackState.City:
					description = !hasRemoveAds ? "faster" : "faster_remove";
					break;
				case PackState.Mayor:
					description = !hasRemoveAds ? "more_mystery" : "more_mystery_remove";
					break;
				}
			}
			_gameDataContext.UpdateStarterpackPopup(titleText, description);
		} 

		// IF PLAYER BUYS FROM EXISTING SP THEN REMOVE
		private void UpdatePacks()
		{
			// Each purchase flag is checked on its own, so any mix of the three packs can be
			// removed.
			if(this._dataProvider.HasPurchasedCityPack())
			{
				this._gameDataContext.RemovePack(PackState.City);	
			}

			if(this._dataProvider.HasPurchasedMayorOffer())
			{
				this._gameDataContext.RemovePack(PackState.Mayor);	
			}

			if(this._dataProvider.HasPurchasedStarterpack())
			{
				this._gameDataContext.RemovePack(PackState.Starter);	
			}
		}

		public void OnViewDisappear()
		{
		}
	}
}
