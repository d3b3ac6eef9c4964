/*
 * Wraps another trace listener so that each Enterprise Library log entry reaches it as one
 * formatted line, while all other output passes straight through. Disposing the wrapper also
 * disposes the wrapped listener.
 */
using System.Diagnostics;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Torleren.Platform.Logging.TraceListeners
{
    /// <summary>
    /// Passes log entries, formatted by <see cref="Formatter"/>, to a standard trace listener as
    /// lines; any other trace goes to that listener unchanged.
    /// </summary>
    public class FormattedTraceListenerWrapper : TraceListener
    {
        private readonly TraceListener innerListener;

        public FormattedTraceListenerWrapper(TraceListener innerListener)
        {
            this.innerListener = innerListener;
        }

        public ILogFormatter Formatter { get; set; }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            LogEntry entry = data as LogEntry;
            // Without a Formatter, or for data that is not a LogEntry, the call goes to the inner
            // listener's own TraceData, which formats the data itself.
            if (entry != null && Formatter != null)
            {
                innerListener.WriteLine(Formatter.Format(entry));
            }
            else
            {
                innerListener.TraceData(eventCache, source, eventType, id, data);
            }
        }

        public override void Write(string message)
        {
            innerListener.Write(message);
        }

        public override void WriteLine(string message)
        {
            innerListener.WriteLine(message);
        }

        public override void Flush()
        {
            innerListener.Flush();
        }

        /// <summary>
        /// The wrapper owns the inner listener, so the inner listener must not also be disposed by
        /// another owner.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                innerListener.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
