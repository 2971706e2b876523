/*
 * Holds the mystery box popup's buttons, result objects, ribbon image and title text for
 * MysteryBoxPanelController to toggle. The close and rewarded bindings play a click sound before
 * the callback; the respin binding adds only the callback.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI.Views
{
    public class MysteryBoxPanelView : UIView
    {
        public Button closeButton;
        public Button rewardedButton;
        public Button respinButton;
        public GameObject rewardedContainer;
        public GameObject watchAdsText;
        public GameObject houseImage;
        public GameObject buildingImage;
        public GameObject spinning;
        public GameObject lockButton2;
        public Image ribbon;
        public TMPro.TextMeshProUGUI title;

        public void BindOnCloseButton(UnityAction callback)
        {
            closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            closeButton.onClick.AddListener(callback);
        }
        
        public void BindOnRewardedButton(UnityAction callback)
        {
            rewardedButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            rewardedButton.onClick.AddListener(callback);
        }

        public void BindOnRespinButton(UnityAction callback)
        {
            respinButton.onClick.AddListener(callback);
        }

        /// <summary>
        /// The view counts as closable only while the close button exists and is active. The
        /// controller hides it during a spin and shows it again with the result.
        /// </summary>
        public override bool CanClose()
        {
            return closeButton != null && closeButton.gameObject.activeSelf;
        }
    }
}
