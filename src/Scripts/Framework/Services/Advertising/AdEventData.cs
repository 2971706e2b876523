/*
 * Defines payload objects for ad events. AdUnitInfo pairs a device type, a lookup key, a network
 * unit id and an ad type. AdEventData carries one of those descriptors plus the network name and
 * raw network data. Subclasses extend that payload with an error string, a visibility flag or
 * banner dimensions. All setters are internal, so only code in the same assembly can change a
 * payload after it is built.
 */
using System.Collections.Generic;

namespace BrataRen.Framework.Services.Advertising
{
	public class AdUnitInfo
	{
		public AdUnitInfo (AdDeviceType deviceType, string infoId, string adUnitId, AdType adType)
		{
			this.deviceType = deviceType;
			this.infoId = infoId;
			this.adUnitId = adUnitId;
			this.adType = adType;
		}
		
		public AdDeviceType deviceType {
			get;
			internal set;
		}
		
		public string infoId {
			get;
			internal set;
		}
		
		public string adUnitId {
			get;
			internal set;
		}
		
		public AdType adType {
			get;
			internal set;
		}
	}

	public class AdEventData
	{
		/// <summary>
		/// Leaves every property at its default, so adUnitInfo, networkName and networkData stay
		/// null until set internally.
		/// </summary>
		public AdEventData() {
		}
		
		public AdEventData(AdUnitInfo adUnitInfo, string networkName = null, Dictionary<string, object> networkData = null) {
			this.adUnitInfo = adUnitInfo;
			this.networkName = networkName;
			this.networkData = networkData;
		}
		
		public AdUnitInfo adUnitInfo {
			get;
			internal set;
		}
		
		public string networkName {
			get;
			internal set;
		}
		
		public Dictionary<string, object> networkData {
			get;
			internal set;
		}
	}

	public class AdErrorEventData : AdEventData
	{
		public AdErrorEventData() {
		}
		
		public AdErrorEventData(AdUnitInfo adUnitInfo, string networkName = null, Dictionary<string, object> networkData = null, string errorString = null) : base (adUnitInfo, networkName, networkData) {
			this.errorString = errorString;
		}
		
		
		public string errorString {
			get;
			internal set;
		}
	}

	
	public class AdEventVisibilityData : AdEventData
	{
		public AdEventVisibilityData() {
		}
		
		public AdEventVisibilityData(AdUnitInfo adUnitInfo, bool visibility, string networkName = null, Dictionary<string, object> networkData = null) : base (adUnitInfo, networkName, networkData) {
			this.visibility = visibility;
		}
		
		public bool visibility {
			get;
			internal set;
		}
	}
	
	public class AdBannerShownEventData : AdEventData
	{
		public AdBannerShownEventData() {
		}
		
		/// <summary>
		/// Width and height are optional; a dimension that is not passed keeps the float default of
		/// 0.
		/// </summary>
		public AdBannerShownEventData(AdUnitInfo adUnitInfo, string networkName = null, Dictionary<string, object> networkData = null, float? width = null, float? height = null) : base (adUnitInfo, networkName, networkData) {
			if (width.HasValue) {
				this.width = width.Value;
			}
			if (height.HasValue) {
				this.height = height.Value;
			}
		}

		public float width {
			get;
			internal set;
		}
		
		public float height {
			get;
			internal set;
		}
    }
}
