/*
 * Boots the game's framework services in two stages. Initialize sets up the context, stores the
 * completion callback, listens for the "ggapp-init-complete" event and starts GGApp with A/B-test
 * callbacks and a delete-data callback. When that event fires, InitGGAppCallback registers the
 * game's own services in the ServiceLocator and then calls SetupDependencies to wire them to each
 * other and to the persistency and analytics services. Only after that wiring is the stored
 * completion callback invoked. The public getters are thin lookups into the ServiceLocator and
 * return whatever is registered at call time.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework;
using BrataRen.Framework.Core;
using BrataRen.Framework.Core.App;
using BrataRen.Framework.Core.EventSystem;
using BrataRen.Framework.Pooling;
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Context;
using BrataRen.Framework.BriraRio.SDK;
using BrataRen.Framework.Notification;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.ABTest;
using BrataRen.Framework.Services.Advertising;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.DataPolicy;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.Services.User;
using UnityEngine;

namespace BrataRen.CityMerge
{
    public static class CityMergeServices
    {
        private static bool isInitialized = false;
        private static Action _onComplete;

        public static void Initialize(Action onComplete)
        {
            // isInitialized becomes true only in InitGGAppCallback, so this check stops repeat
            // setup only after the init-complete event has been handled.
            if(isInitialized)
            {
                return;
            }
            
            ContextInitializer.Initialize();
            
            // Stored before GGApp.Init so it is already set when the init-complete event arrives.
            _onComplete = onComplete;
            string mGameId = "YOUR_GAME_ID";
            // The listener is added before GGApp.Init so the completion event is not missed.
            EventDispatcher.AddEventListener("ggapp-init-complete", InitGGAppCallback, true);
            
            GGApp.Init(new GGAppConfig(mGameId, OnABSuccess, OnABFail, OnABExitTest, OnABTestBootFlowCompleted, DeleteDataFromDevice));
        }

        static void DeleteDataFromDevice()
        {
            // Clears analytics data, the persistency database and PlayerPrefs, then saves
            // PlayerPrefs so the empty state is written to disk.
            GetAnalyticsService().DestroyAnalyticsData();
            GetDB().DeleteAll();
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }

        private static void InitGGAppCallback(string i_eventType, Dictionary<string, object> i_payload)
        {
            // IPersistencyService and IAnalyticsService are not registered here; SetupDependencies
            // reads them from the locator as they already stand.
            ServiceLocator.Instance.LoadServices(new Dictionary<Type, BrataRen.Framework.Services.IService>{
                {typeof(IAdvertising), InitAdProvider()},
                {typeof(DataProvider), GetDataProvider()},
                {typeof(StoreProvider), GetStore()},
                {typeof(PoolProvider), GetPoolProvider()},
                {typeof(INotification), new NotificationProvider()},
                {typeof(StackableService), new StackableService()},
                {typeof(IAdProvider), new AdService()}
            });
            // Runs after LoadServices because it looks up the services that were just registered.
            SetupDependencies();
            
            isInitialized = true;
            
            if(_onComplete != null)
            {
                _onComplete();
            }
        }

        private static void SetupDependencies()
        {
            // Order of wiring: data provider on persistency, store on the data provider, stackable
            // service on persistency, and ads on analytics.
            ServiceLocator.Instance.GetService<DataProvider>().RegisterProvider(ServiceLocator.Instance.GetService<IPersistencyService>());
            ServiceLocator.Instance.GetService<StoreProvider>().RegisterProvider(ServiceLocator.Instance.GetService<DataProvider>());
            ServiceLocator.Instance.GetService<StackableService>().RegisterProvider(ServiceLocator.Instance.GetService<IPersistencyService>());
            
            GetAds().RegisterProvider(ServiceLocator.Instance.GetService<IAnalyticsService>());
        }

        public static IPersistencyService GetDB()
        {
            return ServiceLocator.Instance.GetService<IPersistencyService>();
        }

        public static IAdvertising GetAds()
        {
            return ServiceLocator.Instance.GetService<IAdvertising>();
        }
        
        public static IAdProvider GetAdManager()
        {
            return ServiceLocator.Instance.GetService<IAdProvider>();
        }

        public static StackableService GetStackableService()
        {
            return ServiceLocator.Instance.GetService<StackableService>();
        }

        private static DataProvider GetDataProvider()
        {
            // Returns a new instance on each call; it is called once, in InitGGAppCallback.
            return new DataProvider();
        }

        private static PoolProvider GetPoolProvider()
        {
            // Loads the pooling asset named "PoolingSystem" from a Resources folder.
            return Resources.Load<PoolProvider>("PoolingSystem");
        }
        
        private static IAnalyticsService GetAnalyticsService()
        {
            return ServiceLocator.Instance.GetService<IAnalyticsService>();
        }

        public static IUserService GetUserService()
        {
            return ServiceLocator.Instance.GetService<IUserService>();
        }

        public static IGDPRClientService GetGdprClientService()
        {
            return ServiceLocator.Instance.GetService<IGDPRClientService>();
        }

        private static void GdprCallback()
        {
            GetAnalyticsService().DestroyAnalyticsData();
            GetDB().DeleteAll();
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();
        }

        private static IAdvertising InitAdProvider()
        {
            // Configured with "BANNER" as the banner placement, "INTERSTITIAL" as the single
            // interstitial placement, and test mode taken from MoPubAdConfig.TestMode.
            return new MoPubAdapter(MoPubAdConfig.IDs, "BANNER", true,
                                    new[] { "INTERSTITIAL" },
                                    null, MoPubAdConfig.TestMode, null, true);
        }
        
        /// <summary>
        /// The A/B-test callbacks passed to GGAppConfig take no action.
        /// </summary>
        public static void OnABSuccess(ABTestInstanceData iTestInstanceData){}
        private static void OnABTestBootFlowCompleted(){}
        private static void OnABExitTest(string i_testkey, string i_extrapayload){}
        public static void OnABFail(int iErrorCode, String iErrorMessage){}

        private static StoreProvider GetStore()
        {
            // Always returns the Android store adapter, whatever the platform.
            return new AndroidStoreAdapter();
        }
    }
}
