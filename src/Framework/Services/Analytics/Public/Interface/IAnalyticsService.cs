using System.Collections.Generic;

namespace BrataRen.Framework.Services.Analytics
{
    /// <summary>
    /// Abstraction of Analytics functionality.
    /// </summary>
    /// <seealso cref="BrataRen.Framework.Services.IService" />
    public interface IAnalyticsService : IService
    {
        /// <summary>
        /// Creates a server revenue event by amount and specified event data parameters on the given implementation
        /// </summary>
        /// <param name="i_implementation">The implementation.</param>
        /// <param name="i_amount">The amount.</param>
        /// <param name="i_parameters">The parameters.</param>
        object CreateServerRevenueEvent(string i_implementation, int i_amount, Dictionary<string, string> i_parameters = null);

        /// <summary>
        /// Track a new revenue by amount and specified event data parameters
        /// </summary>
        /// <param name="amount">The amount.</param>
        /// <param name="parameters">The parameters.</param>
        void TrackRevenue(int amount, Dictionary<string, string> parameters = null);

        /// <summary>
        /// Track a new event with specified event data parameters
        /// </summary>
        void TrackEvent(string eventName, Dictionary<string, string> eventData = null);

        /// <summary>
        /// Publishes the specified event.
        /// </summary>
        /// <param name="e">The e.</param>
        void PublishEvent(AnalyticsImplementationEvent e);

        void DestroyAnalyticsData();
    }
}
