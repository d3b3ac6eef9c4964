/*
 * Callback delegate that takes one argument of type TArgs and returns nothing.
 */
namespace Torleren.Platform.Tasks
{
    public delegate void TaskCallbackMethod<TArgs>(TArgs args);
}
