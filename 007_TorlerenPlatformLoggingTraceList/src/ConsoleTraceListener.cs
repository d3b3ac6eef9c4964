using System.Runtime.CompilerServices;

namespace Torleren.Platform.Logging.TraceListeners
{
    // Summary:
    //     Directs tracing or debugging output to the standard output or standard error
    //     stream.
    public class ConsoleTraceListener : FormattedTraceListenerWrapper
    {
        /// <summary>
        /// Wraps the standard diagnostics console listener so console output goes through the same
        /// formatted listener base.
        /// </summary>
        public ConsoleTraceListener() :
            base(new System.Diagnostics.ConsoleTraceListener())
        { 
        }
    }
}
