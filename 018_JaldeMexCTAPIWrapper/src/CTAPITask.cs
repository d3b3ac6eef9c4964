using Torleren.Platform.Tasks;

namespace JaldeMex.CTAPIWrapper
{
    /// <summary>
    /// A CTAPI call run on the background worker's queue. Result and Error tell how it went; Completed
    /// is raised on CallbackQueue (else on the task's own queue) once it has run or was cancelled.
    /// </summary>
    public class CTAPITask : Task
    {
        public CTAPITask(CTAPIBackgroundWorker backgroundWorker, ITaskQueue queue, TaskMethod method)
            : base(queue, method)
        {
            BackgroundWorker = backgroundWorker;
        }

        public CTAPIBackgroundWorker BackgroundWorker { get; private set; }

        public bool Result { get; set; }

        /// <summary>
        /// The last Win32 error of the failed call.
        /// </summary>
        public int Error { get; set; }

        public bool Cancelled
        {
            get { return IsCanceled; }
        }

        public ITaskQueue CallbackQueue { get; set; }

        public new event TaskCompletedEventHandler Completed;

        protected override void OnCompleted()
        {
            base.OnCompleted();
            TaskCompletedEventHandler completed = Completed;
            if (completed != null)
            {
                new Task(CallbackQueue ?? TaskQueue, t => completed(this)).Enqueue();
            }
        }
    }

    /// <summary>
    /// A Cicode call; its return value is written into ResultString.
    /// </summary>
    public class CTAPICicodeTask : CTAPITask
    {
        public CTAPICicodeTask(CTAPIBackgroundWorker backgroundWorker, ITaskQueue queue, System.Text.StringBuilder resultString, TaskMethod method)
            : base(backgroundWorker, queue, method)
        {
            ResultString = resultString;
        }

        public System.Text.StringBuilder ResultString { get; private set; }
    }
}
