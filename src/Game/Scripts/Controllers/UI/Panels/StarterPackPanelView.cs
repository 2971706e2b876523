/*
 * Starter-pack panel view: exposes its buttons and price label, and binds each button to a click
 * sound followed by the controller's callback.
 */
using BrataRen.Framework.UI;
using UnityEngine.UI;
using UnityEngine.Events;
using BrataRen.CityMerge.Audio;

namespace Game.Scripts.Controllers.UI.Panels
{
	public class StarterPackPanelView : UIView
	{
		public Button CancelButton;
		public Button buyButton;
		public Text priceText;

		/// <summary>
		/// Has no setup of its own, although the controller calls it after binding.
		/// </summary>
		public void Init()
		{
		}

		public void BindOnCancelButton(UnityAction callback)
		{
			this.CancelButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked", false, 1f, 1f));
			this.CancelButton.onClick.AddListener(callback);
		}

		public void BindOnBuyButton(UnityAction callback)
		{
			this.buyButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked", false, 1f, 1f));
			this.buyButton.onClick.AddListener(callback);
		}
	}
}
