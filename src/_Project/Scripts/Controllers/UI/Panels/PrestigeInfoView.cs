/*
 * A popup view with close and accept buttons; each Bind method adds the callback as an onClick
 * listener without removing earlier ones.
 */
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Scripts.Controllers.UI.Panels
{
	public class PrestigeInfoView : UIView
	{
		public Button CloseButton;
		public Button AcceptButton;
		
		public void BindOnCloseButton(UnityAction callback)
		{
			CloseButton.onClick.AddListener(callback);
		}
		
		public void BindOnAcceptButton(UnityAction callback)
		{
			AcceptButton.onClick.AddListener(callback);
		}
	}
}
