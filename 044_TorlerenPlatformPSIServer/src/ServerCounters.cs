/*
 * Names the server's performance counter category and builds the one writable counter it uses.
 */
using Torleren.Platform.Instrumentation;
using System.Diagnostics;

namespace Torleren.Platform.PSI.Server
{
    class ServerCounters : CounterCategoryBase<ServerCounters>
    {
        public override string CategoryName
        {
            get { return _categoryName; }
        }
    
        /// <summary>
        /// Each call returns new PerformanceCounter objects on the instance named Server, created
        /// with readOnly false so values can be written to them; the counter name is read from
        /// SubscriptionNotifyRate at the time of the call.
        /// </summary>
        public static PerformanceCounter[] GetCounters()
        {
            return new PerformanceCounter[] {
                new PerformanceCounter(_categoryName, SubscriptionNotifyRate, "Server", false),
            };
        }

        public static string SubscriptionNotifyRate = "SubscriptionNotifyRate";

        // This is the category name that appears in Performance Monitor control panel applet.
        private const string _categoryName = "Torleren.Platform.PSI.Server";
    }
}
