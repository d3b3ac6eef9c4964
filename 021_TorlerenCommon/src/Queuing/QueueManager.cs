namespace Torleren.Common.Queuing
{
    using System.Collections.Generic;
    using System.Threading;

    /// <summary>
    /// Globally holds and manages queues
    /// </summary>
    public static class QueueManager
    {
        /// <summary>
        /// This is where the queues are stored.
        /// </summary>
        private static readonly Dictionary<string, IQueue> queues = new Dictionary<string, IQueue>();

        /// <summary>
        /// This object is private and only used for synchronization.
        /// </summary>
        private static readonly object syncLock = new object();

        /// <summary>
        /// Number of queues in the manager
        /// </summary>
        /// <value>number</value>
        public static int Count
        {
            get
            {
                bool lockTaken = false;
                int result;

                try
                {
                    Monitor.Enter(syncLock, ref lockTaken);
                    result = queues.Count;
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncLock);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the keys for the queues in the manager
        /// </summary>
        /// <value>collection of queue names or keys</value>
        public static IEnumerable<string> Keys
        {
            get
            {
                bool lockTaken = false;
                IEnumerable<string> keys;

                try
                {
                    Monitor.Enter(syncLock, ref lockTaken);
                    // A copy is returned, so callers can enumerate it while queues are registered
                    // or removed.
                    keys = new List<string>(queues.Keys);
                }
                finally
                {
                    if (lockTaken)
                    {
                        Monitor.Exit(syncLock);
                    }
                }

                return keys;
            }
        }
        
        /// <summary>
        /// Adds a queue to the queue manager
        /// </summary>
        /// <param name="queue">queue to add</param>
        public static void Register(IQueue queue)
        {
            ArgumentCheck.IsNotNull(queue, "queue");
            // Names are matched by ordinal, case-sensitive comparison, the dictionary default.
            ArgumentCheck.IsNotNullOrEmpty(queue.Name, "queue.Name");

            bool lockTaken = false;

            try
            {
                Monitor.Enter(syncLock, ref lockTaken);
                // The duplicate check runs inside the lock, so two threads cannot both register
                // the same name.
                ArgumentCheck.IsFalse(queues.ContainsKey(queue.Name), "queue.Name", "Queue {0} already exists", queue.Name);
                queues.Add(queue.Name, queue);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncLock);
                }
            }
        }

        /// <summary>
        /// Removes the queue from the queue manager.  YOU MUST MAKE SURE THE QUEUE IS SAFE TO REMOVE BEFORE CALLING THIS METHOD
        /// </summary>
        /// <param name="queueName">name of the queue to remove</param>
        /// <returns>the queue that was removed</returns>
        public static IQueue Deregister(string queueName)
        {
            ArgumentCheck.IsNotNullOrEmpty(queueName, "queueName");
            IQueue result;
            bool lockTaken = false;

            try
            {
                Monitor.Enter(syncLock, ref lockTaken);
                // Deregistering an unknown name returns null instead of throwing.
                result = null;

                if (queues.ContainsKey(queueName))
                {
                    result = queues[queueName];
                    queues.Remove(queueName);
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncLock);
                }
            }

            return result;
        }

        /// <summary>
        /// Finds a queue in the queue manager by name
        /// </summary>
        /// <param name="queueName">name of the queue</param>
        /// <returns>queue or null</returns>
        public static IQueue FindQueue(string queueName)
        {
            ArgumentCheck.IsNotNullOrEmpty(queueName, "queueName");
            bool lockTaken = false;

            try
            {
                Monitor.Enter(syncLock, ref lockTaken);

                if (queues.ContainsKey(queueName))
                {
                    // Returning inside try still runs finally, so the lock is released on a hit
                    // too.
                    return queues[queueName];
                }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(syncLock);
                }
            }

            return null;
        }
    }
}
