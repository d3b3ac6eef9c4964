/*
 * Defines the logging category under which the task framework writes its messages.
 */
namespace Torleren.Platform.Tasks
{
    public class TasksLoggingCategories
    {
        public const string TaskFramework = "TaskFramework";

    }
}
