/*
 * View for the faster crates popup. Each time the component is enabled, it sends a "ui" analytics
 * event with type and screen "faster_crates_pop_up". Its bind methods attach a click sound, then
 * the caller's callback, to the close and rewarded buttons.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

namespace BrataRen.CityMerge.UI.Views
{
    public class FasterCratesPanelView : UIView
    {
        public Button closeButton;
        public Button fasterCratesRewardedButton;
        IAnalyticsService analytics;

        void OnEnable()
        {
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            string eventName = "ui";
            Dictionary<string, string> parameters = new Dictionary<string, string>
            {
                {"type", "faster_crates_pop_up"},
                {"screen", "faster_crates_pop_up"}
            };
            analytics.TrackEvent(eventName, parameters);
        }

        public void BindOnCloseButton(UnityAction callback)
        {
            // The sound listener is added first, so it plays before the callback; binding again
            // adds both listeners again.
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            closeButton.onClick.AddListener(callback);
        }

        public void BindOnRewardedButton(UnityAction callback)
        {
            fasterCratesRewardedButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            fasterCratesRewardedButton.onClick.AddListener(callback);
        }
    }
}
