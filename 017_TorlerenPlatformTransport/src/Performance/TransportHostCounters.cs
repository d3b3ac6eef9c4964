/*
 * Publishes two counters for BeginSend calls on transport hosts, a running total and a per-second
 * rate, under their own category. As with the session counters, each name's position in the enum
 * is the index passed to the base Increment helper.
 */
using System;
using System.Diagnostics;
using Torleren.Platform.Tasks.Performance;

namespace Torleren.Platform.Transport.Performance
{
    public class TransportHostCounters : BaseCounters<TransportHostCounters>
    {
        internal const string CategoryName = "Torleren.Platform.Transport.TransportHost";

        internal enum CounterNames
        {
            [CounterDescription("Total number of invocations of BeginSend on any Transport Host (multi-processor count).")]
            BeginSendInvocations,

            [CounterDescription("Total number of invocations of BeginSend on any Transport Host (multi-processor count).", PerformanceCounterType.RateOfCountsPerSecond32)]
            AvgBeginSendPerSecond
        }

        #region Class

        public TransportHostCounters()
            : base(CategoryName, Enum.GetNames(typeof(CounterNames)))
        { }

        public void IncrementBeginSendInvocations()
        {
            Increment((int)CounterNames.BeginSendInvocations);
        }

        /// <summary>
        /// Adds one count to the rate counter; call it once per BeginSend so the per-second figure
        /// follows the invocation count.
        /// </summary>
        public void UpdateAvgBeginSendPerSecond()
        {
            Increment((int)CounterNames.AvgBeginSendPerSecond);
        }

        #endregion Class
    }
}
