/*
 * Sends a "restart" analytics event whose only parameter is the fixed pair restart=restart; the
 * analytics service and the data provider are fetched on first use.
 */
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;

namespace BrataRen.CityMerge.Trackers
{
    public static class RestartGameTracker
    {
        private static IAnalyticsService analytics;
        private static DataProvider _dataProvider;

        public static void Init()
        {
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        public static void SendEvent()
        {
            if (analytics == null)
            {
                Init();
            }
            var events = "restart";
            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            // The parameter carries no data of its own; the event name alone marks the restart.
            parameters.Add("restart", "restart");
            analytics.TrackEvent(events, parameters);

        }
    }
}
