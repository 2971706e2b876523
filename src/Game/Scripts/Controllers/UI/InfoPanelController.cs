/*
 * Drives the info panel. The constructor looks up the view registered as "info_panel", registers
 * itself as that view's controller and binds the close button. Pressing close closes the view,
 * then runs the close handler if one was set. Create builds a controller and stores it as the
 * static instance that Instance returns, so Instance is null until Create has run.
 */
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.Services;
using BrataRen.Framework.Logger;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI
{
    // Keep it simple, and use only 1 controller and view attached to this controller,
    // and more of these controllers and views can be created if more complex/specific features are required

    public class InfoPanelController : IUIController
    {
        private UINavigationController navigationController;
        private InfoPanelView panelView;
        private DataProvider dataProvider;
        private BackgroundSpawnController backgroundSpawnController;

        /// <summary>
        /// Only Create writes this field; constructing a controller directly with new leaves it
        /// unchanged.
        /// </summary>
        private static InfoPanelController _instance;

        public static InfoPanelController Instance
        {
            get { return _instance; }
        }

        public static InfoPanelController Create(UINavigationController navigationController, BackgroundSpawnController backgroundSpawnController)
        {
            _instance = new InfoPanelController(navigationController, backgroundSpawnController);
            return _instance;
        }

        /// <summary>
        /// Holds at most one handler, because AddCloseEventHandler assigns rather than adds, so a
        /// second call replaces the first.
        /// </summary>
        private event CloseEventHandler _closeButtonEventHandler;

        public InfoPanelController(UINavigationController navigationController, BackgroundSpawnController backgroundSpawnController)
        {
            this.navigationController = navigationController;
            panelView = navigationController.GetRegisteredView<InfoPanelView>("info_panel");
            navigationController.RegisterController(this, "info_panel");
            dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
            this.backgroundSpawnController = backgroundSpawnController;

			panelView.BindOnCloseButton(OnPanelClose);
        }

        private void OnPanelClose()
        {
            // The view is closed before the handler runs, and the handler is cleared after it
            // runs, so each handler set fires on at most one close.
            navigationController.CloseView(panelView.viewId, false);
            if (_closeButtonEventHandler != null)
            {
                _closeButtonEventHandler();
                _closeButtonEventHandler = null;
            }
        }

        public void OnViewAppear()
        {
        }

        public void AddCloseEventHandler(CloseEventHandler closeEventHandler)
        {
            _closeButtonEventHandler = closeEventHandler;
        }

        public void OnViewDisappear()
        {

        }
    }
}
