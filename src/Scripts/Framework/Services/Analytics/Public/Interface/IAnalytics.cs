/*
 * Declares the adapter contract an analytics implementation fulfils for the analytics service. The
 * service hands itself over through SetService, and the adapter gives it back through GetService.
 * The tracking calls mirror the service's own but drop the implementation argument, and the
 * adapter reports its own id through GetImplementationId. Config entries are registered as
 * functions under a key, so a value can be computed when it is read.
 */
using System;
using System.Collections.Generic;
using BrataRen.Framework.Core;
using BrataRen.Framework.Services.Analytics;
using UnityEngine;
using Event = BrataRen.Framework.BriraRio.SDK.Event;

namespace BrataRen.Framework.Services.Analytics
{
    /// <summary>
    /// Abstraction of Analytics functionality.
    /// </summary>
    /// <seealso cref="BrataRen.Framework.Services.IService" />
    public interface IAnalyticsAdapter
    {
        #region configuration
        /// <summary>
        /// Takes the concrete AnalyticsService, while GetService returns only the IAnalyticsService
        /// interface.
        /// </summary>
        void SetService(AnalyticsService i_service);

        IAnalyticsService GetService();
        #endregion

        object CreateServerRevenueEvent(int i_amount, Dictionary<string, string> i_parameters = null);
        void TrackRevenue(int i_amount, Dictionary<string, string> i_parameters = null);
        void TrackEvent(string i_eventName, Dictionary<string, string> i_eventData = null);
        void AddConfigFromContext(string i_key, Func<string> i_data);
        void RemoveConfigFromContext(string i_key);


        #region service behaviours

        void Start();

        #endregion

        #region service behaviours

        void Awake();

        #endregion

        #region service behaviours

        void Destroy();

        #endregion

        #region impl info

        bool IsReady();

        #endregion

        string GetImplementationId();
        void DestroyAnalyticsData();
    }
}
