/*
 * Wraps the shared ads service for the game's interstitial, rewarded video and banner placements,
 * using the fixed placement names "INTERSTITIAL" and "REWARDED_VID". Start subscribes to three
 * rewarded-ad events and Destroy removes the same three, so the two are used as a pair. Before an
 * ad is shown, the ad kind is recorded in EndGameTracker.typeInt, which the end and start
 * analytics events read later. A rewarded callback is held until the reward event arrives. The
 * failed-to-play callback set through AddFailedToPlayListener is held until a failure event or a
 * reward clears it.
 */
using BrataRen.CityMerge.Data;
using BrataRen.CityMerge.Trackers;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Advertising;
using BrataRen.Framework.Services.Analytics;
using BrataRen.Framework.Services.Database;
using System;
using UnityEngine;

namespace BrataRen.CityMerge
{
    public class AdService : IAdProvider
    {
        /// <summary>
        /// Rewarded-video callback, stored by ShowRewardedVideo only when the ad can be shown;
        /// HandleOnRewardedReceived invokes it once and then clears it.
        /// </summary>
        private Action showCallback;
        /// <summary>
        /// Set by AddFailedToPlayListener and cleared after it fires on a failed play; it is also
        /// cleared when a reward arrives, so a later failure can't run a handler from an earlier
        /// show.
        /// </summary>
        private System.Action _rewardedFailedToPlayCallback;

        public AdService()
        {
        }

        public void Awake()
        {
        }

        public void Start()
        {
            // Every subscription made here must be matched in Destroy, which removes the same
            // three handler and event pairs.
            CityMergeServices.GetAds().AddListener(AdEvent.REWARDED_LOADED, HandleOnVideoLoaded, false);
            CityMergeServices.GetAds().AddListener(AdEvent.REWARDED_REWARD_RECEIVED, HandleOnRewardedReceived, false);
            CityMergeServices.GetAds().AddListener(AdEvent.REWARDED_FAILED_TO_PLAY, HandleOnRewardedFailedToPlay, false);
        }

        public void Destroy()
        {
            CityMergeServices.GetAds().RemoveListener(AdEvent.REWARDED_LOADED, HandleOnVideoLoaded);
            CityMergeServices.GetAds().RemoveListener(AdEvent.REWARDED_REWARD_RECEIVED, HandleOnRewardedReceived);
            CityMergeServices.GetAds().RemoveListener(AdEvent.REWARDED_FAILED_TO_PLAY, HandleOnRewardedFailedToPlay);
        }

        public bool CanShowInterstitial()
        {
            var persistency = ServiceLocator.Instance.GetService<IPersistencyService>();
            var dataProvider = ServiceLocator.Instance.GetService<DataProvider>();

            // Interstitials need the "Shop" flag stored as true and the "RemoveAds" flag unset.
            // Both default to false when absent, so with no saved flags this returns false.
            if (!persistency.GetBool("Shop", false) || persistency.GetBool("RemoveAds", false))
                return false;

            return CityMergeServices.GetAds().CanShowInterstitial("INTERSTITIAL");
        }

		public bool CanShowRewardedVideo()
		{
			return CityMergeServices.GetAds().CanShowRewardedVideo("REWARDED_VID");
		}

		public void PrepareInterstitial()
		{
			// A load is requested only when the placement is neither loaded nor already loading,
			// so repeated calls don't start duplicate loads.
			if (!CityMergeServices.GetAds().IsInterstitialLoaded("INTERSTITIAL") && !CityMergeServices.GetAds().IsInterstitialLoading("INTERSTITIAL"))
				CityMergeServices.GetAds().PrepareInterstitial("INTERSTITIAL");
		}

        public void PrepareRewardedVideo()
        {
            // Same guard as PrepareInterstitial, applied to the rewarded placement.
            if (!CityMergeServices.GetAds().IsRewardedVideoLoaded("REWARDED_VID") && !CityMergeServices.GetAds().IsRewardedVideoLoading("REWARDED_VID"))
                CityMergeServices.GetAds().PrepareRewardedVideo("REWARDED_VID");
        }

        public void ShowInterstitial()
        {
            // When the interstitial can't be shown now, a load is started instead so that a later
            // call can succeed; nothing is shown in that case.
            if (CanShowInterstitial())
            {
                // The value 1 selects "interstitial" in the type tables of EndGameTracker and
                // StartGameTracker; StartGameTracker resets it to 0 after sending its start event.
                EndGameTracker.typeInt = 1;
                CityMergeServices.GetAds().ShowInterstitial("INTERSTITIAL", true);
            }
            else
                PrepareInterstitial();
        }

        public bool IsProcessing()
        {
            // Always reports that no ad is in progress.
            return false;
        }

        public void ShowRewardedVideo(Action callback = null)
        {
            // If the ad can't be shown, the callback is dropped rather than stored, and only a
            // load is requested.
            if (CanShowRewardedVideo())
            {
                showCallback = callback;
                // The value 2 maps to "rewarded" in both trackers' type tables.
                EndGameTracker.typeInt = 2;
                CityMergeServices.GetAds().ShowRewardedVideo("REWARDED_VID", true);
            }
            else
                PrepareRewardedVideo();

        }

        /// <summary>
        /// Returns this so the call can be chained before ShowRewardedVideo. Only one failure
        /// handler is held, so a second call replaces the first.
        /// </summary>
        public AdService AddFailedToPlayListener(System.Action callback)
        {
            _rewardedFailedToPlayCallback = callback;
            return this;
        }

        public void ShowBanner()
        {
            var persistency = ServiceLocator.Instance.GetService<IPersistencyService>();
            // The banner is suppressed once "RemoveAds" is set; unlike interstitials, the "Shop"
            // flag is not checked here.
            if (!persistency.GetBool("RemoveAds", false))
            {
                Debug.Log("***** showBanner called: " + !persistency.GetBool("RemoveAds", false));
                CityMergeServices.GetAds().ShowBanner();
            }
        }

        public void HideBanner()
        {
            CityMergeServices.GetAds().HideBanner();
        }

        public bool IsBannerShown()
        {
            return CityMergeServices.GetAds().IsBannerShown();
        }

		public void SetBannerPosition(BannerPosition bannerPosition)
		{
			CityMergeServices.GetAds().SetBannerPosition(bannerPosition);
			Debug.Log("***** set banner position called: " + bannerPosition);
		}

        /// <summary>
        /// Forwards the rewarded-loaded event to subscribers of LoadVideoEventHandler; the event
        /// arguments are ignored.
        /// </summary>
        void HandleOnVideoLoaded(AdEvent arg1, AdEventData arg2)
        {
            OnLoadVideoEvent();
        }

        void HandleOnRewardedReceived(AdEvent arg1, AdEventData arg2)
        {
            // The reward runs only if ShowRewardedVideo stored a callback. Both callbacks are
            // cleared afterwards, so one show grants one reward.
            if (showCallback != null)
            {
                showCallback.Invoke();
                showCallback = null;
                _rewardedFailedToPlayCallback = null;
            }
        }

        void HandleOnRewardedFailedToPlay(AdEvent arg1, AdEventData arg2)
        {
            // Only the failure handler is cleared here; showCallback stays stored until a reward
            // event arrives.
            if (_rewardedFailedToPlayCallback != null)
            {
                _rewardedFailedToPlayCallback.Invoke();
                _rewardedFailedToPlayCallback = null;
            }
        }

        string LogAdEventData(AdEventData adEventData)
        {
            // Builds "adUnitInfo; networkName" followed by a newline, then appends each
            // networkData entry as "key: value". For example, entries a=1 and b=2 give "a: 1b: 2".
            string str = adEventData.adUnitInfo + "; " + adEventData.networkName + "\n";
            if (adEventData.networkData != null)
            {
                foreach (var pair in adEventData.networkData)
                {
                    str += pair.Key + ": " + pair.Value;
                }
            }
            return str;
        }

        #region Event Handling
        public event LoadVideoEvent LoadVideoEventHandler;
        /// <summary>
        /// Drops every subscriber at once, including ones added elsewhere.
        /// </summary>
        public void RemoveLoadVideoEventHandler() { LoadVideoEventHandler = null; }
        public bool HasLoadVideoEventHandler() { return LoadVideoEventHandler != null; }
        protected virtual void OnLoadVideoEvent()
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call can't lead to invoking null.
            LoadVideoEvent handler = LoadVideoEventHandler;
            if (handler != null)
            {
                handler();
            }
        }
        #endregion
    }
}
