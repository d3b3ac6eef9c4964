/*
 * Write-only switch that turns both transport counter classes on or off together through their
 * static Enabled flags.
 */
using Torleren.Platform.Tasks.Performance;

namespace Torleren.Platform.Transport.Performance
{
    public static class TransportPerformanceHelper
    {
        public static bool CountersEnabled
        {
            set
            {
                BaseCounters<SessionTransportCounters>.Enabled = value;
                BaseCounters<TransportHostCounters>.Enabled = value;
            }
        }
    }
}
