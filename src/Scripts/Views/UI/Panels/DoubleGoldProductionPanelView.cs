/*
 * View for the double-production popup. It logs a "ui" analytics event each time it is enabled. It
 * wires its close and rewarded buttons to caller callbacks, each preceded by a click sound, and
 * reports whether it may be closed.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Trackers;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
    public class DoubleGoldProductionPanelView : UIView
    {
        public Button closeButton;
        public Button doubleProductionRewardedButton;

        private BrataRen.Framework.Services.Analytics.IAnalyticsService analytics;

        /// <summary>
        /// Unity calls this on every activation, so each showing sends one event; the service is
        /// looked up again each time.
        /// </summary>
        private void OnEnable()
        {
            analytics =  ServiceLocator.Instance.GetService<BrataRen.Framework.Services.Analytics.IAnalyticsService>();

            analytics.TrackEvent("ui", new System.Collections.Generic.Dictionary<string, string>()
            {
                {"type", "double_production_pop_up"},
                {"screen", "double_production_pop_up"}
            });
        }
        
        public void BindOnCloseButton(UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            closeButton.onClick.AddListener(callback);
        }

        /// <summary>
        /// Listeners are only added, so binding twice makes one click play the sound and run the
        /// callback twice.
        /// </summary>
        public void BindOnRewardedButton(UnityAction callback)
        {
            doubleProductionRewardedButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            doubleProductionRewardedButton.onClick.AddListener(callback);
        }
        
        /// <summary>
        /// Closing is allowed only while the close button exists and its own active flag is set; a
        /// hidden close button blocks closing.
        /// </summary>
        public override bool CanClose()
        {
            return closeButton != null && closeButton.gameObject.activeSelf;
        }
    }
}
