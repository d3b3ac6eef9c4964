/*
 * Runs a server with one in-memory data source and checks, through a single client session, the
 * replies to resolve, read, write, subscribe and unsubscribe requests. It also checks which status
 * comes back for each kind of refused write. Each request is sent with Ask, which waits for the
 * reply type given; subscription notifications are collected separately through Received.
 */
using Torleren.Platform.PSI.Messages.V1;
using Xunit;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace Torleren.Platform.PSI.Server.Tests
{
    public class ServeClientsTests
    {
        [Fact]
        public void ServerResolvesReadsWritesAndSendsSubscriptionUpdatesToAClient()
        {
            // A fresh free port per test, so the server's listener does not clash with an earlier
            // one.
            int port = FreePort();
            using (var server = new TestServer("server", port))
            {
                server.AddDatasource(new MemoryDataSource(1, "IO1", "Pump1", "Pump2"));
                server.Start();
                var client = new Client(port).Start();

                // Tag names resolve whatever their case, and the reply names the data source.
                var resolved = client.Ask<ResolveTagReplyMessage>(new ResolveTagRequestMessage(new TagReference("PUMP1")));
                Assert.Equal("IO1", resolved.DatasourceName);
                Assert.True(resolved.DatasourceOnline);
                Assert.Equal(System.TypeCode.Double, resolved.DataType.ValueType);
                // Every later request addresses the tag by this hash instead of its name.
                long hash = resolved.TagHash;

                // The write names an empty element; the read that follows reads element Field and
                // expects the written 4.5 back.
                var write = new TagWriteRequestMessage(1, "", new PSIValue<double>(4.5), null, null) { TagHash = hash };
                Assert.Equal(OperationStatus.Succeeded, client.Ask<TagWriteReplyMessage>(write).TagWriteStatus.GeneralStatus);

                TagValue read = client.Ask<TagReadReplyMessage>(new TagReadRequestMessage(2, "Field", null) { TagHash = hash }).TagValue;
                Assert.Equal(4.5, read.Value.GetAsDouble(0));
                Assert.Equal(QualityGeneral.Good, read.Quality.GeneralStatus);

                // The subscription starts with the current value, then each write is pushed.
                var updates = client.Received<SubscriptionNotifyMessage>();
                // 7 is the subscription hash the notifications must carry.
                var subscribed = client.Ask<SubscribeReplyMessage>(new SubscribeRequestMessage(7, hash, "", null, true));
                Assert.Equal(4.5, subscribed.TagValue.Value.GetAsDouble(0));
                // Writing 6 should produce exactly one push, taken on the next line.
                client.Ask<TagWriteReplyMessage>(new TagWriteRequestMessage(3, "", new PSIValue<double>(6), null, null) { TagHash = hash });
                var update = Take(updates);
                Assert.Equal(7, update.SubscriptionHash);
                Assert.Equal(6.0, update.TagValue.Value.GetAsDouble(0));

                // After unsubscribing, writes are no longer pushed.
                client.Proxy.Send(new UnsubscribeMessage(7, hash));
                client.Ask<TagWriteReplyMessage>(new TagWriteRequestMessage(4, "", new PSIValue<double>(8), null, null) { TagHash = hash });
                // The write and read round trips come before the count check, giving a push for
                // value 8 time to arrive if one were sent.
                Assert.Equal(8.0, client.Ask<TagReadReplyMessage>(new TagReadRequestMessage(5, "Field", null) { TagHash = hash }).TagValue.Value.GetAsDouble(0));
                Assert.Equal(0, updates.Count);

                // A name no data source holds gets a not-exist reply.
                client.Ask<TagNotExistReplyMessage>(new ResolveTagRequestMessage(new TagReference("Valve9")));
                client.Stop();
            }
        }


        [Fact]
        public void WritesTheTagRulesRefuseAreAnsweredWithTheirStatus()
        {
            int port = FreePort();
            using (var server = new TestServer("server", port))
            {
                server.AddDatasource(new MemoryDataSource(1, "IO1", "Pump1"));
                server.Start();
                var client = new Client(port).Start();
                long hash = client.Resolve("Pump1");
                System.Func<long, string, IPSIValue, OperationStatus> write = (tag, element, value) =>
                    client.Ask<TagWriteReplyMessage>(new TagWriteRequestMessage(1, element, value, null, null) { TagHash = tag }).TagWriteStatus.GeneralStatus;

                // Pump1 is the only tag, so hash plus 100 matches no resolved tag.
                Assert.Equal(OperationStatus.TagNotFound, write(hash + 100, "", new PSIValue<double>(1)));
                // Element Valid refuses writes with access denied.
                Assert.Equal((OperationStatus)PSIConstants.StatusIdGeneral.Value.BadAccessDenied, write(hash, "Valid", new PSIValue<double>(1)));
                // OverrideMode refuses an int of 99 as the wrong value type.
                Assert.Equal((OperationStatus)PSIConstants.StatusIdGeneral.Value.BadValueType, write(hash, "OverrideMode", new PSIValue<int>(99)));
                // An element name the tag does not have is reported as an invalid tag.
                Assert.Equal((OperationStatus)PSIConstants.StatusIdGeneral.Value.BadInvalidTag, write(hash, "NoSuchElement", new PSIValue<double>(1)));
                // The refused writes left the field value alone.
                Assert.Equal(0.0, client.Ask<TagReadReplyMessage>(new TagReadRequestMessage(2, "Field", null) { TagHash = hash }).TagValue.Value.GetAsDouble(0));
                client.Stop();
            }
        }
    }
}
