using System;
using System.Collections.Generic;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using UnityEngine;

namespace BrataRen.Framework.Services.Store
{
    /// The in-app store: the real-money items of the store data (DataProvider.STORE_ITEM_PATH), priced, bought,
    /// finished and restored through the platform billing that a subclass wraps.
    public abstract class StoreProvider : IService, IHasOPDependency<DataProvider> {
        private const string TAG = "[StoreProvider] ";

        private DataProvider dataProvider;
        private bool purchaseInProgress;

        public virtual void Awake() {
        }

        public virtual void Start() {
        }

        public virtual void Destroy() {
            purchaseInProgress = false;
        }

        public void RegisterProvider(DataProvider provider) {
            dataProvider = provider;
        }

        public StoreItemData GetStoreItemWithID(string id) {
            foreach (StoreItemData item in GetStoreItems()) {
                if (item.id == id) {
                    return item;
                }
            }
            return null;
        }

        /// Prices the store's products, then hands every product the player owns to onRestoredId before onFetched(true).
        public void FetchStoreItem(Action<bool> onFetched, Action<string> onRestoredId) {
            List<StoreItemData> products = GetProducts();
            if (products.Count == 0) {
                Debug.LogWarning(TAG + "No store items to fetch");
                Invoke(onFetched, false);
                return;
            }

            QueryProducts(products, () => {
                QueryPurchases(ownedIds => {
                    foreach (string id in ownedIds) {
                        StoreItemData item = GetStoreItemWithID(id);
                        if (item == null) {
                            continue;
                        }
                        if (onRestoredId != null) {
                            onRestoredId(id);
                        }
                        if (IsConsumable(item)) {
                            ConsumeProduct(item);
                        }
                    }
                    Invoke(onFetched, true);
                }, error => {
                    Debug.Log(TAG + "Owned products not fetched: " + error);
                    Invoke(onFetched, true);
                });
            }, error => {
                Debug.Log(TAG + "Store items not fetched: " + error);
                Invoke(onFetched, false);
            });
        }

        /// Buys a product. When the store has charged the player, onItemComplete delivers the item; if it returns true the
        /// purchase is finished (a consumable is used up) and onPurchaseComplete gets the transaction id. Otherwise onFail.
        public void PurchaseStoreItemWithID(string id, Func<StoreItemData, bool> onItemComplete, Action<StoreError> onFail,
            Action<StoreItemData, string> onPurchaseComplete) {
            StoreItemData item = GetStoreItemWithID(id);
            if (item == null || !IsProduct(item)) {
                Fail(onFail, new StoreError(StoreErrorType.ItemNotFound, "No store product with id " + id));
                return;
            }
            if (purchaseInProgress) {
                Fail(onFail, new StoreError(StoreErrorType.PurchaseInProgress, "Another purchase is in progress"));
                return;
            }

            purchaseInProgress = true;
            BuyProduct(item, transactionId => {
                purchaseInProgress = false;
                if (onItemComplete != null && !onItemComplete(item)) {
                    Debug.Log(TAG + "Purchase of " + id + " not delivered; left unfinished");
                    return;
                }
                if (IsConsumable(item)) {
                    ConsumeProduct(item);
                }
                if (onPurchaseComplete != null) {
                    onPurchaseComplete(item, transactionId);
                }
            }, error => {
                purchaseInProgress = false;
                Fail(onFail, error);
            });
        }

        /// Hands the permanent products the player owns to onComplete(true, items), or onComplete(false, null).
        public void RestorePurchases(Action<bool, StoreItemData[]> onComplete) {
            QueryPurchases(ownedIds => {
                List<StoreItemData> restored = new List<StoreItemData>();
                foreach (string id in ownedIds) {
                    StoreItemData item = GetStoreItemWithID(id);
                    if (item != null && !IsConsumable(item)) {
                        restored.Add(item);
                    }
                }
                if (onComplete != null) {
                    onComplete(true, restored.ToArray());
                }
            }, error => {
                Debug.Log(TAG + "Restore failed: " + error);
                if (onComplete != null) {
                    onComplete(false, null);
                }
            });
        }

        /// Asks the platform store for the products' prices and fills them into the items.
        protected abstract void QueryProducts(List<StoreItemData> products, Action onSuccess, Action<StoreError> onFail);

        /// Asks the platform store for the ids of the products the player owns.
        protected abstract void QueryPurchases(Action<List<string>> onSuccess, Action<StoreError> onFail);

        /// Charges the player for a product; onSuccess gets the transaction id.
        protected abstract void BuyProduct(StoreItemData item, Action<string> onSuccess, Action<StoreError> onFail);

        /// Uses up a delivered consumable so that it can be bought again.
        protected abstract void ConsumeProduct(StoreItemData item);

        protected static bool IsProduct(StoreItemData item) {
            return item.isIAP || item.priceCurrency == PriceCurrency.RealMoney;
        }

        /// Currency packs are used up; boosters, crates, offer packs and remove-ads stay owned and are restored.
        protected static bool IsConsumable(StoreItemData item) {
            switch (item.type) {
                case StoreItemType.CoinPack:
                case StoreItemType.GemPack:
                case StoreItemType.TokenPack:
                    return true;
                default:
                    return false;
            }
        }

        private List<StoreItemData> GetStoreItems() {
            StoreData storeData = dataProvider == null ? null : dataProvider.GetSingleData<StoreData>(DataProvider.STORE_ITEM_PATH);
            return storeData == null || storeData.root == null ? new List<StoreItemData>() : storeData.root;
        }

        private List<StoreItemData> GetProducts() {
            return GetStoreItems().FindAll(IsProduct);
        }

        private static void Invoke(Action<bool> callback, bool success) {
            if (callback != null) {
                callback(success);
            }
        }

        private static void Fail(Action<StoreError> onFail, StoreError error) {
            Debug.Log(TAG + error);
            if (onFail != null) {
                onFail(error);
            }
        }
    }
}
