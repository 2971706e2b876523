/*
 * Shop view with close and purchase buttons. Each Bind method adds two listeners to its button: a
 * click sound first, then the given callback. Nothing removes them, so repeated binding repeats
 * both on one click.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.UI;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
    public class DropIncreaseShopView : UIView
    {
        public Button closeButton;

        public Button purchaseButton;

        public void BindOnCloseButton(UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.inst.PlayEffect("buttonClicked"));
            closeButton.onClick.AddListener(callback);
        }

        public void BindOnPurchaseButton(UnityAction callback)
        {
            purchaseButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            purchaseButton.onClick.AddListener(callback);
        }
    }
}
