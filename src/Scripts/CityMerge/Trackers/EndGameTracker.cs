/*
 * Accumulates per-session stats and sends them as one "endgame" analytics event. The event carries
 * tap counts per world, play time summed from frame deltas, the player level and highest active
 * building level for each of the three worlds, and how the session ended. AdService sets typeInt
 * before showing an ad, and typeInt indexes typesEndGame; StartGameTracker reads it next and
 * resets it to 0. SendEvent clears the tap and time counters but leaves typeInt unchanged.
 */
using BrataRen.CityMerge.Data;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.CityMerge.WorldArea;

namespace BrataRen.CityMerge.Trackers
{
    public static class EndGameTracker
    {
        private static IAnalyticsService analytics;
        private static DataProvider _dataProvider;

        private static int counterGreenland = 0;
        private static int counterSunsetland = 0;
		private static float timeCounter = 0;
        /// <summary>
        /// Valid values are 0 to 2, matching the three entries of typesEndGame and of
        /// StartGameTracker's table; any other value makes the array index throw.
        /// </summary>
        public static int typeInt = 0;

		private static string[] typesEndGame = new string[] { "leave", "interstitial", "rewarded" };

        public static void Init()
        {
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            _dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
        }

        public static void SendEvent()
        {
            // The lazy Init lets this run even when Init was never called, for example when
            // StartGameTracker calls it at start-up.
            if (analytics == null)
            {
                Init();
            }
            var events = "endgame";
            var parameters = new System.Collections.Generic.Dictionary<string, string>();
            parameters.Add("type", typesEndGame[typeInt]);
			// Seconds as a float; for example, three frames of 0.5 s each give "1.5".
			parameters.Add("duration", timeCounter.ToString());
            parameters.Add("tap_count_greenland", counterGreenland.ToString());
            parameters.Add("tap_count_sunsetland", counterSunsetland.ToString());
            parameters.Add("xp_level_frist", _dataProvider.GetRealPlayerLevel(WorldType.First).ToString());
            parameters.Add("xp_level_second", _dataProvider.GetRealPlayerLevel(WorldType.Second).ToString());
            parameters.Add("xp_level_third", _dataProvider.GetRealPlayerLevel(WorldType.Third).ToString());
            parameters.Add("max_building_greenland", _dataProvider.GetActiveMaxBuildingLevel(WorldType.First).ToString());
            parameters.Add("max_building_sunsetland", _dataProvider.GetActiveMaxBuildingLevel(WorldType.Second).ToString());
            parameters.Add("max_building_winterland", _dataProvider.GetActiveMaxBuildingLevel(WorldType.Third).ToString());
            analytics.TrackEvent(events, parameters);
            // The counters are reset after sending so the next event covers only the new session.
            counterGreenland = 0;
            counterSunsetland = 0;
			timeCounter = 0;
        }

        public static void IncreaseCounter()
        {
            // Taps in the third world are not counted.
            if (World.ActiveWorld == WorldType.First)
                counterGreenland++;
            else if (World.ActiveWorld == WorldType.Second)
                counterSunsetland++;
        }

		public static void UpdateGameDuration()
		{
			// Meant to be called once per frame; deltaTime is the duration of the last frame in
			// seconds.
			timeCounter += UnityEngine.Time.deltaTime;
		}
    }
}
