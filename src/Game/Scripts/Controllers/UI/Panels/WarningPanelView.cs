/*
 * Warning popup view: each bind adds a click sound and then the given callback to a button.
 * RemoveAllListeners strips both buttons completely, the sound listeners included.
 */
using BrataRen.Framework.UI;
using UnityEngine.UI;
using UnityEngine.Events;
using BrataRen.CityMerge.Audio;

namespace Game.Scripts.Controllers.UI.Panels
{
	public class WarningPanelView : UIView
	{
		public Button Accept;
		public Button Cancel;

		public void BindAcceptButton(UnityAction callback)
		{
			this.Accept.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked", false, 1f, 1f));
			this.Accept.onClick.AddListener(callback);
		}

		public void BindCancelButton(UnityAction callback)
		{
			this.Cancel.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked", false, 1f, 1f));
			this.Cancel.onClick.AddListener(callback);
		}

		public void RemoveAllListeners()
		{
			this.Accept.onClick.RemoveAllListeners();
			this.Cancel.onClick.RemoveAllListeners();
		}
	}
}
