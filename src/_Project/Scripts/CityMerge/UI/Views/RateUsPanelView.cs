/*
 * Unity panel that asks the player to rate the game. Each time it is enabled it fetches the
 * analytics service and records a "ui" event tagged rate_us on the main screen. Its bind methods
 * attach a click sound and then the caller's callback to the close, like and unlike buttons.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
	public class RateUsPanelView : UIView
	{
		public Button closeButton;
		public Button likeButton;
		public Button unlikeButton;

		IAnalyticsService analytics;
		
		void OnEnable()
		{
			analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
			
			analytics.TrackEvent("ui",new System.Collections.Generic.Dictionary<string, string>()
			{
				{"type", "rate_us"},
				{"screen", "main"},
			});
		}
		
		public void BindOnCloseButton(UnityAction callback)
		{
			// Listeners are only added, never removed, so each extra bind call adds another sound
			// and another callback run per click.
			closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
			closeButton.onClick.AddListener(callback);
		}

		public void BindOnLikeButton(UnityAction callback)
		{
			likeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
			likeButton.onClick.AddListener(callback);
		}

		public void BindOnUnlikeButton(UnityAction callback)
		{
			unlikeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
			unlikeButton.onClick.AddListener(callback);
		}
	}
}
