/*
 * Game-side ad contract for rewarded video, interstitial and banner ads, combining IProvider and
 * IService. Rewarded video and interstitials each follow a prepare, can-show, show sequence.
 * ShowRewardedVideo takes a callback instead of returning a result, and the load-video event has
 * its own removal and presence queries alongside it.
 */
namespace BrataRen.CityMerge
{
    using System;
    using BrataRen.Framework.Services;
    using BrataRen.Framework.Services.Advertising;

    public delegate void LoadVideoEvent();

    public interface IAdProvider : IProvider, IService
    {
        void PrepareRewardedVideo();

        bool CanShowRewardedVideo();

        void ShowRewardedVideo(Action callback);

        AdService AddFailedToPlayListener(Action callback);

        void PrepareInterstitial();

        bool CanShowInterstitial();

        void ShowInterstitial();

        bool IsProcessing();

        void ShowBanner();

        void HideBanner();

        bool IsBannerShown();

        void SetBannerPosition(BannerPosition bannerPosition);

        event LoadVideoEvent LoadVideoEventHandler;

        void RemoveLoadVideoEventHandler();

        bool HasLoadVideoEventHandler();
    }
}
