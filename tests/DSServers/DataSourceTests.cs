/*
 * Tests the IO and alarm data sources of the DS servers against an IO device. Each test builds a
 * device, adds tags with starting values as strings and starts the named server. It then either
 * drives a data source directly through Run, Read and Write, or hosts it in a TestServer on a free
 * port and talks to it as a PSI client. Results are checked on the device through Value, and
 * device-side changes are made with IODeviceSetValue. This way reads, writes and subscriptions are
 * seen from both ends.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using NativeInterop;
using Torleren.PelnoVik.DSServers;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Client;
using Torleren.Platform.PSI.Client.Tests;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using Xunit;
using static DSServers.Tests.IOServer;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace DSServers.Tests
{
    public unsafe class DataSourceTests
    {
        [Fact]
        public void AnIODataSourceServesADeviceTagToAPSIClient()
        {
            IIODevice* device = Device();
            // Values go in as strings, and Value reads the device back as a string, so writes are
            // checked as text such as "4.5".
            AddTag(device, "Pump1", ITagDefinition.DataType.dataType_Float, "12.5");
            Start("IOServer1", false);
            int port = FreePort();
            using (var server = new TestServer("IOServer1", port))
            {
                server.AddDatasource(DataSource(device, "PLC1"));
                server.Start();
                ITaskQueue queue = TaskManager.Default.CreateQueue("client");
                var client = PsiLoopback.ClientOf(queue, port);
                var reference = new TagReference("Cluster1", "Pump1");
                // Gives a client-side tag for Pump1 on Cluster1, resolved through the server on
                // this port.
                var tag = PsiLoopback.Resolved(queue, client, reference);

                var read = tag.TagRead(TagElementName.FIELD_VQT, new List<PSIAttribute>());
                Run(read);
                Assert.Equal(12.5, read.Prop1.Value.GetAsDouble(0));

                TagWriteStatus local;
                // The out status is not checked; the write result is read from the reply's Prop1
                // once the operation has run.
                var write = tag.TagWrite(TagElementName.FIELD_VQT, new PSIValue<float>(4.5f), null, new List<PSIAttribute>(), out local);
                Run(write);
                Assert.Equal(OperationStatus.Succeeded, write.Prop1.GeneralStatus);
                Assert.Equal("4.5", Value(device, "Pump1"));

                // Subscribes with a poll rate of 100, and each ValueChanged event adds the
                // subscription's current value to the collection.
                var attributes = new List<PSIAttribute> { new PSIAttribute(AttributeId.PollRate, new PSIValue<uint>(100), false) };
                var subscription = new RemoteSubscriptionProxy(queue, tag, reference, TagElementName.FIELD_VQT, attributes);
                var values = new BlockingCollection<TagValue>();
                subscription.ValueChanged += s => values.Add(((Torleren.Platform.PSI.Client.BaseSubscription)s).Value);
                tag.AddSubscription(subscription);
                TagValue value;
                // Early notifications may carry no value or an older one, so the loop keeps taking
                // until the 4.5 written above arrives.
                do { value = Take(values); } while (value.Value == null || value.Value.GetAsDouble(0) != 4.5);
                IODeviceSetValue(device, "Pump1", "7.25");
                // A change made on the device must reach the subscriber as 7.25 with Good quality.
                do { value = Take(values); } while (value.Value.GetAsDouble(0) != 7.25);
                Assert.Equal(QualityGeneral.Good, value.Quality.GeneralStatus);
                client.Shutdown(ClientShutdownMode.DiscardAllNotifications);
            }
        }

        [Fact]
        public void ASubscribedIODataSourceAnswersReadsFromItsSubscription()
        {
            IIODevice* device = Device();
            AddTag(device, "Flow", ITagDefinition.DataType.dataType_Float, "3.5");
            ITaskQueue queue = Start("IOServer1", false);
            var dataSource = new SubscribedIODataSource(queue, new DelayedEnqueueManager(), 1, "Flows", "Cluster1", device, IODataSource.IOSecureWriteManager, 500, 60, 60);
            // The data source is started through Run on the server's queue before any read.
            Run(dataSource.Start(0));

            // The first read waits for the subscription's first value; later ones take its latest.
            TagValue first = Read(dataSource, "Flow");
            Assert.Equal(3.5, first.Value.GetAsDouble(0));
            Assert.Equal(QualityGeneral.Good, first.Quality.GeneralStatus);
            IODeviceSetValue(device, "Flow", "4.25");
            // The first read already gave 3.5. The device change reaches reads through the
            // subscription, so the test polls with Eventually instead of asserting at once.
            Eventually(() => Read(dataSource, "Flow").Value.GetAsDouble(0) == 4.25);
        }

        [Fact]
        public void AScaledTagIsReadAndWrittenInEngineeringUnitsOrPercent()
        {
            IIODevice* device = Device();
            // Raw 0 to 4000 maps to engineering 0 to 200. Raw 1000 therefore reads as 1000 / 4000
            // × 200 = 50 units, or 25 percent of full scale.
            AddTag(device, "Level", ITagDefinition.DataType.dataType_Float, "1000", rawZero: 0, rawFull: 4000, engZero: 0, engFull: 200);
            Start("IOServer1", false);
            IODataSource dataSource = DataSource(device, "Tanks");
            Run(dataSource.Start(0));

            Assert.Equal(50.0, Read(dataSource, "Level").Value.GetAsDouble(0));
            Assert.Equal(25.0, Read(dataSource, "Level", ScalingMode.Percent).Value.GetAsDouble(0));
            Assert.Equal(1000.0, Read(dataSource, "Level", ScalingMode.Raw).Value.GetAsDouble(0));
            // Writing 150 units stores raw 150 / 200 × 4000 = 3000, and writing 10 percent stores
            // 10% of 4000 = 400.
            Assert.Equal(OperationStatus.Succeeded, Write(dataSource, "Level", new PSIValue<double>(150)).GeneralStatus);
            Assert.Equal("3000", Value(device, "Level"));
            Assert.Equal(OperationStatus.Succeeded, Write(dataSource, "Level", new PSIValue<double>(10), ScalingMode.Percent).GeneralStatus);
            Assert.Equal("400", Value(device, "Level"));
        }

        [Fact]
        public void ASecureWriteWaitsUntilItsSessionIsAuthenticated()
        {
            IIODevice* device = Device();
            AddTag(device, "Valve", ITagDefinition.DataType.dataType_Long, "0");
            // Unlike the other tests, Start gets true here, and sessions sign in anonymously, so
            // the write below must wait.
            Start("IOServer1", true);
            int port = FreePort();
            using (var server = new TestServer("IOServer1", port) { SignInLevel = SessionAuthenticationLevel.Anonymous })
            {
                // Sessions are collected before the server starts, so the session the client opens
                // is caught.
                var sessions = OpenTrans(server);
                server.AddDatasource(DataSource(device, "PLC1"));
                server.Start();
                var client = new Client(port).Start();
                SessionProxy session = Take(sessions);
                long hash = client.Resolve("Valve");
                var replies = client.Received<TagWriteReplyMessage>();
                // Sends the write message directly, using the hash from Resolve, so the test gets
                // the raw reply.
                client.Proxy.Send(new TagWriteRequestMessage(1, "", new PSIValue<int>(1), null, null) { TagHash = hash });

                TagWriteReplyMessage reply;
                // For one second no reply may arrive, and the device must still hold 0.
                Assert.False(replies.TryTake(out reply, 1000), "the write went through before the session was authenticated");
                Assert.Equal("0", Value(device, "Valve"));
                // Raising the session to Authenticated lets the held write through; it succeeds
                // and sets the device to 1.
                session.AuthenticationLevel = SessionAuthenticationLevel.Authenticated;
                Assert.Equal(OperationStatus.Succeeded, Take(replies).TagWriteStatus.GeneralStatus);
                Assert.Equal("1", Value(device, "Valve"));
                client.Stop();
            }
        }

        [Fact]
        public void TheAlarmDataSourceAddsAndDeletesAlarmPropertyTags()
        {
            IIODevice* device = Device();
            AddTag(device, "Alarm1.State", ITagDefinition.DataType.dataType_Long, "0");
            ITaskQueue queue = Start("AlarmServer1", false);
            var dataSource = new AlarmDataSource(queue, new DelayedEnqueueManager(), 1, "Alarms", "Cluster1", device, (SecureWriteManager)IODataSource.IOSecureWriteManager);
            int port = FreePort();
            using (var server = new TestServer("AlarmServer1", port))
            {
                server.AddDatasource(dataSource);
                server.Start();
                var client = new Client(port).Start();
                // Before the tag exists, resolving it gives TagNotExist. Listeners for added and
                // removed tags are set up right after.
                client.Ask<TagNotExistReplyMessage>(new ResolveTagRequestMessage(new TagReference("Alarm2.State")));
                var added = client.Received<TagAddedMessage>();
                var removed = client.Received<TagRemovedMessage>();

                // The IO server's alarm side puts the property tag on the device, then announces it.
                AddTag(device, "Alarm2.State", ITagDefinition.DataType.dataType_Long, "3");
                // AddAlarmPropertyTag takes a char pointer, so the name is pinned with fixed, and
                // the call runs as a Task on the server's queue.
                Run(new Task(queue, t => { fixed (char* name = "Alarm2.State") dataSource.AddAlarmPropertyTag(name); }));
                Assert.Equal("Alarm2.State", Take(added).Reference.TagName);
                var read = new TagReadRequestMessage(2, TagElementName.FIELD_VQT, null) { TagHash = client.Resolve("Alarm2.State") };
                Assert.Equal(3.0, client.Ask<TagReadReplyMessage>(read).TagValue.Value.GetAsDouble(0));
                Run(new Task(queue, t => { fixed (char* name = "Alarm2.State") dataSource.DeleteAlarmPropertyTag(name); }));
                Assert.Equal("Alarm2.State", Take(removed).Reference.TagName);
                // A tag that no client resolved goes the same way.
                Run(new Task(queue, t => { fixed (char* name = "Alarm1.State") dataSource.DeleteAlarmPropertyTag(name); }));
                Assert.Equal("Alarm1.State", Take(removed).Reference.TagName);
                Assert.Empty(dataSource.TagCollection);
                client.Stop();
            }
        }
    }
}
