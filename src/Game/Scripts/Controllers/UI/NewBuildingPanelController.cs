/*
 * Drives the panel registered under the "new_building_panel" id. The constructor fetches that view
 * from the navigation controller, registers this controller under the same id, and wires the
 * view's close button to ask the navigation controller to close it. Appearing starts the discovery
 * sound effect, sets HasDiscover and logs to the Global writer; disappearing undoes both and logs
 * again.
 */
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI
{
    // Keep it simple, and use only 1 controller and view attached to this controller,
    // and more of these controllers and views can be created if more complex/specific features are required
    
    public class NewBuildingPanelController : IUIController
    {
        /// <summary>
        /// True only between OnViewAppear and the next OnViewDisappear, so it reports whether the
        /// panel is showing.
        /// </summary>
        public bool HasDiscover;
        private NewBuildingPanelView panelView;
        private UINavigationController navigationController;
        /// <summary>
        /// The same id is used to play and to stop the effect, so closing the panel silences the
        /// sound it started.
        /// </summary>
        private const string _discoveryEventId = "discoveryBuilding";
        public NewBuildingPanelController(UINavigationController navigationController)
        {
            this.navigationController = navigationController;
            panelView = navigationController.GetRegisteredView<NewBuildingPanelView>("new_building_panel");
            navigationController.RegisterController(this, "new_building_panel");
			panelView.BindOnCloseButton(OnPanelClose);
        }
        
        private void OnPanelClose()
        {
            navigationController.CloseView(panelView.viewId, false);
        }

        public void OnViewAppear()
        {
            AudioController.Inst.PlayEffect(_discoveryEventId);
            HasDiscover = true;
            GGLogger.GetLogWriter("Global").Info("new_building_panel appeared");
        }

        public void OnViewDisappear()
        {
            AudioController.Inst.StopEffect(_discoveryEventId);
            HasDiscover = false;
            GGLogger.GetLogWriter("Global").Info("new_building_panel disappeared");
        }
    }
}
