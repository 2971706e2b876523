/*
 * Unity component that logs a "ui" analytics event carrying the inspector-set type and screen
 * strings each time the Button on the same GameObject is clicked. Start fetches the analytics
 * service and the Button, then registers the click handler.
 */
using UnityEngine;
using UnityEngine.UI;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using System.Collections.Generic;

namespace BrataRen.CityMerge.Trackers
{
    public class ButtonTracker : MonoBehaviour
    {
        public string type;
        public string screen;
        private IAnalyticsService analytics;
        private Button button;

        private void Start()
        {
            analytics = ServiceLocator.Instance.GetService<IAnalyticsService>();
            // The GameObject needs a Button component, since AddListener runs on the result right
            // away.
            button = GetComponent<Button>();
            button.onClick.AddListener(TrackButtonPressed);
        }

        private void TrackButtonPressed()
        {
            var events = "ui";
            var parameters = new Dictionary<string, string>();
            parameters.Add("type", type);
            parameters.Add("screen", screen);
            analytics.TrackEvent(events, parameters);
        }     
    }
}
