/*
 * Boots the app once. Init checks the config and records app id, version, build number, platform
 * and environment in static properties. It writes them, with the config's A/B callbacks, into the
 * core app context and then loads services in two rounds. The persistence and user services come
 * first, so the user id is in the context before the analytics, GDPR and A/B test services are
 * built. A second Init only logs a warning.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.Context;
using BrataRen.Framework.Core.EventSystem;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.ABTest;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.DataPolicy;
using BrataRen.Framework.Services.User;
using UnityEngine;

namespace BrataRen.Framework.Core.App
{
    /// <summary>
    /// The app's boot: describes the app in the "ctx/coreapp" context, starts the core services (persistence and user
    /// first, then analytics, GDPR and A/B test) and then dispatches "ggapp-init-complete".
    /// </summary>
    public static class GGApp
    {
        private static readonly LogWriter logger = GGLogger.GetLogWriter(typeof(GGApp));

        /// <summary>
        /// Set only after the config check passes, so an Init that throws leaves it false and may
        /// be called again.
        /// </summary>
        private static bool initialized;

        public static string AppID { get; private set; }

        public static string AppVersion { get; private set; }

        public static int AppBuildNumber { get; private set; }

        public static string PlatformStr { get; private set; }

        public static GGEnvironment Environment { get; private set; }

        public static void Init(GGAppConfig i_config)
        {
            if (initialized) {
                logger.Warning("GGApp is already initialised.");
                return;
            }
            // A null config or empty app id throws the InvalidOperationException built by
            // GGExceptionHelper.
            if (i_config == null || string.IsNullOrEmpty(i_config.AppID)) {
                throw GGExceptionHelper.CreateException(GGExceptionHelper.ErrorCode.ILLEGAL_STATE, typeof(GGApp), new string[] { "GGAppConfig with an app id" });
            }
            initialized = true;

            AppID = i_config.AppID;
            AppVersion = AppSettings.version;
            int buildNumber;
            // AppSettings.buildNumber is "1", which parses to 1; text that is not an integer gives
            // 0.
            AppBuildNumber = int.TryParse(AppSettings.buildNumber, out buildNumber) ? buildNumber : 0;
            GGPlatform platform = detectPlatform();
            // Lower-cased enum name, e.g. GGPlatform.IOS becomes "ios" and UNITY_EDITOR becomes
            // "unity_editor".
            PlatformStr = platform.ToString().ToLowerInvariant();
            // Read before fillCoreAppContext writes the key back, so a value put there earlier
            // survives; a missing or non-GGEnvironment value falls back to PRODUCTION.
            object environment = Context.Context.GetInstance().GetData(CoreAppConsts.Context.NAME, CoreAppConsts.Context.KEY__ENVIRONMENT);
            Environment = environment is GGEnvironment ? (GGEnvironment)environment : GGEnvironment.PRODUCTION;

            // Must come after the properties above are set, since it copies AppID, Environment,
            // PlatformStr, AppVersion and AppBuildNumber into the context.
            fillCoreAppContext(i_config, platform);

            logger.Info(string.Format("Init [AppID:{0} | Version:{1}({2}) | Platform:{3} | Environment:{4} | SDK:{5}]", AppID, AppVersion, AppBuildNumber, PlatformStr, Environment, CoreAppConsts.SDK_VERSION));

            // First round, loaded on its own so the next step can ask IUserService for the id.
            Dictionary<Type, IService> userServices = new Dictionary<Type, IService>();
            userServices.Add(typeof(IPersistencyService), new PlayerPrefsPersistencyService());
            userServices.Add(typeof(IUserService), new UserService());
            ServiceLocator.Instance.LoadServices(userServices);

            ContextBuilder.Create()
                .BeginContext(CoreAppConsts.Context.NAME)
                .PutData(CoreAppConsts.Context.KEY__USER_ID, ServiceLocator.Instance.GetService<IUserService>().GetUserID(), true)
                .EndContext();

            // Second round, built after the user id is in the context; the A/B test and
            // data-deletion callbacks come straight from the config.
            Dictionary<Type, IService> coreServices = new Dictionary<Type, IService>();
            coreServices.Add(typeof(IAnalyticsService), new AnalyticsService());
            coreServices.Add(typeof(IGDPRClientService), new GDPRClientService(i_config.OnDeleteDataFromDevice));
            coreServices.Add(typeof(IABTestService), new ABTestService(i_config.OnABRegisterSuccess, i_config.OnABRegisterError, i_config.OnABExitTest, i_config.OnABTestBootFlowCompleted));
            ServiceLocator.Instance.LoadServices(coreServices);

            // Dispatched last, with no payload, after both service rounds are loaded.
            EventDispatcher.DispatchEvent(CoreAppConsts.GGEvent.GGAPP_INIT_COMPLETE, null);
        }

        private static GGPlatform detectPlatform()
        {
            // The editor check comes first, so running in the editor gives UNITY_EDITOR before the
            // platform is looked at; players other than iOS and Android give UNKNOWN.
            if (Application.isEditor) {
                return GGPlatform.UNITY_EDITOR;
            }
            switch (Application.platform) {
                case RuntimePlatform.IPhonePlayer:
                    return GGPlatform.IOS;
                case RuntimePlatform.Android:
                    return GGPlatform.ANDROID;
                default:
                    return GGPlatform.UNKNOWN;
            }
        }

        private static void fillCoreAppContext(GGAppConfig i_config, GGPlatform i_platform)
        {
            // The run mode follows Debug.isDebugBuild: DEBUG in a development build, PRODUCTION
            // otherwise.
            ContextBuilder.Create()
                .BeginContext(CoreAppConsts.Context.NAME)
                .PutData(CoreAppConsts.Context.KEY__GG_APP_ID, AppID, true)
                .PutData(CoreAppConsts.Context.KEY__ENVIRONMENT, Environment, true)
                .PutData(CoreAppConsts.Context.KEY__ENVIRONMENT_STR, Environment.ToString(), true)
                .PutData(CoreAppConsts.Context.KEY__PLATFORM, i_platform, true)
                .PutData(CoreAppConsts.Context.KEY__PLATFORM_STR, PlatformStr, true)
                .PutData(CoreAppConsts.Context.KEY__BUNDLE_ID, Application.identifier, true)
                .PutData(CoreAppConsts.Context.KEY__BUNDLE_VERSION, AppVersion, true)
                .PutData(CoreAppConsts.Context.KEY__BUNDLE_BUILD_NUMBER, AppBuildNumber, true)
                .PutData(CoreAppConsts.Context.KEY__APP_RUN_MODE, Debug.isDebugBuild ? GGMode.DEBUG : GGMode.PRODUCTION, false)
                .PutData(CoreAppConsts.Context.KEY__AB_SUCCESS_CALLBACK, i_config.OnABRegisterSuccess, true)
                .PutData(CoreAppConsts.Context.KEY__AB_FAIL_CALLBACK, i_config.OnABRegisterError, true)
                .EndContext();
        }
    }
}
