/*
 * Counts enqueued tasks, with one counter instance per task queue plus a Totals instance.
 */
using System;
using System.Diagnostics;

namespace Torleren.Platform.Tasks.Performance
{
    public class TaskQueueCounters : BaseCounters<TaskQueueCounters>
    {
        internal const string CategoryName = "Torleren.Platform.Tasks.TaskQueue";

        internal enum CounterNames
        {
            TasksEnqueued,
        }

        public TaskQueueCounters() : base(CategoryName, Enum.GetNames(typeof(CounterNames))) { }

        /// <summary>
        /// Returns one TasksEnqueued counter per queue name, followed by the Totals counter. For
        /// two queues, indexes 0 and 1 are the queues and index 2 is Totals. An empty array of
        /// names yields only the Totals counter.
        /// </summary>
        public static PerformanceCounter[] GetCounters(string[] taskQueueNames)
        {
            var counters = new PerformanceCounter[taskQueueNames.Length + 1];

            // Create an instance for each Task Queue.
            for (int index = 0; index < taskQueueNames.Length; index++)
                counters[index] = new PerformanceCounter(CategoryName, CounterNames.TasksEnqueued.ToString(), taskQueueNames[index], false);

            // Create an instance for the Totals.
            counters[taskQueueNames.Length] = new PerformanceCounter(CategoryName, CounterNames.TasksEnqueued.ToString(), TotalsName, false);

            return counters;
        }

        public void IncrementTasksEnqueued()
        {
            Increment((int)CounterNames.TasksEnqueued);
        }
    }
}
