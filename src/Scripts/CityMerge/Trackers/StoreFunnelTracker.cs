/*
 * Sends "store_funnel" analytics events. Callers set the static item and screen before calling
 * Track, and those values carry over to later calls until they are overwritten. Init must run
 * before Track, which uses the stored analytics service.
 */
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using System.Collections.Generic;

namespace BrataRen.CityMerge.Trackers
{
    public static class StoreFunnelTracker
    {
        private static DataProvider dataProvider;
        private static IAnalyticsService analytics;

        public static string item;
        public static string screen;

        public static void Init()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
        }

        public static void Track(string type)
        {
            var events = "store_funnel";
            var parameters = new Dictionary<string, string>();
            parameters.Add("type", type);
            // An exact, case-sensitive match on "storeOpen" leaves out the item parameter; every
            // other type includes it.
            if (!string.Equals(type, "storeOpen"))
            {
                parameters.Add("item", item);
            }
            parameters.Add("screen", screen);

            analytics.TrackEvent(events, parameters);
        }

        static double currencyPerMinute = -1;
        static double capacity = -1;
    }
}
