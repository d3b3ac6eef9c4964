/*
 * Turns transport security failures into alerts and log entries, and lets callers log exceptions.
 * Each event method builds an Alert and raises it through the wrapped diagnostics service every
 * time. It writes the matching log entry only when that event's throttle allows it. Throttles sit
 * in a shared concurrent map, so each event kind or exception type is limited on its own. Alerter,
 * Logger and GetTable pass straight through to the wrapped service.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks.Diagnostics;
using Environment = System.Environment;

namespace Torleren.Platform.Transport
{
    internal sealed class SecureConnectionWorkerDiagnosticService : ISecureConnectionWorkerDiagnosticService, IDiagnosticService
    {
        private const string Source = "Transport";

        private readonly IDiagnosticService _diagnostics;

        /// <summary>
        /// One throttle per key, created on first use; keys are the event method names or
        /// "LogException:" plus an exception type name.
        /// </summary>
        private readonly ConcurrentDictionary<string, MessageThrottle> _messageThrottles =
            new ConcurrentDictionary<string, MessageThrottle>();
        public SecureConnectionWorkerDiagnosticService(IDiagnosticService diagnostics)
        {
            _diagnostics = diagnostics;
        }

        public void PolicyCheckFailed(string identity, string logMessage)
        {
            var alert = new Alert { Title = "Secure connection policy check", Level = AlertLevel.Error, Description = logMessage, Source = Source };

            // Only the log write is throttled; the alert below is raised on every call.
            if (GetThrottle(nameof(PolicyCheckFailed)).ShouldOutput())
            {
                _diagnostics.Logger.Write(message: null, detailMessage: logMessage, traceEventType: TraceEventType.Error, source: Source);
            }

            _diagnostics.Alerter.RaiseAlert(alert);
        }

        public void PrivateKeyUnreadable(string identity, string logMessage)
        {
            var alert = new Alert { Title = "Private key error", Level = AlertLevel.Error, Description = logMessage, Source = Source };

            if (GetThrottle(nameof(PrivateKeyUnreadable)).ShouldOutput())
            {
                // Unlike the other events, the alert title is logged as the message instead of
                // null.
                _diagnostics.Logger.Write(message: alert.Title, detailMessage: alert.Description, traceEventType: TraceEventType.Error, source: alert.Source);
            }

            _diagnostics.Alerter.RaiseAlert(alert);
        }

        public void TlsExchangeFailed(string identity, string logMessage, AlertLevel alertLevel, TraceEventType traceEventType)
        {
            var alert = new Alert { Title = "Connection is not secured", Level = alertLevel, Description = logMessage, Source = Source };

            if (GetThrottle(nameof(TlsExchangeFailed)).ShouldOutput())
            {
                // The identity is put in front of the detail text, e.g. "peerA handshake timed
                // out".
                _diagnostics.Logger.Write(message: null, detailMessage: $"{identity} {logMessage}", traceEventType: traceEventType, source: Source);
            }

            _diagnostics.Alerter.RaiseAlert(alert);
        }

        public void ConnectionAccessDenied(string identity, string logMessage)
        {
            var alert = new Alert { Title = "Access Denied", Level = AlertLevel.Error, Description = logMessage, Source = Source };

            if (GetThrottle(nameof(ConnectionAccessDenied)).ShouldOutput())
            {
                _diagnostics.Logger.Write(message: null, detailMessage: logMessage, traceEventType: TraceEventType.Error, source: Source);
            }

            _diagnostics.Alerter.RaiseAlert(alert);
        }

        public IAlertService Alerter => _diagnostics.Alerter;

        public ILogWriter Logger => _diagnostics.Logger;

        public void LogException(Exception ex, string source)
        {
            // Throttled by exception type, so a flood of one type cannot hide a different type,
            // and no alert is raised here. Example: source "Reader" with an IOException "pipe
            // closed" and no inner exception logs "Reader IOException: pipe closed". With one
            // inner exception, the source and each "Type: message" line are placed on separate
            // lines.
            if (GetThrottle($"LogException:{ex.GetType().Name}").ShouldOutput())
            {
                string[] exceptionMessages = ExceptionMessages(ex).ToArray();
                string messages = string.Join(Environment.NewLine, exceptionMessages);
                string message = source + (exceptionMessages.Length <= 1 ? " " : Environment.NewLine) + messages;
                _diagnostics.Logger.Write(message: null, detailMessage: message, traceEventType: TraceEventType.Error, source: Source);
            }
        }

        /// <summary>
        /// Lazily walks from the given exception through each InnerException until it reaches null,
        /// outermost first.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Exception> ExceptionChain(Exception ex)
        {
            while (ex != null)
            {
                yield return ex;
                ex = ex.InnerException;
            }
        }

        private static System.Collections.Generic.IEnumerable<string> ExceptionMessages(Exception ex)
        {
            return ExceptionChain(ex).Select(x => $"{x.GetType().Name}: {x.Message}");
        }

        public IDiagnosticTable<T> GetTable<T>() where T : DiagnosticRecord
        {
            return _diagnostics.GetTable<T>();
        }

        private MessageThrottle GetThrottle(string id)
        {
            // GetOrAdd can run the factory more than once under a race, but only one throttle is
            // kept per key; each throttle gets two 60-second spans.
            return _messageThrottles.GetOrAdd(id, _ => new MessageThrottle(TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60)));
        }

    }
}
