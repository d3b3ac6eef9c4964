/*
 * Lets queue-based ITask objects be awaited with async/await and adds a timeout to awaited TPL
 * tasks. Each ToTplTask overload flags the task to handle its own execution exception and
 * registers a completion callback on the given callback queue. That callback copies the task's
 * outcome into a TaskCompletionSource. The overload then enqueues the task and returns the
 * source's Task. Registration comes before Enqueue so the callback is in place before the task can
 * run. Each TimeoutAfter overload races a task against a delay and either passes the task's
 * outcome through or throws TimeoutException.
 */
using System;
using System.Threading.Tasks;


namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Extended methods to allow tasks to run under Task Queue and be awaitable using async/await
    /// keywords
    /// </summary>
    public static class AwaitableTaskExtensions
    {
        public static System.Threading.Tasks.Task ToTplTask( this ITask task, ITaskQueue callbackTaskQueue )
        {
            // A null task throws ArgumentNullException here, before the cast below, which requires
            // every task passed in to derive from BaseTask.
            ValidateTaskArgument( task );

            ((BaseTask)task).HandleExecuteException = true;

            var tcs = new TaskCompletionSource<object>();
            task.Completed.Register( callbackTaskQueue, t =>
            {
                var taskBase = (ITask)t;
                if ( taskBase.IsCanceled )
                {
                    // Cancellation is checked first, so a canceled task that also recorded an
                    // exception surfaces as a canceled TPL task.
                    tcs.TrySetCanceled();
                }
                else
                if ( taskBase.Exception != null )
                {
                    // The stored exception is handed over as-is, so awaiting the returned Task
                    // rethrows it.
                    tcs.TrySetException( taskBase.Exception );
                }
                else
                {
                    tcs.TrySetResult( null );
                }
            }, true );
            task.Enqueue();
            return tcs.Task;
        }

        public static System.Threading.Tasks.Task<TProp1> ToTplTask<TProp1>( this ITask<TProp1> task, ITaskQueue callbackTaskQueue )
        {
            ValidateTaskArgument( task );

            ((BaseTask)task).HandleExecuteException = true;

            var tcs = new TaskCompletionSource<TProp1>();
            task.Completed.Register( callbackTaskQueue, t =>
            {
                var taskBase = (ITask<TProp1>)t;
                if ( taskBase.IsCanceled )
                {
                    tcs.TrySetCanceled();
                }
                else if ( taskBase.Exception != null )
                {
                    tcs.TrySetException( taskBase.Exception );
                }
                else
                {
                    // On success the awaited value is the task's Prop1.
                    tcs.TrySetResult( taskBase.Prop1 );
                }
            }, true );
            task.Enqueue();
            return tcs.Task;
        }

        public static System.Threading.Tasks.Task<Tuple<TProp1, TProp2>> ToTplTask<TProp1, TProp2>( this ITask<TProp1, TProp2> task, ITaskQueue callbackTaskQueue )
        {
            ValidateTaskArgument( task );

            ((BaseTask)task).HandleExecuteException = true;

            var tcs = new TaskCompletionSource<Tuple<TProp1, TProp2>>();
            task.Completed.Register( callbackTaskQueue, t =>
            {
                var taskBase = (ITask<TProp1, TProp2>)t;
                if ( taskBase.IsCanceled )
                {
                    tcs.TrySetCanceled();
                }
                else if ( taskBase.Exception != null )
                {
                    tcs.TrySetException( taskBase.Exception );
                }
                else
                {
                    // Both properties are packed into one Tuple; for example Prop1 = 3 and Prop2 =
                    // "a" give an awaited result of (3, "a").
                    tcs.TrySetResult( new Tuple<TProp1, TProp2>( taskBase.Prop1, taskBase.Prop2 ) );
                }
            }, true );
            task.Enqueue();
            return tcs.Task;
        }

        public static async System.Threading.Tasks.Task TimeoutAfter( this System.Threading.Tasks.Task task, TimeSpan timeout )
        {
            using ( var timeoutCancellationTokenSource = new System.Threading.CancellationTokenSource() )
            {
                // WhenAny finishes with whichever task ends first, so the comparison is true only
                // when the wrapped task beats the delay.
                if ( await System.Threading.Tasks.Task.WhenAny( task, System.Threading.Tasks.Task.Delay( timeout, timeoutCancellationTokenSource.Token ) ).ConfigureAwait( false ) == task )
                {
                    // Cancelling the token ends the still-pending delay once the wrapped task has
                    // won.
                    timeoutCancellationTokenSource.Cancel();
                    // Awaiting the finished task rethrows its exception or cancellation, or
                    // returns normally on success.
                    await task.ConfigureAwait( false );
                }
                else
                {
                    // The wrapped task is not canceled here and keeps running after the timeout is
                    // reported.
                    throw new TimeoutException();
                }
            }
        }

        /// <summary>
        /// Same race as the untyped overload, but the task's result is returned when it finishes
        /// first.
        /// </summary>
        public static async System.Threading.Tasks.Task<TProp1> TimeoutAfter<TProp1>( this System.Threading.Tasks.Task<TProp1> task, TimeSpan timeout )
        {
            using ( var timeoutCancellationTokenSource = new System.Threading.CancellationTokenSource() )
            {
                if ( await System.Threading.Tasks.Task.WhenAny( task, System.Threading.Tasks.Task.Delay( timeout, timeoutCancellationTokenSource.Token ) ).ConfigureAwait( false ) == task )
                {
                    timeoutCancellationTokenSource.Cancel();
                    return await task.ConfigureAwait( false );
                }
                else
                {
                    throw new TimeoutException();
                }
            }
        }

        public static async System.Threading.Tasks.Task<Tuple<TProp1,TProp2>> TimeoutAfter<TProp1, TProp2>( this System.Threading.Tasks.Task<Tuple<TProp1,TProp2>> task, TimeSpan timeout )
        {
            using ( var timeoutCancellationTokenSource = new System.Threading.CancellationTokenSource() )
            {
                if ( await System.Threading.Tasks.Task.WhenAny( task, System.Threading.Tasks.Task.Delay( timeout, timeoutCancellationTokenSource.Token ) ).ConfigureAwait( false ) == task )
                {
                    timeoutCancellationTokenSource.Cancel();
                    return await task.ConfigureAwait( false );
                }
                else
                {
                    throw new TimeoutException();
                }
            }
        }

        /// <summary>
        /// Shared null check for every ToTplTask overload; the typed overloads pass their task in
        /// as ITask.
        /// </summary>
        private static void ValidateTaskArgument( ITask task )
        {
            if ( task == null )
            {
               throw new ArgumentNullException( "task" );
            }
        }
    }
}
