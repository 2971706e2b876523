/*
 * View for accepting prestige, with close and accept buttons whose click handlers are supplied by
 * the caller.
 */
using BrataRen.Framework.UI;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Scripts.Controllers.UI.Panels
{
    public class PrestigeAcceptView : UIView
    {
        public Button CloseButton;
        public Button AcceptButton;

        public void BindOnCloseButton(UnityAction callback)
        {
            CloseButton.onClick.AddListener(callback);
        }
        
        /// <summary>
        /// Listeners accumulate instead of being replaced, so binding the same callback twice runs
        /// it twice per click.
        /// </summary>
        public void BindOnAcceptButton(UnityAction callback)
        {
            AcceptButton.onClick.AddListener(callback);
        }
    }
}
