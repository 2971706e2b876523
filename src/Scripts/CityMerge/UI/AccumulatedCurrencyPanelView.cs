/*
 * Exposes a panel's four buttons, two that close it and two rewarded buttons that double an
 * offline gain, and lets a controller attach click handlers to them. Each Bind method adds two
 * listeners in order, first the shared "buttonClicked" sound effect and then the caller's
 * callback, so the sound plays before the handler runs. Listeners are only added, so binding the
 * same button twice adds a second sound and callback.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.UI;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI.Views
{
	public class AccumulatedCurrencyPanelView : UIView
	{
		public Button closeButton;
		public Button ExtraCloseButton;
		public Button doubleOfflineGainRewardedButton;
		public Button extraDoubleOfflineGainRewardedButton;

		public void BindOnCloseButton(UnityAction callback)
		{
			closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
			closeButton.onClick.AddListener(callback);
		}
		
		public void BindOnExtraCloseButton(UnityAction callback)
		{
			ExtraCloseButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
			ExtraCloseButton.onClick.AddListener(callback);
		}

		public void BindOnRewardedButton(UnityAction callback)
		{
			doubleOfflineGainRewardedButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
			doubleOfflineGainRewardedButton.onClick.AddListener(callback);
		}
		
		public void BindOnExtraRewardedButton(UnityAction callback)
		{
			extraDoubleOfflineGainRewardedButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
			extraDoubleOfflineGainRewardedButton.onClick.AddListener(callback);
		}
	}
}
