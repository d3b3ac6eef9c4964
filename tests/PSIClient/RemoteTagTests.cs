/*
 * Checks RemoteTagProxy and RemoteSubscriptionProxy against a FakeDataSource over a PsiLoopback.
 * The tests resolve a known and an unknown tag, read, write and read properties, and check that a
 * subscription gets its first value and each update. They also check that a read the server never
 * answers ends once the server stops listening. Each test waits for status changes, values or task
 * completion through blocking collections fed by the proxies' events.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Torleren.Platform.Tasks;
using Xunit;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace Torleren.Platform.PSI.Client.Tests
{
    public class RemoteTagTests
    {
        [Fact]
        public void ResolvesATagOfTheClusterAndMarksAnUnknownOneInvalid()
        {
            using (var loop = new PsiLoopback())
            {
                loop.DataSource.Add("Pump1.Speed", 12.5);
                var known = loop.Resolved("Pump1.Speed");
                // The type comes from the resolve reply, which always gives Double.
                Assert.Equal(System.TypeCode.Double, known.DataType.ValueType);

                var unknownStatuses = new BlockingCollection<RemoteTagStatus>();
                var unknown = new RemoteTagProxy(loop.UserQueue, new TagReference("plant", "Nope"), loop.Client);
                // Hooked before Resolve. The exists handler answers Nope with a not-exist reply,
                // and the loop waits for Unresolved.
                unknown.StatusChanged += tag => unknownStatuses.Add(tag.Status);
                unknown.Resolve();
                while (Take(unknownStatuses) != RemoteTagStatus.Unresolved) { }
                var read = unknown.TagRead(TagElementName.FIELD_VQT, new List<PSIAttribute>());
                Run(read);
                // A read on the unresolved tag completes with BadInvalidTag quality.
                Assert.Equal(Quality.BadInvalidTag, read.Prop1.Quality);
            }
        }

        [Fact]
        public void ReadsWritesAndReadsPropertiesOfARemoteTag()
        {
            using (var loop = new PsiLoopback())
            {
                loop.DataSource.Add("Pump1.Speed", 12.5, new TagProperty(PropertyId.Units, new PSIValue<string>("rpm")));
                var tag = loop.Resolved("Pump1.Speed");
                var none = new List<PSIAttribute>();

                var read = tag.TagRead(TagElementName.FIELD_VQT, none);
                Run(read);
                Assert.Equal(12.5, read.Prop1.Value.GetAsDouble(0));
                Assert.Equal(Quality.GoodGeneral, read.Prop1.Quality);

                TagWriteStatus local;
                var write = tag.TagWrite(TagElementName.FIELD_VQT, new PSIValue<double>(40.0), null, none, out local);
                Run(write);
                Assert.Equal(OperationStatus.Succeeded, write.Prop1.GeneralStatus);
                var again = tag.TagRead(TagElementName.FIELD_VQT, none);
                Run(again);
                // The fake data source stored the write, so the next read returns 40.
                Assert.Equal(40.0, again.Prop1.Value.GetAsDouble(0));

                var properties = tag.TagReadProperty(new List<PropertyId> { PropertyId.Units });
                Run(properties);
                Assert.Equal("rpm", Assert.Single(properties.Prop1).Value.GetAsString(0));
                // The proxy keeps what it read, on its own queue.
                var kept = new Task<bool>(loop.UserQueue, t => t.Prop1 = tag.Properties.ContainsKey(PropertyId.Units));
                Run(kept);
                Assert.True(kept.Prop1);
            }
        }

        [Fact]
        public void ASubscriptionGetsTheInitialValueAndEachUpdate()
        {
            using (var loop = new PsiLoopback())
            {
                loop.DataSource.Add("Tank.Level", 3.0);
                var reference = new TagReference("plant", "Tank.Level");
                var tag = new RemoteTagProxy(loop.UserQueue, reference, loop.Client);
                var subscription = new RemoteSubscriptionProxy(loop.UserQueue, tag, reference, TagElementName.FIELD_VQT, new List<PSIAttribute>());
                var values = new BlockingCollection<TagValue>();
                subscription.ValueChanged += s => values.Add(((BaseSubscription)s).Value);
                // The tag is never resolved first; values reach the subscription after it is only
                // added to the tag.
                tag.AddSubscription(subscription);

                // 3.0 comes with the subscribe reply, and each Update after that sends a
                // notification.
                Next(values, 3.0);
                loop.DataSource.Update("Tank.Level", 4.5);
                Next(values, 4.5);
                loop.DataSource.Update("Tank.Level", 6.0);
                Next(values, 6.0);
            }
        }

        [Fact]
        public void AReadLeftUnansweredWhenTheServerGoesAwayEndsNotConnected()
        {
            using (var loop = new PsiLoopback())
            {
                loop.DataSource.Add("Pump1.Speed", 12.5);
                var tag = loop.Resolved("Pump1.Speed");
                // From here on the data source captures reads and leaves them unanswered.
                loop.DataSource.UnansweredReads = new BlockingCollection<Messages.V1.TagReadRequestMessage>();
                var done = new BlockingCollection<ITask>();
                var read = tag.TagRead(TagElementName.FIELD_VQT, new List<PSIAttribute>());
                // Completion is registered before Enqueue so it cannot be missed. Enqueue starts
                // the read without waiting, unlike Run.
                read.Completed.Register(loop.UserQueue, done.Add);
                read.Enqueue();
                // Waits until the request reaches the server, so the read is still pending when
                // the server stops.
                Take(loop.DataSource.UnansweredReads);

                // Once the server stops listening, the pending read ends with SessionNotConnected
                // quality.
                loop.StopServer();
                Assert.Same(read, Take(done));
                Assert.Equal(Quality.SessionNotConnected, read.Prop1.Quality);
            }
        }

        /// <summary>
        /// Skips values still waiting for data; the next good one must be the expected value.
        /// </summary>
        private static void Next(BlockingCollection<TagValue> values, double expected)
        {
            // A good value other than the expected one fails the assertion rather than being
            // skipped.
            TagValue value;
            do { value = Take(values); } while (value.Value == null || value.Quality != Quality.GoodGeneral);
            Assert.Equal(expected, value.Value.GetAsDouble(0));
        }
    }
}
