// Stand-in for the MoPub Unity SDK's consent API (MoPubBase, MoPubAndroid, MoPubManager): keeps the consent it is given.
using System;

public class MoPubBase {
    public static class Consent {
        public enum Status {
            Unknown,
            Denied,
            DoNotTrack,
            PotentialWhitelist,
            Consented
        }
    }
}

public class MoPubAndroid : MoPubBase {
    private static Consent.Status consentStatus = Consent.Status.Unknown;
    private static bool consentDialogLoaded;

    public static bool? IsGdprApplicable {
        // This is fixed at true. The SDK gives null until it knows whether GDPR applies.
        get { return true; }
    }

    public static bool CanCollectPersonalInfo {
        get { return consentStatus == Consent.Status.Consented; }
    }

    public static Consent.Status CurrentConsentStatus {
        get { return consentStatus; }
    }

    public static bool IsConsentDialogLoaded {
        get { return consentDialogLoaded; }
    }

    public static bool ShouldShowConsentDialog {
        get { return consentStatus == Consent.Status.Unknown; }
    }

    /// <summary>
    /// This marks the dialog as loaded and raises the event at once. The SDK loads the dialog over
    /// the network and can report a failure.
    /// </summary>
    public static void LoadConsentDialog() {
        consentDialogLoaded = true;
        MoPubManager.RaiseConsentDialogLoaded();
    }

    /// <summary>
    /// Nothing is shown here, and the consent status stays as it was.
    /// </summary>
    public static void ShowConsentDialog() {
        if (!consentDialogLoaded) {
            MoPubManager.RaiseConsentDialogFailed("Consent dialog not loaded");
            return;
        }
        consentDialogLoaded = false;
        MoPubManager.RaiseConsentDialogShown();
    }

    private static void SetConsentStatus(Consent.Status status) {
        Consent.Status oldStatus = consentStatus;
        consentStatus = status;
        if (oldStatus != status) {
            MoPubManager.RaiseConsentStatusChanged(oldStatus, status, CanCollectPersonalInfo);
        }
    }

    public static class PartnerApi {
        public static void GrantConsent() {
            SetConsentStatus(Consent.Status.Consented);
        }

        public static void RevokeConsent() {
            SetConsentStatus(Consent.Status.Denied);
        }
    }
}

public static class MoPubManager {
    public static event Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;
    public static event Action OnConsentDialogLoadedEvent;
    public static event Action<string> OnConsentDialogFailedEvent;
    public static event Action OnConsentDialogShownEvent;

    internal static void RaiseConsentStatusChanged(MoPubBase.Consent.Status oldStatus, MoPubBase.Consent.Status newStatus, bool canCollectPersonalInfo) {
        if (OnConsentStatusChangedEvent != null) {
            OnConsentStatusChangedEvent(oldStatus, newStatus, canCollectPersonalInfo);
        }
    }

    internal static void RaiseConsentDialogLoaded() {
        if (OnConsentDialogLoadedEvent != null) {
            OnConsentDialogLoadedEvent();
        }
    }

    internal static void RaiseConsentDialogFailed(string error) {
        if (OnConsentDialogFailedEvent != null) {
            OnConsentDialogFailedEvent(error);
        }
    }

    internal static void RaiseConsentDialogShown() {
        if (OnConsentDialogShownEvent != null) {
            OnConsentDialogShownEvent();
        }
    }
}
