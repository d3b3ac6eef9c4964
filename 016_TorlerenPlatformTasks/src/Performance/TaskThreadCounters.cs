/*
 * Counts tasks executed and transitions to idle for each task thread, with a Totals instance kept
 * for both counters.
 */
using System;
using System.Diagnostics;

namespace Torleren.Platform.Tasks.Performance
{
    public class TaskThreadCounters : BaseCounters<TaskThreadCounters>
    {
        internal const string CategoryName = "Torleren.Platform.Tasks.TaskThread";

        internal enum CounterNames
        {
            TasksExecuted,
            TransitionsToIdle,
        }

        public TaskThreadCounters() : base(CategoryName, Enum.GetNames(typeof(CounterNames))) { }

        /// <summary>
        /// Places all TasksExecuted counters first and then all TransitionsToIdle counters, each
        /// group ending with its Totals counter, so n threads give 2n + 2 counters. With three
        /// threads, indexes 0 to 2 are TasksExecuted per thread and 3 is its Totals. Indexes 4 to 6
        /// are TransitionsToIdle per thread and 7 is its Totals.
        /// </summary>
        public static PerformanceCounter[] GetCounters(string[] taskThreadNames)
        {
            var totalCounters = taskThreadNames.Length;
            var counterNames = Enum.GetValues(typeof(CounterNames));
            var counters = new PerformanceCounter[(totalCounters * counterNames.Length) + counterNames.Length];

            // Create an instance for each Task Thread.
            for (int index = 0; index < totalCounters; index++)
                counters[index] = new PerformanceCounter(CategoryName, CounterNames.TasksExecuted.ToString(), taskThreadNames[index], false);

            // Create an instance for the Totals.
            counters[totalCounters] = new PerformanceCounter(CategoryName, CounterNames.TasksExecuted.ToString(), TotalsName, false);

            // Create an instance for each Task Thread.
            for (int index = 0; index < totalCounters; index++)
                counters[totalCounters + index + 1] = new PerformanceCounter(CategoryName, CounterNames.TransitionsToIdle.ToString(), taskThreadNames[index], false);

            // Create an instance for the Totals.
            counters[(totalCounters * 2) + 1] = new PerformanceCounter(CategoryName, CounterNames.TransitionsToIdle.ToString(), TotalsName, false);

            return counters;
        }

        /// <summary>
        /// Overwrites this thread's TasksExecuted value and leaves Totals untouched, whereas
        /// IncrementTasksExecuted adds the same amount to Totals too.
        /// </summary>
        internal void SetTasksExecuted(long value)
        {
            SetValue((int)CounterNames.TasksExecuted, value);
        }

        public void IncrementTasksExecuted(long value)
        {
            IncrementBy((int)CounterNames.TasksExecuted, value);
        }

        public void IncrementTransitionsToIdle()
        {
            Increment((int)CounterNames.TransitionsToIdle);
        }
    }
}
