/*
 * Tests the redundant, named pipe and null session kinds through the Loopback helpers (Host,
 * Client, FreePort, Take, Eventually, Collect, Validation, Queue, Run, Current). A redundant host
 * holding two TCP sessions must move to the second server when the first one goes. The named pipe
 * and null sessions must each carry a PeerValidation to a host that answers with a
 * PeerValidationAck. Received messages are pushed into blocking collections, and Take waits on
 * them.
 */
using System;
using System.Collections.Concurrent;
using Torleren.PelnoVik.PlatformMessages;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using Xunit;
using static Torleren.Transport.Tests.Loopback;

namespace Torleren.Transport.Tests
{
    public class SessionKindsTests
    {
        [Fact]
        public void RedundantSessionFailsOverToTheNextConnectedSession()
        {
            int portA = FreePort(), portB = FreePort();
            var received = new BlockingCollection<string>();
            // Host A is not in a using block because the test disposes it part way through, to
            // force the failover.
            var hostA = Host.Tcp(portA);
            hostA.Prepare = p => p.RegisterReceivedMessageHandler(typeof(PeerValidation), (s, m, t) => received.Add("A:" + ((PeerValidation)m).DriverName));
            hostA.Start();
            using (var hostB = Host.Tcp(portB))
            {
                hostB.Prepare = p => p.RegisterReceivedMessageHandler(typeof(PeerValidation), (s, m, t) => received.Add("B:" + ((PeerValidation)m).DriverName));
                hostB.Start();

                RedundantSessionHost redundant = null;
                var activeConnected = new BlockingCollection<string>();
                // The client's factory receives the queue and the diagnostic service and returns
                // the session to use. Here that is a redundant host with session A at index 0 and
                // session B at index 1.
                var client = new Client((q, d) =>
                {
                    redundant = new RedundantSessionHost("redundant", q);
                    redundant.AddSession(TcpSession("A", q, d, portA), 0);
                    redundant.AddSession(TcpSession("B", q, d, portB), 1);
                    redundant.ActiveSessionConnected += s => activeConnected.Add(s.Name);
                    return redundant;
                });
                client.Start();
                // Both hosts must accept a connection before the test goes on, so that session B
                // is ready before A goes.
                Take(hostA.Proxies);
                Take(hostB.Proxies);
                Eventually(() => redundant.ActiveSessionName == "A" && client.Proxy.State == ConnectionState.Connected);
                // The collection is drained of events from the first connection, so the next Take
                // sees only the failover.
                while (activeConnected.TryTake(out _)) { }

                client.Proxy.Send(Validation("one"));
                Assert.Equal("A:one", Take(received));

                // Disposing host A drops the link. The client reports a disconnect, and the
                // redundant host then raises ActiveSessionConnected for B.
                hostA.Dispose();
                Take(client.Disconnected);
                Assert.Equal("B", Take(activeConnected));
                Eventually(() => client.Proxy.State == ConnectionState.Connected);
                client.Proxy.Send(Validation("two"));
                Assert.Equal("B:two", Take(received));
                client.Stop();
            }
        }

        [Fact]
        public void RedundantSessionGivesADiagnosticRecordBeforeAnySessionConnects()
        {
            // No sessions are added and nothing is started. The record must still carry the host's
            // name and report the Idle state.
            var redundant = new RedundantSessionHost("redundant", Queue("redundant"));
            var record = redundant.GetDiagnosticRecord();
            Run(record);
            Assert.Equal("redundant", record.Prop1.Name);
            Assert.Equal(ConnectionState.Idle, record.Prop1.State);
        }

        private static Session TcpSession(string name, ITaskQueue queue, Torleren.Platform.Tasks.Diagnostics.IDiagnosticService diagnostics, int port)
        {
            var session = new SessionHost(name, queue, Current, diagnostics);
            session.AddTransport(new TcpipTransport(queue, "localhost", "127.0.0.1", port, diagnostics));
            return session;
        }

        [Fact]
        public void NamedPipeSessionCarriesMessagesBothWays()
        {
            // Each run uses a new pipe name, so repeated or parallel runs do not connect to each
            // other's pipes.
            string pipe = "torleren-test-" + Guid.NewGuid().ToString("N");
            var host = new Host((q, d) =>
            {
                var l = new SessionHostListener("pipe", q, TaskManager.Default, Current, d);
                l.AddTransportListener(new NamedPipeListener(q, pipe, "pipe", false, d));
                return l;
            });
            host.Prepare = p => p.RegisterReceivedMessageHandler(typeof(PeerValidation),
                (sender, message, task) => sender.Send(new PeerValidationAck(((PeerValidation)message).Unit, true)));
            using (host.Start())
            {
                var client = new Client((q, d) =>
                {
                    var s = new NamedPipeSession("pipe-client", q, Current, d);
                    s.AddTransport(new NamedPipeTransport(q, pipe, "pipe", d));
                    return s;
                });
                // The collector is attached before Start, so an ack that arrives early is not
                // missed.
                var acks = Collect<PeerValidationAck>(client.Proxy);
                client.Start();
                client.Proxy.Send(Validation("drv"));
                Assert.True(Take(acks).Success);
                client.Stop();
            }
        }

        [Fact]
        public void NullSessionConnectsToTheListenerOfItsName()
        {
            string name = "null-" + Guid.NewGuid().ToString("N");
            var host = new Host((q, d) => new NullSessionListener(name, q, TaskManager.Default));
            host.Prepare = p => p.RegisterReceivedMessageHandler(typeof(PeerValidation),
                (sender, message, task) => sender.Send(new PeerValidationAck(((PeerValidation)message).Unit, true)));

            // The client starts first and waits until the listener of its name starts.
            var client = new Client((q, d) => new NullSession(name, false, q, Current, d));
            var acks = Collect<PeerValidationAck>(client.Proxy);
            // The proxy is attached and the session started by hand, before any listener of this
            // name exists.
            client.Proxy.Attach();
            client.Session.Start().Enqueue();
            using (host.Start())
            {
                // Connected is expected only after the listener has started.
                Take(client.Connected);
                client.Proxy.Send(Validation("drv"));
                Assert.True(Take(acks).Success);
                client.Stop();
                Take(client.Disconnected);
            }
        }
    }
}
