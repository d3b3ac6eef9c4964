/*
 * Tests TCP sessions between a Loopback Host and Client: message exchange, staying connected while
 * idle, reconnecting after a server restart, repeated server disposal, session diagnostics, and
 * hanging up on a peer that reports an old protocol. In the last test a raw TcpListener plays the
 * peer, so the client's handshake bytes can be answered by hand.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torleren.PelnoVik.PlatformMessages;
using Torleren.Platform.Net.Message;
using Torleren.Platform.Tasks.Diagnostics;
using Torleren.Platform.Transport;
using Xunit;
using static Torleren.Transport.Tests.Loopback;

namespace Torleren.Transport.Tests
{
    public class TcpSessionTests
    {
        [Fact]
        public void ClientAndServerExchangeMessagesAndStayConnectedWhileIdle()
        {
            int port = FreePort();
            using (var host = Host.Tcp(port))
            {
                host.Prepare = p => p.RegisterReceivedMessageHandler(typeof(PeerValidation),
                    (sender, message, task) => sender.Send(new PeerValidationAck(((PeerValidation)message).Unit, ((PeerValidation)message).DriverName == "drv")));
                host.Start();
                var client = Client.Tcp(port);
                var acks = Collect<PeerValidationAck>(client.Proxy);
                client.Start();
                // The test waits for the server-side proxy, so the link is up before the first
                // send.
                Take(host.Proxies);

                client.Proxy.Send(Validation("drv"));
                Assert.True(Take(acks).Success);

                // Idle for longer than the heartbeat timeout: only heartbeats keep the link up.
                Thread.Sleep(2500);
                // No disconnect may have been recorded during the idle period.
                Assert.Equal(0, client.Disconnected.Count);
                client.Proxy.Send(Validation("other"));
                Assert.False(Take(acks).Success);
                client.Stop();
            }
        }

        [Fact]
        public void ClientReconnectsAfterTheServerRestarts()
        {
            int port = FreePort();
            // The host is not in a using block because it is disposed part way through, and the
            // restarted host takes its port.
            var host = Host.Tcp(port).Start();
            var client = Client.Tcp(port).Start();
            Take(host.Proxies);

            host.Dispose();
            Take(client.Disconnected);

            var validations = new System.Collections.Concurrent.BlockingCollection<PeerValidation>();
            using (var restarted = Host.Tcp(port))
            {
                restarted.Prepare = p => p.RegisterReceivedMessageHandler(typeof(PeerValidation), (s, m, t) => validations.Add((PeerValidation)m));
                restarted.Start();
                // The client reconnects by itself, without being stopped or started again.
                Take(client.Connected);
                Take(restarted.Proxies);
                client.Proxy.Send(Validation("again"));
                Assert.Equal("again", Take(validations).DriverName);
                client.Stop();
            }
        }

        [Fact]
        public void AServerThatStoppedListeningStopsAgainAndShutsDown()
        {
            var host = Host.Tcp(FreePort()).Start();
            // The second Dispose and the Shutdown after it must complete without throwing on a
            // server that has already stopped.
            host.Dispose();
            host.Dispose();
            Run(host.Server.Shutdown());
        }

        [Fact]
        public void SessionDiagnosticsListConnectedSessions()
        {
            int port = FreePort();
            using (var host = Host.Tcp(port).Start())
            {
                var client = Client.Tcp(port).Start();
                Take(host.Proxies);

                // The table comes from the client's diagnostics, so it lists only the client side
                // of the link.
                var table = client.Diagnostics.GetTable<SessionDiagnosticRecord>();
                var refresh = table.Refresh();
                Run(refresh);
                var record = refresh.Prop1.Single();
                Assert.Equal("client", record.Name);
                Assert.Equal("Host", record.Type);
                Assert.False(record.IsServer);
                Assert.Equal(ConnectionState.Connected, record.State);
                Assert.Equal(Current, record.MessageVersion);

                client.Stop();
                // The pause gives the stopped session time to close before the table is refreshed
                // and expected to be empty.
                Thread.Sleep(300);
                refresh = table.Refresh();
                Run(refresh);
                Assert.Empty(refresh.Prop1);
            }
        }

        [Fact]
        public void ClientHangsUpOnAPeerOfAProtocolBelowTheLegacyOne()
        {
            // Port 0 lets the system pick a free loopback port, which the client then reads back
            // from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = Client.Tcp(((IPEndPoint)listener.LocalEndpoint).Port);
            client.Proxy.Attach();
            client.Session.Start().Enqueue();
            var buffer = new byte[1024];
            while (true)
            {
                // The first attempt offers a cipher suite; the peer hangs up and the client retries
                // with its identify message, which the peer echoes with protocol version 0.9.
                using (var peer = listener.AcceptTcpClient())
                {
                    var stream = peer.GetStream();
                    stream.ReadTimeout = (int)Loopback.Timeout.TotalMilliseconds;
                    int length = stream.Read(buffer, 0, buffer.Length);
                    // A read exactly as long as a cipher-suite message is the first attempt. The
                    // continue leaves the using block, which closes the connection and makes the
                    // client retry.
                    if (length == CipherSuiteMessage.ByteCount)
                    {
                        continue;
                    }
                    // The echoed identify message differs from what the client sent only in its
                    // last two bytes.
                    buffer[length - 2] = 9;
                    buffer[length - 1] = 0;
                    stream.Write(buffer, 0, length);
                    // A read of zero bytes means the client closed the connection after seeing the
                    // echo.
                    Assert.Equal(0, stream.Read(buffer, 0, buffer.Length));
                    break;
                }
            }
            // The client hung up without ever raising Connected.
            Assert.Empty(client.Connected);
            listener.Stop();
            client.Stop();
        }
    }
}
