/*
 * Opens a server tag browse over two in-memory data sources with a pump filter and checks both the
 * per-source counts in the open reply and the merged batch of entries. The open reply carries the
 * server handle that the next-batch and close requests use. A second open with a regular
 * expression filter shows the escape in the pattern surviving.
 */
using System.Linq;
using Torleren.Platform.PSI.Messages.V1;
using Xunit;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace Torleren.Platform.PSI.Server.Tests
{
    public class TagBrowseTests
    {
        [Fact]
        public void ServerTagBrowseReturnsTheEntriesTheFilterSelects()
        {
            int port = FreePort();
            using (var server = new TestServer("server", port))
            {
                // Three of the five tags across both sources match pump*: two in IO1 and one in
                // IO2.
                server.AddDatasource(new MemoryDataSource(1, "IO1", "Pump1", "Valve1", "Pump2"));
                server.AddDatasource(new MemoryDataSource(2, "IO2", "Pump3", "Tank1"));
                server.Start();
                var client = new Client(port).Start();

                // 11 is the client handle the reply must echo; the requested fields are tag, iodev
                // and cluster.
                var open = client.Ask<TagBrowseSessionOpenReplyMessage>(new TagBrowseSessionOpenRequestMessage(1, 11, 1, "tag=pump*", "tag,iodev,cluster", "", false));
                Assert.Equal(TagBrowseError.TagBrowsingOK, open.Error);
                Assert.Equal(11, open.ClientHandle);
                // Data pairs each data source with its match count; sorting the joined strings
                // makes the check independent of source order.
                Assert.Equal(new[] { "IO1:2", "IO2:1" }, open.Data.Select(d => d.Item1.DatasourceName + ":" + d.Item2).OrderBy(s => s));

                var batch = client.Ask<TagBrowseSessionNextBatchReplyMessage>(new TagBrowseSessionNextBatchRequestMessage(2, open.ServerHandle, 2, 10));
                // Fewer entries than asked for: this is the last batch.
                Assert.Equal(TagBrowseError.LastBatch, batch.Error);
                // Entries of all data sources are merged in the default order, names in lower case.
                Assert.Equal(new[] { "pump1", "pump2", "pump3" }, batch.TagBrowseEntries.Select(e => e.TagName));
                // Index 2 is pump3, the last entry in the sorted order.
                var pump3 = batch.TagBrowseEntries[2];
                // The entry's data source name is lower case, while the iodev field keeps IO2 as
                // MemoryDataSource set it.
                Assert.Equal("io2", pump3.DatasourceName);
                Assert.Equal("IO2", pump3.TagFields[TagBrowseFieldId.Iodev].GetAsString(0));
                Assert.Equal("Cluster1.Pump3", pump3.TagFields[TagBrowseFieldId.Cluster].GetAsString(0));

                // The close uses the server handle from the open reply.
                var close = client.Ask<TagBrowseSessionCloseReplyMessage>(new TagBrowseSessionCloseRequestMessage(3, open.ServerHandle, 3));
                Assert.Equal(TagBrowseError.TagBrowsingOK, close.Error);

                // A generic regular expression keeps its escapes.
                var generic = client.Ask<TagBrowseSessionOpenReplyMessage>(new TagBrowseSessionOpenRequestMessage(4, 12, 4, @"tag=pump\d", "tag", "", true));
                Assert.Equal(new[] { "IO1:2", "IO2:1" }, generic.Data.Select(d => d.Item1.DatasourceName + ":" + d.Item2).OrderBy(s => s));
                client.Stop();
            }
        }
    }
}
