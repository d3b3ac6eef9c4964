using System.Diagnostics;

namespace Torleren.Common
{
    /// <summary>
    /// Provides a common interface for any class which needs to adjust its level of 
    /// notification based on external conditions.
    /// </summary>
    public interface INotifyDiagnostics
    {
        /// <summary>
        /// Subscribes the specified handler with the given trace level.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="traceLevel">The trace level.</param>
        void Subscribe(MessageReceivedEventHandler handler, TraceLevel traceLevel);
        
        /// <summary>
        /// Unsubscribes the specified handler.
        /// </summary>
        /// <param name="handler">The handler.</param>
        void Unsubscribe(MessageReceivedEventHandler handler);

        /// <summary>
        /// Changes the trace level for the specified handler.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="traceLevel">The trace level.</param>
        void ChangeTraceLevel(MessageReceivedEventHandler handler, TraceLevel traceLevel);
    }
}
