/*
 * Drives the double gold production panel, where watching a rewarded video calls the stackable
 * service for the active world. A ready video plays at once. Otherwise the button switches to a
 * loading state and one load handler plays the video when it arrives, while a 5 second timer shows
 * the error panel if the video has not loaded by then. The button state and panel values live in
 * the shared GameDataContext.
 */
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI
{
    public class DoubleGoldProductionPanelController : IUIController
    {
        private readonly UINavigationController navigationController;
        private readonly DoubleGoldProductionPanelView panelView;

        private GameDataContext _gameDataContext;

        public DoubleGoldProductionPanelController(UINavigationController navigationController,
            GameDataContext gameDataContext)
        {
            this.navigationController = navigationController;
            _gameDataContext = gameDataContext;

            // The view id must match the id passed to RegisterController so the navigation
            // controller pairs this controller with this view.
            panelView =
                navigationController.GetRegisteredView<DoubleGoldProductionPanelView>("double_gold_production_panel");
            navigationController.RegisterController(this, "double_gold_production_panel");

            panelView.BindOnCloseButton(OnPanelClose);
            panelView.BindOnRewardedButton(OnRewarded);
        }

        private void OnPanelClose()
        {
            // Dropping the pending load handler keeps a video that finishes loading after the
            // panel closes from playing and granting the reward.
            CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
            navigationController.CloseView(panelView.viewId, false);
        }

        private void OnGiveReward()
        {
            // Passes 7500 with whichever world is active when the video finishes.
            CityMergeServices.GetStackableService()
                .AddStackableTime(7500f, WorldArea.World.ActiveWorld);
        }

        private void OnRewarded()
        {
            Debug.Log("pressed rewarded button from doubleProductionRewardedButton");

            // Presses while the ad manager is processing are ignored, so repeated taps do not
            // start a second sequence.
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
                    // Clearing before adding leaves at most one pending handler even after several
                    // presses.
                    CityMergeServices.GetAdManager().RemoveLoadVideoEventHandler();
                    CityMergeServices.GetAdManager().LoadVideoEventHandler += () =>
                    {
                        // The handler removes itself first so it runs once, then resets the button
                        // and plays the video with the same callbacks as the ready path.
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
            // A handler still present after 5 seconds means no video loaded, so the no-video error
            // shows, the pending play is cancelled and the button resets; if the load already
            // fired, nothing happens.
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
            _gameDataContext.SetValue("ui.doublegold.fill.state",
                WorldArea.World.ActiveWorld.ToString(), WorldArea.WorldType.First);
        }

        public void OnViewDisappear()
        {
        }
    }
}
