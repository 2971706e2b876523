/*
 * Sends a "dropboost_funnel" analytics event tagged with a fixed item and the "in_game" screen,
 * with only the step type supplied by the caller. Init must run before Track, because Track uses
 * the analytics service stored by Init and does not fetch it itself.
 */
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using System.Collections.Generic;

namespace BrataRen.CityMerge.Trackers
{
    public static class DropBoostFunnelTracker
    {
        private static DataProvider dataProvider;
        private static IAnalyticsService analytics;

        public static void Init()
        {
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
        }

        public static void Track(string type)
        {
            var events = "dropboost_funnel";
            var parameters = new Dictionary<string, string>();
            parameters.Add("type", type);
            parameters.Add("item", "mergegems_permanent_crate_2x");
            parameters.Add("screen", "in_game");
            analytics.TrackEvent(events, parameters);
        }

        static double currencyPerMinute = -1;
        static double capacity = -1;
    }
}
