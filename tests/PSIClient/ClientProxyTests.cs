/*
 * Checks the client proxy over a PsiLoopback. A dotted name is split into cluster and tag only
 * when its first part is one of the client's clusters. IOStateChanged is raised with the data
 * source's name when the server reports it connected or disconnected.
 */
using System;
using System.Collections.Concurrent;
using Torleren.Platform.PSI.Messages.V1;
using Xunit;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace Torleren.Platform.PSI.Client.Tests
{
    public class ClientProxyTests
    {
        [Fact]
        public void NamesTagsByTheirClusterAndReportsTheDatasourceStateOfTheServer()
        {
            using (var loop = new PsiLoopback())
            {
                loop.DataSource.Add("Pump1.Speed", 1.0);
                // Resolving first gives the data source its LastSession, which only its exists
                // handler sets, and the status messages below are sent on that session.
                loop.Resolved("Pump1.Speed");
                var proxy = new ClientProxy(loop.Client, loop.UserQueue);

                var named = proxy.CreateTagReferenceFromTagName("PLANT.Pump1.Speed");
                Run(named);
                // The cluster comes back in the client's spelling, plant, though the name was
                // given as PLANT.
                Assert.Equal("plant", named.Prop1.ClusterName);
                Assert.Equal("Pump1.Speed", named.Prop1.TagName);
                var plain = proxy.CreateTagReferenceFromTagName("Other.Pump1");
                Run(plain);
                // Other is not one of the client's clusters, so the whole name stays the tag name.
                Assert.Equal("Other.Pump1", plain.Prop1.TagName);

                var changes = new BlockingCollection<Tuple<string, IOServerStateChange>>();
                proxy.IOStateChanged += (name, change) => changes.Add(Tuple.Create(name, change));
                loop.DataSource.LastSession.Send(new DatasourceStatusMessage("ds", 7, false, 1, PeerDataSourceState.Synchronized));
                // A status whose connected flag is false raises Disconnected for ds, and the next
                // one, with true, raises Connected.
                Assert.Equal(Tuple.Create("ds", IOServerStateChange.Disconnected), Take(changes));
                loop.DataSource.LastSession.Send(new DatasourceStatusMessage("ds", 7, true, 1, PeerDataSourceState.Synchronized));
                Assert.Equal(Tuple.Create("ds", IOServerStateChange.Connected), Take(changes));
            }
        }
    }
}
