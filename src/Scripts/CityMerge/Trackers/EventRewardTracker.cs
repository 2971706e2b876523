/*
 * Reports the reward steps of the winterland event as "event_reward" analytics events, with the
 * chest price tier and the step both given as lower-cased enum names.
 */
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using Game.Scripts.Controllers.UI.Panels;

namespace BrataRen.CityMerge.Trackers
{
	public static class EventRewardTracker
	{
		private static IAnalyticsService analytics;

		public static void Init()
		{
			analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
		}

		public static void SendEvent(EventRewardStepType step, WinterChestState priceTier)
		{
            // Only the Bronze, Silver and Gold tiers are reported; any other WinterChestState
            // sends nothing and doesn't even fetch the analytics service.
            if (priceTier == WinterChestState.Bronze || priceTier == WinterChestState.Silver || priceTier == WinterChestState.Gold)
            {
				if (analytics == null)
				{
					Init();
				}
				var events = "event_reward";
				var parameters = new Dictionary<string, string>
				{
					{"event_name", "winterland"},
					{"price_tier", priceTier.ToString().ToLower()},
					{"step", step.ToString().ToLower()}
				};
				analytics.TrackEvent(events, parameters);
			}
		}
	}
}
