/*
 * Tests sessions built from a discovery tree. Each test runs through Host.Run and builds an
 * ISessionManager from a tree of endpoints. Connect creates and starts a listener and a client and
 * attaches a Journal to each end. The Journal records send confirmations and received texts from
 * the session events. Exchange then sends numbered TextMessages one way and a reply the other, and
 * checks order and content. The tests cover tcpip framing, failover between endpoints, resending
 * after a mid-session drop, the in-process null session, and how configured session kinds map to
 * types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;
using Torleren.Platform.Net.Session.Null;
using Xunit;

namespace NetSession
{
    public class SessionTests
    {
        /// <summary>
        /// What one end of a session saw: acknowledged message ids, received texts, and the
        /// per-peer session that the listener accepted.
        /// </summary>
        private sealed class Journal
        {
            internal readonly List<int> Acked = new List<int>();
            internal readonly List<string> Received = new List<string>();
            internal ISession Peer;

            internal Journal Watch(ISession session)
            {
                // Only sends that finished without an exception count as acknowledged. Both
                // handlers lock their list because the test thread reads the lists while sends are
                // still being confirmed.
                session.SentEventHandler += (s, e) => { if (e.Exception == null) lock (Acked) Acked.Add(e.Message.MessageId); };
                session.ReceivedEventHandler += (s, e) => { lock (Received) Received.Add(((TextMessage)e.Message).Text); };
                return this;
            }

            internal Journal Accept(ISession listener)
            {
                // Only the first accepted session becomes Peer and gets watched. Later accepts are
                // ignored, so Received holds one connection's traffic.
                listener.AcceptingEventHandler += (s, e) => { if (Peer == null) Watch(Peer = (ISession)s); };
                return this;
            }

            internal int AckCount
            {
                get { lock (Acked) return Acked.Count; }
            }

            internal int ReceivedCount
            {
                get { lock (Received) return Received.Count; }
            }
        }

        /// <summary>
        /// Sends messages with ids 1..count and texts "m1".."m&lt;count&gt;". It waits until every
        /// id is acknowledged and every text has arrived, then checks that both arrived in send
        /// order. With count 3, Acked must be [1, 2, 3] and Received ["m1", "m2", "m3"]. Last, the
        /// accepted peer sends "reply" back, which checks that the connection carries traffic in
        /// both directions.
        /// </summary>
        private static void Exchange(ISession client, Journal clientSide, Journal listenerSide, int count)
        {
            for (int i = 1; i <= count; i++)
                Assert.True(client.Send(new TextMessage(i, "m" + i)));
            Host.WaitFor(() => clientSide.AckCount == count && listenerSide.ReceivedCount == count);
            Assert.Equal(Enumerable.Range(1, count), clientSide.Acked);
            Assert.Equal(Enumerable.Range(1, count).Select(i => "m" + i), listenerSide.Received);

            Assert.True(listenerSide.Peer.Send(new TextMessage(1, "reply")));
            Host.WaitFor(() => clientSide.ReceivedCount == 1);
            Assert.Equal("reply", clientSide.Received[0]);
        }

        /// <summary>
        /// The host's listener, listening, and a client that connects to it once before has run,
        /// each end with its journal.
        /// </summary>
        private static ISession Connect(ISessionManager manager, out ISession listener, out Journal listenerSide, out Journal clientSide, Action<ISession> before = null)
        {
            // The listener journal is attached before Listen, so an accept that happens as soon as
            // the listener starts is not missed.
            listener = manager.CreateListener(Host.HostName);
            listenerSide = new Journal().Accept(listener);
            listener.Listen();
            // The hook runs after the listener listens but before the client exists, so it can
            // take endpoints down before the client tries them.
            if (before != null)
                before(listener);
            ISession client = manager.CreateClient(Host.HostName);
            clientSide = new Journal().Watch(client);
            client.Connect();
            return client;
        }

        [Fact]
        public void HostSessionSendsAndReceivesFramedMessagesAckedInOrder()
        {
            Host.Run(TcpExchange);
        }

        private static void TcpExchange()
        {
            // Uses a single tcpip endpoint on a free port, so every message takes the same framed
            // connection.
            ISessionManager manager = Host.SessionManager(Host.Tree(Host.Endpoint("Tcp1", "tcpip", Host.FreePort())));
            ISession client = Connect(manager, out _, out Journal listenerSide, out Journal clientSide);

            Assert.Equal(SessionStates.Connected, client.State);
            Exchange(client, clientSide, listenerSide, 300);
            manager.FinaliseService();
        }

        [Fact]
        public void HostSessionFailsOverToTheNextEndpointWhenTheFirstIsDown()
        {
            Host.Run(Failover);
        }

        private static void Failover()
        {
            ISessionManager manager = Host.SessionManager(Host.Tree(
                Host.Endpoint("Tcp1", "tcpip", Host.FreePort()), Host.Endpoint("Tcp2", "tcpip", Host.FreePort())));
            // Disconnecting the listener's first endpoint leaves the client's first endpoint with
            // nothing to connect to, so the client has to use the second one.
            ISession client = Connect(manager, out _, out Journal listenerSide, out Journal clientSide,
                l => ((ISession)((ICacheItem)l).Children[0]).Disconnect());

            // The collection type is written out in full because System.Collections.Generic, which
            // is also imported, declares an interface with the same name.
            Torleren.Platform.Net.IReadOnlyCollection<ICacheItem> endpoints = ((ICacheItem)client).Children;
            Assert.Equal(SessionStates.Disconnected, ((ISession)endpoints[0]).State);
            Assert.Equal(SessionStates.Connected, ((ISession)endpoints[1]).State);
            Exchange(client, clientSide, listenerSide, 20);
            manager.FinaliseService();
        }

        [Fact]
        public void HostSessionResendsOnTheNextEndpointWhenTheFirstDropsMidSession()
        {
            Host.Run(DropMidSession);
        }

        private static void DropMidSession()
        {
            ISessionManager manager = Host.SessionManager(Host.Tree(
                Host.Endpoint("Tcp1", "tcpip", Host.FreePort()), Host.Endpoint("Tcp2", "tcpip", Host.FreePort())));
            ISession client = Connect(manager, out ISession listener, out Journal listenerSide, out Journal clientSide);
            Torleren.Platform.Net.IReadOnlyCollection<ICacheItem> endpoints = ((ICacheItem)client).Children;
            // After Connect the second endpoint is expected to be connected already, so a path
            // exists before the first one drops.
            Assert.Equal(SessionStates.Connected, ((ISession)endpoints[1]).State);
            Assert.True(client.Send(new TextMessage(1, "m1")));
            Host.WaitFor(() => clientSide.AckCount == 1);

            // The listener's first endpoint goes down with the connection it accepted.
            SessionBase first = (SessionBase)((ICacheItem)listener).Children[0];
            ISession accepted = (ISession)first.Services[0];
            // The endpoint is taken down first, and then the connection it had accepted.
            first.Disconnect();
            accepted.Disconnect();

            // Messages 2..200 are sent after the drop, so some of them first meet the dead
            // endpoint.
            for (int i = 2; i <= 200; i++)
                Assert.True(client.Send(new TextMessage(i, "m" + i)));
            // A message whose send fails on the dropped endpoint is sent again on the next one; the
            // formatter may report one failure twice, so a message can be confirmed twice.
            Host.WaitFor(() => AckedIds(clientSide).Count() == 200 && ((ISession)endpoints[0]).State == SessionStates.Disconnected);
            // Only the set of confirmed ids is compared. Duplicates and order are ignored here,
            // unlike in Exchange, because of the resend.
            Assert.Equal(Enumerable.Range(1, 200), AckedIds(clientSide));
            // The listener may also get a resent text twice, so only distinct texts are counted.
            Host.WaitFor(() => listenerSide.Received.Distinct().Count() == 200);
            manager.FinaliseService();
        }

        /// <summary>
        /// Copies the ids while holding the lock. Without ToArray, Distinct and OrderBy would run
        /// lazily after the lock was released, while handlers could still be adding ids.
        /// </summary>
        private static IEnumerable<int> AckedIds(Journal journal)
        {
            lock (journal.Acked)
                return journal.Acked.Distinct().OrderBy(i => i).ToArray();
        }

        [Fact]
        public void NullSessionClientAndListenerExchangeMessagesInProcess()
        {
            Host.Run(NullExchange);
        }

        private static void NullExchange()
        {
            // The "null" kind connects client and listener inside the process.
            ISessionManager manager = Host.SessionManager(Host.Tree(Host.Endpoint("Default", "null")));
            ISession client = Connect(manager, out _, out Journal listenerSide, out Journal clientSide);

            Assert.Equal(SessionStates.Connected, client.State);
            // No wait is needed here: the peer already exists and is connected when Connect
            // returns.
            Assert.Equal(SessionStates.Connected, listenerSide.Peer.State);
            Exchange(client, clientSide, listenerSide, 3);

            // Disconnecting the client also disconnects the listener's peer straight away, and any
            // later Send returns false.
            client.Disconnect();
            Assert.False(client.Send(new TextMessage(4, "late")));
            Assert.Equal(SessionStates.Disconnected, listenerSide.Peer.State);
        }

        [Fact]
        public void NullSessionClientConnectsAgainOnceItsListenerListens()
        {
            Host.Run(NullReconnect);
        }

        private static void NullReconnect()
        {
            ISessionManager manager = Host.SessionManager(Host.Tree(Host.Endpoint("Default", "null")));
            ISession listener = manager.CreateListener(Host.HostName);
            Journal listenerSide = new Journal().Accept(listener);

            ISession client = manager.CreateClient(Host.HostName);
            // The client connects before any listener listens, so it must not report Connected
            // yet.
            client.Connect();
            Assert.NotEqual(SessionStates.Connected, client.State);

            listener.Listen();
            // The client reaches Connected once the listener starts listening, with no second
            // Connect call.
            Host.WaitFor(() => client.State == SessionStates.Connected);
            Assert.True(client.Send(new TextMessage(1, "m1")));
            // The text is checked without waiting, so delivery over the null session is expected
            // to finish within Send.
            Assert.Equal(new[] { "m1" }, listenerSide.Received);
        }

        [Fact]
        public void SessionManagerCreatesTheSessionKindItsConfigNames()
        {
            // The configuration string maps the kind names used by endpoints to session types:
            // "loop" to NullSession and "tcpip" to TcpipSession.
            Host.Run(Kinds, "sessionTypes=\"loop=Torleren.Platform.Net.Session.Null.NullSession, Torleren.Platform.Net.Session.Null;tcpip=Torleren.Platform.Net.Session.TcpipSession\"");
        }

        private static void Kinds()
        {
            ISessionManager manager = Host.SessionManager(Host.Node("MyScope", "Scope", Host.Node("Cluster", "Cluster1", Host.Node("Server", "Server",
                Host.Node("Host", "Host1", Host.Endpoint("Local", "loop"), Host.Endpoint("Tcp", "tcpip", Host.FreePort()))))));

            ICacheItem client = (ICacheItem)manager.CreateClient(Host.HostName);
            Assert.IsType<HostSession>(client);
            // The client is a HostSession with one child per endpoint, typed by kind and kept in
            // the order the tree lists them.
            Assert.Equal(new[] { typeof(NullSession), typeof(TcpipSession) }, client.Children.Select(c => c.GetType()));
            // An empty name is expected to give a client with a single child tagged "Cluster".
            Assert.Equal("Cluster", ((ICacheItem)manager.CreateClient(string.Empty)).Children.Single().Tag);

            ISession listener = manager.CreateListener(Host.HostName);
            // Asking for the same listener name again returns the same instance rather than a new
            // one.
            Assert.Same(listener, manager.CreateListener(Host.HostName));
            // Adding an endpoint name to the host path selects that endpoint's session, which is
            // the same object as the listener's child.
            Assert.Same(((ICacheItem)listener).Children[0], manager.CreateListener(Host.HostName + "/Local"));

            // A host that is not in the tree gives null rather than a session.
            Assert.Null(manager.CreateClient("Scope/Cluster1/Server/Host2"));
        }
    }
}
