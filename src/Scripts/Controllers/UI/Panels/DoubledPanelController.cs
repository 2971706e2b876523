/*
 * Controls the doubled panel, which has only a close button; closing it hides the view and then
 * doubles the total earned coin held in the GameDataContext singleton.
 */
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.UI;
using UnityEngine;
using BrataRen.CityMerge.WorldArea;

namespace BrataRen.CityMerge.UI
{
    public class DoubledPanelController : IUIController
    {
        private readonly UINavigationController navigationController;
        private readonly DoubledPanelView panelView;

        public DoubledPanelController(UINavigationController navigationController)
        {
            this.navigationController = navigationController;
            
            panelView = navigationController.GetRegisteredView<DoubledPanelView>("doubled_panel");
            navigationController.RegisterController(this, "doubled_panel");

            panelView.BindOnCloseButton(OnPanelClose);
        }

        private void OnPanelClose()
        {
            navigationController.CloseView (panelView.viewId, false);

            // Runs on every close, so each close doubles the current total again, e.g. 150 becomes
            // 300 and a second close makes it 600.
            GameDataContext.Instance
                .SetTotalEarnedCoin(GameDataContext.Instance.GetTotalEarnedCoin() * 2);
        }

        public void OnViewAppear()
        {
        }

        public void OnViewDisappear()
        {
        }
    }
}
