/*
 * Shop panel view. When the bound list creates its items, it collects every ShopItemController
 * under the item root, rewires their buy and reward events, refreshes building images, and raises
 * ShopItemsLoaded. Item clicks are forwarded to one stored handler per kind, and binding again
 * replaces that handler. Tab, close and mystery-box handlers are added to Unity events instead and
 * build up with each bind.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using BrataRen.Framework.UI;
using BrataRen.Framework.DataBinding.UnityComponents;

namespace BrataRen.CityMerge.UI.Views
{
	public class ShopPanelView : UIView
	{
		public Toggle defaultTab;
		public Toggle residentialTabButton;
		public Toggle servicesTabButton;
		public Toggle commercialTabButton;
		public Button closeButton;

		public Button mysteryBoxButton;
		public Button mysteryBoxCountDownButton;

		public GameObject shopItemRoot;
		public RectTransform scrollViewContent;

		public List<ShopItemController> shopItems;

		private UnityAction<ShopItemController> onShopitemClicked;
		private UnityAction<ShopItemController> onItemRewardButtonClicked;

		public ListComponentBinding shopListComponentBinding;
		public GameDataContext GameDataContext;

		public event ShopItemsLoaded ShopItemsLoaded;

		protected override void Awake()
		{
			base.Awake();
			// This runs each time the list creates its items, and the list is rebuilt from the
			// children every time.
			this.shopListComponentBinding.OnListItemsCreatedEvent += delegate
			{
				shopItems = new List<ShopItemController>(shopItemRoot.
					    GetComponentsInChildren<ShopItemController>());

				// Detaching first stops an item that survives a rebuild from being subscribed
				// twice.
				this.DetachEventHandlers();
				this.AttachEventHandlers();

				this.UpdateShopBuildings();

				this.OnShopItemsLoaded(this.shopItems);
			};
		}

		/// <summary>
		/// Only residential buildings are matched. An item's id is read from its context path plus
		/// ".id". The first building with that id in the active world sets the item's image from
		/// its level. Items with no match keep their image.
		/// </summary>
		public void UpdateShopBuildings()
		{
			WorldArea.WorldType activeWorld = WorldArea.World.ActiveWorld;
			List<BuildingVO> residentialBuildings = this.GameDataContext.GetPurchasableBuildings(BuildingType.Residential, 
				WorldArea.World.ActiveWorld);
			foreach (ShopItemController itemController in shopItems)
			{
				string id = this.GameDataContext.GetValue<string>(itemController.ContextPath + ".id");
				foreach (BuildingVO vo in residentialBuildings)
				{
					if (vo.id == id && vo.worldType == activeWorld)
					{
						itemController.UpdateBuildingImage(vo.level, vo.worldType);
						break;
					}
				}
			}
		}

		private void DetachEventHandlers()
		{
			foreach (ShopItemController shopItem in this.shopItems)
			{
				shopItem.OnClickedBuyEvent -= this.OnItemBuyButtonClicked;
				shopItem.OnClickedRewardEvent -= this.OnItemRewardButtonClicked;
			}
		}

		private void AttachEventHandlers()
		{
			foreach (ShopItemController shopItem in this.shopItems)
			{
				shopItem.OnClickedBuyEvent += this.OnItemBuyButtonClicked;
				shopItem.OnClickedRewardEvent += this.OnItemRewardButtonClicked;
			}
		}

		/// <summary>
		/// Nothing happens until BindOnItemClickedHandler has been called.
		/// </summary>
		private void OnItemBuyButtonClicked(ShopItemController itemController)
		{
			if (this.onShopitemClicked != null)
			{
				this.onShopitemClicked(itemController);
			}
		}

		private void OnItemRewardButtonClicked(ShopItemController itemController)
		{
			if (this.onItemRewardButtonClicked != null)
			{
				this.onItemRewardButtonClicked(itemController);
			}
		}

		public void BindOnMysteryBoxClickedHandler(UnityAction onClick)
		{
			this.mysteryBoxButton.onClick.AddListener(onClick);
		}

		public void BindOnItemClickedHandler(UnityAction<ShopItemController> onClick)
		{
			this.onShopitemClicked = onClick;
		}

		public void BindOnItemRewardedClickedHandler(UnityAction<ShopItemController> onClick)
		{
			this.onItemRewardButtonClicked = onClick;
		}

		public void BindResidentialButtonHandler(UnityAction<bool> onClick)
		{
			this.residentialTabButton.onValueChanged.AddListener(onClick);
		}

		public void BindCommercialButtonHandler(UnityAction<bool> onClick)
		{
			this.commercialTabButton.onValueChanged.AddListener(onClick);
		}

		public void BindServicesButtonHandler(UnityAction<bool> onClick)
		{
			this.servicesTabButton.onValueChanged.AddListener(onClick);
		}

		public void BindCloseButtonHandler(UnityAction onClick)
		{
			this.closeButton.onClick.AddListener(onClick);
		}

		protected virtual void OnShopItemsLoaded(List<ShopItemController> shopitems)
		{
			// The handler is copied to a local first, so an unsubscribe between the check and the
			// call does not null it.
			ShopItemsLoaded handler = ShopItemsLoaded;
			if (handler != null)
			{
				handler(shopitems);
			}
		}
	}
}
