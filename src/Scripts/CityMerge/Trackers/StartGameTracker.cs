/*
 * Sends the "start" analytics event with the offline coin and box earnings for the first two
 * worlds and with how the previous session ended. A pending endgame event, flagged in persistence
 * under "sendEndgame", is sent first.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;

namespace BrataRen.CityMerge.Trackers
{
	public static class StartGameTracker
	{
		private static IAnalyticsService analytics;

		private static string[] typesStartGame = new string[] { "newg", "interstitial", "rewarded"};

		public static void Init()
		{
			analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
		}

		public static void Track(long coinsEarned, int boxesEarned, long coinsEarnedSunset, int boxesEarnedSunset)
		{
            var persistencyService = ServiceLocator.Instance.GetService<IPersistencyService>();
            // The end event has to go out before typeInt is reset at the bottom of this method, so
            // that both events report the same ad type. The flag is then cleared so the end event
            // is sent only once.
            if (persistencyService.GetBool("sendEndgame", false))
            {
                EndGameTracker.SendEvent();
                persistencyService.SetBool("sendEndgame", false, false);
            }

			if (analytics == null)
			{
				Init();
			}
			var events = "start";
			var parameters = new System.Collections.Generic.Dictionary<string, string>();
			parameters.Add("type", typesStartGame[EndGameTracker.typeInt]);
			// The values are integers, so "0.####" prints plain digits; for example, 1500 gives
			// "1500".
			parameters.Add("offline_coin_greenland", coinsEarned.ToString("0.####"));
			parameters.Add("offline_box_greenland", boxesEarned.ToString("0.####"));
			parameters.Add("offline_coin_sunset", coinsEarnedSunset.ToString("0.####"));
			parameters.Add("offline_box_sunset", boxesEarnedSunset.ToString("0.####"));
			analytics.TrackEvent(events, parameters);
			// Reset so that a start not preceded by an ad reports "newg".
			EndGameTracker.typeInt = 0;
		}
	}
}
