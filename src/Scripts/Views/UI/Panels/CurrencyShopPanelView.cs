/*
 * Forwards buy clicks from the currency shop's generated item list to a single handler set by a
 * controller. Whenever the child ListComponentBinding reports that its items were created, the
 * view collects every ShopItemController under shopItemRoot and rewires their buy events to
 * OnItemBuyButtonClicked.
 */
using System.Collections.Generic;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
    public class CurrencyShopPanelView : UIView
    {
        public Button closeButton;
        public GameObject shopItemRoot;

        private List<ShopItemController> shopItems;
        private ListComponentBinding currencyShopListBinding;
        private UnityAction<ShopItemController> onStoreitemClicked;

        protected override void Awake()
        {
            base.Awake();
            currencyShopListBinding = GetComponentInChildren<ListComponentBinding>(true);
            currencyShopListBinding.OnListItemsCreatedEvent += () =>
            {
                shopItems = new List<ShopItemController>(shopItemRoot.GetComponentsInChildren<ShopItemController>());
                // Detaching before attaching keeps an item that survives a rebuild from being
                // subscribed twice.
                DetachEventHandlers();
                AttachEventHandlers();
            };
        }

        private void DetachEventHandlers()
        {
            foreach (var shopItem in shopItems)
            {
                shopItem.OnClickedBuyEvent -= OnItemBuyButtonClicked;
            }
        }

        private void AttachEventHandlers()
        {
            foreach (var shopItem in shopItems)
            {
                shopItem.OnClickedBuyEvent += OnItemBuyButtonClicked;
            }
        }

        private void OnItemBuyButtonClicked(ShopItemController itemController)
        {
            // Clicks that arrive before BindOnItemClickedHandler is called are dropped, and
            // calling it again replaces the earlier handler.
            if (onStoreitemClicked != null)
            {
                onStoreitemClicked.Invoke(itemController);
            }
        }

        public void BindOnItemClickedHandler(UnityAction<ShopItemController> onClick)
        {
            onStoreitemClicked = onClick;
        }

        public void BindCloseButtonHandler(UnityAction onClick)
        {
            // AddListener adds to the button's listeners, so each call adds another listener
            // rather than replacing one.
            closeButton.onClick.AddListener(onClick);
        }
    }
}
