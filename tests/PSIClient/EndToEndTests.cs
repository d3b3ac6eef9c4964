/*
 * Runs the client against the server tests' TestServer, which holds one in-memory data source. The
 * test resolves Pump1 in Cluster1, writes it and reads it back, subscribes and waits for the
 * written values, and browses the tag names. The client is shut down before the server is
 * disposed. One queue serves as both the client's queue and the queue of the proxies.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Torleren.Platform.PSI.Server.Tests;
using Torleren.Platform.Tasks;
using Xunit;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace Torleren.Platform.PSI.Client.Tests
{
    public class EndToEndTests
    {
        [Fact]
        public void TheClientResolvesWritesReadsSubscribesAndBrowsesThroughADataSourceServer()
        {
            // The product's installer step makes the client's counter category first.
            new Torleren.Platform.Instrumentation.PerfCounterInstaller().Install(new System.Collections.Hashtable());
            int port = FreePort();
            using (var server = new Host.TestServer("server", port))
            {
                server.AddDatasource(new Host.MemoryDataSource(1, "IO1", "Pump1"));
                server.Start();
                ITaskQueue queue = TaskManager.Default.CreateQueue("e2e-client");
                var client = PsiLoopback.ClientOf(queue, port);
                var reference = new TagReference("Cluster1", "Pump1");
                // Blocks until the tag reports ResolvedOnline.
                var tag = PsiLoopback.Resolved(queue, client, reference);

                TagWriteStatus local;
                var write = tag.TagWrite(TagElementName.FIELD_VQT, new PSIValue<double>(4.5), null, new List<PSIAttribute>(), out local);
                Run(write);
                Assert.Equal(OperationStatus.Succeeded, write.Prop1.GeneralStatus);
                var read = tag.TagRead(TagElementName.FIELD_VQT, new List<PSIAttribute>());
                Run(read);
                Assert.Equal(4.5, read.Prop1.Value.GetAsDouble(0));

                var subscription = new RemoteSubscriptionProxy(queue, tag, reference, TagElementName.FIELD_VQT, new List<PSIAttribute>());
                var values = new BlockingCollection<TagValue>();
                subscription.ValueChanged += s => values.Add(((BaseSubscription)s).Value);
                tag.AddSubscription(subscription);
                TagValue value;
                // Skips notifications until the written 4.5 arrives, since those before it may
                // carry no value or an older one.
                do { value = Take(values); } while (value.Value == null || value.Value.GetAsDouble(0) != 4.5);
                // The second write has to reach the subscription as a notification of 6.0.
                Run(tag.TagWrite(TagElementName.FIELD_VQT, new PSIValue<double>(6.0), null, new List<PSIAttribute>(), out local));
                do { value = Take(values); } while (value.Value.GetAsDouble(0) != 6.0);

                var browse = new TagBrowseProxy(queue, 0, client);
                // Opens a browse on tag names with empty filter strings.
                var open = browse.Open(new TagBrowseOpenInputData("", TagBrowseField.TagName, "", "", false));
                Run(open);
                Assert.Equal(TagBrowseError.OK, open.Prop2);
                var first = browse.First();
                Run(first);
                Assert.Equal(TagBrowseError.OK, first.Prop1);
                IPSIValue name;
                Assert.Equal(TagBrowseError.OK, browse.GetField(TagBrowseFieldId.TagName, out name));
                // Lowercases the name before comparing, so the check does not depend on the case
                // the data source reports.
                Assert.Equal("pump1", name.GetAsString(0).ToLower());
                Run(browse.Close());

                // Shuts the client down inside the using block, so it happens before the server is
                // disposed, and drops notifications still pending.
                client.Shutdown(ClientShutdownMode.DiscardAllNotifications);
            }
        }
    }
}
