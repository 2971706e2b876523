using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
using BrataRen.DungeonRaiders.Shopping;
using BrataRen.Framework.Core.App;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Advertising;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Store;
using UnityEngine;
using Xunit;

namespace CityMerge.Tests.Store
{
    static class Boot
    {
        /// A fresh engine and save folder, then the game's own service start (CityMergeServices.Initialize).
        public static void Services()
        {
            EngineLoop.Reset();
            Application.persistentDataPath = Directory.CreateTempSubdirectory("citymerge-store-").FullName;
            AndroidStoreAdapter.AnswerPaidForTests(false);
            typeof(GGApp).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(CityMergeServices).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            bool done = false;
            CityMergeServices.Initialize(() => done = true);
            Assert.True(done);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) EngineLoop.Step(0.02f);
        }
    }

    public class StoreTests
    {
        const string RemoveAds = "mergegems_removeads";

        /// Buys remove-ads the way RemoveAdsPanelController does: delivery enables remove-ads and finishes the purchase.
        static void BuyRemoveAds(List<StoreError> failures, List<string> transactions)
        {
            DataProvider data = ServiceLocator.Instance.GetService<DataProvider>();
            ServiceLocator.Instance.GetService<StoreProvider>().PurchaseStoreItemWithID(RemoveAds,
                item => { data.EnableRemoveAds(); return true; }, failures.Add, (item, id) => transactions.Add(id));
            Boot.Frames(3);
        }

        [Fact]
        public void UnpaidBillingFailsThePurchaseAndTheRestoreAndChangesNothing()
        {
            Boot.Services();
            try {
                List<StoreError> failures = new List<StoreError>();
                List<string> transactions = new List<string>();
                BuyRemoveAds(failures, transactions);

                Assert.Equal(StoreErrorType.NotPaid, Assert.Single(failures).type);
                Assert.Empty(transactions);
                Assert.False(ServiceLocator.Instance.GetService<DataProvider>().IsRemoveAds());

                bool? restored = null;
                StoreItemData[] items = null;
                ServiceLocator.Instance.GetService<StoreProvider>().RestorePurchases((ok, owned) => { restored = ok; items = owned; });
                Boot.Frames(3);
                Assert.False(restored);
                Assert.Null(items);
            } finally {
                AndroidStoreAdapter.AnswerPaidForTests(false);
            }
        }

        [Fact]
        public void ARewardedVideoFromMoPubRewardsTheAdServiceCaller()
        {
            Boot.Services();
            try {
                Assert.IsType<MoPubAdapter>(CityMergeServices.GetAds());
                int rewards = 0;
                CityMergeServices.GetAdManager().ShowRewardedVideo(() => rewards++);
                Assert.Equal(1, rewards);
            } finally {
                AndroidStoreAdapter.AnswerPaidForTests(false);
            }
        }

        [Fact]
        public void AdServiceShowsInterstitialsAfterTheShopTutorialButNotWithRemoveAds()
        {
            Boot.Services();
            try {
                IPersistencyService persistency = ServiceLocator.Instance.GetService<IPersistencyService>();
                int shown = 0;
                CityMergeServices.GetAds().AddListener(AdEvent.INTERSTITIAL_SHOWN, (e, d) => shown++);
                persistency.SetBool("Shop", true, false);
                CityMergeServices.GetAdManager().ShowInterstitial();
                Assert.Equal(1, shown);

                ServiceLocator.Instance.GetService<DataProvider>().EnableRemoveAds();
                Assert.False(CityMergeServices.GetAdManager().CanShowInterstitial());
                CityMergeServices.GetAdManager().ShowInterstitial();
                Assert.Equal(1, shown);
            } finally {
                AndroidStoreAdapter.AnswerPaidForTests(false);
            }
        }
    }
}
