using System.Diagnostics;
using Torleren.Platform.Instrumentation;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Client performance counters category.
    /// </summary>
    public class ClientCounters : CounterCategoryBase<ClientCounters>
    {
        /// <summary>
        /// Counter specifying the total number of exist requests sent.
        /// </summary>
        public static string ExistsRequestsPerSecond = "ExistsRequestsPerSecond";

        /// <summary>
        /// Counter specifying the total number of resolve requests sent.
        /// </summary>
        public static string ResolveRequestsPerSecond = "ResolveRequestsPerSecond";

        /// <summary>
        /// Counter specifying the current number of resolved tags.
        /// </summary>
        public static string ResolvedTags = "ResolvedTags";

        /// <summary>
        /// Counter specifying the current number of unresolved tags.
        /// </summary>
        public static string UnresolvedTags = "UnresolvedTags";

        /// <summary>
        /// Counter name for subscription notifications that arrive. These public fields are static
        /// and not readonly, so reassigning one changes the name GetCounters passes in.
        /// </summary>
        public static string SubscriptionNotifyArrival = "SubscriptionNotifyArrival";

        /// <summary>
        /// Counter specifying the total number of subscription requests sent.
        /// </summary>
        public static string SubscriptionSentPerSecond = "SubscriptionSentPerSecond";

        /// <summary>
        /// Counter specifying the total number of unsubscription requests sent.
        /// </summary>
        public static string UnsubscriptionSentPerSecond = "UnsubscriptionSentPerSecond";

        /// <summary>
        /// The client category name.
        /// </summary>
        private static string _categoryName = "Torleren.Platform.PSI.Client";

        /// <summary>
        /// See <see cref="CounterCategoryBase{T}" />.
        /// </summary>
        public override string CategoryName
        {
            // This is the same static name GetCounters uses, so the category and its counters stay
            // in step.
            get 
            { 
                return _categoryName; 
            }
        }

        /// <summary>
        /// Returns the list of counters for the category
        /// </summary>
        public static PerformanceCounter[] GetCounters()
        {
            // Each call builds new writable (readOnly false) counters on the "Client" instance of
            // the category. The caller owns the returned PerformanceCounter objects, which are
            // disposable.
            return new PerformanceCounter[]
            {
                new PerformanceCounter(_categoryName, ClientCounters.ExistsRequestsPerSecond, "Client", false),
                new PerformanceCounter(_categoryName, ClientCounters.ResolveRequestsPerSecond, "Client", false),
                new PerformanceCounter(_categoryName, ClientCounters.ResolvedTags, "Client", false),
                new PerformanceCounter(_categoryName, ClientCounters.UnresolvedTags, "Client", false),
                new PerformanceCounter(_categoryName, ClientCounters.SubscriptionNotifyArrival, "Client", false),
                new PerformanceCounter(_categoryName, ClientCounters.SubscriptionSentPerSecond, "Client", false),
                new PerformanceCounter(_categoryName, ClientCounters.UnsubscriptionSentPerSecond, "Client", false)
            };
        }

    }
}
