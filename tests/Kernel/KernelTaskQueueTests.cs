/*
 * Checks that a KernelTaskQueue runs its tasks on a single kernel task, that releasing it stops
 * the queue, and that a back-door wait from the kernel task does not stall that task. RunAndWait
 * is the sync point in every test. The queue runs tasks in the order they were added, so once a
 * task added last has run, every earlier one has run too. Each test creates its queues by name
 * with Initialise and passes them to Release in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Torleren.PelnoVik.Kernel;
using Torleren.Platform.Tasks;
using Xunit;
using Task = Torleren.Platform.Tasks.Task;

namespace Kernel.Tests
{
    public class KernelTaskQueueTests
    {
        // The kernel's own call: the handle of the kernel task running the caller.
        [DllImport("PelnoVikKernel.dll")]
        static extern short KerTaskSelf();

        /// <summary>
        /// Fails the test if the task has not run within 5000 ms.
        /// </summary>
        static void RunAndWait(KernelTaskQueue queue, TaskMethod method)
        {
            Assert.True(new Task(queue, method).EnqueueAndWait(5000), "the kernel task did not run the task");
        }

        [Fact]
        public void TasksRunInOrderOnTheKernelTask()
        {
            KernelTaskQueue queue = KernelTaskQueue.Initialise("ordered");
            try
            {
                var order = new List<int>();
                // Each queued task adds the kernel handle it runs under and its managed thread id
                // to these sets. The later asserts then compare set sizes and contents rather than
                // per-task values.
                var kernelTasks = new HashSet<short>();
                var threads = new HashSet<int>();
                for (int i = 0; i < 200; i++)
                {
                    // A for loop shares one variable across all its iterations. Without this copy,
                    // every lambda would see the final value, 200, and the order check would fail.
                    int n = i;
                    queue.Enqueue(new Task(t => { order.Add(n); kernelTasks.Add(KerTaskSelf()); threads.Add(Thread.CurrentThread.ManagedThreadId); }));
                }
                short hTask = -1;
                // This last task is both the barrier for the 200 earlier tasks and the probe that
                // records the kernel task's handle.
                RunAndWait(queue, t => hTask = KerTaskSelf());

                Assert.Equal(200, order.Count);
                for (int i = 0; i < 200; i++) Assert.Equal(i, order[i]);
                // All 200 tasks ran on one thread that is not the test thread, and under the same
                // kernel handle as the probe.
                Assert.Single(threads);
                Assert.DoesNotContain(Thread.CurrentThread.ManagedThreadId, threads);
                Assert.Equal(new[] { hTask }, kernelTasks);
                Assert.Same(queue, KernelTaskQueue.GetInstance(hTask));
            }
            finally
            {
                KernelTaskQueue.Release(queue);
            }
        }

        [Fact]
        public void ReleaseEndsTheKernelTaskAndItsLookup()
        {
            KernelTaskQueue queue = KernelTaskQueue.Initialise("released");
            short hTask = -1;
            RunAndWait(queue, t => hTask = KerTaskSelf());

            KernelTaskQueue.Release(queue);

            // After Release, the handle no longer maps back to the queue.
            Assert.Null(KernelTaskQueue.GetInstance(hTask));
            var dropped = new Task(t => { });
            queue.Enqueue(dropped);
            // The sleep gives a still-running kernel task time to pick up the task. The two
            // asserts then show it was neither run nor attached to the queue.
            Thread.Sleep(100);
            Assert.False(dropped.IsExecuted);
            Assert.Null(dropped.TaskQueue);
        }

        [Fact]
        public void BackDoorWaitKeepsTheKernelTaskRunning()
        {
            KernelTaskQueue kernel = KernelTaskQueue.Initialise("kernel");
            KernelTaskQueue other = KernelTaskQueue.Initialise("scheduler");
            try
            {
                bool postedRan = false;
                // The waited task needs the kernel task itself before it can complete.
                var waited = new Task(other, t => new Task(kernel, k => postedRan = true).EnqueueAndWait(5000));
                bool executedWhenReturned = false;
                RunAndWait(kernel, t =>
                {
                    kernel.KerBackDoorEnqueueAndWait(waited, false);
                    // Both flags are read as soon as the back-door call returns. True means the
                    // call waited for the task on the other queue, and that task's nested post to
                    // the kernel queue ran in the meantime.
                    executedWhenReturned = waited.IsExecuted && postedRan;
                });
                Assert.True(executedWhenReturned);

                // From a thread that is not the kernel task's the call waits as well.
                var slow = new Task<int>(other, t => { Thread.Sleep(200); t.Prop1 = 42; });
                kernel.KerBackDoorEnqueueAndWait(slow, true);
                // The task sets Prop1 only after a 200 ms sleep, so 42 here shows that the call
                // returned after the task finished.
                Assert.Equal(42, slow.Prop1);
            }
            finally
            {
                KernelTaskQueue.Release(other);
                KernelTaskQueue.Release(kernel);
            }
        }
    }
}
