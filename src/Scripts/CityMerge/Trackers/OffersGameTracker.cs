/*
 * Reports starter-pack offer interactions as "offers" analytics events. Each event adds the offer
 * stage and the seconds left on the offer's timer, both read from the player data stored under
 * "Data/defaultPlayerData". SendEvent runs Init lazily to fetch the analytics service and the data
 * provider.
 */
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using System;

namespace BrataRen.CityMerge.Trackers
{
    public static class OffersGameTracker
    {
        private static IAnalyticsService analytics;
        private static DataProvider _dataProvider;

        public static void Init()
        {
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        public static void SendEvent(string type)
        {
            if (analytics == null)
            {
                Init();
            }
            var events = "offers";
            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            parameters.Add("type", type);
            parameters.Add("state", GetOfferType());
            parameters.Add("cooldown", GetCooldownTime());
            analytics.TrackEvent(events, parameters);
        }

        private static string GetOfferType()
        {
            PlayerData playerData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);

            // Stays "none" for any state other than StarterPack or LastChance.
            string result = "none";

            if (playerData.StarterPackData.State == Game.Scripts.Controllers.StarterPackState.StarterPack)
            {
                result = "first_offer";
            }

            if (playerData.StarterPackData.State == Game.Scripts.Controllers.StarterPackState.LastChance)
            {
                result = "final_offer";
            }

            return result;
        }

        private static string GetCooldownTime()
        {
            PlayerData playerData = _dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData", null);

            // EndTime is read as a tick count. The result turns negative once the end time has
            // passed: an end 90 s ahead gives roughly "90", and one 90 s ago gives roughly "-90".
            var endTime = new DateTime(playerData.StarterPackData.EndTime);

            return (endTime - DateTime.Now).TotalSeconds.ToString();
        }
    }
}
