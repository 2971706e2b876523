/*
 * Resolves logical ad placement keys to network ad unit ids, picking tablet or mobile entries from
 * the screen size measured once at construction. AdUnitIDStore is the entry point: it builds the
 * Android backend through the factory, loads the configured list into it, then runs tablet
 * detection, which also tells the backend whether a tablet screen is wide enough for a banner. The
 * backend keeps the real configuration and, while test mode is on, a test configuration. Lookups
 * consult the real one first and, in test mode, swap each hit for the test unit of the same ad
 * type. Each AdUnitIDStoreStack indexes entries both by device type and key and in insertion
 * order.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BrataRen.Framework.Services.Advertising
{
	public class AdUnitIDStore
	{
		private const string TAG = "[AdUnitIDStore]";
		
		/// <summary>
		/// Set only by InitTabletDetection during construction; every lookup that does not take an
		/// explicit device type uses it to choose TABLET or MOBILE.
		/// </summary>
		private bool isTablet;
		private AdUnitIDStoreBackendAbstract backend;
				
		public AdUnitIDStore (List<AdUnitInfo> adUnitIdInfoList, bool testMode = false)
		{
			backend = AdUnitIDStoreBackendFactory.Create (testMode);
			
			// A list holding two entries with the same device type and infoId makes the stack's
			// dictionary Add throw here.
			backend.SetAdUnitIdConfig (adUnitIdInfoList);

			// TABLET DETECTION
			InitTabletDetection ();
		}
		
		// Test Mode
		public void SetTestMode(bool value) {
			backend.SetTestMode (value);
		}
		
		public void SetCustomTestModeIdList(List<AdUnitInfo> testModeIdList) {
			backend.SetCustomTestModeIdList (testModeIdList);
		}
		
		public void RestoreTestModeIdList() {
			backend.RestoreTestModeIdList ();
		}
		
		public bool GetTestMode() {
			return backend.GetTestMode ();
		}
		
		// Ad Getters
		public string GetAdUnitId(string infoId)
		{
			AdUnitInfo adUnitInfo = GetAdUnitInfo (infoId);
			return adUnitInfo == null ? null : adUnitInfo.adUnitId;
		}
		
		/// <summary>
		/// Returns null without touching foundMatch when infoId is null or empty. Otherwise
		/// foundMatch reports whether the real configuration had the key, even when the result ends
		/// up null because its unit id is empty or the fallback finds nothing.
		/// </summary>
		public AdUnitInfo GetAdUnitInfo (string infoId, ref bool foundMatch)
		{
			AdDeviceType adDeviceType = isTablet ? AdDeviceType.TABLET : AdDeviceType.MOBILE;
			AdUnitInfo mAdUnitInfo = string.IsNullOrEmpty (infoId) ? null : backend.GetAdUnitIdInfo (adDeviceType, infoId, ref foundMatch);
			if (mAdUnitInfo == null) {
				return null;
			}
			return mAdUnitInfo;
		}

		/// <summary>
		/// Overload for callers that do not need to tell an unknown key from an unfilled one.
		/// </summary>
		public AdUnitInfo GetAdUnitInfo (string infoId)
		{
			bool dummy = false;
			return GetAdUnitInfo (infoId, ref dummy);
		}
		
		public AdUnitInfo GetAdUnitInfoByAdUnitId(string adUnitId)
		{
			return string.IsNullOrEmpty (adUnitId) ? null : backend.GetAdUnitInfoByAdUnitId (adUnitId);
		}
		
		/// <summary>
		/// AdType.UNKOWN acts as no filter and returns ids of every type for the detected device.
		/// </summary>
		public string[] GetAllAdUnitIds (AdType adTypeFilter = AdType.UNKOWN)
		{
			AdDeviceType adDeviceType = isTablet ? AdDeviceType.TABLET : AdDeviceType.MOBILE;
			return backend.GetAllAdUnitIds (adDeviceType, adTypeFilter);
		}

		/// <summary>
		/// Unlike the other getters, this takes the device type from the caller instead of the
		/// detected one.
		/// </summary>
		public AdUnitInfo[] GetAllAdInfo (AdDeviceType deviceType)
		{
			return backend.GetAllAdInfo (deviceType);
		}
		
		public string GetStringTypeOfAdUnit(string adUnitId)
		{
			AdUnitInfo foundAdUnitInfo = string.IsNullOrEmpty (adUnitId) ? null : backend.GetAdUnitInfoByAdUnitId (adUnitId);
			if (foundAdUnitInfo == null) {
				DebugLog ("Cannot found AdUnitInfo of ad unit id: " + adUnitId);
				return null;
			}
			// Returns the enum member name, for example BANNER.
			return foundAdUnitInfo.adType.ToString ();
		}
		
		// Helpers
		private void InitTabletDetection ()
		{
			float diagonalInches = GetDeviceDiagonalSizeInInches();
			
			
			// Example: a 1200x1920 px screen at 240 dpi measures 5 x 8 inches, a diagonal of about
			// 9.4, which is above the Android backend limit of 6, so it counts as a tablet.
			if (diagonalInches > backend.GetTabletDiagonalInchesLimitRatio ()) {
				isTablet = true;
				
				// Banner space is checked only on tablets: the canvas width in density-independent
				// units must reach 728. A tablet 1280 px wide at density 2 gives 640, so the
				// backend then serves mobile banners in place of tablet ones.
				backend.SetScreenHasEnoughSpaceToShowBanner (GetCanvasWidth () >= 728);

				DebugLog("We are tablet!");
			} else {
				isTablet = false;
				
				// Phones always report enough space, so the tablet-to-mobile banner fallback never
				// applies to them.
				backend.SetScreenHasEnoughSpaceToShowBanner (true);

				DebugLog("We are not a tablet!");
			}
		}
		
		private float GetDeviceDiagonalSizeInInches ()
		{
			float screenWidth = Screen.width / Screen.dpi; 
			float screenHeight = Screen.height / Screen.dpi; 
			float diagonalInches = Mathf.Sqrt (Mathf.Pow (screenWidth, 2F) + Mathf.Pow (screenHeight, 2F));

			DebugLog ("Screen DPI: " + Screen.dpi + ", WxH: " + Screen.width + "x" + Screen.height);
			DebugLog ("Screen DP: Width: " + (Screen.width * 160d / Screen.dpi));
			DebugLog ("Device diagonal inches: " + diagonalInches);
			DebugLog ("Canvas Width: " + GetCanvasWidth ());

			return diagonalInches;
		}
		
		/// <summary>
		/// Converts the screen width from pixels to density-independent units.
		/// </summary>
		private double GetCanvasWidth ()
		{
			// The default factor compares Unity's reported dpi against the 160 dpi baseline; 320
			// dpi gives 0.5.
			float density_qualifier_Inch = 160F/Screen.dpi;
			if (Application.platform == RuntimePlatform.Android) {
				using (AndroidJavaClass UnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
					using (AndroidJavaClass DisplayMetrics = new AndroidJavaClass("android.util.DisplayMetrics")) {
						using (AndroidJavaObject displayMetrics = new AndroidJavaObject("android.util.DisplayMetrics")) {
							using (AndroidJavaObject currentActivity = UnityPlayer.GetStatic<AndroidJavaObject>("currentActivity")) {
								using (AndroidJavaObject windowManager = currentActivity.Call<AndroidJavaObject>("getWindowManager")) {
									using (AndroidJavaObject defaultDisplay = windowManager.Call<AndroidJavaObject>("getDefaultDisplay")) {
										defaultDisplay.Call ("getMetrics", displayMetrics);
										// On Android the system display density replaces the
										// dpi-based factor, so a screen 1440 px wide with density
										// 3.5 yields about 411 units.
										density_qualifier_Inch = 1F/displayMetrics.Get<float>("density");
									}
								}
							}
						}
					}
				}
			}
			return Screen.width * density_qualifier_Inch;
		}

		private void DebugLog (string text)
		{
			Debug.Log (TAG + " " + text);
		}
	
	}

	/// <summary>
	/// Holds the real and test configurations and applies test-mode substitution and the tablet
	/// banner fallback; subclasses supply only the tablet size threshold and the log tag.
	/// </summary>
	public abstract class AdUnitIDStoreBackendAbstract
	{
		protected AdUnitIDStoreStack adUnitIdStack;
		/// <summary>
		/// Non-null exactly while testMode is true. SetTestMode creates it with the default test
		/// entries and drops it when test mode turns off, and every read first checks testMode or
		/// null.
		/// </summary>
		protected AdUnitIDStoreStack testAdUnitIdStack;
		protected bool testMode;
		public abstract float GetTabletDiagonalInchesLimitRatio();
		/// <summary>
		/// Starts true so that lookups made before tablet detection never trigger the banner
		/// fallback.
		/// </summary>
		protected bool screenHasEnoughSpaceToShowBanner = true;
		
		/// <summary>
		/// The test stack is built through SetTestMode rather than directly, so passing false
		/// leaves it null because the field already defaults to false.
		/// </summary>
		public AdUnitIDStoreBackendAbstract (bool testMode = false)
		{
			adUnitIdStack = new AdUnitIDStoreStack ();

			// Test Mode Config
			SetTestMode (testMode);
		}
		
		/// <summary>
		/// Derived classes override this so log lines name the concrete backend; the override is
		/// already used by logs written during the base constructor.
		/// </summary>
		protected virtual string TAG {
			get {
				return "[AdUnitIDStoreBackendAbstract]";
			}
		}

		#region test mode
		public void SetTestMode(bool value)
		{
			// Does nothing when the value is unchanged, so turning test mode on twice keeps a
			// custom test list instead of reloading the defaults.
			if (testMode != value) {
				testMode = value;
				DebugLog ("Test Mode Value Has Changed: " + value);
			
				if (value == true) { // Activate
					testAdUnitIdStack = new AdUnitIDStoreStack ();
					// TestAdConfig.IDs builds a fresh list on every read, so this stack never
					// shares a list object with other callers.
					SetAdUnitIdConfigWithIntoStack (TestAdConfig.IDs, testAdUnitIdStack);
				} else { // Deactivate
					testAdUnitIdStack = null;
				}
			}
		}

		public bool GetTestMode()
		{
			return testMode;
		}

		public void SetCustomTestModeIdList(List<AdUnitInfo> testModeIdList)
		{
			// Turning test mode on first guarantees that testAdUnitIdStack exists; the default
			// entries it loads are cleared right after.
			if (testMode == false) {
				SetTestMode (true);
			}

			DebugLog ("Setting custom test mode id list.");
			testAdUnitIdStack.Clear ();
			SetAdUnitIdConfigWithIntoStack (testModeIdList, testAdUnitIdStack);
		}

		public void RestoreTestModeIdList()
		{
			// When test mode was off, enabling it already loads the default test list, so no
			// separate clear and reload is needed.
			if (testMode == false) {
				SetTestMode (true);
			} else {
				DebugLog ("Restoring actual test mode id list.");
				testAdUnitIdStack.Clear ();
				SetAdUnitIdConfigWithIntoStack (TestAdConfig.IDs, testAdUnitIdStack);
			}
		}
		#endregion

		public virtual void SetScreenHasEnoughSpaceToShowBanner(bool value)
		{
			if (screenHasEnoughSpaceToShowBanner != value) {
				screenHasEnoughSpaceToShowBanner = value;
				DebugLog ("Screen Has Enough Space To Show Banner Value Has Changed: " + value);
			}
		}

		public void SetAdUnitIdConfig(List<AdUnitInfo> adUnitInfoList)
		{
			SetAdUnitIdConfigWithIntoStack (adUnitInfoList, adUnitIdStack);
		}

		/// <summary>
		/// Example: key main_banner requested for TABLET with too little space resolves to the
		/// MOBILE entry of the same key. In test mode that result is then swapped for the MOBILE
		/// TEST_BANNER entry of the test stack.
		/// </summary>
		public virtual AdUnitInfo GetAdUnitIdInfo (AdDeviceType deviceType, string infoId, ref bool foundMatch)
		{
			foundMatch = false;

			AdUnitInfo foundAdUnitInfo = adUnitIdStack.GetAdUnitInfo (deviceType, infoId);
			
			if (foundAdUnitInfo != null) { // Found Match
				foundMatch = true;

				if (string.IsNullOrEmpty (foundAdUnitInfo.adUnitId)) { // Found "" (not filled) => Return null
					foundAdUnitInfo = null;
				} else if (foundAdUnitInfo.adType == AdType.BANNER && deviceType == AdDeviceType.TABLET && !screenHasEnoughSpaceToShowBanner) { // IMPLICIT: We found tablet but there is no enough space and ad type is banner => Replace it with mobile
					// deviceType is reassigned so the test-mode replacement below also looks up
					// the mobile test entry.
					deviceType = AdDeviceType.MOBILE;
					foundAdUnitInfo = adUnitIdStack.GetAdUnitInfo (AdDeviceType.MOBILE, infoId);
					DebugLog ("[Fallback] Replacing Tablet Unit ID with Mobile Unit ID, because we don't have enough space to show banner. Replaced AdUnitID: " + (foundAdUnitInfo != null ? foundAdUnitInfo.adUnitId : null));
				}
			} else { // Match not found
				if (testMode) { // Lets try from test config
					// A key missing from the real configuration is looked up directly in the test
					// stack, so a caller can ask for TEST_BANNER by name.
					foundAdUnitInfo = testAdUnitIdStack.GetAdUnitInfo (deviceType, infoId); // Only fill this for test units (not by id name)
				}
			}

			// Applies to hits from either stack; a test-stack hit maps onto the test key of its
			// own type.
			if (foundAdUnitInfo != null && testMode) {
				#region replace with test
				string testInfoId = null;
				switch (foundAdUnitInfo.adType) {
				case AdType.BANNER:
					testInfoId = TestAdConfig.BANNER;
					break;
				case AdType.INTERSTITIAL:
					testInfoId = TestAdConfig.INTERSTITIAL;
					break;
				case AdType.REWARDED_VIDEO:
					testInfoId = TestAdConfig.REWARDED_VID;
					break;
				}
				
				// Ad types with no TestAdConfig key, such as UNKOWN, resolve to null in test mode.
				if (testInfoId == null) { // NO test info for this ad type => Return null
					foundAdUnitInfo = null;
				} else {
					// The real id is kept only for the log line. The returned entry comes from the
					// test stack for the same device type, and it is null if that stack lacks the
					// test key.
					string realId = foundAdUnitInfo.adUnitId;
					
					// REPLACE WITH TEST INFO
					foundAdUnitInfo = testAdUnitIdStack.GetAdUnitInfo (deviceType, testInfoId);
					string testAdUnitId = foundAdUnitInfo != null ? foundAdUnitInfo.adUnitId : null;
					
					DebugLog ("[TestMode] We are replacing current ad unit " + infoId + " (" + realId + ") with " + testInfoId + " (" + testAdUnitId + ")");
				}
				#endregion
			}

			return foundAdUnitInfo;
		}
		
		/// <summary>
		/// Searches the real configuration before the test one, so an id present in both returns
		/// the real entry.
		/// </summary>
		public virtual AdUnitInfo GetAdUnitInfoByAdUnitId (string adUnitId)
		{
			AdUnitInfo foundAdUnitInfo = adUnitIdStack.GetAdUnitInfoByAdUnitId (adUnitId);

			if (foundAdUnitInfo == null && testAdUnitIdStack != null) {
				foundAdUnitInfo = testAdUnitIdStack.GetAdUnitInfoByAdUnitId (adUnitId);
			}

			return foundAdUnitInfo;
		}
		
		/// <summary>
		/// Builds on GetAllAdInfo, so it inherits the test-mode and banner-fallback selection and
		/// keeps that order.
		/// </summary>
		public virtual string[] GetAllAdUnitIds (AdDeviceType deviceType, AdType adTypeFilter = AdType.UNKOWN)
		{
			List <string> unIDs = new List <string> ();

			AdUnitInfo[] currentDeviceAds = GetAllAdInfo (deviceType);
			for (int count = currentDeviceAds.Length, ad = 0; ad < count; ad++) {
				if (adTypeFilter == AdType.UNKOWN || adTypeFilter == currentDeviceAds[ad].adType) {
					unIDs.Add (currentDeviceAds [ad].adUnitId);
				}
			}
			
			return unIDs.ToArray ();
		}

		public virtual AdUnitInfo[] GetAllAdInfo (AdDeviceType deviceType)
		{
			List<AdUnitInfo> toReturn = new List<AdUnitInfo> ();

			List<AdUnitInfo> initialCandidates;
			// In test mode only test entries are listed, never the real configuration.
			if (testMode) {
				initialCandidates = testAdUnitIdStack.GetAllAdUnitInfo ();
			} else {
				initialCandidates = adUnitIdStack.GetAllAdUnitInfo ();
			}

			int candidateCount = initialCandidates.Count;

			AdUnitInfo candidate;

			// Example: on a narrow tablet with a tablet BANNER, a tablet INTERSTITIAL and a mobile
			// BANNER, the result is the tablet INTERSTITIAL followed by the mobile BANNER.
			bool desiredDeviceTypeHasNotEnoughSpaceToShowBanner = deviceType == AdDeviceType.TABLET && !screenHasEnoughSpaceToShowBanner;

			for (int i = 0; i < candidateCount; i++) {
				candidate = initialCandidates [i];
			
				if (candidate.deviceType != deviceType) {
					continue;
				}

				// Entries with an empty unit id are treated as unfilled and skipped, matching
				// GetAdUnitIdInfo.
				if (string.IsNullOrEmpty (candidate.adUnitId)) {
					continue;
				}

				if (desiredDeviceTypeHasNotEnoughSpaceToShowBanner && candidate.adType == AdType.BANNER) {
					// DO NOT TAKE IT, WE WILL ADD MOBILE BACKGROUND EQUALS OF IT.
					continue;
				}

				toReturn.Add (candidate);
			}

			// The second pass appends mobile banners after all tablet entries, so banners end up
			// last in the array.
			if (desiredDeviceTypeHasNotEnoughSpaceToShowBanner) {
				for (int i = 0; i < candidateCount; i++) {
					candidate = initialCandidates [i];

					if (candidate.deviceType == AdDeviceType.MOBILE 
					    && candidate.adType == AdType.BANNER 
					    && !string.IsNullOrEmpty (candidate.adUnitId)) {

						toReturn.Add (candidate);
					}
				}
			}
						
			return toReturn.ToArray ();
		}

		#region private
		private void SetAdUnitIdConfigWithIntoStack (List<AdUnitInfo> adUnitInfoList, AdUnitIDStoreStack stack)
		{
			// Entries are added in list order. A duplicate device type and key stops the loop with
			// the stack's exception, and the earlier entries stay added.
			for (int count = adUnitInfoList.Count, i = 0; i < count; i++) {
				stack.Add (adUnitInfoList [i]);
			}
		}

		
		protected void DebugLog (string text)
		{
			Debug.Log (TAG + " " + text);
		}
		#endregion
	}
	
	/// <summary>
	/// Stores each entry twice: in a per-device-type dictionary keyed by infoId for direct lookup,
	/// and in a list that keeps insertion order for scans by unit id and for full listings.
	/// </summary>
	public class AdUnitIDStoreStack
	{
		private Dictionary<AdDeviceType, Dictionary<string, AdUnitInfo>> stack;
		private List<AdUnitInfo> stackList;
		
		public AdUnitIDStoreStack ()
		{
			stack = new Dictionary<AdDeviceType, Dictionary<string, AdUnitInfo>> ();
			stackList = new List<AdUnitInfo> ();
		}

		public void Add(AdUnitInfo info)
		{
			if (stack.ContainsKey(info.deviceType)) { // Already has info.deviceType
				// Dictionary.Add throws on a repeated infoId for the same device type. Because
				// that happens before the list append, the two views stay consistent.
				stack [info.deviceType].Add (info.infoId, info);
			} else { // New Device Type
				stack.Add (info.deviceType, new Dictionary<string, AdUnitInfo> () { {info.infoId, info} });
			}
			
			stackList.Add(info);
		}
		
		public bool IsEmpty()
		{
			return stackList.Count == 0;
		}
		
		public bool Exists (AdDeviceType deviceType, string infoId)
		{
			return stack.ContainsKey (deviceType) && stack[deviceType].ContainsKey (infoId);
		}

		public string GetAdUnitId (AdDeviceType deviceType, string infoId)
		{
			return Exists (deviceType, infoId) ? stack [deviceType] [infoId].adUnitId : null;
		}
		
		public AdUnitInfo GetAdUnitInfo (AdDeviceType deviceType, string infoId)
		{
			return Exists (deviceType, infoId) ? stack [deviceType] [infoId] : null;
		}
		
		/// <summary>
		/// Linear scan in insertion order. The first entry with an equal unit id wins, and a null
		/// argument matches an entry whose unit id is null.
		/// </summary>
		public AdUnitInfo GetAdUnitInfoByAdUnitId(string adUnitId)
		{
			AdUnitInfo foundAdUnitInfo = null;
			
			for (int count = stackList.Count, i = 0; i < count; i++) {
				if (stackList[i].adUnitId == adUnitId) {
					foundAdUnitInfo = stackList[i];
					break;
				}
			}
			
			return foundAdUnitInfo;
		}

		public List<AdUnitInfo> GetAllAdUnitInfo ()
		{
			// Returns the internal list itself, so callers see later Add and Clear calls.
			return stackList;
		}

		public void Clear ()
		{
			stack.Clear ();
			stackList.Clear ();
		}
	}

	public class AdUnitIDStoreBackendAndroid : AdUnitIDStoreBackendAbstract
	{
		const float tabletDiagonalInchesLimit = 6f; // Tablet limit may change for screen size and dpi.
		
		public AdUnitIDStoreBackendAndroid (bool testMode = false) : base (testMode)
		{
		}
		
		protected override string TAG {
			get {
				return "[AdUnitIDStoreBackendAndroid]";
			}
		}

		public override float GetTabletDiagonalInchesLimitRatio ()
		{
			return tabletDiagonalInchesLimit;
		}
		
	}
	
	public static class AdUnitIDStoreBackendFactory {
		
		public static AdUnitIDStoreBackendAbstract Create (bool testMode = false) {
			// Only the Android backend is created, so every platform uses its 6-inch tablet
			// threshold.
			return new AdUnitIDStoreBackendAndroid (testMode);
		}
		
	}

	public static class TestAdConfig
	{
		public static readonly string BANNER = "TEST_BANNER";
		public static readonly string INTERSTITIAL = "TEST_INTERSTITIAL";
		public static readonly string REWARDED_VID = "TEST_REWARDED_VID";

		/// <summary>
		/// Builds a new list and new AdUnitInfo objects on each access. Each ad type has one entry
		/// per device type, keyed by the three TEST_ constants that GetAdUnitIdInfo maps ad types
		/// to.
		/// </summary>
		public static List<AdUnitInfo> IDs {
			get {
				return new List<AdUnitInfo>()
				{
					new AdUnitInfo(AdDeviceType.MOBILE, BANNER, "YOUR_MOBILE_BANNER_TEST_AD_UNIT_ID", AdType.BANNER),
					new AdUnitInfo(AdDeviceType.MOBILE, INTERSTITIAL, "YOUR_MOBILE_INTERSTITIAL_TEST_AD_UNIT_ID", AdType.INTERSTITIAL),
					new AdUnitInfo(AdDeviceType.MOBILE, REWARDED_VID, "YOUR_MOBILE_REWARDED_VIDEO_TEST_AD_UNIT_ID", AdType.REWARDED_VIDEO),

					new AdUnitInfo(AdDeviceType.TABLET, BANNER, "YOUR_TABLET_BANNER_TEST_AD_UNIT_ID", AdType.BANNER),
					new AdUnitInfo(AdDeviceType.TABLET, INTERSTITIAL, "YOUR_TABLET_INTERSTITIAL_TEST_AD_UNIT_ID", AdType.INTERSTITIAL),
					new AdUnitInfo(AdDeviceType.TABLET, REWARDED_VID, "YOUR_TABLET_REWARDED_VIDEO_TEST_AD_UNIT_ID", AdType.REWARDED_VIDEO)
				};
			}
		}
	}
}
