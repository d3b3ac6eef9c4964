/*
 * Wraps each CTAPI call in a task tied to the worker's queue, with the native call made inside the
 * task's method. All tasks share _ctapiInstance, so Start's task has to run before any GetTable or
 * Cicode task uses it. A failed call leaves its last Win32 error in the task's Error.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Torleren.Platform.Tasks;

namespace JaldeMex.CTAPIWrapper
{
    /// <summary>
    /// Makes the blocking CTAPI calls as tasks on one queue of its own, in the order they are enqueued:
    /// Start opens the connection that the later table reads and Cicode calls use.
    /// </summary>
    public class CTAPIBackgroundWorker
    {
        readonly ITaskQueue _queue;
        /// <summary>
        /// Handle returned by ctOpen. It is zero until Start's task has run, and stays zero if the
        /// open failed. The lambdas read this field when their task runs, not when the task is
        /// created.
        /// </summary>
        IntPtr _ctapiInstance;

        public CTAPIBackgroundWorker(ITaskQueue queue)
        {
            _queue = queue;
        }

        public CTAPITask Start(string computer, string user, string password, TorlerenDisplayMode displayMode)
        {
            return new CTAPITask(this, _queue, t =>
            {
                var task = (CTAPITask)t;
                _ctapiInstance = CTAPI.ctOpen(computer, user, password, (uint)displayMode);
                // A zero handle means ctOpen failed. The last Win32 error is read right after the
                // call so that no later call overwrites it.
                task.Result = _ctapiInstance != IntPtr.Zero;
                if (!task.Result)
                {
                    task.Error = Marshal.GetLastWin32Error();
                }
            });
        }

        public CTAPIGetTableTask GetTable(string tableName, string filter, string cluster, params string[] fields)
        {
            return new CTAPIGetTableTask(this, _queue, tableName, filter, cluster, fields, t => ((CTAPIGetTableTask)t).FillUpTable(_ctapiInstance));
        }

        public CTAPICicodeTask ExecuteCicode(CicodeFunctionDefinition function, int mode, StringBuilder resultString, int resultLength)
        {
            return new CTAPICicodeTask(this, _queue, resultString, t =>
            {
                var task = (CTAPICicodeTask)t;
                // A nonzero return from ctCicode means success. The command text is built by
                // CicodeFunctionDefinition.ToString, for example Pump("a",1).
                task.Result = CTAPI.ctCicode(_ctapiInstance, function.ToString(), 0, (uint)mode, resultString, (uint)resultLength, IntPtr.Zero) != 0;
                if (!task.Result)
                {
                    task.Error = Marshal.GetLastWin32Error();
                }
            });
        }
    }
}
