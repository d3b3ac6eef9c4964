/*
 * Exercises the task manager: order within each queue while queues share workers, completion
 * callbacks on a chosen queue, timer, fork-join, iterative and collection tasks, cancellation,
 * manual completion with dependencies, delayed enqueue, and one race in queue scheduling. Each
 * test gets a fresh TaskManager with the queues "queue" and "other", which is disposed after it. A
 * task pairs a queue with a delegate that receives the task. Enqueue hands the task over, and
 * EnqueueAndWait blocks until it has completed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using Xunit;
using Task = Torleren.Platform.Tasks.Task;

namespace Tasks.Tests
{
    public class TaskManagerTests : IDisposable
    {
        readonly TaskManager _manager = new TaskManager();
        readonly ITaskQueue _queue;
        readonly ITaskQueue _other;

        public TaskManagerTests()
        {
            _queue = _manager.CreateQueue("queue");
            _other = _manager.CreateQueue("other");
        }

        public void Dispose()
        {
            _manager.Dispose();
        }

        [Fact]
        public void TasksOfAQueueRunInEnqueueOrderWhileQueuesShareTheWorkers()
        {
            // The lists are written without locks. The test relies on the tasks of one queue
            // running one at a time.
            var seenFirst = new List<int>();
            var seenSecond = new List<int>();
            for (int i = 0; i < 300; i++)
            {
                // The for loop shares one variable across iterations, so each closure needs its
                // own copy to record its own index.
                int n = i;
                new Task(_queue, t => seenFirst.Add(n)).Enqueue();
                new Task(_other, t => seenSecond.Add(n)).Enqueue();
            }

            // These empty tasks mark the end of each queue. Because a queue runs its tasks in
            // order, once a marker has run, all 300 tasks before it have run too.
            new Task(_queue, t => { }).EnqueueAndWait();
            new Task(_other, t => { }).EnqueueAndWait();

            Assert.Equal(Enumerable.Range(0, 300), seenFirst);
            Assert.Equal(Enumerable.Range(0, 300), seenSecond);
            Assert.Contains("other", _manager.TaskQueueNames);
        }

        [Fact]
        public void TaskResultAndCompletionCallbackArriveOnTheChosenQueue()
        {
            var done = new ManualResetEventSlim();
            int result = 0;
            ITaskQueue ranOn = null;
            TaskCallbackMethod<ITask> callback = t =>
            {
                result = ((ITask<int>)t).Prop1;
                ranOn = TaskDebug.ExecutingTaskQueue;
                done.Set();
            };

            // The task starts with Prop1 = 20, and the delegate turns it into 20 * 2 + 2 = 42.
            var task = new Task<int>(20, _queue, t => t.Prop1 = t.Prop1 * 2 + 2);
            task.Completed.Register(_other, callback);
            // Completed accepts only one registration, so a second one throws even though it names
            // another queue.
            Assert.Throws<InvalidOperationException>(() => task.Completed.Register(_queue, callback));
            task.Enqueue();

            Assert.True(done.Wait(5000));
            Assert.Equal(42, result);
            // The task ran on _queue, but its callback was registered on _other and reports _other
            // as the executing queue.
            Assert.Same(_other, ranOn);
        }

        [Fact]
        public void TimerTaskRunsEachPeriodUntilStopped()
        {
            int runs = 0;
            using (var timer = new TimerTask(50, 20, _queue, t => Interlocked.Increment(ref runs)))
            {
                Assert.True(SpinWait.SpinUntil(() => runs >= 3, 5000));
                timer.Stop();
                // The pause lets any run that was already under way finish before the count is
                // sampled. Without it, a late run could make the count look as if the timer kept
                // going.
                Thread.Sleep(100);
                int stoppedAt = runs;
                Thread.Sleep(200);
                Assert.Equal(stoppedAt, runs);

                // A stopped timer can be started again, and runs resume.
                timer.Start(20);
                Assert.True(SpinWait.SpinUntil(() => runs >= stoppedAt + 2, 5000));
                // Cancel is refused with InvalidOperationException on this timer task; the test
                // uses Stop instead.
                Assert.Throws<InvalidOperationException>(() => timer.Cancel());
            }
        }

        [Fact]
        public void ForkJoinCompletesOnceEveryChildHasCompleted()
        {
            var finished = new List<int>();
            var done = new ManualResetEventSlim();
            int subTasksReported = 0;
            var children = Enumerable.Range(0, 5).Select(i => new Task(i % 2 == 0 ? _queue : _other, t =>
            {
                // Child 0 sleeps 50 ms and child 4 sleeps 10 ms, so the children finish out of
                // order and across both queues. Completed must still wait for all five.
                Thread.Sleep(10 * (5 - i));
                lock (finished) finished.Add(i);
            })).ToList();

            // The fork-join task gets its children from the enumerator that this delegate returns.
            var forkJoin = new ForkJoinTask(_queue, parent => children.Cast<ITask>().GetEnumerator());
            forkJoin.SubTaskCompleted.Register(_queue, t => subTasksReported++);
            forkJoin.Completed.Register(_queue, t =>
            {
                lock (finished) Assert.Equal(5, finished.Count);
                done.Set();
            });
            forkJoin.Enqueue();

            Assert.True(done.Wait(5000));
            // The test polls here because SubTaskCompleted callbacks are not asserted to arrive
            // before Completed.
            Assert.True(SpinWait.SpinUntil(() => subTasksReported == 5, 5000));
        }

        [Fact]
        public void IterativeTaskRunsEachStepAfterThePreviousCompleted()
        {
            var steps = new List<string>();
            // The iterator runs each yielded task and resumes after that task completes. With a
            // start of 4, "add" gives 5, "twice" gives 10, and the parent ends at 10.
            IEnumerator<ITask> Steps(IterativeTask<int> parent)
            {
                var add = new Task<int>(parent.Prop1, _other, t => t.Prop1 += 1);
                yield return add;
                steps.Add("add " + add.Prop1);
                var twice = new Task<int>(add.Prop1, _queue, t => t.Prop1 *= 2);
                yield return twice;
                parent.Prop1 = twice.Prop1;
            }

            var iterative = new IterativeTask<int>(4, _queue, Steps);
            iterative.EnqueueAndWait();

            Assert.Equal(10, iterative.Prop1);
            Assert.Equal(new[] { "add 5" }, steps);
        }

        [Fact]
        public void CollectionIterativeTaskRunsItsTasksOneAfterAnotherAcrossQueues()
        {
            var order = new List<int>();
            var tasks = Enumerable.Range(0, 6).Select(i => (ITask)new Task(i % 2 == 0 ? _queue : _other, t =>
            {
                // Even tasks sleep 20 ms on _queue and odd tasks do not sleep on _other. If the
                // tasks overlapped, odd ones would overtake even ones, so the order 0 to 5 shows
                // each task waits for the previous one.
                Thread.Sleep(i % 2 == 0 ? 20 : 0);
                lock (order) order.Add(i);
            }));

            new CollectionIterativeTask(_queue, tasks.ToList()).EnqueueAndWait();

            Assert.Equal(Enumerable.Range(0, 6), order);
        }

        [Fact]
        public void CancelledIterativeTaskStopsBeforeItsNextStep()
        {
            int stepsRun = 0;
            IterativeTask iterative = null;
            IEnumerator<ITask> Steps(IterativeTask parent)
            {
                // The first step cancels the parent while it is running. The closure reads the
                // iterative variable, which is assigned before the task is enqueued.
                yield return new Task(_other, t => { stepsRun++; iterative.Cancel(); });
                yield return new Task(_other, t => stepsRun++);
            }

            iterative = new IterativeTask(_queue, Steps);
            iterative.EnqueueAndWait();

            Assert.Equal(1, stepsRun);
            Assert.True(iterative.IsCanceled);
        }

        [Fact]
        public void ManuallyCompletedTaskWaitsForItsDependencies()
        {
            bool dependencyRan = false;
            var owner = new Task(_queue, t =>
            {
                // The dependency is created from inside the owner's delegate. The owner's
                // EnqueueAndWait returns only after this 50 ms task has set dependencyRan.
                t.CreateDependency(_other, d => { Thread.Sleep(50); dependencyRan = true; }).Enqueue();
            });
            Assert.True(owner.EnqueueAndWait(5000));
            Assert.True(dependencyRan);

            bool subtaskRan = false;
            var subtask = new Task(_other, t => { Thread.Sleep(50); subtaskRan = true; });
            var second = new Task(_queue, t => subtask.Enqueue());
            // SetDependency links an existing task instead of creating one. The second task then
            // completes only after subtask has run.
            second.SetDependency(subtask);
            Assert.True(second.EnqueueAndWait(5000));
            Assert.True(subtaskRan);

            // Complete is refused with InvalidOperationException on a task that was never enqueued
            // and is not set to complete manually.
            Assert.Throws<InvalidOperationException>(() => new Task(_queue, t => { }).Complete());
        }

        [Fact]
        public void ManuallyCompletedTaskCancelledBeforeItRunsStillCompletes()
        {
            bool ran = false;
            // CompleteManually is set, but the task is cancelled before it is enqueued. Its
            // delegate never runs, yet EnqueueAndWait still returns true without any call to
            // Complete.
            var task = new Task(_queue, t => ran = true) { CompleteManually = true };
            task.Cancel();
            Assert.True(task.EnqueueAndWait(5000));
            Assert.False(ran);
        }

        [Fact]
        public void DelayedEnqueueRunsTasksOnlyAfterTheirDelayEarliestFirst()
        {
            var order = new List<string>();
            var done = new ManualResetEventSlim();
            var watch = Stopwatch.StartNew();
            long lateAt = 0;
            using (var delayed = new DelayedEnqueueManager())
            {
                // The longer 300 ms delay is enqueued first, so the expected order "early", "late"
                // comes from the delays and not from the order of calls.
                delayed.EnqueueDelayed(new Task(_queue, t => { order.Add("late"); lateAt = watch.ElapsedMilliseconds; done.Set(); }), 300);
                delayed.EnqueueDelayed(new Task(_queue, t => order.Add("early")), 100);

                Assert.True(done.Wait(5000));
                // A task built without a queue is rejected with ArgumentException.
                Assert.Throws<ArgumentException>(() => delayed.EnqueueDelayed(new Task(t => { }), 10));
            }

            Assert.Equal(new[] { "early", "late" }, order);
            // The lower bound is set 20 ms below the 300 ms delay, while still requiring that the
            // late task did not run early.
            Assert.InRange(lateAt, 280, 5000);
        }

        [Fact]
        public void AQueueScheduledWhileTheOnlyWorkerGoesIdleStillRuns()
        {
            // One worker and no manager thread: the second task is enqueued just after the worker
            // found nothing left, while it still counts as active.
            using (var manager = new LateEnqueueManager())
            {
                var queue = manager.CreateQueue("late");
                var ran = new ManualResetEventSlim();
                manager.Late = new Task(queue, t => ran.Set());
                new Task(queue, t => { }).Enqueue();
                Assert.True(ran.Wait(5000));
            }
        }

        /// <summary>
        /// Enqueues the Late task at the moment the base class finds no scheduled queue. This is
        /// the window the test comment describes, in which the single worker still counts as
        /// active.
        /// </summary>
        private sealed class LateEnqueueManager : TaskManager
        {
            /// <summary>
            /// The test thread sets this field and the worker reads it, so it is declared volatile.
            /// </summary>
            public volatile ITask Late;

            public LateEnqueueManager() : base(1, 100, 100, 250, 0) { }

            protected override TaskQueue GetNextScheduledQueue(TaskQueue previousQueue)
            {
                TaskQueue next = base.GetNextScheduledQueue(previousQueue);
                ITask late = Late;
                if (next == null && late != null)
                {
                    // The field is cleared before Enqueue, so the task is enqueued once even if
                    // this method is entered again.
                    Late = null;
                    late.Enqueue();
                }
                return next;
            }
        }
    }
}
