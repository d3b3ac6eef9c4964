/*
 * Manages named sets of writable Windows performance counters for a derived counter class, and
 * mirrors increments into a shared Totals instance. CreateInstance builds a derived object, gives
 * it a unique name and registers it in a weak-reference table. The counters themselves are created
 * lazily on first use, under that name. Increment and IncrementBy write to the instance and to
 * Totals only while Enabled is true. GetAllCounters walks the table, and ReleaseInstance or the
 * finalizer removes an entry.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Torleren.Platform.Logging;

namespace Torleren.Platform.Tasks.Performance
{
    /// <summary>
    /// The constraint makes each derived class pass itself as TInstance, so every derived class
    /// gets its own static table, Enabled flag and Totals instance.
    /// </summary>
    public abstract class BaseCounters<TInstance> where TInstance : BaseCounters<TInstance>, new()
    {
        #region Instance Management

        /// <summary>
        /// CreateInstance never registers this name, so the Totals instance does not appear in
        /// GetAllCounters.
        /// </summary>
        public static string TotalsName = "_Totals";
        /// <summary>
        /// Weak references let registered instances be collected, and GetAllCounters skips targets
        /// that are already gone.
        /// </summary>
        static ConcurrentDictionary<string, WeakReference> _instances = new ConcurrentDictionary<string, WeakReference>();
        string _instanceName;

        protected BaseCounters(string categoryName, IEnumerable<string> counterNames)
        {
            CreateCounters(categoryName, counterNames);
        }

        /// <summary>
        /// Runs once per derived type before its first use, so TotalsInstance exists before any
        /// instance can increment it.
        /// </summary>
        static BaseCounters()
        {
            TotalsInstance = CreateInstance(TotalsName);
        }

        ~BaseCounters()
        {
            if (_instances != null && _instanceName != null)
            {
                WeakReference value;
                _instances.TryRemove(_instanceName, out value);
            }
        }

        public static bool Enabled
        { get; set; }
        /// <summary>
        /// A name already in the table gets a numbered suffix. If "Queue" and "Queue (1)" are both
        /// taken, the loop tries "Queue (1)", then "Queue (2)", and registers that.
        /// </summary>
        public static TInstance CreateInstance(string instanceName)
        {
            var inst = new TInstance();
            var uniqueName = instanceName;

            if (instanceName != TotalsName)
            {
                int count = 1;
                var weakRef = new WeakReference(inst);

                while (!_instances.TryAdd(uniqueName, weakRef))
                {
                    uniqueName = $"{instanceName} ({count++})";
                }
            }

            // The name is set after construction but still reaches the counters, because the Lazy
            // reads _instanceName only when the counters are first used.
            inst._instanceName = uniqueName;

            return inst;
        }

        /// <summary>
        /// Yields every counter of live registered instances whose counters already exist, paired
        /// with the current Enabled flag. Null slots from failed creation are yielded as well.
        /// </summary>
        public static IEnumerable<KeyValuePair<PerformanceCounter, bool>> GetAllCounters()
        {
            foreach (var item in _instances)
            {
                if (item.Value.Target is TInstance inst && inst._lazyCounters.IsValueCreated)
                {
                    foreach (var counter in inst._lazyCounters.Value)
                    {
                        yield return new KeyValuePair<PerformanceCounter, bool>(counter, Enabled);
                    }
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when the name is not registered, as for the Totals instance.
        /// On success the name is cleared, so the finalizer skips removal.
        /// </summary>
        public void ReleaseInstance()
        {
            if (!_instances.TryRemove(_instanceName, out var value))
            {
                string name = $"NULL";
                if (_instanceName != null)
                {
                    name = _instanceName;
                }
                throw new KeyNotFoundException($"Performance counter instance name not found for {name}");
            }

            _instanceName = null;
        }

        #endregion

        #region Counter Management
        /// <summary>
        /// Holds one slot per counter name, in constructor order, so derived classes index it with
        /// their enum values. A slot is null when creating that counter failed.
        /// </summary>
        Lazy<PerformanceCounter[]> _lazyCounters;

        protected internal static TInstance TotalsInstance { get; private set; }


        protected PerformanceCounter GetCounter(int index)
        {
            return _lazyCounters.Value[index];
        }

        /// <summary>
        /// Does nothing while Enabled is false or this instance's counter is null. Otherwise it
        /// also increments the Totals counter at the same index.
        /// </summary>
        protected void Increment(int index)
        {
            if (Enabled)
            {
                PerformanceCounter counter = null;
                counter = GetCounter(index);
                if (counter != null)
                {
                    // Increment the instance
                    counter.Increment();

                    // Increment the Totals instance
                    counter = TotalsInstance.GetCounter(index);
                    counter?.Increment();
                }
            }
        }

        protected void IncrementBy(int index, long value)
        {
            if (Enabled)
            {
                PerformanceCounter counter = null;
                counter = GetCounter(index);
                if (counter != null)
                {
                    // Increment the instance
                    counter.IncrementBy(value);

                    // Increment the Totals instance
                    counter = TotalsInstance.GetCounter(index);
                    counter?.IncrementBy(value);
                }
            }
        }

        /// <summary>
        /// Unlike Increment and IncrementBy, this sets only this instance's counter and leaves
        /// Totals unchanged.
        /// </summary>
        protected void SetValue(int index, long value)
        {
            if (Enabled)
            {
                PerformanceCounter counter = null;
                counter = GetCounter(index);
                if (counter != null)
                    counter.RawValue = value;
            }
        }

        /// <summary>
        /// Matches on CounterName and skips null slots. Returns null when nothing matches, and
        /// forces the counters to be created.
        /// </summary>
        public PerformanceCounter GetCounter(string name)
        {
            return Array.Find(_lazyCounters.Value, counter => counter != null && counter.CounterName.CompareTo(name) == 0);
        }

        void CreateCounters(string categoryName, IEnumerable<string> counterNames)
        {
            _lazyCounters = new Lazy<PerformanceCounter[]>(() => counterNames.Select(counterName => CreateCounter(categoryName, counterName, _instanceName)).ToArray());
        }

        /// <summary>
        /// Opens the counter as writable and resets it to zero. Any exception is logged as critical
        /// and null is returned, so one failed counter does not stop the others.
        /// </summary>
        static PerformanceCounter CreateCounter(string categoryName, string counterName, string instanceName)
        {
            PerformanceCounter counter = null;
            try
            {
                counter = new PerformanceCounter(categoryName, counterName, instanceName, false)
                {
                    RawValue = 0
                };
            }
            catch (Exception ex)
            {
                if (Logger.ShouldLog(30, TraceEventType.Critical, "TaskFramework"))
                {
                    Logger.Write("PerformanceCounter::CreateCounter(): " + ex, 30, TraceEventType.Critical, "TaskFramework");
                }
            }
            return counter;
        }

        #endregion
    }
}
