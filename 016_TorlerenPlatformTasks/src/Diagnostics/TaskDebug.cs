/*
 * Tracks, per thread, which task queue is currently executing and checks it against an expected
 * queue. Any mismatch goes to a replaceable failure action, which by default logs an error.
 */
using Torleren.Platform.Logging;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Torleren.Platform.Tasks.Diagnostics
{
    /// <summary>
    /// Drive typical debug assertions to additional information and/or enforce programming rules.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public static class TaskDebug
    {
        static TaskDebug()
        {
            // Set here so that FailureAction is not null before its first use, unless a caller
            // later assigns null.
            FailureAction = DefaultFailureAction;
        }

        public static Action<string> FailureAction
        {
            get;
            set;
        }

        /// <summary>
        /// ThreadStatic gives each thread its own copy, which starts as null, so a value set on one
        /// thread is not seen by others.
        /// </summary>
        [ThreadStatic]
        private static ITaskQueue _executingTaskQueue;
        public static ITaskQueue ExecutingTaskQueue
        {
            get { return _executingTaskQueue; }
            set { _executingTaskQueue = value; }
        }

        public static void VerifyExecutingTaskQueue(ITaskQueue expectedTaskQueue)
        {
            // Static Equals treats two nulls as equal and a single null as unequal; otherwise it
            // uses the queue's own Equals.
            if (!Equals(_executingTaskQueue, expectedTaskQueue))
            {
                var message = string.Format(
                    "Task executing on unexpected task queue. Expected: <{0}>, Actual: <{1}>",
                    expectedTaskQueue, _executingTaskQueue);

                FailureAction(message);
            }
        }

        private static void DefaultFailureAction(string message)
        {
            // The message is formatted in every case, but is only written when ShouldLog allows
            // error level for the TaskFramework category.
            if (Logger.ShouldLog(0, TraceEventType.Error, "TaskFramework"))
            {
                Logger.Write(message, 0, TraceEventType.Error, "TaskFramework");
            }
        }
    }
}
