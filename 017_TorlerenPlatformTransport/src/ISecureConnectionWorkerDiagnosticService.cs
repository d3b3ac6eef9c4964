using System;
using Torleren.Platform.Tasks.Diagnostics;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Diagnostic hooks reporting failures of secure connection workers.
    /// </summary>
    public interface ISecureConnectionWorkerDiagnosticService : IDiagnosticService
    {
        /// <summary>
        /// Policy checking client identity failed.
        /// </summary>
        void PolicyCheckFailed(string identity, string logMessage);

        /// <summary>
        /// Client's private key failed in authentication.
        /// </summary>
        void PrivateKeyUnreadable(string identity, string logMessage);

        /// <summary>
        /// Security handshake exchange failed - path uses unsecured connection!
        /// </summary>
        /// <param name="identity">The party that failed the initial contact</param>
        /// <param name="logMessage">Log message</param>
        /// <param name="alertLevel">Alert level</param>
        /// <param name="traceEventType">Trace level</param>
        void TlsExchangeFailed(string identity, string logMessage, AlertLevel alertLevel, System.Diagnostics.TraceEventType traceEventType);

        /// <summary>
        /// Connection to client failed because the certificate is not found or allowed to be accessed.
        /// </summary>
        /// <param name="identity">The client making the connection</param>
        /// <param name="logMessage">Log message</param>
        void ConnectionAccessDenied(string identity, string logMessage);

        /// <summary>
        /// Log an internal exception
        /// </summary>
        /// <param name="ex">Exception</param>
        void LogException(Exception ex, string source);
    }
}
