/*
 * Run creates and returns a new task on _taskQueue each time it is called, without enqueuing it,
 * so the command runs only when the caller enqueues that task.
 */
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.PlatformScheduling
{
    using Torleren.Platform.Scheduling.Interfaces;

    public partial class StateCommand : IScheduleCommand
    {
        // Attributes
        private ITaskQueue _taskQueue;
        private string _resource;
        private string _state;
        private int _drMode;

        // Methods
        public virtual ITask Run()
        {
            return new Task(_taskQueue, Run);
        }
    }
}
