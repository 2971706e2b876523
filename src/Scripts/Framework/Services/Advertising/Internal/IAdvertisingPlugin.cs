/*
 * Advertising contract that is both a provider and a service and depends on the analytics service.
 * Interstitial and rewarded video calls are keyed by a string unit, with prepare, loading, loaded
 * and can-show queries alongside the show call, whose reloadAfterDismiss flag defaults to false.
 * Banner calls take no unit. Ad outcomes reach callers through callbacks registered per AdEvent,
 * which can be removed one by one or reset together.
 */
using System;
using BrataRen.Framework.Services.Analytics;

namespace BrataRen.Framework.Services.Advertising
{
    public interface IAdvertising : Framework.Services.IProvider, IHasOPDependency<IAnalyticsService>, IService
    {
        bool IsBannerShown();
        void ShowBanner();
        void HideBanner();
        void SetBannerPosition(BannerPosition bannerPosition);

        void ShowInterstitial(string adUnitId, bool reloadAfterDismiss = false);
        void PrepareInterstitial(string adUnitId);
        bool IsInterstitialLoaded(string adUnitId);
        bool IsInterstitialLoading(string adUnitId);
        bool CanShowInterstitial(string adUnitId);

        /* Show rewarded video */
        void EnableRewardedVideo();
        void PrepareRewardedVideo(string adUnitId);
        void ShowRewardedVideo(string adUnitId, bool reloadAfterDismiss = false);
        bool IsRewardedVideoLoaded(string unitType);
        bool IsRewardedVideoLoading(string unitType);
        bool CanShowRewardedVideo(string unitType);

        /* Events */
        void ResetListeners();
        void AddListener(AdEvent eventType, Action<AdEvent, AdEventData> callBack, bool singleFire = false);
        void RemoveListener(AdEvent eventType, Action<AdEvent, AdEventData> callBack);
    }
}
