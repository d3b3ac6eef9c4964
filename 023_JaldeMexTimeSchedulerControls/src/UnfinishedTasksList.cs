using System.Collections.Generic;
using JaldeMex.CTAPIWrapper;
using Torleren.Platform.Tasks;

namespace JaldeMex.TimeSchedulerControls
{
    /// <summary>
    /// The pending reads whose results feed the view, each with its completion handler, so that they
    /// can be cancelled together.
    /// </summary>
    public class UnfinishedTasksList
    {
        readonly Dictionary<CTAPITask, TaskCompletedEventHandler> _tasks = new Dictionary<CTAPITask, TaskCompletedEventHandler>();

        public void AddTask(CTAPITask task, TaskCompletedEventHandler completedHandler)
        {
            lock (_tasks)
            {
                _tasks[task] = completedHandler;
            }
        }

        public void RemoveTask(CTAPITask task)
        {
            lock (_tasks)
            {
                _tasks.Remove(task);
            }
        }

        /// <summary>
        /// Cancels every pending task and detaches its handler.
        /// </summary>
        public void CancelAll()
        {
            lock (_tasks)
            {
                foreach (var pair in _tasks)
                {
                    pair.Key.Completed -= pair.Value;
                    pair.Key.Cancel();
                }
                _tasks.Clear();
            }
        }
    }
}
