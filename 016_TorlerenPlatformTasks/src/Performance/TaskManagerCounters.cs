/*
 * Defines the task manager's three counters, with Increment methods that add to one named instance
 * and to Totals.
 */
using System;
using System.Diagnostics;

namespace Torleren.Platform.Tasks.Performance
{
    public class TaskManagerCounters : BaseCounters<TaskManagerCounters>
    {
        internal const string CategoryName = "Torleren.Platform.Tasks.TaskManager";

        /// <summary>
        /// Enum order gives each counter's array index, which keeps the names passed to the base
        /// aligned with the indexes used by the Increment methods.
        /// </summary>
        internal enum CounterNames
        {
            FirstThreadWoken,
            WaitSizeExceeded,
            WaitTimeExceeded,
        }

        public TaskManagerCounters() : base(CategoryName, Enum.GetNames(typeof(CounterNames))) { }

        /// <summary>
        /// Opens a fresh writable set of the three counters for one instance name, independent of
        /// any registered instance. No Totals counter is included.
        /// </summary>
        public static PerformanceCounter[] GetCounters(string instanceName)
        {
            var counters = new PerformanceCounter[3];

            counters[(int)CounterNames.FirstThreadWoken] = new PerformanceCounter(CategoryName, CounterNames.FirstThreadWoken.ToString(), instanceName, false);
            counters[(int)CounterNames.WaitSizeExceeded] = new PerformanceCounter(CategoryName, CounterNames.WaitSizeExceeded.ToString(), instanceName, false);
            counters[(int)CounterNames.WaitTimeExceeded] = new PerformanceCounter(CategoryName, CounterNames.WaitTimeExceeded.ToString(), instanceName, false);

            return counters;
        }

        public void IncrementFirstThreadWoken()
        {
            Increment((int)CounterNames.FirstThreadWoken);
        }

        public void IncrementWaitSizeExceeded()
        {
            Increment((int)CounterNames.WaitSizeExceeded);
        }

        public void IncrementWaitTimeExceeded()
        {
            Increment((int)CounterNames.WaitTimeExceeded);
        }
    }
}
