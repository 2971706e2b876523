/*
 * Sends an "event_funnel" analytics event for the winterland event, carrying the step as its
 * lower-cased enum name, so a step named Open becomes "open". If Init was not called, the
 * analytics service is fetched on first use.
 */
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;

namespace BrataRen.CityMerge.Trackers
{
	public static class EventFunnelTracker
	{
		private static IAnalyticsService analytics;

		public static void Init()
		{
			analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
		}

		public static void SendEvent(EventFunnelStepType step)
		{
			if (analytics == null)
			{
				Init();
			}
			var events = "event_funnel";
			var parameters = new Dictionary<string, string>
			{
			 {"event_name", "winterland"},
			 {"step", step.ToString().ToLower()}
			};
			analytics.TrackEvent(events, parameters);
		}
	}
}
