/*
 * Drives the faster crates popup, which grants a timed crate speed-up for watching a rewarded
 * video. The rewarded flow matches the double gold panel's: a ready video plays at once. Otherwise
 * the button shows loading, a single load handler plays the video when it arrives, and a 5 second
 * timer shows the error panel if it has not. On reward, RemainingTime on the
 * FasterCratesController is set from GameConfig and the popup closes. Opening the popup resets the
 * button and refreshes the slow and fast texts through GameDataContext.
 */
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.Services;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;
using BrataRen.CityMerge.Trackers;
using Game.Scripts.Controllers;

namespace BrataRen.CityMerge.UI
{
    public class FasterCratesPanelController : IUIController
    {
        private readonly UINavigationController navigationController;
        private readonly FasterCratesPanelView panelView;
        private FasterCratesController _fasterCratesController;
        private GameConfig _gameConfig;
        private GameDataContext _gameDataContext;

        public FasterCratesPanelController(UINavigationController navigationController,FasterCratesController fasterCratesController, GameConfig gameConfig,GameDataContext gameDataContext)
        {
            this.navigationController = navigationController;
            _gameDataContext = gameDataContext;
            _fasterCratesController = fasterCratesController;
            this._gameConfig = gameConfig;

            panelView = navigationController.GetRegisteredView<FasterCratesPanelView>("faster_crates_popup");
            navigationController.RegisterController(this, "faster_crates_popup");

            panelView.BindOnCloseButton(OnPanelClose);
            panelView.BindOnRewardedButton(OnRewarded);
        }

        private void OnPanelClose()
        {
            // Dropping the pending load handler on close keeps a late-loading video from playing
            // for a closed popup.
            CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
            navigationController.CloseView(panelView.viewId, false);
        }

        private void OnGiveReward()
        {
            // Assigns rather than adds, so watching again restarts the timer at fasterCratesTime
            // instead of extending it.
            _fasterCratesController.RemainingTime = _gameConfig.fasterCratesTime;
            navigationController.CloseView("faster_crates_popup", false);
            Debug.Log("watch faster crates rewarded : " + _gameConfig.fasterCratesTime);
        }

        private void OnRewarded()
        {
            Debug.Log("pressd faster crates rewarded");

            Debug.Log("pressed rewarded button from doubleProductionRewardedButton");

            // Presses while the ad manager is processing are ignored.
            if (!CityMergeServices.GetAdManager().IsProcessing())
            {
                if (CityMergeServices.GetAdManager().CanShowRewardedVideo())
                {
                    CityMergeServices.GetAdManager()
                        .AddFailedToPlayListener(OnRewardedFailedToPlay).ShowRewardedVideo(OnGiveReward);
                }
                else
                {
                    _gameDataContext.SetRewardedButtonState("loadingVideo");
                    LeanTween.delayedCall(5f, ChangeRewardedState);
                    // Clearing before adding leaves at most one pending handler even after
                    // repeated presses.
                    CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                    CityMergeServices.GetAdManager().LoadVideoEventHandler += () =>
                    {
                        // Removing itself first makes the handler run only once before it plays
                        // the video.
                        CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                        _gameDataContext.SetRewardedButtonState("watchRewarded");

                        CityMergeServices.GetAdManager()
                            .AddFailedToPlayListener(OnRewardedFailedToPlay).ShowRewardedVideo(OnGiveReward);
                    };
                }
            }
        }

        private void OnRewardedFailedToPlay()
        {
            ErrorPanelController.Show(navigationController, _gameDataContext, true);
        }

        private void ChangeRewardedState()
        {
            // If the handler still exists after 5 seconds, no video loaded, so the no-video error
            // shows, the pending play is cancelled and the button is reset.
            if (CityMergeServices.GetAdManager().HasLoadVideoEventHandler())
            {
                ErrorPanelController.Show(navigationController, _gameDataContext);

                CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                _gameDataContext.SetRewardedButtonState("watchRewarded");
            }
        }

        public void OnViewAppear()
        {
            _gameDataContext.SetRewardedButtonState("watchRewarded");
            _gameDataContext.UpdateFasterCratesPopupSlowFastTexts();
        }

        public void OnViewDisappear()
        {
        }
    }
}
