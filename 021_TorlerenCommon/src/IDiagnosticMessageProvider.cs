namespace Torleren.Common
{
    /// <summary>
    /// Provides a common interface for a component which can send diagnostic
    /// messages via <see cref="Diagnostics"/> functionality.
    /// </summary>
    /// <see cref="Diagnostics"/>
    public interface IDiagnosticMessageProvider
    {
        /// <summary>
        /// Occurs when a diagnostic message is received.
        /// </summary>
        event MessageReceivedEventHandler DiagnosticsMessageReceived;
    }    
}
