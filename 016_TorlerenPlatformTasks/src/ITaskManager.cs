/*
 * Contract for a manager that creates task queues from a name.
 */
namespace Torleren.Platform.Tasks
{
    public interface ITaskManager
    {
        ITaskQueue CreateQueue(string name);
    }
}
