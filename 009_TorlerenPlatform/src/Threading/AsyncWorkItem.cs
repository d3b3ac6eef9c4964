using System;
using System.Reflection;
using System.Threading;

namespace Torleren.Platform.Threading
{
    /// <summary>
    /// An operation handed to a <see cref="MethodInvoker"/>. Its state becomes the result once the
    /// call is finalised; the wait handle is set before the callback runs, so a callback may end
    /// the call at once.
    /// </summary>
    public class AsyncWorkItem : ICancellableAsyncResult
    {
        private readonly ManualResetEvent _done = new ManualResetEvent(false);
        private readonly CancellableAsyncCallback _callback;
        private readonly Delegate _method;
        private readonly object[] _args;
        private readonly MethodBase _executingMethod;
        private object _asyncState;
        private bool _completed;

        public AsyncWorkItem(MethodBase executingMethod, CancellableAsyncCallback callback, object asyncState, Delegate method, object[] args)
        {
            _executingMethod = executingMethod;
            _callback = callback;
            _asyncState = asyncState;
            _method = method;
            _args = args;
        }

        /// <summary>
        /// Raised when an invoker could not run the operation.
        /// </summary>
        public event EventHandler<FailedToExecuteEventArgs> OnFailedToExecute;

        public MethodBase ExecutingMethod
        {
            get { return _executingMethod; }
        }

        public object AsyncState
        {
            get { return _asyncState; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return _done; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return _completed; }
        }

        /// <summary>
        /// Runs the operation's delegate, if any, and finalises the call with its result.
        /// </summary>
        public virtual void Execute()
        {
            FinaliseCall(_method == null ? _asyncState : _method.DynamicInvoke(_args));
        }

        public void FinaliseCall(object result)
        {
            _asyncState = result;
            FinaliseCall();
        }

        public void FinaliseCall()
        {
            _completed = true;
            _done.Set();
            if (_callback != null)
                _callback(this);
        }

        internal void FailedToExecute(MethodInvoker invoker, Exception exception)
        {
            EventHandler<FailedToExecuteEventArgs> handler = OnFailedToExecute;
            if (handler != null)
                handler(this, new FailedToExecuteEventArgs(this, invoker, exception));
        }
    }

    public class FailedToExecuteEventArgs : EventArgs
    {
        public FailedToExecuteEventArgs(AsyncWorkItem workItem, MethodInvoker invoker, Exception exception)
        {
            WorkItem = workItem;
            Invoker = invoker;
            Exception = exception;
        }

        public AsyncWorkItem WorkItem { get; private set; }

        public MethodInvoker Invoker { get; private set; }

        public Exception Exception { get; private set; }
    }
}
