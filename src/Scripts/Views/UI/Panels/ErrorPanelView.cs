/*
 * Error popup view that records an analytics event whenever it becomes active. It forwards close
 * clicks to the caller's callback after a click sound.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
    public class ErrorPanelView : UIView
    {
        public Button closeButton;
        private BrataRen.Framework.Services.Analytics.IAnalyticsService analytics;

        /// <summary>
        /// Runs on each activation, so every showing logs one event tagged with the
        /// rewarded-failure type and the error popup screen.
        /// </summary>
        private void OnEnable()
        {
            analytics = ServiceLocator.Instance.GetService<BrataRen.Framework.Services.Analytics.IAnalyticsService>();

            analytics.TrackEvent("ui", new System.Collections.Generic.Dictionary<string, string>()
            {
                {"type", "rewarded_failed"},
                {"screen", "error_popup"}
            });
        }
        
        
        public void BindOnCloseButton(UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            closeButton.onClick.AddListener(callback);
        }
    }
}
