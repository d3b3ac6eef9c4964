/*
 * Checks that a value written through a client survives a server restart when the data source has
 * an XML cache file. A first server writes 42.5 to Pump2 and is shut down, which leaves the file
 * on disk; a second server with a new data source over the same file then reads 42.5 back. The
 * file gets a random name in the temp folder and is deleted whatever the outcome.
 */
using System.IO;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.PSI.Server.Serialization.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Xml;
using Xunit;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace Torleren.Platform.PSI.Server.Tests
{
    public class XmlCacheTests
    {
        /// <summary>
        /// Both servers call this with the same path, so the second loads what the first saved.
        /// </summary>
        private static MemoryDataSource CachedSource(string file)
        {
            var source = new MemoryDataSource(1, "IO1", "Pump1", "Pump2");
            source.XmlCache = new XmlStorer<XmlDataSource>(TaskManager.Default.CreateQueue("cache"), DataSource.XmlCacheSchema, file);
            // The persist frequency is set to 60000, and the test expects the file only from the
            // shutdown.
            source.XmlCachePersistFrequency = 60000;
            return source;
        }

        [Fact]
        public void ValuesWrittenBeforeShutdownAreBackAfterARestartFromTheXmlCache()
        {
            // A random file name keeps runs from reading each other's cache.
            string file = Path.Combine(Path.GetTempPath(), "psi-cache-" + Path.GetRandomFileName() + ".xml");
            try
            {
                int port = FreePort();
                // Not in a using block, because the test must run Dispose and then Shutdown in
                // order before starting the second server.
                var first = new TestServer("first", port);
                first.AddDatasource(CachedSource(file));
                first.Start();
                var client = new Client(port).Start();
                var write = new TagWriteRequestMessage(1, "", new PSIValue<double>(42.5), null, null) { TagHash = client.Resolve("Pump2") };
                Assert.Equal(OperationStatus.Succeeded, client.Ask<TagWriteReplyMessage>(write).TagWriteStatus.GeneralStatus);
                client.Stop();
                first.Dispose();
                // Stopping the data source saves the cache.
                Run(first.Shutdown());
                // Polled rather than checked once, until the file exists or Timeout passes.
                Eventually(() => File.Exists(file));
                Assert.Contains("Pump2", File.ReadAllText(file));

                port = FreePort();
                using (var second = new TestServer("second", port))
                {
                    second.AddDatasource(CachedSource(file));
                    second.Start();
                    client = new Client(port).Start();
                    var read = new TagReadRequestMessage(2, "Field", null) { TagHash = client.Resolve("Pump2") };
                    // No write happens on the second server, so 42.5 can only have come from the
                    // cache file.
                    Assert.Equal(42.5, client.Ask<TagReadReplyMessage>(read).TagValue.Value.GetAsDouble(0));
                    client.Stop();
                }
            }
            finally
            {
                // File.Delete does not throw when the file does not exist, so this also runs
                // cleanly if the test failed before saving.
                File.Delete(file);
            }
        }
    }
}
