/*
 * Wraps the MoPub Android consent API for GDPR. Read-only properties forward to MoPubAndroid, and
 * the methods load or show the consent dialog or grant or revoke consent. The constructor
 * subscribes to four MoPubManager events and turns each into a GDPREventData subtype. FireEvent
 * hands that payload to the listeners registered for its GDPREvent, and the finalizer
 * unsubscribes. Listener arrays are replaced on every change rather than edited, so a firing runs
 * over a fixed set of callbacks.
 */
using BrataRen.Framework.Services.Advertising;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BrataRen.Framework.Services.Advertising
{
    /// <summary>
    /// Base payload carrying only the event kind; subclasses add an error message or the before and
    /// after consent status.
    /// </summary>
    public class GDPREventData
    {
        public GDPREventData(GDPREvent type)
        {
            Type = type;
        }

        public GDPREvent Type { get; internal set; }

        public override string ToString()
        {
            return "GDPREvent(Type=" + Type + ")";
        }
    }

    public class GDPREventErrorData : GDPREventData
    {
        public GDPREventErrorData(GDPREvent type, string errorMessage) : base(type)
        {
            ErrorMessage = errorMessage;
        }

        public string ErrorMessage { get; internal set; }

        public override string ToString()
        {
            return "GDPREventErrorData(Type=" + Type + ", ErrorMessage=" + ErrorMessage + ")";
        }
    }

    public class GDPREventStatusChangedData : GDPREventData
    {
        /// <summary>
        /// Always tagged ConsentStatusChanged, so callers do not pass the type.
        /// </summary>
        public GDPREventStatusChangedData(ConsentStatus oldStatus, ConsentStatus newStatus, bool canCollectPersonalInformation) : base(GDPREvent.ConsentStatusChanged)
        {
            OldStatus = oldStatus;
            NewStatus = newStatus;
            CanCollectPersonalInformation = canCollectPersonalInformation;
        }

        public ConsentStatus OldStatus { get; internal set; }
        public ConsentStatus NewStatus { get; internal set; }
        public bool CanCollectPersonalInformation { get; internal set; }

        public override string ToString()
        {
            return "GDPREventStatusChangedData(OldStatus=" + OldStatus + ", NewStatus=" + NewStatus + ", CanCollectPersonalInformation=" + CanCollectPersonalInformation + ")";
        }
    }

    public class GDPRManager
    {
        private Dictionary<GDPREvent, Action<GDPRManager, GDPREventData>[]> _eventStorage = new Dictionary<GDPREvent, Action<GDPRManager, GDPREventData>[]>();

        public GDPRManager()
        {
            MoPubManager.OnConsentStatusChangedEvent += OnConsentStatusChangedEvent;
            MoPubManager.OnConsentDialogLoadedEvent += OnConsentDialogLoadedEvent;
            MoPubManager.OnConsentDialogFailedEvent += OnConsentDialogFailedEvent;
            MoPubManager.OnConsentDialogShownEvent += OnConsentDialogShownEvent;
        }

        public bool IsApplicable
        {
            get
            {
                // An unknown applicability, a null value from MoPub, is reported as false.
                return MoPubAndroid.IsGdprApplicable.HasValue ? MoPubAndroid.IsGdprApplicable.Value : false;
            }
        }

        public bool CanCollectPersonalInfo
        {
            get
            {
                return MoPubAndroid.CanCollectPersonalInfo;
            }
        }

        public ConsentStatus CurrentConsentStatus
        {
            get
            {
                // Cast from the MoPub value by number, so ConsentStatus must keep the same numeric
                // values as the MoPub status type.
                return (ConsentStatus) MoPubAndroid.CurrentConsentStatus;
            }
        }

        public bool IsConsentDialogLoaded
        {
            get
            {
                return MoPubAndroid.IsConsentDialogLoaded;
            }
        }

        public bool ShouldShowConsentDialog
        {
            get
            {
                return MoPubAndroid.ShouldShowConsentDialog;
            }
        }

        ~GDPRManager()
        {
            MoPubManager.OnConsentStatusChangedEvent -= OnConsentStatusChangedEvent;
            MoPubManager.OnConsentDialogLoadedEvent -= OnConsentDialogLoadedEvent;
            MoPubManager.OnConsentDialogFailedEvent -= OnConsentDialogFailedEvent;
            MoPubManager.OnConsentDialogShownEvent -= OnConsentDialogShownEvent;
        }

        public void LoadConsentDialog()
        {
            MoPubAndroid.LoadConsentDialog();
        }

        public void ShowConsentDialog()
        {
            MoPubAndroid.ShowConsentDialog();
        }

        public void GrantConsent()
        {
            MoPubAndroid.PartnerApi.GrantConsent();
        }

        public void RevokeConsent()
        {
            MoPubAndroid.PartnerApi.RevokeConsent();
        }

        void OnConsentStatusChangedEvent(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus, bool canCollectPersonalInformation)
        {
            // Both statuses are cast numerically from MoPub's Consent.Status to ConsentStatus.
            FireEvent(new GDPREventStatusChangedData((ConsentStatus) oldStatus, (ConsentStatus) newStatus, canCollectPersonalInformation));
        }

        private void OnConsentDialogLoadedEvent()
        {
            FireEvent(new GDPREventData(GDPREvent.ConsentDialogLoaded));
        }

        private void OnConsentDialogFailedEvent(string errorMessage)
        {
            FireEvent(new GDPREventErrorData(GDPREvent.ConsentDialogFailed, errorMessage));
        }

        private void OnConsentDialogShownEvent()
        {
            FireEvent(new GDPREventData(GDPREvent.ConsentDialogShown));
        }

        public void AddEventListener(GDPREvent type, Action<GDPRManager, GDPREventData> callback)
        {
            if (callback == null) throw new ArgumentNullException("callback");

            // Copies the existing array into a list, appends, then stores a new array, so an array
            // that FireEvent is already iterating stays unchanged. The same callback added twice
            // is stored and invoked twice.
            List<Action<GDPRManager, GDPREventData>> actions = _eventStorage.ContainsKey(type) ? new List<Action<GDPRManager, GDPREventData>>(_eventStorage[type]) : new List<Action<GDPRManager, GDPREventData>>();
            actions.Add(callback);
            _eventStorage[type] = actions.ToArray();
        }
        
        public void RemoveEventListener(GDPREvent type, Action<GDPRManager, GDPREventData> callback)
        {
            if (!_eventStorage.ContainsKey(type)) return;

            var actions = new List<Action<GDPRManager, GDPREventData>>(_eventStorage[type]);
            // Removes only the first matching occurrence, and deletes the key when its last
            // callback goes, so the count in ToString covers only event types that have listeners.
            if (actions.Contains(callback))
            {
                actions.Remove(callback);

                if (actions.Count == 0)
                {
                    _eventStorage.Remove(type);
                }
                else
                {
                    _eventStorage[type] = actions.ToArray();
                }
            }
        }

        public void RemoveEventListeners(GDPREvent type)
        {
            if (!_eventStorage.ContainsKey(type)) return;

            _eventStorage.Remove(type);
        }
        
        public void RemoveAllEventListeners()
        {
            _eventStorage.Clear();
        }

        public void FireEvent(GDPREventData data)
        {
            // Events with no registered listener are ignored silently.
            if (!_eventStorage.ContainsKey(data.Type)) return;

            // Holds the array current at this moment; listeners added or removed by a callback
            // take effect from the next firing.
            var actions = _eventStorage[data.Type];
            foreach (Action<GDPRManager, GDPREventData> item in actions)
            {
                item.Invoke(this, data);
            }
        }

        public override string ToString()
        {
            // Reads every MoPub property afresh on each call; the trailing count is the number of
            // event types with listeners, not the number of callbacks.
            return "GDPRManager(IsApplicable=" + IsApplicable + ", CanCollectPersonalInfo=" + CanCollectPersonalInfo + ", CurrentConsentStatus=" + CurrentConsentStatus + ", IsConsentDialogLoaded=" + IsConsentDialogLoaded + ", ShouldShowConsentDialog=" + ShouldShowConsentDialog + ") with " + _eventStorage.Count + " Event Binding";
        }
    }
}
