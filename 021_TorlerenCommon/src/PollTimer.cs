using System;
using System.Diagnostics;
using System.Threading;

namespace Torleren.Common
{
    /// <summary>
    /// A <see cref="PollTimer"/> is an object that calls a method repeatedly at a time interval.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The <see cref="PollTimer"/> provides the ability to call a method repeatedly at a time interval.
    /// At the end of every <see cref="Interval"/>, a <see cref="PollOccurred"/> event is raised.
    /// Access to the state of this object is synchronized to support safe cross-thread operations.
    /// </para>
    /// <para>
    /// The first <see cref="PollOccurred"/> event occurs approximately after
    /// one interval has elapsed and the frequency continues thereafter until it is stopped.
    /// </para>
    /// </remarks>
    public sealed class PollTimer : IDisposable
    {
        readonly object syncObject = new object();
        readonly ManualResetEvent pollIntervalComplete = new ManualResetEvent(false);
        readonly string name;
        readonly PollTimerTask task;
        volatile bool isDisposed;
        volatile bool isRunning;
        volatile bool exitThread;
        Timer timer;
        TimeSpan interval;
        long pollCount;
        Thread pollingThread;
        /// <summary>
        /// The default is true: changing Interval while running polls at once.
        /// </summary>
        bool executeTaskOnIntervalChange = true;
        StackTrace startStackTrace;

        /// <summary>
        /// Initialises a new instance of the <see cref="PollTimer"/> class.
        /// </summary>
        /// <param name="name">The name of the <see cref="PollTimer"/>. This will be used to name the underlying <see cref="Thread"/>.</param>
        /// <param name="task">The <see cref="PollTimerTask"/> that is to be invoked repeatedly at the end of every interval.</param>
        /// <param name="interval">The <see cref="TimeSpan"/> that represents the interval at which the <paramref name="task"/> is to be invoked.</param>
        /// <exception cref="ArgumentNullException"><paramref name="name"/> is null -or- <paramref name="task"/> is null.</exception>
        /// <exception cref="ArgumentEmptyStringException"><paramref name="name"/> is empty.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="interval"/> is negative.</exception>
        public PollTimer(string name, PollTimerTask task, TimeSpan interval)
        {
            ArgumentCheck.IsNotNullOrEmpty(name, "name");
            ArgumentCheck.IsNotNull(task, "task");
            // Zero is accepted. With a zero period System.Threading.Timer fires only once, so
            // later polls then come only from ImmediatePoll or an Interval change.
            ArgumentCheck.GreaterOrEqual(interval, TimeSpan.Zero, "interval");

            this.name = name;
            this.interval = interval;
            this.task = task;
        }

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before this 
        /// <see cref="PollTimer"/> instance is reclaimed by garbage collection.
        /// </summary>
        ~PollTimer()
        {
            Dispose();
        }

        /// <summary>
        /// Occurs when the time <see cref="Interval"/> has elapsed.
        /// </summary>
        public event EventHandler<PollOccurredEventArgs> PollOccurred;

        /// <summary>
        /// Gets or sets the time between <see cref="PollOccurred"/> events.
        /// </summary>
        /// <value>The time between events. The value must not be negative.</value>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is negative.</exception>
        /// <exception cref="ObjectDisposedException">A thread method has attempted to operate on a disposed <see cref="PollTimer"/> object.</exception>
        public TimeSpan Interval
        {
            get
            {
                lock (syncObject)
                {
                    checkDisposed();

                    return interval;
                }
            }
            set
            {
                lock (syncObject)
                {
                    checkDisposed();

                    ArgumentCheck.GreaterOrEqual(value, TimeSpan.Zero, "value");

                    if (isRunning)
                    {
                        // While running, the timer restarts from now. It fires at once when
                        // executeTaskOnIntervalChange is set, otherwise after one new interval.
                        timer.Change(executeTaskOnIntervalChange ? TimeSpan.Zero : value, value);
                    }

                    interval = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets if the poll task will execute on a change of the <see cref="Interval"/>.
        /// </summary>
        /// <value><c>true</c> if the poll task will execute on a change of the <see cref="Interval"/>; otherwise <c>false</c>. The default is <c>true</c>.</value>
        public bool ExecuteTaskOnIntervalChange
        {
            get
            {
                lock (syncObject)
                {
                    checkDisposed();

                    return executeTaskOnIntervalChange;
                }
            }
            set
            {
                lock (syncObject)
                {
                    checkDisposed();

                    executeTaskOnIntervalChange = value;
                }
            }
        }

        /// <summary>
        /// Gets the number of times the <see cref="PollOccurred"/> has been invoked.
        /// </summary>
        /// <value>The number of polls since the timer was started.</value>
        /// <exception cref="ObjectDisposedException">A thread method has attempted to operate on a disposed <see cref="PollTimer"/> object.</exception>
        public long PollCount
        {
            get
            {
                checkDisposed();
                // The polling thread increments the count without syncObject. Interlocked.Read
                // keeps the 64-bit read from tearing on 32-bit processes.
                return Interlocked.Read(ref pollCount);
            }
        }

        /// <summary>
        /// Gets a value that represents whether this <see cref="PollTimer"/> is running.
        /// </summary>
        /// <value>Returns <c>true</c> if this <see cref="PollTimer"/> is running; otherwise <c>false</c>.</value>
        /// <exception cref="ObjectDisposedException">A thread method has attempted to operate on a disposed <see cref="PollTimer"/> object.</exception>
        public bool IsRunning
        {
            get
            {
                checkDisposed();
                return isRunning;
            }
        }

        /// <summary>
        /// Gets the name of this <see cref="PollTimer"/>.
        /// </summary>
        /// <value>The name of this <see cref="PollTimer"/>.</value>
        /// <exception cref="ObjectDisposedException">A thread method has attempted to operate on a disposed <see cref="PollTimer"/> object.</exception>
        public string Name
        {
            get
            {
                checkDisposed();
                return name;
            }
        }

        /// <summary>
        /// Gets a value that determines if this <see cref="PollTimer"/> instance has been disposed.
        /// </summary>
        /// <value><c>true</c> if this instance has been disposed, otherwise <c>false</c>.</value>
        public bool IsDisposed
        {
            get
            {
                return isDisposed;
            }
        }

        /// <summary>
        /// Releases all resources used by this <see cref="PollTimer"/> instance.
        /// </summary>
        public void Dispose()
        {
            // Stop before taking the lock so that the polling thread is not waited on while it is held.
            if (!isDisposed)
            {
                try
                {
                    Stop();
                }
                catch (ObjectDisposedException)
                {
                }
            }

            lock (syncObject)
            {
                if (!isDisposed)
                {
                    // This runs after the earlier Stop, so normally nothing is running and it
                    // returns at once.
                    Stop();
                    pollIntervalComplete.Close();

                    // Release all resources, that is, the finalizer is not required.
                    GC.SuppressFinalize(this);
                }

                // Also reached on repeated calls, so a second Dispose does nothing.
                isDisposed = true;
            }
        }

        /// <summary>
        /// Starts the poll timer.
        /// </summary>
        public void Start()
        {
            lock (syncObject)
            {
                checkDisposed();

                if (!isRunning)
                {
                    // Kept for the error reports built in getExtraInfo.
                    startStackTrace = new StackTrace();

                    // Prepare the state of data.
                    Interlocked.Exchange(ref pollCount, 0L);
                    exitThread = false;
                    // Clears any signal left by an earlier Stop, so the new thread waits for the
                    // timer after its first run.
                    pollIntervalComplete.Reset();

                    // Start the polling thread.
                    pollingThread = new Thread(pollingThreadMethod) { Name = Name, IsBackground = true };
                    // The polling thread is a background thread, so it does not keep the process
                    // alive.
                    pollingThread.SetApartmentState(ApartmentState.MTA);
                    pollingThread.Start();

                    // Start the timer after one interval, then every interval.
                    timer = new Timer(timedPollHandler, null, interval, interval);

                    // Indicate the timer is running.
                    isRunning = true;
                }
            }
        }

        /// <summary>
        /// Stops the poll timer.
        /// </summary>
        public void Stop()
        {
            Thread thread = null;

            lock (syncObject)
            {
                checkDisposed();

                if (isRunning)
                {
                    // End the polling thread.
                    exitThread = true;
                    // Wakes the polling thread from WaitOne, so it sees exitThread and leaves its
                    // loop.
                    pollIntervalComplete.Set();
                    thread = pollingThread;
                }
            }

            if (thread == null)
            {
                return;
            }

            // Wait for the thread to exit before returning, outside the lock so that event
            // handlers can still access this object. The polling thread cannot wait on itself.
            if (thread != Thread.CurrentThread)
            {
                thread.Join();
            }

            lock (syncObject)
            {
                // Only the Stop whose thread is still current clears the state. If a newer Start
                // has already set up a new thread, that state is left alone.
                if (pollingThread == thread)
                {
                    // Stop the timer.
                    timer.Dispose();
                    timer = null;
                    pollingThread = null;

                    // Indicate the timer has stopped.
                    isRunning = false;
                }
            }
        }

        /// <summary>
        /// Perform an immediate poll, resetting the interval from immediately.
        /// </summary>
        /// <exception cref="InvalidOperationException">The <see cref="PollTimer"/> must have been started to dispatch an immediate poll.</exception>
        public void ImmediatePoll()
        {
            lock (syncObject)
            {
                checkDisposed();

                if (!IsRunning)
                {
                    throw new InvalidOperationException("PollTimer needs to be started to perform an immediate poll.");
                }

                // Fires the callback now and starts the period again from now.
                timer.Change(TimeSpan.Zero, interval);
            }
        }

        void checkDisposed()
        {
            if (isDisposed)
            {
                throw new ObjectDisposedException(typeof(PollTimer).FullName);
            }
        }

        void timedPollHandler(object state)
        {
            lock (syncObject)
            {
                if (isRunning)
                {
                    // Signals only while running, so a timer callback that arrives during Stop
                    // does not wake the thread.
                    pollIntervalComplete.Set();
                }
            }
        }

        void pollingThreadMethod()
        {
            // The task runs once as soon as the thread starts, then once per timer signal.
            while (!exitThread)
            {
                // We need to invoke the task method within a try-catch block so that any
                // exception thrown in the method does not exit our polling thread.
                try
                {
                    // A failing task is logged together with the timer's name, interval, count and
                    // start trace, and the loop carries on.
                    task();
                }
                catch (Exception ex)
                {
                    string message = ExceptionHelper.GetExtraInfoMessage(
                        String.Format("An exception was thrown in the task method of a {0}.", GetType().Name), ex, getExtraInfo());
                    Diagnostics.Write(TraceLevel.Error, message);
                }

                // Increment the polling count atomically.
                Interlocked.Increment(ref pollCount);

                // Raise polling notification.
                onPollOccurred();

                // The timer may have been stopped or disposed from within this thread.
                if (pollingThread != Thread.CurrentThread)
                {
                    break;
                }

                // Wait for the interval to complete.
                pollIntervalComplete.WaitOne();
                // Reset follows the wake-up. Several ticks during one long task leave a single set
                // state, so missed intervals are not replayed.
                pollIntervalComplete.Reset();
            }
        }

        System.Collections.Generic.Dictionary<string, string> getExtraInfo()
        {
            string typeName = GetType().Name;

            return new System.Collections.Generic.Dictionary<string, string> 
            {
                { typeName + " Name", name },
                { typeName + " Interval", interval.ToString() },
                { typeName + " Count", Interlocked.Read(ref pollCount).ToString() },
                { typeName + " Start Stack Trace", startStackTrace.ToString() }
            };
        }

        void onPollOccurred()
        {
            try
            {
                if (PollOccurred != null)
                {
                    PollOccurred(this, new PollOccurredEventArgs(DateTime.UtcNow));
                }
            }
            catch (Exception ex)
            {
                string message = ExceptionHelper.GetExtraInfoMessage(
                    String.Format("An exception was thrown in a method that handles the PollOccurred event of a {0}.", GetType().Name), ex, getExtraInfo());
                Diagnostics.Write(TraceLevel.Error, message);
            }
        }
    }
}
