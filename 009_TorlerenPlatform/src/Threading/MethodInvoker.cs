using System;
using System.Collections.Generic;
using System.Threading;

namespace Torleren.Platform.Threading
{
    /// <summary>
    /// Runs work items on the thread pool. A work item that throws is reported through its
    /// OnFailedToExecute event.
    /// </summary>
    public class MethodInvoker
    {
        public virtual bool QueueWorkItem(AsyncWorkItem workItem)
        {
            return ThreadPool.QueueUserWorkItem(state => Invoke(workItem));
        }

        protected void Invoke(AsyncWorkItem workItem)
        {
            try
            {
                workItem.Execute();
            }
            catch (Exception e)
            {
                workItem.FailedToExecute(this, e);
            }
        }
    }

    /// <summary>
    /// Runs work items one at a time, in the order they were queued, on a worker thread of its own.
    /// </summary>
    public class QueuedMethodInvoker : MethodInvoker
    {
        private readonly Queue<AsyncWorkItem> _queue = new Queue<AsyncWorkItem>();
        private bool _running;

        public override bool QueueWorkItem(AsyncWorkItem workItem)
        {
            lock (_queue)
            {
                _queue.Enqueue(workItem);
                if (_running)
                    return true;
                _running = true;
            }
            Thread worker = new Thread(Drain);
            worker.IsBackground = true;
            worker.Start();
            return true;
        }

        private void Drain()
        {
            while (true)
            {
                AsyncWorkItem workItem;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                    {
                        _running = false;
                        return;
                    }
                    workItem = _queue.Dequeue();
                }
                Invoke(workItem);
            }
        }
    }
}
