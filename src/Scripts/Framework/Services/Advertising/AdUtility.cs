/*
 * Sends ad events to an analytics provider as flat string maps, all under the single event name
 * ad_request, with the concrete event in the type field. The provider is injected through
 * RegisterProvider and extra parameters through SetExtraAnalyticParameters. Without a provider,
 * every call is a no-op.
 */
using System.Collections.Generic;
using BrataRen.Framework.Services;
using BrataRen.Framework.Services.Analytics;
using UnityEngine;

public class AdUtility : IHasOPDependency<IAnalyticsService>
{
    // Variables
    private IAnalyticsService _analyticsProvider;
    private Dictionary<string, string> _analyticsParameters;

    // Constructor
    public AdUtility() { }


    // Implementation of IProvider
    public void RegisterProvider(IAnalyticsService provider)
    {
        // Register the Provider
        _analyticsProvider = provider;
    }


    // Events tracking
    public void TrackAdEvent(string type, string adUnitID, string networkType = null, Dictionary<string, object> networkData = null)
    {
        // Events tracked before RegisterProvider are dropped, not queued.
        if (_analyticsProvider != null)
        {
            // Prepare a map of string values 
            Dictionary<string, string> adEventValues = new Dictionary<string, string>
             {
                 {"type", type},
                 {"ad_unit_id", adUnitID},
                 {"network_type", networkType == null ? string.Empty : networkType}
             };

            // Add additional network data
            if (networkData != null && networkData.ContainsKey("adUnitID"))
            {
                // Only the adUnitID key of networkData is forwarded, converted with ToString.
                adEventValues.Add("mp_adUnitID", networkData["adUnitID"].ToString());
            }

            // Add custom parameters of ad event
            AppendAnalyticsParameters(ref adEventValues);

            // Log the event
            _analyticsProvider.TrackEvent("ad_request", adEventValues);
        }
    }

	// Custom event propery setter
    public void SetExtraAnalyticParameters(Dictionary<string, string> parameters)
    {
        // Stores the caller's dictionary by reference, so later changes to it show up in the
        // events that follow.
        _analyticsParameters = parameters;
    }

    private void AppendAnalyticsParameters(ref Dictionary<string, string> parameters)
    {
        if (_analyticsParameters != null)
        {
			foreach(KeyValuePair<string, string> entry in _analyticsParameters)
			{
				// Dictionary.Add throws if an extra key repeats one already set, such as type or
				// ad_unit_id.
				parameters.Add(entry.Key, entry.Value);
			}
        }
    }
}
