using System;
using System.Collections.Generic;
using System.Linq;

namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// A mechanism for registering a method as a callback, enqueuing the registered methods as tasks
    /// on the callback queue and unregistering the callbacks.
    /// </summary>
    /// <typeparam name="TArgs">callback argument type</typeparam>
    public class TaskEvent<TArgs> : IRegisterTaskCallback<TArgs>
    {
        /// <summary>
        /// Equality compares only callbackMethod, so Contains and IndexOf match by delegate alone.
        /// The queue and autoUnregister are ignored. Delegate equality compares target and method.
        /// </summary>
        struct CallbackInfo : IEquatable<CallbackInfo>
        {
            public ITaskQueue callbackQueue;
            public TaskCallbackMethod<TArgs> callbackMethod;
            public bool autoUnregister;

            public bool Equals(CallbackInfo other)
            {
                return callbackMethod == other.callbackMethod;
            }
        }

        List<CallbackInfo> _registeredCallbacks = new List<CallbackInfo>();


        /// <summary>
        /// Indicates whether there are currently registered methods.
        /// </summary>
        public bool HasRegisteredCallbacks
        {
            get
            {
                lock (_registeredCallbacks)
                {
                    return _registeredCallbacks.Count > 0;
                }
            }
        }


        /// <summary>
        /// Enqueues all registered callback methods as tasks on their specified callback queues
        /// and removes all autoUnregister callbacks.  This method can therefore only be called
        /// a fixed number of times on a registered callback method.
        /// </summary>
        /// <param name="args">argument for callback tasks</param>
        public void EnqueueCallbackTasks(TArgs args)
        {
            lock (_registeredCallbacks)
            {
                if (_registeredCallbacks.Count > 0)
                {
                    bool wasRemoved = false;

                    // This enumerates a snapshot, and the enqueue order follows registration
                    // order. An empty list does nothing.
                    foreach (CallbackInfo callbackInfo in _registeredCallbacks.ToArray())
                    {
                        // Records whether any auto-unregister entry exists, so the list is rebuilt
                        // only when one does.
                        wasRemoved |= callbackInfo.autoUnregister;
                        CreateCallbackTask(callbackInfo, args).Enqueue();
                    }

                    if (wasRemoved)
                    {
                        // Remove all callbacks with autoUnregister.
                        var newRegisteredCallbacks = _registeredCallbacks.Where(x => !x.autoUnregister).ToList();
                        // Clear and AddRange keep the same List object. The list is the lock
                        // target, so replacing the field would split the lock.
                        _registeredCallbacks.Clear();
                        _registeredCallbacks.AddRange(newRegisteredCallbacks);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a fork-join task that enqueues tasks for all registered callbacks.
        /// </summary>
        /// <param name="taskQueue">task queue</param>
        /// <param name="args">parent task property</param>
        public ForkJoinTask<TArgs> CreateCallbacksAsForkJoinTask(ITaskQueue taskQueue, TArgs args)
        {
            // Callback tasks are created when the fork-join task runs, not now. They reflect the
            // registrations at that time. Auto-unregister entries are never removed on this path.
            return new ForkJoinTask<TArgs>(args, taskQueue, CreateCallbackTasks);
        }

        /// <summary>
        /// Registers a callback method whose execution will be handled by a callback queue.
        /// No callback methods can be naked methods an instances of anonymous types.
        /// </summary>
        /// <param name="callbackQueue">callback queue</param>
        /// <param name="callbackMethod">callback method to register with the hook</param>
        public void Register(ITaskQueue callbackQueue, TaskCallbackMethod<TArgs> callbackMethod)
        {
            Register(callbackQueue, callbackMethod, false);
        }

        /// <summary>
        /// Registers a callback method whose execution will be handled by a callback queue.
        /// No callback methods can be naked methods an instances of anonymous types.
        /// </summary>
        /// <param name="callbackQueue">callback queue</param>
        /// <param name="callbackMethod">callback method to register with the hook</param>
        /// <param name="autoUnregister">method is automatically unregistered when enqueued</param>
        public void Register(ITaskQueue callbackQueue, TaskCallbackMethod<TArgs> callbackMethod, bool autoUnregister)
        {
            if (callbackQueue == null)
            {
                throw new ArgumentException("Callback queue cannot be null.", "callbackQueue");
            }

            if (callbackMethod == null)
            {
                throw new ArgumentException("Callback method cannot be null.", "callbackMethod");
            }

            var registerCallbackInfo = new CallbackInfo()
                {
                   callbackQueue = callbackQueue,
                   callbackMethod = callbackMethod,
                   autoUnregister = autoUnregister
                };

            lock (_registeredCallbacks)
            {
                // Because only the method is compared, registering the same method again throws
                // even with another queue or flag.
                if (_registeredCallbacks.Contains(registerCallbackInfo))
                {
                    throw new InvalidOperationException("Cannot register the same callback method more than once.");
                }

                _registeredCallbacks.Add(registerCallbackInfo);
            }
        }

        /// <summary>
        /// Removed a registered callback method.
        /// </summary>
        /// <param name="callbackMethod">callback method to remove</param>
        public void Unregister(TaskCallbackMethod<TArgs> callbackMethod)
        {
            lock (_registeredCallbacks)
            {
                // Only callbackMethod matters for the match, so the queue and flag are left unset.
                // An unregistered method is ignored.
                var compareCallbackInfo = new CallbackInfo()
                {
                    callbackMethod = callbackMethod,
                    callbackQueue = null,
                    autoUnregister = false
                };

                var callbackInfoIndex = _registeredCallbacks.IndexOf(compareCallbackInfo);

                if (callbackInfoIndex != -1)
                {
                    _registeredCallbacks.RemoveAt(callbackInfoIndex);
                }
            }
        }

        /// <summary>
        /// Tests to see whether a method is currently registered.  This method may be subject
        /// to a data race.
        /// </summary>
        /// <param name="callbackMethod">callback method to test</param>
        /// <returns>true if the method is registered</returns>
        public bool HasRegistered(TaskCallbackMethod<TArgs> callbackMethod)
        {
            int index = -1;

            lock (_registeredCallbacks)
            {
                var compareCallbackInfo = new CallbackInfo()
                {
                    callbackMethod = callbackMethod,
                    callbackQueue = null,
                    autoUnregister = false
                };

                index = _registeredCallbacks.IndexOf(compareCallbackInfo);
            }

            // The answer can be stale as soon as the lock is released.
            return index != -1;
        }

        static ITask CreateCallbackTask(CallbackInfo callbackInfo, TArgs args)
        {
            return new CallbackTask<TArgs>(callbackInfo.callbackQueue, callbackInfo.callbackMethod, args);
        }

        IEnumerator<ITask> CreateCallbackTasks(ForkJoinTask<TArgs> parentTask)
        {
            // The lock stays held across yields until the enumeration finishes or is disposed.
            // Register, Unregister and EnqueueCallbackTasks on other threads wait for it.
            lock (_registeredCallbacks)
            {
                foreach (CallbackInfo callbackInfo in _registeredCallbacks)
                {
                    yield return CreateCallbackTask(callbackInfo, parentTask.Prop1);
                }
            }
        }
    }
}
