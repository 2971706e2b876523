/*
 * Event popup view with four buttons: close, cancel, go and prize. Each button has its own Bind
 * method that adds a click-sound listener ahead of the caller's callback. Unlike the other panel
 * views it sits in its own namespace.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.UI;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Game.Scripts.Controllers.UI.Panels
{
    public class EventPanelView : UIView
    {
        public Button CloseButton;

        public Button CancelButton;

        public Button GoButton;

        public Button PrizeButton;

        public void Init()
        {
            
        }
        
        public void BindOnCloseButton(UnityAction callback)
        {
            CloseButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            CloseButton.onClick.AddListener(callback);
        }

        public void BindOnCancelButton(UnityAction callback)
        {
            CancelButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            CancelButton.onClick.AddListener(callback);
        }

        public void BindOnGoButton(UnityAction callback)
        {
            GoButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            GoButton.onClick.AddListener(callback);
        }

        /// <summary>
        /// Like the other Bind methods, this only adds listeners, so each call stacks another
        /// sound-and-callback pair on the prize button.
        /// </summary>
        public void BindOnPrizeButton(UnityAction callback)
        {
            PrizeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
            PrizeButton.onClick.AddListener(callback);
        }
    }
}
