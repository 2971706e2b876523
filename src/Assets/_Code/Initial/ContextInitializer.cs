/*
 * Sets up service configuration through two ContextBuilder chains. The first chain builds an
 * analytics context holding a buffer type, an application id, Adjust tokens and an empty custom
 * event token map, followed by an empty notification context. The second chain builds a GDPR
 * client context holding a hash code and a rollback time scale value of 1.0.
 */
using BrataRen.CityMerge;
using BrataRen.Framework.Context;
using BrataRen.Framework.BriraRio.SDK;
using BrataRen.Framework.Notification;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.DataPolicy;

namespace BrataRen.CityMerge
{
    public static class ContextInitializer
    {
        public static void Initialize()
        {
            ContextBuilder.Create()
                .BeginContext("AnalyticsService")
                .PutData("BufferType", BufferType.ASYNC, false)
                .PutData("ApplicationId", "YOUR_GAME_ID", false)
                .PutData("AdjustAppToken", "YOUR_ADJUST_APP_TOKEN", false)
                .PutData("AdjustAttributionEventToken", "...", false)
                .PutData("AdjustRevenueEventToken", "...", false)
                .PutData("AdjustCustomEventTokenMap",
                    new System.Collections.Generic.Dictionary<string, string>(), false)
                .EndContext()
                .BeginContext(NotificationServiceConstants.CONTEXT_NAME)
                .EndContext();

            // A second chain starts from a new ContextBuilder.Create() call, and each BeginContext
            // is closed by its EndContext.
            ContextBuilder.Create()
                .BeginContext("GDPRClientService")
                .PutData("HashSecretCode", "YOUR_HASH_SECRET_CODE", false)
                .PutData("RollbackTimeScaleValue", 1.0f, false)
                .EndContext();
        }
    }
}
