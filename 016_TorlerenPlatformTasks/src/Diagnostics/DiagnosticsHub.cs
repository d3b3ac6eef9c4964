/*
 * Hands out one diagnostic table per record type, each built on the task queue given at
 * construction. Alongside it exposes an alert service and a logger that forwards every call to the
 * platform's static Logger.
 */
using Torleren.Platform.Logging;
using System;
using System.Collections.Concurrent;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Tasks.Diagnostics
{
    public class DiagnosticsHub : IDiagnosticService
    {
        /// <summary>
        /// Keyed by record type, and each value is the DiagnosticTable&lt;T&gt; created for that
        /// key, so the cast in GetTable always matches.
        /// </summary>
        private readonly ConcurrentDictionary<Type, object> _tables = new ConcurrentDictionary<Type, object>();

        private readonly ITaskQueue _taskQueue;

        public ILogWriter Logger { get; } = new PlatformLogger();

        public IAlertService Alerter { get; }


        /// <summary>
        /// Without an explicit alert service, Alerter is a new NullAlerter.
        /// </summary>
        public DiagnosticsHub(ITaskQueue taskQueue) : this(taskQueue, new NullAlerter())
        {
        }

        public DiagnosticsHub(ITaskQueue taskQueue, IAlertService alerter)
        {
            _taskQueue = taskQueue;
            Alerter = alerter;
        }

        public IDiagnosticTable<T> GetTable<T>() where T : DiagnosticRecord
        {
            // If two threads race on a new type, GetOrAdd may run the factory twice, but only one
            // table is stored and both callers get that one.
            return (IDiagnosticTable<T>) _tables.GetOrAdd(typeof(T), type => new DiagnosticTable<T>(_taskQueue));
        }

        /// <summary>
        /// Keeps no state: each method passes its arguments unchanged to the static Logger.
        /// </summary>
        class PlatformLogger : ILogWriter
        {
            public LogOptions GetLogOptions()
            {
                return Torleren.Platform.Logging.Logger.LogOptions;
            }

            public bool ShouldLog(int priority, System.Diagnostics.TraceEventType severity, string category)
            {
                return Torleren.Platform.Logging.Logger.ShouldLog(priority, severity, category);
            }

            public void Write(string title, object message, int priority, System.Diagnostics.TraceEventType severity, string category, params object[] data)
            {
                Torleren.Platform.Logging.Logger.Write(title, message, priority, severity, category, data);
            }

        }
    }
}
