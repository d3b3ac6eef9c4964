using System;
using System.Collections.Generic;
using System.Linq;

namespace Torleren.Platform.Tasks.Diagnostics
{
    /// <summary>
    /// Stores a set of registered diagnostic providers for indication of application health. 
    /// The DiagnosticService is the singleton instance of this class.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class DiagnosticTable<T> : IDiagnosticTable<T> where T : DiagnosticRecord
    {
        /// <summary>
        /// Register, UnRegister and Refresh all run on this queue, so the dictionary is only
        /// touched from tasks on it.
        /// </summary>
        private readonly ITaskQueue _taskQueue;
        private readonly Dictionary<string, IDiagnosticProvider<T>> _diagnosticCache = new Dictionary<string, IDiagnosticProvider<T>>();

        /// <summary>
        /// For a record type named "AlarmDiagnosticRecord" the name becomes "Platform.Alarm".
        /// </summary>
        public string Name { get; } = "Platform." + typeof(T).Name.Replace("DiagnosticRecord", string.Empty);

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticTable{T}"/> class.
        /// Parameter passed in is the queue that should be used to register a Provider
        /// or to Refresh the diagnostics for this table.
        /// </summary>
        /// <param name="taskQueue">The task queue.</param>
        public DiagnosticTable(ITaskQueue taskQueue)
        {
            _taskQueue = taskQueue;
        }

        /// <summary>
        /// Registers the specified diagnostic provider.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns>ITask.</returns>
        public ITask Register(IDiagnosticProvider<T> provider)
        {
            // The change is deferred until the returned task executes on the table's queue; the
            // caller must enqueue it.
            return new Task(_taskQueue, t =>
            {
                // A provider with a key that is already registered replaces the earlier one
                // instead of throwing.
                _diagnosticCache[provider.Key] = provider;
            });
        }

        /// <summary>
        /// Un-registers the specified diagnostic provider from the table
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <returns>ITask.</returns>
        public ITask UnRegister(IDiagnosticProvider<T> provider)
        {
            return new Task(_taskQueue, t =>
            {
                // Removing a key that is not present does nothing.
                _diagnosticCache.Remove(provider.Key);
            });
        }

        /// <summary>
        /// Refreshes this instance, this would also be used to notify providers
        /// they need to update their state.
        /// </summary>
        /// <returns>ITask&lt;IList&lt;T&gt;&gt;.</returns>
        public ITask<IList<T>> Refresh()
        {
            // The result list is published through Prop1 of the returned task once the iteration
            // finishes.
            return new IterativeTask<IList<T>>(_taskQueue, t => GetRecordsTask(t));
        }

        /// <summary>
        /// Composite Task to walk all providers and refresh
        /// ther diagnostic information. 
        /// </summary>
        /// <returns>IEnumerator&lt;ITask&gt;.</returns>
        private IEnumerator<ITask> GetRecordsTask(ITask<IList<T>> parentTask)
        {
            var records = new List<T>();

            // Work with local copy of list to reduce chance of changes 
            // being made while enumerating.
            var diagnosticProviders = _diagnosticCache.Values.ToList();
            foreach (var diagnosticProvider in diagnosticProviders)
            {
                var getRecordTask = diagnosticProvider.GetDiagnosticRecord();
                // Each provider's task is yielded and finished before its record is read, so
                // records keep provider order.
                yield return getRecordTask;
                records.Add(getRecordTask.Prop1);
            }

            // With no providers registered, the result is an empty list rather than null.
            parentTask.Prop1 = records;
        }
    }
}
