/*
 * Checks the ad manager's interstitial gate using the game's own service start. Boot.Services
 * resets the engine, points the save path at a new temporary folder and clears the static init
 * flags, so each test boots the services anew. StoreTests then sets the Shop flag, counts
 * INTERSTITIAL_SHOWN events and turns on remove-ads.
 */
using System.IO;
using System.Reflection;
using BrataRen.CityMerge;
using BrataRen.CityMerge.Data;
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
            // Both init flags are private statics that survive between tests in one process;
            // clearing them by reflection lets Initialize run its full start again.
            typeof(GGApp).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(CityMergeServices).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            bool done = false;
            CityMergeServices.Initialize(() => done = true);
            // The completion callback must have run before Initialize returns.
            Assert.True(done);
        }
    }

    public class StoreTests
    {
        [Fact]
        public void AdServiceShowsInterstitialsAfterTheShopTutorialButNotWithRemoveAds()
        {
            Boot.Services();
            try {
                IPersistencyService persistency = ServiceLocator.Instance.GetService<IPersistencyService>();
                int shown = 0;
                CityMergeServices.GetAds().AddListener(AdEvent.INTERSTITIAL_SHOWN, (e, d) => shown++);
                // With the Shop tutorial flag set, one ShowInterstitial must fire exactly one
                // shown event.
                persistency.SetBool("Shop", true, false);
                CityMergeServices.GetAdManager().ShowInterstitial();
                Assert.Equal(1, shown);

                // After remove-ads, CanShowInterstitial is false and a further ShowInterstitial
                // leaves the count at 1.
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
