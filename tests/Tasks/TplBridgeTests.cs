/*
 * Tests the bridge between the platform's tasks and TPL tasks. ToTplTask lets a queued task be
 * awaited, and TimeoutAfter passes on its result or exception, or throws TimeoutException.
 * TplTaskProxy is a queued task that completes once a TPL task finishes and takes its result.
 */
using System;
using System.Threading;
using Torleren.Platform.Tasks;
using Xunit;
using Task = Torleren.Platform.Tasks.Task;
using TplTask = System.Threading.Tasks.Task;

namespace Tasks.Tests
{
    public class TplBridgeTests : IDisposable
    {
        readonly TaskManager _manager = new TaskManager();
        readonly ITaskQueue _queue;

        public TplBridgeTests()
        {
            _queue = _manager.CreateQueue("tpl");
        }

        public void Dispose()
        {
            _manager.Dispose();
        }

        [Fact]
        public async System.Threading.Tasks.Task QueuedTasksCanBeAwaitedWithATimeout()
        {
            int result = await new Task<int>(_queue, t => t.Prop1 = 6 * 7).ToTplTask(_queue).TimeoutAfter(TimeSpan.FromSeconds(5));
            Assert.Equal(42, result);

            var failing = new Task(_queue, t => { throw new FormatException("bad"); }).ToTplTask(_queue);
            await Assert.ThrowsAsync<FormatException>(() => failing.TimeoutAfter(TimeSpan.FromSeconds(5)));

            // The task sleeps 500 ms against a 50 ms limit, so TimeoutAfter must throw before the
            // task ends.
            var slow = new Task(_queue, t => Thread.Sleep(500)).ToTplTask(_queue);
            await Assert.ThrowsAsync<TimeoutException>(() => slow.TimeoutAfter(TimeSpan.FromMilliseconds(50)));
        }

        [Fact]
        public void TplTaskProxyCompletesWhenTheTplTaskHasFinished()
        {
            var source = new System.Threading.Tasks.TaskCompletionSource<string>();
            var proxy = new TplTaskProxy<string>(_queue, source.Task);
            var done = new ManualResetEventSlim();
            proxy.Completed.Register(_queue, t => done.Set());
            proxy.Enqueue();

            // While the source is unset the proxy must not complete within 100 ms; setting the
            // result then completes it and carries the value into Prop1.
            Assert.False(done.Wait(100));
            source.SetResult("finished");
            Assert.True(done.Wait(5000));
            Assert.Equal("finished", proxy.Prop1);
        }
    }
}
