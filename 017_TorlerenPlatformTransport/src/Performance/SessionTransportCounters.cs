/*
 * Publishes performance counters for a session transport's send queue and outgoing bytes under one
 * counter category. Each counter slot is found by casting a CounterNames member to int, and the
 * constructor registers every name from that enum through Enum.GetNames, so an enum member's
 * position is its index. Most methods hand straight off to the BaseCounters helpers.
 * SetNumberOfMessagesInSendQueue also keeps the totals instance in step by applying the change in
 * value.
 */
using System;
using System.Diagnostics;
using Torleren.Platform.Tasks.Performance;

namespace Torleren.Platform.Transport.Performance
{
    public class SessionTransportCounters : BaseCounters<SessionTransportCounters>
    {
        internal const string CategoryName = "Torleren.Platform.Transport.SessionTransport";

        /// <summary>
        /// Member order matters: each member's position is the index passed to the base helpers,
        /// and it must match the name array the constructor builds.
        /// </summary>
        internal enum CounterNames
        {
            [CounterDescription("Number of messages in the transport send queue", PerformanceCounterType.NumberOfItems32)]
            MessagesInSendQueue,

            [CounterDescription("Preferred message send size, in bytes.", PerformanceCounterType.NumberOfItems32)]
            PreferredSendSize,

            [CounterDescription("Total size, in bytes, of messages in the send queue."
                , PerformanceCounterType.NumberOfItems32)]
            SizeInBytesOfMessagesInSendQueue,

            [CounterDescription("Total number of messages sent immediately rather than being batched in the send queue.", PerformanceCounterType.RateOfCountsPerSecond32)]
            SentImmediately,

            [CounterDescription("Total number of messages that were send after being put on queue (delayed until ready to send).", PerformanceCounterType.RateOfCountsPerSecond32)]
            DelayedSent,

            [CounterDescription("Last batched message sent size.", PerformanceCounterType.NumberOfItems32)]
            BatchBytesSent,

            /// <summary>
            /// No counter type is given here, so the attribute's default type applies.
            /// </summary>
            [CounterDescription("Total number of bytes sent since start-up.")]
            TotalBytesSent,

            [CounterDescription("Total number of bytes sent since start-up.", PerformanceCounterType.RateOfCountsPerSecond32)]
            AvgBatchBytesSentPerSecond
        }

        #region Class

        public SessionTransportCounters()
            : base(CategoryName, Enum.GetNames(typeof(CounterNames)))
        { }

        public void IncrementNumberOfMessagesInSendQueue()
        {
            Increment((int)CounterNames.MessagesInSendQueue);
        }

        public void SetNumberOfMessagesInSendQueue(int value)
        {
            // When counters are disabled, nothing runs, so neither this instance nor the totals
            // counter changes.
            if (Enabled)
            {
                PerformanceCounter counter = GetCounter((int)CounterNames.MessagesInSendQueue);
                if (counter != null)
                {
                    // update the total messages in send queue with the difference
                    long diff = value - counter.RawValue;
                    // The difference must be taken before RawValue is overwritten; for example,
                    // old 5 and new 3 give -2, so this instance reads 3 and the totals counter
                    // falls by 2.
                    counter.RawValue = value;

                    counter = TotalsInstance.GetCounter((int)CounterNames.MessagesInSendQueue);
                    if (counter != null)
                    {
                        // The change is added rather than the value set, so the totals counter
                        // accumulates this instance's changes instead of copying its current
                        // length.
                        counter.RawValue = counter.RawValue + diff;
                    }
                }
            }
        }

        public void SetPreferredSendSize(int value)
        {
            SetValue((int)CounterNames.PreferredSendSize, value);
        }

        public void SetSizeInBytesOfMessagesInSendQueue(int value)
        {
            SetValue((int)CounterNames.SizeInBytesOfMessagesInSendQueue, value);
        }

        public void IncrementSentImmediately()
        {
            Increment((int)CounterNames.SentImmediately);
        }

        public void IncrementDelayedSent()
        {
            Increment((int)CounterNames.DelayedSent);
        }

        public void SetBatchBytesSent(int value)
        {
            SetValue((int)CounterNames.BatchBytesSent, value);
        }

        public void IncrementTotalBytesSentBy(int value)
        {
            IncrementBy((int)CounterNames.TotalBytesSent, value);
        }

        /// <summary>
        /// Each call adds one count to a rate-type counter; the per-second figure comes from the
        /// counter type, not from an average computed here.
        /// </summary>
        public void UpdateAvgBatchBytesSentPerSecond()
        {
            Increment((int)CounterNames.AvgBatchBytesSentPerSecond);
        }
        #endregion Class
    }
}
