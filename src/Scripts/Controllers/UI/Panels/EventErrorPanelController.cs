/*
 * Controls the event error popup: each appearance sends a ui analytics event marking a failed
 * load, and closing it hides the view and reports the Offline step to the event funnel tracker.
 */
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.UI;

namespace BrataRen.CityMerge.UI
{
    public class EventErrorPanelController : IUIController
    {
        private readonly UINavigationController navigationController;
        private readonly EventErrorPanelView panelView;

        public EventErrorPanelController(UINavigationController navigationController)
        {
            this.navigationController = navigationController;

            panelView = navigationController.GetRegisteredView<EventErrorPanelView>("event_error_panel");
            navigationController.RegisterController(this, "event_error_panel");

            panelView.BindOnCloseButton(OnPanelClose);
        }

        private void OnPanelClose()
        {
            navigationController.CloseView (panelView.viewId, false);
            Trackers.EventFunnelTracker.SendEvent(Trackers.EventFunnelStepType.Offline);
        }

        public void OnViewAppear()
        {
            // The analytics service is looked up from the ServiceLocator on every appearance
            // rather than kept in a field, so it only has to be registered by the time the popup
            // opens.
            var analytics = BrataRen.Framework.Services.ServiceLocator.Instance.GetService<BrataRen.Framework.Services.Analytics.IAnalyticsService>();

            analytics.TrackEvent("ui", new System.Collections.Generic.Dictionary<string, string>()
            {
                {"type", "failed_load"},
                {"screen", "event_error_popup"}
            });
        }

        public void OnViewDisappear()
        {
        }
    }
}
