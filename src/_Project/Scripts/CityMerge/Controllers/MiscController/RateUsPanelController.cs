/*
 * Wires a rate-us panel, looked up and registered under the "rate_us" key, so that its close, like
 * and unlike buttons each close it without animation. Only the like button then also opens the
 * app's store page through Application.OpenURL.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.UI;
using UnityEngine;

namespace BrataRen.CityMerge.UI
{
	public class RateUsPanelController : IUIController
	{
		UINavigationController navigationController;
		RateUsPanelView panelView;
    
		public RateUsPanelController(UINavigationController navigationController)
		{
			this.navigationController = navigationController;
			panelView = navigationController.GetRegisteredView<RateUsPanelView>("rate_us");
			navigationController.RegisterController(this, "rate_us");
        
			panelView.BindOnCloseButton(OnPanelClose);
			panelView.BindOnLikeButton(OnLikePressed);
			panelView.BindOnUnlikeButton(OnUnlikePressed);
		}
    
		void OnPanelClose()
		{
			navigationController.CloseView(panelView.viewId, animated: false);
		}
    
		void OnLikePressed()
		{
			navigationController.CloseView(panelView.viewId, animated: false);
        
			Application.OpenURL("https://play.google.com/store/apps/details?id=com.brataren.london.mergegems");
		}
    
		void OnUnlikePressed()
		{
			navigationController.CloseView(panelView.viewId, animated: false);
		}

		/// <summary>
		/// Empty hooks required by IUIController, because this panel needs no setup when shown or
		/// hidden.
		/// </summary>
		public void OnViewAppear()
		{
			
		}

		public void OnViewDisappear()
		{
			
		}
	}
}
