using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Transport;
using Xunit;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace Torleren.Platform.PSI.Server.Tests
{
    public class PeerRedundancyTests
    {
        /// <summary>
        /// A server of a redundant pair: its data source has the other server's as its peer, over
        /// a session the host has signed in.
        /// </summary>
        private static TestServer PairMember(string name, int port, string peer, int peerPort)
        {
            var server = new TestServer(name, port, 100) { SignInLevel = SessionAuthenticationLevel.PeerServer };
            server.AddDatasource(new MemoryDataSource(1, "IO1", "Pump1", "Pump2"));
            ISession session = Session(name + "-peer", peerPort);
            session.AuthenticationLevel = SessionAuthenticationLevel.Authenticated;
            server.AddPeerSession(session, peer);
            server.AddPeerDataSource("IO1", peer, false);
            return server;
        }

        [Fact]
        public void PeerServersSynchroniseAndReplicateWrites()
        {
            int portA = FreePort(), portB = FreePort();
            var a = PairMember("A", portA, "B", portB).Start();
            using (var b = PairMember("B", portB, "A", portA).Start())
            {
                var clientA = new Client(portA).Start();
                var clientB = new Client(portB).Start();

                // Once the peers have exchanged ids and caches, each reports its data source synchronised.
                Eventually(() => clientA.Ask<ResolveTagReplyMessage>(new ResolveTagRequestMessage(new TagReference("Pump1"))).DatasourcePeerState == PSI.PeerDataSourceState.Synchronised);
                Eventually(() => clientB.Ask<ResolveTagReplyMessage>(new ResolveTagRequestMessage(new TagReference("Pump1"))).DatasourcePeerState == PSI.PeerDataSourceState.Synchronised);

                var write = new TagWriteRequestMessage(1, "", new PSIValue<double>(12.5), null, null) { TagHash = clientA.Resolve("Pump1") };
                Assert.Equal(OperationStatus.Succeeded, clientA.Ask<TagWriteReplyMessage>(write).TagWriteStatus.GeneralStatus);

                // The write on A reaches B's tag.
                long onB = clientB.Resolve("Pump1");
                Eventually(() => clientB.Ask<TagReadReplyMessage>(new TagReadRequestMessage(2, "Field", null) { TagHash = onB }).TagValue.Value.GetAsDouble(0) == 12.5);
                clientA.Stop();
                clientB.Stop();

                // A shuts down only once B has acknowledged the shutdown of its peer data source.
                a.Dispose();
                Run(a.Shutdown());
            }
        }
    }
}
