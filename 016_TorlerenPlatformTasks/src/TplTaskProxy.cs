/*
 * Wraps an existing TPL task so it can be placed on a framework task queue. Each proxy gives the
 * base an empty action and sets CompleteManually. In ExecuteTask it awaits the TPL task, copies
 * any result into Prop1 (or Prop1 and Prop2), and then calls Complete. If the TPL task throws, the
 * exception is stored in Exception instead.
 */
using System;
using System.Threading.Tasks;

namespace Torleren.Platform.Tasks
{
    public sealed class TplTaskProxy : Task
    {
        readonly System.Threading.Tasks.Task _tplTask;

        public TplTaskProxy(ITaskQueue taskQueue, System.Threading.Tasks.Task tplTask): base(taskQueue, t => { })
        {
            _tplTask = tplTask;
            CompleteManually = true;
        }
        /// <summary>
        /// Because this is async void, it returns to its caller at the first await unless the TPL
        /// task has already finished. Exceptions are caught here and stored, not thrown to the
        /// caller. Awaiting a faulted task rethrows its first inner exception, not an
        /// AggregateException.
        /// </summary>
        protected async override void ExecuteTask()
        {
            try
            {
                await _tplTask.ConfigureAwait(false);
                if (_tplTask.IsCompleted)
                    Complete();
                if (_tplTask.IsCanceled)
                    Cancel();
            }
            catch (Exception ex)
            {
                Exception = ex;
            }
        }


    }
    public sealed class TplTaskProxy<TProp1> : Task<TProp1>
    {
        readonly System.Threading.Tasks.Task<TProp1> _tplTask;

        public TplTaskProxy(ITaskQueue taskQueue, System.Threading.Tasks.Task<TProp1> tplTask) : base(taskQueue, t => { })
        {
            _tplTask = tplTask;
            CompleteManually = true;
        }
        /// <summary>
        /// The result is stored before Complete, so it is already set when completion is reported.
        /// </summary>
        protected async override void ExecuteTask()
        {
            try
            {
                var result = await _tplTask.ConfigureAwait(false);
                Prop1 = result;
                if (_tplTask.IsCompleted)
                    Complete();
                if (_tplTask.IsCanceled)
                    Cancel();
            }
            catch (Exception ex)
            {
                Exception = ex ;
            }
        }


    }
    public sealed class TplTaskProxy<TProp1, TProp2> : Task<TProp1, TProp2>
    {
        readonly System.Threading.Tasks.Task<Tuple<TProp1, TProp2>> _tplTask;

        public TplTaskProxy(ITaskQueue taskQueue, System.Threading.Tasks.Task<Tuple<TProp1, TProp2>> tplTask) : base(taskQueue, t => { })
        {
            _tplTask = tplTask;
            CompleteManually = true;
        }
        /// <summary>
        /// Item1 of the tuple goes to Prop1 and Item2 to Prop2, both before Complete is called.
        /// </summary>
        protected async override void ExecuteTask()
        {
            try
            {
                (Prop1, Prop2) = await _tplTask.ConfigureAwait(false);
                if (_tplTask.IsCompleted)
                    Complete();
                if (_tplTask.IsCanceled)
                    Cancel();
            }
            catch (Exception ex)
            {
                Exception = ex;
            }
        }


    }
}
