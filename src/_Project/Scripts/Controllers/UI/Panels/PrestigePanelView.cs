/*
 * A popup view with close and do-it buttons; each Bind method adds the callback as an onClick
 * listener without removing earlier ones.
 */
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Game.Scripts.Controllers.UI.Panels
{
	public class PrestigePanelView : UIView
	{
		public Button CloseButton;
		public Button DoItButton;
		
		public void BindOnCloseButton(UnityAction callback)
		{
			CloseButton.onClick.AddListener(callback);
		}
		
		public void BindOnDoItButton(UnityAction callback)
		{
			DoItButton.onClick.AddListener(callback);
		}
	}
}
