/*
 * Enumerations shared by the advertising service: device class, ad lifecycle events, ad formats,
 * banner anchor positions, consent states and consent dialog events.
 */
namespace BrataRen.Framework.Services.Advertising
{
    public enum AdDeviceType
    {
        MOBILE,
        TABLET
    }

    /// <summary>
    /// Events are grouped by format prefix, and only rewarded ads have FAILED_TO_PLAY and
    /// REWARD_RECEIVED.
    /// </summary>
    public enum AdEvent
    {
        INITIALIZED,
        INTERSTITIAL_LOADED,
        INTERSTITIAL_SHOWN,
        INTERSTITIAL_DISMISSED,
        INTERSTITIAL_FAILED,
        INTERSTITIAL_EXPIRED,
        INTERSTITIAL_CLICKED,
        BANNER_SHOWN,
        BANNER_DISMISSED,
        BANNER_FAILED,
        BANNER_CLICKED,
        BANNER_VISIBILITY_CHANGED,
        REWARDED_LOADED,
        REWARDED_SHOWN,
        REWARDED_DISMISSED,
        REWARDED_FAILED,
        REWARDED_FAILED_TO_PLAY,
        REWARDED_REWARD_RECEIVED,
        REWARDED_EXPIRED,
        REWARDED_CLICKED
    }

    public enum AdType
    {
        /// <summary>
        /// UNKOWN is 0, so an unset AdType reads as unknown.
        /// </summary>
        UNKOWN,
        BANNER,
        INTERSTITIAL,
        REWARDED_VIDEO
    }

    public enum BannerPosition
    {
        TopLeft,
        TopCenter,
        TopRight,
        Centered,
        BottomLeft,
        BottomCenter,
        BottomRight
    }

    /// <summary>
    /// This is a separate type from the data-policy ConsentStatus, which has other members, so code
    /// importing both namespaces must qualify the name.
    /// </summary>
    public enum ConsentStatus
    {
        Unknown,
        Denied,
        DoNotTrack,
        PotentialWhitelist,
        Consented
    }

    public enum GDPREvent
    {
        ConsentStatusChanged,
        ConsentDialogLoaded,
        ConsentDialogFailed,
        ConsentDialogShown
    }
}
