using System;
using System.Threading;

namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Enqueues itself on each timer tick. At most one enqueue is outstanding at a time.
    /// </summary>
    public class TimerTask : Task, IDisposable
    {
        private Timer _timer;

        /// <summary>
        /// This field is used to prevent a new timer update from being
        /// enqueued until the last update has completed.
        /// </summary>
        private int _readyToEnqueue = 1;

        #region Constructors

        public TimerTask(int dueTime, int period, ITaskQueue taskQueue, TaskMethod method)
            : base(taskQueue, method)
        {
            // Reopens enqueuing after each run so the next tick can enqueue again. Set before the
            // timer starts: a due time of 0 can run the first tick before the next line.
            this.FinalActionAfterCompletion = () => SetReadyToEnqueue();
            _timer = new Timer(TimerElapsed, null, dueTime, period);
        }

        /// <summary>
        /// Infinite due time and period: the timer does not fire until Start or Change.
        /// </summary>
        public TimerTask(ITaskQueue taskQueue, TaskMethod method)
            : this(Timeout.Infinite, Timeout.Infinite, taskQueue, method)
        {
        }

        ~TimerTask()
        {
            Dispose(false);
        }
        #endregion

        #region Public Properties and Methods

        /// <summary>
        /// Calls Timer.Change, and sets IsCanceled to false.
        /// </summary>
        public bool Change(int dueTime, int period)
        {
            // Stop cancels the task, so restarting must clear IsCanceled.
            this.IsCanceled = false;
            return _timer.Change(dueTime, period);
        }

        /// <summary>
        /// Starts the timer immediately with the given period.
        /// </summary>
        public bool Start(int period)
        {
            IsCanceled = false;
            return this.Change(0, period);
        }

        public bool Stop()
        {
            // Note that it is the functional equilevent of calling timer.Change(Timeout.Infinite, Timeout.Infinite);
            base.Cancel();
            return _timer.Change(-1, -1);
        }

        /// <summary>
        /// Stop is the way to halt a timer task.
        /// </summary>
        public override void Cancel()
        {
            throw new InvalidOperationException("Cancel operation cannot be executed for a TimerTask");
        }

        public override void Enqueue()
        {
            // Ticks arriving while an earlier enqueue is outstanding are dropped, not stacked.
            // Example: period 100 ms and a 350 ms run drops three ticks.
            if (Interlocked.CompareExchange(ref _readyToEnqueue, 0, 1) == 1)
            {
                base.Enqueue();
            }
        }

        #endregion

        #region Dispose Pattern

        private bool _disposed;
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Cleanup managed resources:
                    
                    // Cancel task (so if the timer finishes before dispose it won't
                    // get enqueued), and dispose timer.

                    base.Cancel();
                    
                    _timer.Dispose();
                }

                _disposed = true;
            }
        }

        #endregion

        #region Private Methods

        private void SetReadyToEnqueue()
		{
            _readyToEnqueue = 1;
        }

        private void TimerElapsed(object state)
        {
            Enqueue();
        }
        #endregion
    }
}
