// Stand-in for the MoPub ad network adapter: hands on to DummyAdAdapter, so banners show and ads load and complete; each ad request and show is tracked through the project's AdUtility ("ad_request"). While the device is offline no rewarded video is filled.
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.Services.Advertising
{
    public class MoPubAdapter : DummyAdAdapter, IAdvertising {
        private readonly AdUtility adUtility = new AdUtility();

        public MoPubAdapter(List<AdUnitInfo> adUnitInfos, string bannerInfoId, bool bannerAtBottom, string[] interstitialInfoIds,
            string[] rewardedVideoInfoIds, bool testMode, List<AdUnitInfo> testAdUnitInfos, bool autoLoad) : base() {
        }

        public new void RegisterProvider(Analytics.IAnalyticsService provider) {
            adUtility.RegisterProvider(provider);
        }

        public new void PrepareInterstitial(string infoId) {
            adUtility.TrackAdEvent("request", infoId, "interstitial");
            base.PrepareInterstitial(infoId);
        }

        public new void ShowInterstitial(string infoId, bool reloadAfterDismiss = false) {
            adUtility.TrackAdEvent("show", infoId, "interstitial");
            base.ShowInterstitial(infoId, reloadAfterDismiss);
        }

        public new void PrepareRewardedVideo(string infoId) {
            adUtility.TrackAdEvent("request", infoId, "rewarded");
            base.PrepareRewardedVideo(infoId);
        }

        public new bool CanShowRewardedVideo(string infoId) {
            return IsRewardedVideoLoaded(infoId);
        }

        public new bool IsRewardedVideoLoaded(string infoId) {
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        public new void ShowRewardedVideo(string infoId, bool reloadAfterDismiss = false) {
            adUtility.TrackAdEvent("show", infoId, "rewarded");
            base.ShowRewardedVideo(infoId, reloadAfterDismiss);
        }
    }
}
