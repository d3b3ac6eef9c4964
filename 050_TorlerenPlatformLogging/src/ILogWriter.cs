using System.Diagnostics;

namespace Torleren.Platform.Logging
{
    /// <summary>
    /// A writer of log entries, in the shape of the static <see cref="Logger"/>.
    /// </summary>
    public interface ILogWriter
    {
        LogOptions GetLogOptions();

        bool ShouldLog(int priority, TraceEventType severity, string category);

        void Write(string title, object message, int priority, TraceEventType severity, string category, params object[] data);
    }

    public static class LogWriterExtensions
    {
        /// <summary>
        /// Writes a message with its detail at the highest priority; the source is the category.
        /// </summary>
        public static void Write(this ILogWriter writer, string message, string detailMessage, TraceEventType traceEventType, string source)
        {
            writer.Write(message, detailMessage, 0, traceEventType, source);
        }
    }
}
