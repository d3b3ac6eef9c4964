/*
 * Gives each test a temporary runtime state file plus the queues and worker that reach it. The
 * constructor writes State to a temp file and publishes its path in the CTAPI_RUNTIME environment
 * variable. It then creates a task manager with a "ctapi" queue, which the worker runs on, and a
 * "ui" queue for callbacks. Run pushes one CTAPITask through that path and blocks until its
 * Completed event fires. Dispose undoes the constructor: it stops the queues, deletes the file and
 * clears the variable.
 */
using System;
using System.IO;
using System.Threading;
using JaldeMex.CTAPIWrapper;
using Torleren.Platform.Tasks;
using Xunit;

namespace CTAPI.Tests
{
    /// <summary>
    /// A runtime state file for the CTAPI stand-in, and a worker connected to it.
    /// </summary>
    public class Runtime : IDisposable
    {
        // 2026-03-02 08:00 UTC (a Monday) as a file time, and one hour and one day in file-time ticks.
        public const long Monday8 = 134169120000000000;
        public const long Hour = 36000000000;
        public const long Day = 24 * Hour;

        /// <summary>
        /// Each bracketed section is followed by a tab-separated header row and then the data rows.
        /// In schedule rows, -1 marks an unset field and GROUPIDS is empty. The trailing "" ends
        /// the text with a newline.
        /// </summary>
        public static readonly string State = string.Join("\n",
            "[CLUSTER]", "NAME", "Cluster1", "Cluster2",
            "[EQUIP]", "NAME\tCLUSTER\tSCHEDULED\tMODE\tSTATE",
            "Site.Line1.Pump1\tCluster1\t1\t0\tOff",
            "Site.Line1.Pump2\tCluster1\t1\t1\tOn",
            "Site.Line1\tCluster1\t1\t0\tOn",
            "Site.Fan\tCluster1\t0\t0\tOff",
            "Other.Pump\tCluster2\t1\t0\tOff",
            "[EQUIPSTATE]", "EQUIPMENT\tNAME", "Site.Line1.Pump1\tOff", "Site.Line1.Pump1\tOn", "Site.Line1.Pump1\tMaintenance",
            "[SCHEDULE]", "ID\tEQUIPMENT\tSTATE\tSTART\tEND\tDESC\tFREQ\tINTERVAL\tWEEKDAY\tWEEKDAYMASK\tMAXREC\tRECUNTIL\tDAYORD\tDAY\tMONTH\tSPECIALINC\tGROUPIDS\tCLUSTER",
            "1\tSite.Line1.Pump1\tOn\t" + Monday8 + "\t" + (Monday8 + 2 * Hour) + "\tmorning run\t4\t1\t0\t0\t3\t-1\t-1\t-1\t-1\t0\t\tCluster1",
            "2\tSite.Line1\tMaintenance\t" + (Monday8 + 4 * Hour) + "\t" + (Monday8 + 5 * Hour) + "\tline check\t0\t1\t0\t0\t-1\t-1\t-1\t-1\t-1\t0\t\tCluster1",
            "[SCHEDULE_SPECIAL_GROUP]", "NAME\tID", "Holidays\t1", "Shutdowns\t2",
            "[SCHEDULE_SPECIALITEM]", "ID\tNAME\tDAY\tGROUPNAME\tGROUPID", "7\tNew Year\t" + Monday8 + "\tHolidays\t1",
            "");

        /// <summary>
        /// Owns both queues. Disposing it ends their work.
        /// </summary>
        readonly TaskManager _manager = new TaskManager();

        public Runtime()
        {
            // The file exists and the variable is set before any queue or worker is created.
            Path = System.IO.Path.GetTempFileName();
            File.WriteAllText(Path, State);
            Environment.SetEnvironmentVariable("CTAPI_RUNTIME", Path);
            Queue = _manager.CreateQueue("ctapi");
            CallbackQueue = _manager.CreateQueue("ui");
            Worker = new CTAPIBackgroundWorker(Queue);
        }

        public string Path { get; private set; }
        public ITaskQueue Queue { get; private set; }
        public ITaskQueue CallbackQueue { get; private set; }
        public CTAPIBackgroundWorker Worker { get; private set; }

        /// <summary>
        /// Enqueues the task and waits until its Completed event has run on the callback queue.
        /// </summary>
        public T Run<T>(T task) where T : CTAPITask
        {
            var done = new ManualResetEventSlim();
            // The callback queue and the Completed handler are set before Enqueue, so a task that
            // finishes at once still signals done.
            task.CallbackQueue = CallbackQueue;
            task.Completed += t => done.Set();
            task.Enqueue();
            Assert.True(done.Wait(10000), "the task did not complete");
            return task;
        }

        public void Dispose()
        {
            // The manager is stopped first, so no queued task is still running when the file is
            // deleted.
            _manager.Dispose();
            File.Delete(Path);
            Environment.SetEnvironmentVariable("CTAPI_RUNTIME", null);
        }
    }
}
