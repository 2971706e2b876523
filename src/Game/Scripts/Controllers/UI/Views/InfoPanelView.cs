using BrataRen.CityMerge.Audio;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI.Views
{
    // Keep it simple, and use only 1 controller and view attached to this controller,
    // and more of these controllers and views can be created if more complex/specific features are required

    public class InfoPanelView : UIView
    {
        public Button closeButton;
        
		/// <summary>
		/// The sound listener is added first, so it plays before the callback. Calling this twice
		/// adds the callback twice.
		/// </summary>
		public void BindOnCloseButton(UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            closeButton.onClick.AddListener(callback);
        }
    }
}
