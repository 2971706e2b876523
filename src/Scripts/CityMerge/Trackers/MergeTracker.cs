/*
 * Sends a "merge" analytics event with the building type's enum name, the item id and the item
 * level as strings. Init must run before Track, since Track uses the stored analytics service
 * without fetching it.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;

namespace BrataRen.CityMerge.Trackers
{
    public static class MergeTracker
    {
        private static IAnalyticsService analytics;

        public static void Init()
        {
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
        }

        public static void Track(BuildingType type, string id, int level)
        {
            var events = "merge";
            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            parameters.Add("item_fid", type.ToString());
            parameters.Add("item", id.ToString());
            parameters.Add("item_level", level.ToString());
            analytics.TrackEvent(events, parameters);
        }
    }
}
