/*
 * Checks two other task managers. BlockingTaskManager keeps the order of a sequential queue and
 * runs its ConcurrentTaskQueue on more than one thread at once. SingleThreadedTaskManager runs the
 * tasks of every queue on its one thread while keeping each queue's order. Before checking the
 * recorded order, each test waits for a final empty task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torleren.Platform.Tasks;
using Xunit;
using Task = Torleren.Platform.Tasks.Task;

namespace Tasks.Tests
{
    public class OtherManagerTests
    {
        [Fact]
        public void BlockingTaskManagerRunsSequentialQueuesInOrderAndItsConcurrentQueueInParallel()
        {
            Assert.Equal(Environment.ProcessorCount, BlockingTaskManager.ProcessorCountForThisProcess);

            var manager = new BlockingTaskManager(2, 4);
            try
            {
                var queue = manager.CreateQueue("sequential");
                var seen = new List<int>();
                for (int i = 0; i < 100; i++)
                {
                    // Each task gets its own copy of the loop variable, so it records its own
                    // number rather than the value of i when it runs.
                    int n = i;
                    new Task(queue, t => seen.Add(n)).Enqueue();
                }
                // A sequential queue runs this empty task only after the 100 before it, so once
                // the wait returns every number is already in seen.
                Assert.True(new Task(queue, t => { }).EnqueueAndWait(5000));
                Assert.Equal(Enumerable.Range(0, 100), seen);

                // Two tasks that each wait for the other can only finish when they run at once.
                var bothRunning = new Barrier(2);
                var first = new Task(manager.ConcurrentTaskQueue, t => Assert.True(bothRunning.SignalAndWait(5000)));
                var second = new Task(manager.ConcurrentTaskQueue, t => Assert.True(bothRunning.SignalAndWait(5000)));
                first.Enqueue();
                // If this queue ran one task at a time, the running task's SignalAndWait would
                // time out after 5000 ms and its assert would fail.
                Assert.True(second.EnqueueAndWait(5000));
            }
            finally
            {
                manager.Dispose();
            }
        }

        [Fact]
        public void SingleThreadedManagerRunsEveryQueueOnItsOneThread()
        {
            var manager = new SingleThreadedTaskManager("single");
            try
            {
                var queues = new[] { manager.CreateQueue("a"), manager.CreateQueue("b") };
                var threads = new HashSet<int>();
                var seen = new List<string>();
                for (int i = 0; i < 20; i++)
                {
                    // Even values of i go to queue a and odd ones to queue b, giving a0, b1, a2
                    // and so on up to b19.
                    string item = queues[i % 2].Name + i;
                    new Task(queues[i % 2], t => { threads.Add(Thread.CurrentThread.ManagedThreadId); seen.Add(item); }).Enqueue();
                }
                Assert.True(new Task(queues[0], t => { }).EnqueueAndWait(5000));
                Assert.True(new Task(queues[1], t => { }).EnqueueAndWait(5000));

                Assert.Equal(new[] { manager.ManagedThreadId }, threads);
                // Only the order within each queue is checked; how a and b items interleave is
                // not.
                Assert.Equal(Enumerable.Range(0, 10).Select(i => "a" + 2 * i), seen.Where(s => s[0] == 'a'));
                Assert.Equal(Enumerable.Range(0, 10).Select(i => "b" + (2 * i + 1)), seen.Where(s => s[0] == 'b'));
            }
            finally
            {
                manager.Shutdown();
            }
        }
    }
}
