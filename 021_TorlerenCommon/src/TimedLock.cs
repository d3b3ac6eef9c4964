namespace Torleren.Common
{
    using System;
    using System.Threading;

    /// <summary>
    /// Creates a time-limited lock.
    /// </summary>
    public class TimedLock : IDisposable
    {
        /// <summary>
        /// The diagnostics category that will be used when logging waits and overheads associated with lock contention.
        /// </summary>
        public static readonly string DiagnosticCategory = "Threading";

        /// <summary>
        /// Default timeout for locks
        /// </summary>
        private static readonly TimeSpan defaultTimeout = TimeSpan.FromMinutes(5);

        /// <summary>
        /// Object we will use to synchronize access
        /// </summary>
        private object syncObject;

        /// <summary>
        /// Location the lock was aquired
        /// </summary>
        private string location;

        /// <summary>
        /// Name of the lock object...added to be descriptive
        /// </summary>
        private string lockObjectName;

        /// <summary>
        /// Start time of the lock
        /// </summary>
        private DateTime startTime;

        /// <summary>
        /// Prevents a default instance of the <see cref="TimedLock"/> class from being created.
        /// </summary>
        /// <param name="syncObject">The sync object.</param>
        /// <param name="location">The location.</param>
        /// <param name="lockObjectName">Name of the lock object.</param>
        private TimedLock(object syncObject, string location, string lockObjectName)
        {
            this.syncObject = syncObject;
            this.location = location;
            this.lockObjectName = lockObjectName;
            // startTime is never set after this, so it stays MinValue.
            this.startTime = DateTime.MinValue;
        }

        /// <summary>
        /// Locks the with the default timeout
        /// </summary>
        /// <param name="syncRoot">Object to use as a lock</param>
        /// <param name="location">Location where the lock is created</param>
        /// <param name="lockObjectName">Name of the lock object</param>
        /// <returns>TimedLock object</returns>
        public static TimedLock Lock(object syncRoot, string location, string lockObjectName)
        {
            // Example: the default waits up to 5 minutes before throwing LockTimeoutException.
            return TimedLock.Lock(syncRoot, defaultTimeout, location, lockObjectName);
        }

        /// <summary>
        /// Creates a new TimedLock and starts the timeout timer.
        /// </summary>
        /// <param name="syncRoot">Object to use as a lock</param>
        /// <param name="timeout">Timeout as a timespan (e.g. TimeSpan.FromMilliSeconds)</param>
        /// <param name="location">Location where the lock is created</param>
        /// <param name="lockObjectName">Name of the lock object</param>
        /// <returns>TimedLock object</returns>
        public static TimedLock Lock(object syncRoot, TimeSpan timeout, string location, string lockObjectName)
        {
            ArgumentCheck.IsNotNull(syncRoot, "syncObject");
            // A zero timeout makes a single attempt without waiting.
            ArgumentCheck.GreaterOrEqual(timeout, TimeSpan.Zero, "timeout");
            ArgumentCheck.IsNotNullOrEmpty(location, "location");
            ArgumentCheck.IsNotNullOrEmpty(lockObjectName, "lockObjectName");

            // The object is created before the lock is taken. On timeout it is thrown away
            // unowned, so Dispose never runs without a held lock.
            TimedLock timedLock = new TimedLock(syncRoot, location, lockObjectName);

            if (!Monitor.TryEnter(syncRoot, timeout))
            {
                throw new LockTimeoutException();
            }

            return timedLock;
        }

        /// <summary>
        /// Releases the lock
        /// </summary>
        public void Dispose()
        {
            // Dispose must run on the thread that took the lock, normally through a using block.
            // Monitor.Exit throws SynchronizationLockException otherwise, or on a second Dispose.
            Monitor.Exit(this.syncObject);

            GC.SuppressFinalize(this);
        }
    }
}
