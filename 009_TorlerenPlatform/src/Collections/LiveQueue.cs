/*
 * Delivers queued items to subscribers on one background thread, started by the first Enqueue,
 * which hands them on in arrival order so the caller never waits for a handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Torleren.Platform.Collections
{
    public delegate void ElementAvailable<T>(object sender, ElementAvailableEventArgs<T> e);

    public class ElementAvailableEventArgs<T> : EventArgs
    {
        public ElementAvailableEventArgs(T item)
        {
            Item = item;
        }

        public T Item { get; private set; }
    }

    /// <summary>
    /// A queue with its own consumer thread: each enqueued element is handed, in order, to the
    /// OnElementAvailable handlers on that thread.
    /// </summary>
    public class LiveQueue<T>
    {
        private readonly Queue<T> _queue = new Queue<T>();
        private Thread _consumer;

        public event ElementAvailable<T> OnElementAvailable;

        public void Enqueue(T item)
        {
            lock (_queue)
            {
                _queue.Enqueue(item);
                // The consumer thread is created lazily and only once; it is a background thread,
                // so it does not keep the process alive.
                if (_consumer == null)
                {
                    _consumer = new Thread(Consume) { IsBackground = true, Name = "LiveQueue" };
                    _consumer.Start();
                }
                Monitor.Pulse(_queue);
            }
        }

        private void Consume()
        {
            while (true)
            {
                T item;
                lock (_queue)
                {
                    // Waiting in a loop copes with wake-ups while the queue is still empty; Pulse
                    // in Enqueue ends this wait.
                    while (_queue.Count == 0)
                        Monitor.Wait(_queue);
                    item = _queue.Dequeue();
                }
                // The handler runs outside the lock, so Enqueue is not held up by a slow handler.
                ElementAvailable<T> handler = OnElementAvailable;
                if (handler != null)
                    handler(this, new ElementAvailableEventArgs<T>(item));
            }
        }
    }
}
