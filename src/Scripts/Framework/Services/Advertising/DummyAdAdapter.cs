/*
 * Stands in for a real ad network. Every availability check reports ready, and show, hide and
 * prepare calls just log and synchronously fire the matching events with null data. Listeners live
 * in two per-event tables, a list of persistent callbacks and a queue of single-fire ones, which
 * ResetListeners rebuilds. Start calls ResetListeners, so listeners must be added after Start.
 * Analytics registration is accepted and ignored.
 */
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.Services.Advertising
{
	public class DummyAdAdapter : IAdvertising, IProvider, IHasOPDependency<IAnalyticsService>, IService
	{
		private Dictionary<AdEvent, List<Action<AdEvent, AdEventData>>> _listeners;
		private Dictionary<AdEvent, Queue<Action<AdEvent, AdEventData>>> _oneTimeListeners;

		private readonly string _prefix = "[DummyAdAdapter] ";
		
		public DummyAdAdapter()
		{
		}
		
		// Helpers
		private void Log(IComparable<string> toPrint)
		{
			Debug.Log(_prefix + toPrint);
		}
		
		#region Services
		public void Awake()
		{
			
		}
		
		public void Start()
		{
			ResetListeners();
		}
		
		public void Destroy()
		{
			
		}
		
		private void OnAdSettingChange()
		{
			
		}
		#endregion
		
		#region RewardedVID
		public void EnableRewardedVideo()
		{
			Log("Enabling rewarded video!");
		}
		
		public void PrepareRewardedVideo(string infoId)
		{
			Log("Preparing rewarded video!");
		}
		
		public bool CanShowRewardedVideo(string infoId)
		{
			return true;
		}
		
		/// <summary>
		/// Fires shown, dismissed and reward received in that order before returning, so listeners
		/// run inside this call; reloadAfterDismiss is ignored.
		/// </summary>
		public void ShowRewardedVideo(string infoId, bool reloadAfterDismiss = false)
		{
			Log("Showing rewarded video!");
			FireListeners(AdEvent.REWARDED_SHOWN, null);
			
			FireListeners(AdEvent.REWARDED_DISMISSED, null);
			FireListeners(AdEvent.REWARDED_REWARD_RECEIVED, null);
		}

		public bool IsRewardedVideoLoaded(string infoId)
		{
			return true;
		}
		
		public bool IsRewardedVideoLoading(string infoId)
		{
			return false;
		}

		#endregion
		
		#region Banner
		public void ShowBanner()
		{
			Log("Showing banner");
			FireListeners(AdEvent.BANNER_SHOWN, null);
		}

		public void HideBanner()
		{
			Log("Hiding banner");
			FireListeners(AdEvent.BANNER_DISMISSED, null);
		}
		
		public bool IsBannerShown()
		{
			return true;
		}
		
		public void SetBannerPosition(BannerPosition bannerPosition)
		{
			Log("Banner position is set to: " + bannerPosition);
		}
		#endregion

		#region Interstitial
		public bool CanShowInterstitial(string infoId)
		{
			return true;
		}

	    public void ShowInterstitial(string infoId, bool reloadAfterDismiss = false)
		{
			Log("Showing interstitial of type: " + infoId);

			FireListeners(AdEvent.INTERSTITIAL_SHOWN, null);
		
			FireListeners(AdEvent.INTERSTITIAL_DISMISSED, null);
		}

		public void PrepareInterstitial(string infoId)
		{
			Log("Preparing interstitial of type: " + infoId);
			
			FireListeners(AdEvent.INTERSTITIAL_LOADED, null);
		}

		public bool IsInterstitialLoaded(String infoId)
		{
			return true;
		}
		
		public bool IsInterstitialLoading(String infoId)
		{
			return false;
		}
		#endregion
	
		#region Event Listeners
		public void ResetListeners()
		{
			_listeners = new Dictionary<AdEvent, List<Action<AdEvent, AdEventData>>>();
			_oneTimeListeners = new Dictionary<AdEvent, Queue<Action<AdEvent, AdEventData>>>();

			// Every AdEvent value gets an empty list and queue, so later indexing by any event
			// never misses a key.
			foreach (AdEvent state in Enum.GetValues(typeof(AdEvent)))
			{
				_listeners[state] = new List<Action<AdEvent, AdEventData>>();
				_oneTimeListeners[state] = new Queue<Action<AdEvent, AdEventData>>();
			}
		}

		public void AddListener(AdEvent eventType, Action<AdEvent, AdEventData> callBack, bool singleFire = false)
		{
			if (singleFire) {
				// A single-fire callback runs once, on the next firing of that event, and is then
				// gone.
				_oneTimeListeners[eventType].Enqueue(callBack);
			} else {
				_listeners[eventType].Add (callBack);
			}
		}
		
		public void RemoveListener(AdEvent eventType, Action<AdEvent, AdEventData> callBack)
		{
			// Affects persistent callbacks only; a queued single-fire callback stays until it
			// fires.
			_listeners[eventType].Remove(callBack);
		}
		
		private void FireListeners(AdEvent eventType, AdEventData eventData)
		{
			// Single-fire callbacks run first and are dequeued before they are invoked, so one
			// added during this loop for the same event also runs in this firing.
			while (_oneTimeListeners[eventType].Count > 0) {
				_oneTimeListeners[eventType].Dequeue().Invoke(eventType, eventData);
			}
			
			// Iterates a copy, so a callback may add or remove persistent listeners without
			// breaking the loop; such changes apply from the next firing.
			foreach(Action<AdEvent, AdEventData> action in _listeners[eventType].ToArray())
			{
				action.Invoke(eventType, eventData);
			}
		}
		#endregion
		
		#region Extra Params
		public void RegisterProvider(IAnalyticsService provider)
		{
			Debug.Log ("[DummyAdAdapter] Analytics disabled for editor!");
		}
		#endregion
	}
}
