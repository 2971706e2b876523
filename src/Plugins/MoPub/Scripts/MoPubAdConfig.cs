/*
 * Holds the ad-unit tables for the MoPub plugin: two static lists, each entry pairing a device
 * type (mobile or tablet), a placement key, an ad unit ID string and an ad format, plus a
 * test-mode flag. Each getter builds a new list on every read, so a caller that edits the result
 * does not change what later reads return.
 */
using BrataRen.Framework.Services.Advertising;
using System.Collections.Generic;

public static class MoPubAdConfig
{
	public static List<AdUnitInfo> IDs
	{
		get
		{
			return new List<AdUnitInfo>
			{
				new AdUnitInfo(AdDeviceType.MOBILE, "REWARDED_VID", "YOUR_MOBILE_REWARDED_AD_UNIT_ID", AdType.REWARDED_VIDEO),
				new AdUnitInfo(AdDeviceType.MOBILE, "INTERSTITIAL", "YOUR_MOBILE_INTERSTITIAL_AD_UNIT_ID", AdType.INTERSTITIAL),
				new AdUnitInfo(AdDeviceType.MOBILE, "BANNER", "YOUR_MOBILE_BANNER_AD_UNIT_ID", AdType.BANNER),
				new AdUnitInfo(AdDeviceType.TABLET, "REWARDED_VID", "YOUR_TABLET_REWARDED_AD_UNIT_ID", AdType.REWARDED_VIDEO),
				new AdUnitInfo(AdDeviceType.TABLET, "INTERSTITIAL", "YOUR_TABLET_INTERSTITIAL_AD_UNIT_ID", AdType.INTERSTITIAL),
				new AdUnitInfo(AdDeviceType.TABLET, "BANNER", "YOUR_TABLET_BANNER_AD_UNIT_ID", AdType.BANNER)
			};
		}
	}

	/// <summary>
	/// Placement keys here come from TestAdConfig constants rather than literal strings; each
	/// device type again gets banner, interstitial and rewarded video entries.
	/// </summary>
	public static List<AdUnitInfo> FacebookTestIDs
	{
		get
		{
			return new List<AdUnitInfo>
			{
				new AdUnitInfo(AdDeviceType.MOBILE, TestAdConfig.BANNER, "YOUR_TEST_MOBILE_BANNER_AD_UNIT_ID", AdType.BANNER),
				new AdUnitInfo(AdDeviceType.MOBILE, TestAdConfig.INTERSTITIAL, "YOUR_TEST_MOBILE_INTERSTITIAL_AD_UNIT_ID", AdType.INTERSTITIAL),
				new AdUnitInfo(AdDeviceType.MOBILE, TestAdConfig.REWARDED_VID, "YOUR_TEST_MOBILE_REWARDED_AD_UNIT_ID", AdType.REWARDED_VIDEO),
				new AdUnitInfo(AdDeviceType.TABLET, TestAdConfig.BANNER, "YOUR_TEST_TABLET_BANNER_AD_UNIT_ID", AdType.BANNER),
				new AdUnitInfo(AdDeviceType.TABLET, TestAdConfig.INTERSTITIAL, "YOUR_TEST_TABLET_INTERSTITIAL_AD_UNIT_ID", AdType.INTERSTITIAL),
				new AdUnitInfo(AdDeviceType.TABLET, TestAdConfig.REWARDED_VID, "YOUR_TEST_TABLET_REWARDED_AD_UNIT_ID", AdType.REWARDED_VIDEO)
			};
		}
	}

	/// <summary>
	/// Static and writable, false unless set; nothing in this class reads it, so choosing between
	/// IDs and FacebookTestIDs is left to callers.
	/// </summary>
	public static bool TestMode = false;
}
