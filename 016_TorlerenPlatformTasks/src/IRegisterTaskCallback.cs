/*
 * Contract for callback registration: a callback is registered together with a callback queue,
 * optionally with automatic unregistration, and can later be removed or checked for.
 */
namespace Torleren.Platform.Tasks
{
    public interface IRegisterTaskCallback<TArgs>
    {
        void Register(ITaskQueue callbackQueue, TaskCallbackMethod<TArgs> callbackMethod);
        void Register(ITaskQueue callbackQueue, TaskCallbackMethod<TArgs> callbackMethod, bool autoUnregister);

        void Unregister(TaskCallbackMethod<TArgs> callbackMethod);

        bool HasRegistered(TaskCallbackMethod<TArgs> callbackMethod);
    }
}
