/*
 * Unity panel offering ad removal with a price label; each bind method makes its button play a
 * click sound and then run the caller's callback.
 */
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.UI;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI.Views
{
	public class RemoveAdsPanelView : UIView
	{
		public Button closeButton;
		public Button buyRemoveAdsButton;
		public Text priceText;
		
		public void BindOnCloseButton(UnityAction callback)
		{
			closeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
			closeButton.onClick.AddListener(callback);
		}
		
		public void BindOnBuyRemoveAdsButton(UnityAction callback)
		{
			buyRemoveAdsButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked"));
			buyRemoveAdsButton.onClick.AddListener(callback);
		}
	}
}
