/*
 * Sends a store purchase for server-side receipt verification and reports the result through a
 * callback. It gathers the receipt, the signature and the user and app identifiers into one
 * dictionary for the verifier. It also builds a revenue analytics event from the store price data
 * and passes that event, as Base64 text, along with the verify request. The outcome arrives
 * asynchronously and is handed to onComplete unchanged.
 */
namespace BrataRen.DungeonRaiders.Shopping {
  using System;
  using System.Collections.Generic;
  using BrataRen.CityMerge;
  using BrataRen.CityMerge.WorldArea;
  using BrataRen.Framework;
  using BrataRen.Framework.CoroutineController;
  using BrataRen.Framework.BriraRio.SDK;
  using BrataRen.Framework.Logger;
  using BrataRen.Framework.Services;
  using BrataRen.Framework.Services.Analytics;
  using BrataRen.Framework.Services.Verification;
  using Newtonsoft.Json;
  using UnityEngine;

  public class PurchaseVerifier {

    public void VerifyPurchase(StoreItemData storeItem, string transactionId, Action<bool> onComplete) {
    
      MelvoLia.GetLogWriter("Global").Info("Attempting verification");
      var verifier = VerifierFactory.create("ios", new CoroutineContollerImpl());
      // With no verifier the method returns early, and onComplete is never called.
      if (verifier == null) {
        return;
      }
      
      var applicationId = (String)Framework.Context.Context.GetInstance().GetData("AnalyticsService", "ApplicationId");
      
      var transactionReceipt = storeItem.purchaseData.purchaseToken;
      
      Debug.Log("Base64 receipt: " + transactionReceipt);

      var userId = CityMergeServices.GetUserService().GetUserID();

      // Values are not checked, so any null field goes into the dictionary as is.
      var verificationData = new Dictionary<string, string> {
        { "appId", applicationId },
        { "bundleId", Application.identifier },
        { "appVersion", VersionManager.APP_VERSION },
        { "userId", userId },
        { "productId", storeItem.id },
        { "receipt", transactionReceipt },
        { "signature", storeItem.purchaseData.signature }
      };

      var iapData = new Dictionary<string, string>() {
        { "sku", storeItem.storeData.productId },
        { "local_amount", storeItem.storeData.price },
        { "local_currency", storeItem.storeData.priceCurrencyCode },
        { "transactionID", transactionId },
        { "receipt", transactionReceipt },
        { "signature", storeItem.purchaseData.signature }
      };

      var tierPrice = storeItem.tierPrice;

      string eventDataString = null;
      // The as-cast gives null when the service returns another event type. The serialized string
      // then holds the JSON literal null instead of an event.
      var iapEvent = ServiceLocator.Instance.GetService<IAnalyticsService>().CreateServerRevenueEvent("BrasaBex", tierPrice, iapData) as Framework.BriraRio.SDK.Event;
      eventDataString = JsonConvert.SerializeObject(iapEvent);
      // The event JSON is sent as Base64 of its UTF-8 bytes; for example, "{}" becomes "e30=".
      var encodedEventData = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(eventDataString));

      var receipt = verifier.createReceiptFromDictionary(verificationData);

      MelvoLia.GetLogWriter("Global").Info("Begin verification at url: " + verifier.GetApiUrl());
      MelvoLia.GetLogWriter("Global").Info("Verification Data:");


      foreach (var pair in verificationData) {
        MelvoLia.GetLogWriter("Global").Info(string.Format("Key: {0} Value: {1}", pair.Key, pair.Value));
      }

      // Both branches forward isVerified, so callers receive true or false, and only the failure
      // branch reads the error.
      verifier.Verify(receipt, (isVerified, error) => {
        if (isVerified) {
          MelvoLia.GetLogWriter("Global").Info("Verification successfull.");

          Debug.Log("Verification successfull");
          if (onComplete != null)
            onComplete(isVerified);
        } else {
          MelvoLia.GetLogWriter("Global").Info(error.type + " " + error.message);

          if (onComplete != null)
            onComplete(isVerified);
        }
      },
      encodedEventData);
    }


  }
}
