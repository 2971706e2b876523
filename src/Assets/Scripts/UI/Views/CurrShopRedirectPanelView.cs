/*
 * Panel view with a close button and a shop button, where callers attach a handler to each and a
 * click plays the shared button sound before running that handler.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.Data;
using BrataRen.Framework.DataBinding.Core;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
  public class CurrShopRedirectPanelView : UIView
  {
    public Button closeButton;
    public Button shopButton;

    public void BindOnCloseButton(UnityEngine.Events.UnityAction callback)
    {
      // The sound listener is added before the callback so it runs first; each bind call adds both
      // listeners again, so binding twice doubles them.
      closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
      closeButton.onClick.AddListener(callback);
    }

    public void BindOnShopButton(UnityEngine.Events.UnityAction callback)
    {
      shopButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
      shopButton.onClick.AddListener(callback);
    }
  }
}
