/*
 * Shows a shared error popup for rewarded ads, which other panel controllers open through the
 * static Show method. Show writes one of two messages to the data context before pushing the
 * panel. Each time the popup appears, it asks the ad manager to prepare another rewarded video.
 */
using BrataRen.CityMerge.UI.Views;
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.UI;

namespace BrataRen.CityMerge.UI
{
    public class ErrorPanelController : IUIController
    {
        private static string _noVideo = "Sorry,there are no videos\navailable.Try again later.";
        private static string _failedToPlay = "Sorry, something is wrong!\nTry again later.";
        
        private readonly UINavigationController navigationController;
        private readonly ErrorPanelView panelView;

        public ErrorPanelController(UINavigationController navigationController)
        {
            this.navigationController = navigationController;

            panelView = navigationController.GetRegisteredView<ErrorPanelView>("error_panel");
            navigationController.RegisterController(this, "error_panel");

            panelView.BindOnCloseButton(OnPanelClose);
        }

        private void OnPanelClose()
        {
            navigationController.CloseView(panelView.viewId, false);
            
        }

        public void OnViewAppear()
        {
            CityMergeServices.GetAdManager().PrepareRewardedVideo();
        }

        public static void Show(UINavigationController navigation, GameDataContext gameDataContext, bool isFailed = false)
        {
            // With isFailed true the failed-to-play text is used, as callers pass when a video
            // could not play. The default false gives the no-video text, used when no video loaded
            // in time.
            gameDataContext.SetValue("ui.popup.rewarded.error.text",isFailed ? _failedToPlay : _noVideo,WorldArea.WorldType.First);
            navigation.PushView("error_panel",false);
        }

        public void OnViewDisappear()
        {
        }
    }
}
