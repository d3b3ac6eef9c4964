/*
 * Declares a callback type whose one argument is the completed task.
 */
namespace Torleren.Platform.Tasks
{
    public delegate void TaskCompletedEventHandler(ITask completedTask);
}
