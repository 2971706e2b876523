/*
 * Sends "econ_spend" analytics events for in-game spending: building purchases with soft currency,
 * gem respins, mystery box purchases and gem-to-soft-currency conversions. Init must run first,
 * because every method calls TrackEvent on the static analytics field that Init fills from the
 * ServiceLocator, and that field is null until then. Each method builds a new string dictionary
 * with type, currency, item and amount, adds item_fid and item_level when a building is involved,
 * and passes it with the event name.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.CityMerge.WorldArea;

namespace BrataRen.CityMerge.Trackers
{
    public static class EconomyTracker
    {
        private static IAnalyticsService analytics;

        public static void Init()
        {
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
        }

        public static void SpendSoftCurrency(BuildingType type, string id, int level, float amount)
        {
            var events = "econ_spend";
            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            // First world gives "coin", Third gives "winter_currency", and any other world falls
            // back to "bucks".
            var currency = World.ActiveWorld == WorldType.First ? "coin" : (World.ActiveWorld == WorldType.Third ? "winter_currency" : "bucks");
            parameters.Add("currency", currency);
            parameters.Add("type", "buy");
            parameters.Add("item_fid", type.ToString());
            parameters.Add("item", id);
            parameters.Add("item_level", level.ToString());
            // Format "0" writes a whole number with no decimals, so an amount of 12.6 is sent as
            // "13".
            parameters.Add("amount", amount.ToString("0"));
            analytics.TrackEvent(events, parameters);
        }

        public static void TrackGemSpendForRespin(BuildingType type, string rerolledBuildingId, int buildingLevel, float amount)
        {
            var events = "econ_spend";
            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            // Respins are charged in gems whatever world is active, unlike SpendSoftCurrency,
            // which derives its currency from the world.
            parameters.Add("type", "respin");
            parameters.Add("currency", "gem");
            parameters.Add("item_fid", type.ToString());
            parameters.Add("item", rerolledBuildingId);
            parameters.Add("item_level", buildingLevel.ToString());
            parameters.Add("amount", amount.ToString("0"));
            analytics.TrackEvent(events, parameters);
        }

        public static void TrackMysteryBoxPurchase(float amount)
        {
            var events = "econ_spend";
            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            parameters.Add("type", "buy");
            parameters.Add("currency", "gem");
            // The mystery box is logged under a fixed item name, so there is no item_fid or
            // item_level.
            parameters.Add("item", "mystery_box");
            parameters.Add("amount", amount.ToString("0"));
            analytics.TrackEvent(events, parameters);
        }

        public static void TrackPurchaseOfSoftCurrency(string itemId, double amount)
        {
            var events = "econ_spend";
            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            // "convert" records gems spent to obtain soft currency; the double amount is rounded
            // to a whole number the same way.
            parameters.Add("type", "convert");
            parameters.Add("currency", "gem");
            parameters.Add("item", itemId);
            parameters.Add("amount", amount.ToString("0"));
            analytics.TrackEvent(events, parameters);
        }
    }
}
