/*
 * View for a winter chest panel that exposes a ribbon image and a close button for its controller.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Game.Scripts.Controllers.UI.Panels
{
    public class NewWinterChestPanel : UIView
    {
        public Image Ribbon;
        public Button CloseButton;
        
        /// <summary>
        /// Each call adds another listener, so binding twice runs both callbacks.
        /// </summary>
        public void BindOnCloseButton(UnityAction callback)
        {
            CloseButton.onClick.AddListener(callback);
        }
    }
}
