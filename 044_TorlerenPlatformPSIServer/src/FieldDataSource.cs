/*
 * Abstract base for data sources that talk to field devices: it adds device read and write
 * operations that subclasses must implement, each driven by a task pairing request data with its
 * result type, plus a WriteLocal flag.
 */
using Torleren.Platform.Tasks;
using Torleren.Platform.Logging;
using Torleren.Platform.Instrumentation.PerformanceCounters;


namespace Torleren.Platform.PSI.Server
{
    public abstract class FieldDataSource : DataSource
    {
        /// <summary>
        /// Starts true, so WriteLocal reads true until something sets it.
        /// </summary>
        private bool _writeLocal = true;

        protected FieldDataSource() { }

        protected FieldDataSource(ITaskQueue taskQueue, DelayedEnqueueManager delayedEnqueueManager, int id, string name)
            : base(taskQueue, delayedEnqueueManager, id, name)
        {
        }

        /// <summary>
        /// A source that knows its cluster from the start, before a server adds it.
        /// </summary>
        protected FieldDataSource(ITaskQueue taskQueue, DelayedEnqueueManager delayedEnqueueManager, int id, string name, string cluster)
            : base(taskQueue, delayedEnqueueManager, id, name)
        {
            // Assigned after the base constructor has run.
            Cluster = cluster;
        }

        /// <summary>
        /// The task carries WriteTagData in and a TagWriteStatus out.
        /// </summary>
        public abstract void WriteToDevice(Task<WriteTagData, TagWriteStatus> task);

        public abstract void ReadFromDevice(Task<ReadTagData, TagValue> task);

        public bool WriteLocal
        {
            get { return _writeLocal; }
            set { _writeLocal = value; }
        }
    }
}
