// Stand-in for Google Play billing (Prime31 GoogleIAB): prices from the store data; every purchase and restore refused as unpaid.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using BrataRen.CityMerge;
using BrataRen.Framework.CoroutineController;
using Prime31;

namespace BrataRen.Framework.Services.Store
{
    /// Answers on a later frame, as the device's billing does. Nothing is ever paid unless a test calls AnswerPaidForTests.
    public class AndroidStoreAdapter : StoreProvider {
        private static bool answersPaid;

        private readonly List<GooglePurchase> ownedPurchases = new List<GooglePurchase>();
        private ICoroutineController coroutines;

        /// For tests only: makes this billing answer paid (true) or unpaid (false).
        public static void AnswerPaidForTests(bool paid) {
            answersPaid = paid;
        }

        protected override void QueryProducts(List<StoreItemData> products, Action onSuccess, Action<StoreError> onFail) {
            Later(() => {
                foreach (StoreItemData item in products) {
                    // Prices here are built from the store data by SkuInfo; real Google Play
                    // billing returns the price listed in the Play store.
                    item.PopulateFromStore(SkuInfo(item));
                }
                onSuccess();
            });
        }

        protected override void QueryPurchases(Action<List<string>> onSuccess, Action<StoreError> onFail) {
            Later(() => {
                if (!answersPaid) {
                    onFail(new StoreError(StoreErrorType.NotPaid, "Restore refused: no paid purchases on this account"));
                    return;
                }
                onSuccess(ownedPurchases.ConvertAll(purchase => purchase.productId));
            });
        }

        protected override void BuyProduct(StoreItemData item, Action<string> onSuccess, Action<StoreError> onFail) {
            Later(() => {
                if (!answersPaid) {
                    onFail(new StoreError(StoreErrorType.NotPaid, "Purchase of " + item.id + " refused: not paid"));
                    return;
                }
                if (ownedPurchases.Exists(owned => owned.productId == item.id)) {
                    onFail(new StoreError(StoreErrorType.AlreadyOwned, item.id + " is already owned"));
                    return;
                }
                GooglePurchase purchase = new GooglePurchase();
                purchase.productId = item.id;
                purchase.orderId = "GPA." + Guid.NewGuid().ToString("N");
                purchase.purchaseToken = Guid.NewGuid().ToString("N");
                // The signature is left empty here, whereas Google Play signs each purchase it
                // returns.
                purchase.signature = string.Empty;
                if (item.storeData == null) {
                    item.PopulateFromStore(SkuInfo(item));
                }
                ownedPurchases.Add(purchase);
                item.purchaseData = purchase;
                onSuccess(purchase.orderId);
            });
        }

        protected override void ConsumeProduct(StoreItemData item) {
            ownedPurchases.RemoveAll(owned => owned.productId == item.id);
        }

        private static GoogleSkuInfo SkuInfo(StoreItemData item) {
            GoogleSkuInfo sku = new GoogleSkuInfo();
            sku.productId = item.id;
            sku.priceCurrencyCode = string.IsNullOrEmpty(item.currencyCode) ? "USD" : item.currencyCode;
            if (!string.IsNullOrEmpty(item.priceText)) {
                sku.price = item.priceText;
            } else if (sku.priceCurrencyCode == "USD") {
                sku.price = "$" + item.price.ToString("0.00", CultureInfo.InvariantCulture);
            } else {
                sku.price = item.price.ToString("0.00", CultureInfo.InvariantCulture) + " " + sku.priceCurrencyCode;
            }
            return sku;
        }

        private void Later(Action answer) {
            if (coroutines == null) {
                coroutines = new CoroutineContollerImpl();
            }
            coroutines.Start(AnswerNextFrame(answer));
        }

        private static IEnumerator AnswerNextFrame(Action answer) {
            yield return null;
            answer();
        }
    }
}
