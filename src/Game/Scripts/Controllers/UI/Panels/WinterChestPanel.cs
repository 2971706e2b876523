/*
 * Winter chest popup view. A glow marks the selected chest. Only one glow is lit after Init or any
 * click handler. UpdateButtons hides the buttons for tiers up to the given state and lights the
 * next tier's glow. UpdateBigChestImage writes the next tier into the game data context for the
 * big chest image. Buttons are bound to a click sound followed by the given callback, the same way
 * the other panel views do it.
 */
using BrataRen.Framework.UI;
using UnityEngine.UI;
using UnityEngine.Events;
using BrataRen.CityMerge.Audio;
using BrataRen.CityMerge.WorldArea;

namespace Game.Scripts.Controllers.UI.Panels
{
	public class WinterChestPanel : UIView
	{
		public Button CloseButton;
		public Image BronzeBadgeImage;
		public Image SilverBadgeImage;
		public Image GoldBadgeImage;
		public Image CoinImage;
		public Image BucksImage;
		public Image BronzeGlow;
		public Image SilverGlow;
		public Image GoldGlow;
		public Image BronzeChestImage;
		public Image SilverChestImage;
		public Image GoldChestImage;
		public Image MainGlow;
		public Button BronzeButton;
		public Button SilverButton;
		public Button GoldButton;
		public Image BarImage;

		/// <summary>
		/// Starts with the bronze tier selected.
		/// </summary>
		public void Init()
		{
			BronzeGlow.gameObject.SetActive(true);
			SilverGlow.gameObject.SetActive(false);
			GoldGlow.gameObject.SetActive(false);
		}

		public void BindOnCloseButton(UnityAction callback)
		{
			this.CloseButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked", false, 1f, 1f));
			this.CloseButton.onClick.AddListener(callback);
		}

		public void BindOnBronzeButton(UnityAction callback)
		{
			this.BronzeButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked", false, 1f, 1f));
			this.BronzeButton.onClick.AddListener(callback);
		}

		public void BindOnSilverButton(UnityAction callback)
		{
			this.SilverButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked", false, 1f, 1f));
			this.SilverButton.onClick.AddListener(callback);
		}

		public void BindOnGoldButton(UnityAction callback)
		{
			this.GoldButton.onClick.AddListener(() => AudioController.Inst.PlayEffect("buttonClicked", false, 1f, 1f));
			this.GoldButton.onClick.AddListener(callback);
		}

		/// <summary>
		/// Each click handler lights its own glow and turns off the other two.
		/// </summary>
		public void OnBronzeChestClicked()
		{
			BronzeGlow.gameObject.SetActive(true);
			SilverGlow.gameObject.SetActive(false);
			GoldGlow.gameObject.SetActive(false);
		}

		public void OnSilverChestClicked()
		{
			SilverGlow.gameObject.SetActive(true);
			BronzeGlow.gameObject.SetActive(false);
			GoldGlow.gameObject.SetActive(false);
		}

		public void OnGoldChestClicked()
		{
			GoldGlow.gameObject.SetActive(true);
			BronzeGlow.gameObject.SetActive(false);
			SilverGlow.gameObject.SetActive(false);
		}

		/// <summary>
		/// Example: Bronze hides the bronze button, shows silver and gold, and lights silver.
		/// Silver leaves only gold visible and lit. Gold hides all three. Any other value shows all
		/// three with bronze lit.
		/// </summary>
		public void UpdateButtons(WinterChestState state)
		{
			switch(state)
			{
				case WinterChestState.Bronze:
					BronzeButton.gameObject.SetActive(false);
					BronzeGlow.gameObject.SetActive(false);

					SilverButton.gameObject.SetActive(true);
					SilverGlow.gameObject.SetActive(true);

					GoldButton.gameObject.SetActive(true);
					GoldGlow.gameObject.SetActive(false);
					break;
				case WinterChestState.Silver:
					BronzeButton.gameObject.SetActive(false);
					BronzeGlow.gameObject.SetActive(false);

					SilverButton.gameObject.SetActive(false);
					SilverGlow.gameObject.SetActive(false);

					GoldButton.gameObject.SetActive(true);
					GoldGlow.gameObject.SetActive(true);
					break;
				case WinterChestState.Gold:
					BronzeButton.gameObject.SetActive(false);
					BronzeGlow.gameObject.SetActive(false);

					SilverButton.gameObject.SetActive(false);
					SilverGlow.gameObject.SetActive(false);

					GoldButton.gameObject.SetActive(false);
					GoldGlow.gameObject.SetActive(false);
					break;
				default:
					BronzeButton.gameObject.SetActive(true);
					BronzeGlow.gameObject.SetActive(true);

					SilverButton.gameObject.SetActive(true);
					SilverGlow.gameObject.SetActive(false);

					GoldButton.gameObject.SetActive(true);
					GoldGlow.gameObject.SetActive(false);
					break;
			}
		}

		/// <summary>
		/// Writes the tier after the given one to "big_img": Bronze gives Silver, Silver gives
		/// Gold, and any other value gives Bronze.
		/// </summary>
		public void UpdateBigChestImage(WinterChestState state, GameDataContext gameDataContext)
		{
			switch(state)
			{
				case WinterChestState.Bronze:
					gameDataContext.SetValue("ui.popup.winter_chest.big_img", WinterChestState.Silver, WorldType.First);
					break;
				case WinterChestState.Silver:
					gameDataContext.SetValue("ui.popup.winter_chest.big_img", WinterChestState.Gold, WorldType.First);
					break;
				// After Gold there is no next tier, so the image and the three text values are all
				// set to None.
				case WinterChestState.Gold:
					gameDataContext.SetValue("ui.popup.winter_chest.big_img", WinterChestState.None, WorldType.First);
					gameDataContext.SetValue("ui.popup.winter_chest.badge_text", "None", WorldType.First);
					gameDataContext.SetValue("ui.popup.winter_chest.coin_text", "None", WorldType.First);
					gameDataContext.SetValue("ui.popup.winter_chest.bucks_text", "None", WorldType.First);
					break;
				default:
					gameDataContext.SetValue("ui.popup.winter_chest.big_img", WinterChestState.Bronze, WorldType.First);
					break;
			}
		}
	}
}
