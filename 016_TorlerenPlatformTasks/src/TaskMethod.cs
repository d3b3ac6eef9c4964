/*
 * Delegates for plain task bodies that receive their task, with zero, one or two properties.
 */
namespace Torleren.Platform.Tasks
{
    public delegate void TaskMethod(Task task);
    public delegate void TaskMethod<TProp1>(Task<TProp1> task);
    public delegate void TaskMethod<TProp1, TProp2>(Task<TProp1, TProp2> task);
}
