/*
 * Controller for the panel that sends the player to the currency shop. It registers itself for
 * "currency_redirect_shop_view" and binds two buttons: close just closes the panel, and the shop
 * button closes the panel and then pushes "currency_shop_view", so the shop view must already be
 * registered with the same navigation controller.
 */
using BrataRen.CityMerge;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.CityMerge.UI;
using BrataRen.CityMerge.UI.Views;
using BrataRen.DungeonRaiders.Shopping;
using BrataRen.Framework.Logger;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Database;
using BrataRen.Framework.Services.Store;
using BrataRen.Framework.UI;
using UnityEngine;

namespace BrataRen.CityMerge.UI
{
  public class CurrShopRedirectPanelController : IUIController
  {
    private UINavigationController navigationController;
    private CurrShopRedirectPanelView panelView;

    /// <summary>
    /// The navigation controller is passed in rather than looked up in the scene, and the view must
    /// be registered under this id before construction.
    /// </summary>
    public CurrShopRedirectPanelController(UINavigationController navigationController)
    {
      this.navigationController = navigationController;
      this.panelView = navigationController.GetRegisteredView<CurrShopRedirectPanelView>("currency_redirect_shop_view");
      navigationController.RegisterController(this, "currency_redirect_shop_view");
      panelView.BindOnCloseButton(OnPanelClose);
      panelView.BindOnShopButton(OnShopRedirect);
    }
    private void OnPanelClose()
    {
      this.navigationController.CloseView(panelView.viewId);
    }
    private void OnShopRedirect()
    {
      OnPanelClose();
      this.navigationController.PushView("currency_shop_view");
    }
    public void OnViewAppear(){}
    public void OnViewDisappear(){}
  }
}
