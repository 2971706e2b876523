/*
 * Drives the accumulated-currency popup: the constructor fetches the view registered as
 * accumulated_currency_panel, registers itself under the same id and wires four view buttons to
 * handlers. Both rewarded buttons share one flow. If an ad is ready it plays at once; otherwise
 * the button shows loadingVideo, a one-shot load handler plays the ad once it has loaded, and a
 * 5-second delayed call gives up if that handler is still pending. After a completed ad, the
 * matching grant method closes the panel and has the active world's BackgroundSpawnController pay
 * out the offline gain.
 */
using BrataRen.CityMerge.Controllers;
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.UI.Views;
using BrataRen.CityMerge.WorldArea;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.UI;
using System;
using System.Linq;
using System.Text;
using BrataRen.CityMerge.Audio;
using UnityEngine;

using Object = System.Object;

namespace BrataRen.CityMerge.UI
{
	public class AccumulatedCurrencyPanelController : IUIController
	{
		private UINavigationController navigationController;
		private readonly World[] _worlds;
		private AccumulatedCurrencyPanelView panelView;
		private GameDataContext _gameDataContext;

		public AccumulatedCurrencyPanelController(UINavigationController navigationController, World[] worlds,
			GameDataContext gameDataContext)
		{
			this.navigationController = navigationController;
			_worlds = worlds;
			_gameDataContext = gameDataContext;
			panelView = navigationController.GetRegisteredView<AccumulatedCurrencyPanelView>("accumulated_currency_panel");
			navigationController.RegisterController(this, "accumulated_currency_panel");
			panelView.BindOnCloseButton(OnPanelClose);
			panelView.BindOnExtraCloseButton(OnExtraPanelClose);
			panelView.BindOnRewardedButton(OnRewardedDoubleOffline);
			panelView.BindOnExtraRewardedButton(OnRewardedExtraDoubleOffline);
		}

		/// <summary>
		/// Resolved on every access from World.ActiveWorld, so the payout goes to whichever world
		/// is active when the ad completes.
		/// </summary>
		private BackgroundSpawnController BackgroundSpawnController
		{
			get { return _worlds[(int) World.ActiveWorld].BackgroundSpawnController; }
		}

		void OnGiveRewardDoubleOffline()
		{
			navigationController.CloseView(panelView.viewId, true);

			DataProvider dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			var playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
			// The true branch needs two checks to pass: experience for WorldType.First (whatever
			// world is active) of at least 425, and at least 12 hours since the extra-double time
			// stored for the active world.
			var level =  playerData.GetExperience(WorldType.First);
			var boolLevel = level >= 425;
			var timeToCheck = playerData.GetExtraDoubleGoldTime(World.ActiveWorld);
			// The stored value is in ticks, as written by OnGiveRewardExtraDoubleOffline from
			// DateTime.Now.Ticks; a stamp taken 13 hours ago gives 13 and passes.
			var dateToCheck = new DateTime(timeToCheck);
			var span = DateTime.Now - dateToCheck;
			var boolTime = span.TotalHours >= 12;
			Debug.Log("+% OnGiveRewardDoubleOffline");
			Debug.Log("+% OnGiveRewardDoubleOffline bool : " + (boolLevel && boolTime));
			
			// When both checks pass, the payout is called with true and no other view is pushed;
			// otherwise it is called with false and doubled_panel follows.
			if (boolLevel && boolTime)
			{
				BackgroundSpawnController.GiveDoubleOfflineGainRewarded(true);
			}
			else
			{
				BackgroundSpawnController.GiveDoubleOfflineGainRewarded(false);
				navigationController.PushView("doubled_panel");
			}
		}

		void OnGiveRewardExtraDoubleOffline()
		{
			navigationController.CloseView(panelView.viewId);
			DataProvider dataProvider = ServiceLocator.Instance.GetService<DataProvider>();
			PlayerData playerData = dataProvider.GetSingleData<PlayerData>("Data/defaultPlayerData");
			// This stamp is the value the 12-hour check in OnGiveRewardDoubleOffline reads back
			// for this world.
			playerData.SetExtraDoubleGoldTime(World.ActiveWorld, DateTime.Now.Ticks);
			BackgroundSpawnController.GiveExtraDoubleOfflineGainRewarded();
			navigationController.PushView("doubled_panel");
			Debug.Log(" &&&&&onGiveReward");
		}

		private void OnRewardedDoubleOffline()
		{
			Debug.Log("pressed rewarded button from doubleOfflineGainRewardedButton");
			// Presses are ignored while the ad manager is processing, so repeated taps do not
			// start another ad.
			if (!CityMergeServices.GetAdManager().IsProcessing())
			{
				if (CityMergeServices.GetAdManager().CanShowRewardedVideo())
				{
					CityMergeServices.GetAdManager()
						.AddFailedToPlayListener(OnRewardedFailedToPlay)
						.ShowRewardedVideo(OnGiveRewardDoubleOffline);
				}
				else
				{
					_gameDataContext.SetRewardedButtonState("loadingVideo");
					LeanTween.delayedCall(5, ChangeRewardedState);
					// Any earlier pending load handler is removed before this one is added, and
					// the handler removes itself before showing the ad, so one load plays one ad.
					CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
					CityMergeServices.GetAdManager().LoadVideoEventHandler += () =>
					{
						CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
						_gameDataContext.SetRewardedButtonState("watchRewarded");
						CityMergeServices.GetAdManager()
							.AddFailedToPlayListener(OnRewardedFailedToPlay)
							.ShowRewardedVideo(OnGiveRewardDoubleOffline);
					};
				}
			}
		}

		/// <summary>
		/// Same flow as OnRewardedDoubleOffline, but the completed ad grants through
		/// OnGiveRewardExtraDoubleOffline.
		/// </summary>
		private void OnRewardedExtraDoubleOffline()
		{
			Debug.Log("pressed rewarded button from doubleOfflineGainRewardedButton");
			if (!CityMergeServices.GetAdManager().IsProcessing())
			{
				if (CityMergeServices.GetAdManager().CanShowRewardedVideo())
				{
					CityMergeServices.GetAdManager()
						.AddFailedToPlayListener(OnRewardedFailedToPlay)
						.ShowRewardedVideo(OnGiveRewardExtraDoubleOffline);
				}
				else
				{
					_gameDataContext.SetRewardedButtonState("loadingVideo");
					LeanTween.delayedCall(5, ChangeRewardedState);
					CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
					CityMergeServices.GetAdManager().LoadVideoEventHandler += () =>
					{
						CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
						_gameDataContext.SetRewardedButtonState("watchRewarded");
						CityMergeServices.GetAdManager()
							.AddFailedToPlayListener(OnRewardedFailedToPlay)
							.ShowRewardedVideo(OnGiveRewardExtraDoubleOffline);
					};
				}
			}
		}

		private void OnRewardedFailedToPlay()
		{
			ErrorPanelController.Show(navigationController, _gameDataContext, true);
		}

		/// <summary>
		/// Runs 5 seconds after a load was requested; a handler still present means the video has
		/// not loaded, so the error panel shows, the handler is dropped and the button returns to
		/// watchRewarded.
		/// </summary>
		private void ChangeRewardedState()
		{
			if (CityMergeServices.GetAdManager().HasLoadVideoEventHandler())
			{
				ErrorPanelController.Show(navigationController, _gameDataContext);
				CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
				_gameDataContext.SetRewardedButtonState("watchRewarded");
			}
		}

		private void OnPanelClose()
		{
			CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
			navigationController.CloseView(panelView.viewId);
		}
		
		
		private void OnExtraPanelClose()
		{
			// Writes the doubled-amount text for WorldType.First from two PlayerPrefs strings,
			// each in the same color tag; a missing key contributes an empty string.
			_gameDataContext.SetValue("ui.popup.accumulated.description.double.amount",
				string.Format("<color=#FF8700FF>{0}</color><color=#FF8700FF>{1}</color>",
					PlayerPrefs.GetString("newValhack",string.Empty), PlayerPrefs.GetString("formatCharhack",string.Empty)),WorldType.First);
			
			CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
			navigationController.CloseView(panelView.viewId);
			navigationController.PushView("doubled_panel");
		}

		public void OnViewAppear()
		{
			// Resets the button on every appearance, clearing a loadingVideo state left from an
			// earlier visit.
			_gameDataContext.SetRewardedButtonState("watchRewarded");
			Debug.Log("%+ accumulated_currency_panel appeared");
		}
		
		public void OnViewDisappear()
		{
			Debug.Log("%+ accumulated_currency_panel disappear");
		}
	}
}
