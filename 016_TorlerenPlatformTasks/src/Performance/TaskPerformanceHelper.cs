/*
 * Switches all three task counter classes on or off together and gathers their counters for one
 * task manager.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Torleren.Platform.Tasks.Performance
{

    public static class TaskPerformanceHelper
    {
        /// <summary>
        /// Write-only. Each closed generic base keeps its own static Enabled flag, so all three
        /// must be set.
        /// </summary>
        public static bool CountersEnabled
        {
            set
            {
                BaseCounters<TaskManagerCounters>.Enabled = value;
                BaseCounters<TaskQueueCounters>.Enabled = value;
                BaseCounters<TaskThreadCounters>.Enabled = value;
            }
        }

        /// <summary>
        /// Create the standard set of performance counters for the specified task manager instance.
        /// </summary>
        public static PerformanceCounter[] GetCounters(ITaskManager taskManager)
        {
            // Stays empty when the manager does not implement ITaskManagerCounterInfo. Otherwise
            // it holds manager, queue and thread counters, in that order.
            var counters = new List<PerformanceCounter>();

            var taskManagerInfo = taskManager as ITaskManagerCounterInfo;
            if (taskManagerInfo != null)
            {
                counters.AddRange(TaskManagerCounters.GetCounters(taskManagerInfo.TaskManagerName));
                counters.AddRange(TaskQueueCounters.GetCounters(taskManagerInfo.TaskQueueNames));
                counters.AddRange(TaskThreadCounters.GetCounters(taskManagerInfo.TaskThreadNames));
            }

            return counters.ToArray();
        }
    }
}
