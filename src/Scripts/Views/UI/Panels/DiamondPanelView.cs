/*
 * Holds the diamond popup's close button; binding adds a click-sound listener and then the
 * caller's callback, so a click runs them in that order.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.UI;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI.Views
{
    public class DiamondPanelView : UIView
    {
        public Button closeButton;

        public void BindOnCloseButton(UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            closeButton.onClick.AddListener(callback);
        }
    }
}
