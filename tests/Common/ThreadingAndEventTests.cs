/*
 * Exercises the managed thread pool and the event broker. The pool test reads the process-wide
 * completion and abort counters first. It then queues one task that succeeds and one that throws,
 * and expects each counter to move by exactly one. The broker test registers a publisher and
 * subscribers with one broker and raises values. It checks which handlers run, on which thread,
 * and that unregistering, even from inside a handler, stops later deliveries.
 */
using System;
using System.Threading;
using Torleren.Common.EventBrokering;
using Torleren.Vellelia.Common.ManagedThreadPoolSystem;
using Xunit;

namespace Torleren.Common.Tests
{
    public class ThreadingAndEventTests
    {
        [Fact]
        public void ManagedThreadPoolRunsQueuedWorkAndCountsFailures()
        {
            Assert.Equal(2 * Environment.ProcessorCount, ManagedThreadPool.MaxThreads);
            // The counters are static and any other pool user changes them too, so the test checks
            // differences from these snapshots, not absolute values.
            long completed = ManagedThreadPool.CompleteCount;
            long aborted = ManagedThreadPool.AbortedCount;
            int result = 0;
            WaitHandle done = ManagedThreadPool.QueueTask("add", args => result = (int)args[0] + (int)args[1], 2, 3);
            // The test expects the handle of a task that throws to be signalled as well; otherwise
            // WaitAll would fail after its 10 s limit.
            WaitHandle failed = ManagedThreadPool.QueueTask("fail", args => { throw new InvalidOperationException(); });
            Assert.True(WaitHandle.WaitAll(new[] { done, failed }, 10000));
            Assert.Equal(5, result);
            // The test does not assume both counters have moved by the time the handles are
            // signalled, so it spins for up to 5 s before checking exact values.
            SpinWait.SpinUntil(() => ManagedThreadPool.CompleteCount > completed && ManagedThreadPool.AbortedCount > aborted, 5000);
            Assert.Equal(completed + 1, ManagedThreadPool.CompleteCount);
            Assert.Equal(aborted + 1, ManagedThreadPool.AbortedCount);
        }

        public class ValueEventArgs : EventArgs
        {
            public int Value;
        }

        public class Publisher
        {
            [Publication("values")]
            public event EventHandler<ValueEventArgs> ValueChanged;

            public void Raise(int value)
            {
                ValueChanged(this, new ValueEventArgs { Value = value });
            }
        }

        public class Subscriber
        {
            public int ForegroundValue;
            public int ForegroundThread;
            public int BackgroundThread;
            public readonly ManualResetEvent BackgroundDone = new ManualResetEvent(false);

            /// <summary>
            /// The subscription names the topic in upper case while the publication uses lower
            /// case, and the test expects delivery, so topic matching ignores case.
            /// </summary>
            [Subscription("VALUES")]
            public void OnValue(object sender, ValueEventArgs e)
            {
                ForegroundValue = e.Value;
                ForegroundThread = Thread.CurrentThread.ManagedThreadId;
            }

            /// <summary>
            /// The handler is private and marked Background. The test expects the broker to call it
            /// anyway, on a thread other than the one that raised the event.
            /// </summary>
            [Subscription("values", ThreadOption.Background)]
            private void OnValueInBackground(object sender, ValueEventArgs e)
            {
                BackgroundThread = Thread.CurrentThread.ManagedThreadId;
                BackgroundDone.Set();
            }
        }

        public class OneShotSubscriber
        {
            public EventBroker Broker;
            public int Calls;

            [Subscription("values")]
            public void OnValue(object sender, ValueEventArgs e)
            {
                Calls++;
                // The handler unregisters itself while it is being called, so raising 10 must not
                // reach it and Calls stays at 1.
                Broker.Unregister(this);
            }
        }

        [Fact]
        public void EventBrokerDeliversPublicationsToSubscriptions()
        {
            Publisher publisher = new Publisher();
            Subscriber subscriber = new Subscriber();
            using (EventBroker broker = new EventBroker())
            {
                broker.Register(publisher);
                broker.Register(subscriber);
                // A second Register of the same subscriber must not throw, and the foreground
                // value still comes out as 7.
                broker.Register(subscriber);
                publisher.Raise(7);

                Assert.Equal(7, subscriber.ForegroundValue);
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, subscriber.ForegroundThread);
                Assert.True(subscriber.BackgroundDone.WaitOne(10000));
                Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, subscriber.BackgroundThread);

                // Once the subscriber is unregistered, raising 8 must leave its last value, 7,
                // unchanged.
                broker.Unregister(subscriber);
                publisher.Raise(8);
                Assert.Equal(7, subscriber.ForegroundValue);

                // A handler may unregister itself while the publication is delivered.
                OneShotSubscriber oneShot = new OneShotSubscriber { Broker = broker };
                broker.Register(oneShot);
                publisher.Raise(9);
                publisher.Raise(10);
                Assert.Equal(1, oneShot.Calls);
            }
        }
    }
}
