/*
 * Internal contract exposing a task manager's name and its queue and thread names.
 */
namespace Torleren.Platform.Tasks.Performance
{
    internal interface ITaskManagerCounterInfo
    {
        string TaskManagerName { get; }
        string[] TaskQueueNames { get; }
        string[] TaskThreadNames { get; }
    }
}
