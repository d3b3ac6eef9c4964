namespace Torleren.Common
{
    #region Using Directives
    using System;
    using System.Threading;

    #endregion

    /// <summary>Runs a method up to a specified time limit, allowing repeatable, timed out execution of the method in a thread.</summary>
    /// <remarks>
    /// <para>
    /// An instance of the TimeLimitedMethodHelper class encapsulates a method to be synchronously executed with 
    /// a timeout.  When the TimeLimitedMethodHelper.Invoke() method is called it schedules the 
    /// method for execution and waits up to a specified time for the method to finish 
    /// executing before aborting execution and throwing an exception.
    /// </para><para>
    /// All methods supplied to TimeLimitedMethodHelper must have the same signature as the class's 
    /// <see cref="TimeLimitedMethod"/> delegate type.
    /// </para>
    /// </remarks>
    public sealed class TimeLimitedMethodHelper : IDisposable
    {
        #region Instance Fields and Constructors

        /// <summary>
        /// Set by the worker after each run of the method; reset by Invoke before every wait, so a
        /// stale signal from an earlier call cannot end the new wait early.
        /// </summary>
        private readonly ManualResetEvent methodComplete = new ManualResetEvent (false);
        /// <summary>
        /// Parks the worker between calls; Invoke sets it to start another run and Dispose sets it
        /// to let the worker exit its loop.
        /// </summary>
        private readonly ManualResetEvent timeLimitedMethodHelperComplete = new ManualResetEvent (false);

        private string methodName;
        private TimeLimitedMethod timeLimitedMethod;
        private bool disposed;
        /// <summary>
        /// One worker thread is reused across calls; it is recreated only after a timeout has
        /// aborted and cleared it.
        /// </summary>
        private Thread invokeMethodThread;

        private Exception threadException;
        private bool exitThread;

        public TimeLimitedMethodHelper (string methodName, TimeLimitedMethod timeLimitedMethod)
        {
            ArgumentCheck.IsNotNullOrEmpty (methodName, "methodName");
            ArgumentCheck.IsNotNull (timeLimitedMethod, "timeLimitedMethod");

            this.timeLimitedMethod = timeLimitedMethod;
            this.methodName = methodName;
        }

        #endregion

        #region Methods

        /// <summary>Runs the specified method within the specified time limit.</summary>
        /// <param name="timeLimit">The time limit.</param>
        /// <exception cref="System.InvalidOperationException"> 
        /// Occurs when the method execution exceeded the time limit.
        /// <para>
        /// Similar to <b>TimeLimitedMethodFailedException</b> . This exception indicates
        /// that the execution did not fail on the method but due to extended execution.
        /// </para>
        /// </exception>
        /// <exception cref="TimeLimitedMethodFailedException">
        /// Occurs when the method threw an exception during execution.
        /// </exception>
        public void Invoke (TimeSpan timeLimit)
        {
            // Both events are closed on Dispose, so any use afterwards must fail here first.
            checkDisposed ();

            // Reset the event completed event
            methodComplete.Reset ();
             
            // Create and start the thread
            if (invokeMethodThread == null)
            {
                // The first call starts the thread, which runs the method at once; later calls
                // wake the parked thread instead.
                invokeMethodThread = new Thread (new ThreadStart (methodWrapper));

                invokeMethodThread.Name = methodName;
                invokeMethodThread.SetApartmentState (ApartmentState.MTA);
                invokeMethodThread.IsBackground = true;
                invokeMethodThread.Start ();
            }
            else
            {
                timeLimitedMethodHelperComplete.Set ();
            }

            // The method's own failure is reported only after it finished in time; a timeout takes
            // precedence.
            bool completed = methodComplete.WaitOne (timeLimit, false);

            if (!completed)
            {
                // Method execution exceeded the allotted time so abort and throw an exception
                invokeMethodThread.Abort ();
                // Clearing the field makes the next Invoke start a fresh thread rather than signal
                // the aborted one.
                invokeMethodThread = null;
                throw new InvalidOperationException (String.Format ("The method execution exceeded the allocated time of '{0}'", timeLimit));
            }

            // If any exceptions were thrown re-throw on this thread.
            if (threadException != null)
            {
                TimeLimitedMethodFailedException e = new TimeLimitedMethodFailedException ("The method threw an exception during execution.", threadException);
                // Cleared before throwing so the same failure is not reported again on the next
                // call.
                threadException = null;
                throw e;
            }
        }

        private void checkDisposed ()
        {
            if (disposed)
            {
                throw new ObjectDisposedException (typeof (TimeLimitedMethodHelper).FullName);
            }
        }

        /// <summary>
        /// Loop body runs the method once per Invoke; exitThread is only re-checked after the
        /// worker is woken, which Dispose does by setting the event.
        /// </summary>
        private void methodWrapper ()
        {
            while (!exitThread)
            {
                try
                {
                    timeLimitedMethod.Invoke ();
                }
                catch (ThreadAbortException)
                {
                    // Abort must propagate so the thread actually ends after a timeout; swallowing
                    // it here would store it as a method failure.
                    throw;
                }
                catch (Exception e)
                {
                    threadException = e;
                }

                methodComplete.Set ();

                // Wait until next call or Dispose.
                timeLimitedMethodHelperComplete.WaitOne ();

                // Reset after waking so the next pass blocks again until another Invoke or
                // Dispose.
                timeLimitedMethodHelperComplete.Reset ();
            }
        }

        /// <summary>Stops the helper thread and releases the wait handles.</summary>
        public void Dispose ()
        {
            if (!disposed)
            {
                exitThread = true;

                // trigger the helper thread
                timeLimitedMethodHelperComplete.Set ();

                if (invokeMethodThread != null)
                {
                    // Waits for the worker to leave its loop, so the events are not closed while
                    // it may still touch them.
                    invokeMethodThread.Join ();
                    invokeMethodThread = null;
                }

                methodComplete.Close ();
                timeLimitedMethodHelperComplete.Close ();
            }

            // Set even on repeat calls, which are otherwise no-ops.
            disposed = true;
        }

        #endregion
    }
}
