/*
 * Carries messages over one TCP connection, or accepts connections on one local address. A
 * client's Connect opens the socket, sends the identify message synchronously and then starts the
 * asynchronous read. A listener's OnAccept builds a child session per connection, reads its
 * identify message and adds it to Services. Both ends report traffic through the formatter's
 * events, and Close tears a connection down at most once, whichever of Disconnect, a broken stream
 * or a failed setup reaches it first.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Torleren.Platform.Logging;
using Torleren.Platform.Net.Message;

namespace Torleren.Platform.Net.Session
{
    /// <summary>
    /// A session on one "tcpip" endpoint (properties "address" and "port"). Messages go through
    /// the framed async formatter: sends are queued and reported sent when the peer acknowledges
    /// them, received messages are acknowledged before they are reported. A client opens the
    /// connection with an identify message naming its store; the listener accepts each
    /// connection as a child session whose PeerId is that store.
    /// </summary>
    public sealed class TcpipSession : SessionBase
    {
        private const string _addressProperty = "address";
        private const string _portProperty = "port";

        private readonly object _closeLock = new object();
        private TcpListener _listener;
        private TcpClient _client;
        private AsyncFormatter _formatter;

        internal TcpipSession(ICacheItem item, ICacheStore store, bool isListener, int priority)
            : base(item, store, isListener, priority)
        {
        }

        internal TcpipSession(ICacheItem item, ICacheStore store, SessionBase listener, int priority)
            : base(item, store, listener, priority)
        {
        }

        internal TcpipSession(ICacheItem item, ICacheStore store, int priority)
            : base(item, store, priority)
        {
        }

        private IPEndPoint EndPoint
        {
            // Parsed on every use, so a bad address or port throws when Listen or Connect runs,
            // not when the session is made.
            get { return new IPEndPoint(IPAddress.Parse(Properties[_addressProperty]), int.Parse(Properties[_portProperty])); }
        }

        public override void Listen()
        {
            RequestedState = SessionStates.Listening;
            // In any other state the running listener is left alone; BeginAcceptTcpClient starts
            // the accept loop that OnAccept keeps going.
            if (State == SessionStates.Disconnected)
            {
                _listener = new TcpListener(EndPoint);
                _listener.Start();
                State = SessionStates.Listening;
                _listener.BeginAcceptTcpClient(OnAccept, _listener);
            }
        }

        public override void Connect()
        {
            RequestedState = SessionStates.Connected;
            if (IsListener)
                throw new SessionException("Invalid Socket");
            if (State != SessionStates.Disconnected)
                return;

            State = SessionStates.Connecting;
            try
            {
                TcpClient client = new TcpClient();
                _client = client;
                client.Connect(EndPoint);
                Open(client);

                // The identify message carries the manager's StoreId, which the listener stores as
                // the accepted session's PeerId.
                IdentifyMessage identify = new IdentifyMessage(Store.StoreId);
                _formatter.Serialize(client.GetStream(), identify);

                SessionEventArgs sea = new SessionEventArgs(identify);
                OnConnecting(this, sea);
                // State must be Connected before Receive, which starts no read otherwise;
                // Connected is raised only after the read has started.
                State = SessionStates.Connected;
                Receive();
                OnConnected(this, sea);
            }
            catch (Exception e)
            {
                // Any failure, including one from the connect call, closes whatever was opened and
                // reaches the caller as a SessionException holding the cause.
                SessionException sex = new SessionException("Error Connecting", e);
                Close(new SessionEventArgs(null, sex));
                throw sex;
            }
        }

        public override void Disconnect()
        {
            RequestedState = SessionStates.Disconnected;
            TcpListener listener = _listener;
            _listener = null;
            // A listening session has no client or formatter, so Close returns at once and State
            // is set here instead; for a connection, Close sets it.
            if (listener != null)
            {
                listener.Stop();
                State = SessionStates.Disconnected;
            }
            Close(new SessionEventArgs(new SessionException("Shutdown was Requested")));
        }

        public override bool Send(IMessage msg)
        {
            // Read once into a local so the check and the call use the same formatter even if
            // Close clears the field meanwhile.
            AsyncFormatter formatter = _formatter;
            return State == SessionStates.Connected && formatter != null && formatter.BeginSerialize(msg);
        }

        public override bool Receive()
        {
            AsyncFormatter formatter = _formatter;
            TcpClient client = _client;
            if (State != SessionStates.Connected || formatter == null || client == null)
                return false;
            // Starts a read only when none is running; true means a read is pending.
            if (!formatter.IsDeserializing)
                formatter.BeginDeserialize(client.GetStream());
            return formatter.IsDeserializing;
        }

        private void Open(TcpClient client)
        {
            _client = client;
            _formatter = new AsyncFormatter(client.GetStream(), this);
            _formatter.SerializedEventHandler += (sender, ea) => OnSent(this, ea);
            _formatter.DeserializedEventHandler += OnDeserialized;
        }

        private void OnDeserialized(object sender, SessionEventArgs ea)
        {
            // A broken stream is reported without a message.
            if (ea.Message == null && ea.Exception != null)
                Close(ea);
            else
                OnReceived(this, ea);
        }

        private void OnAccept(IAsyncResult ar)
        {
            TcpListener listener = (TcpListener)ar.AsyncState;
            TcpClient client;
            try
            {
                client = listener.EndAcceptTcpClient(ar);
                // The next accept starts before this connection is set up, so a slow client does
                // not hold up others.
                listener.BeginAcceptTcpClient(OnAccept, listener);
            }
            catch (Exception)
            {
                // The listener was stopped.
                return;
            }

            // The child wraps this listener as its cache item, so it shares the listener's name,
            // tag and properties, and it keeps this session as its Listener.
            TcpipSession child = new TcpipSession(this, Store, this, Position);
            try
            {
                child.Open(client);
                // Reading the identify message is synchronous and blocks this callback thread
                // until the message arrives.
                IdentifyMessage identify = child._formatter.Deserialize(client.GetStream()) as IdentifyMessage;
                if (identify == null)
                    throw new SessionException("Invalid Identify Message");
                child.PeerId = identify.ServiceId;

                SessionEventArgs sea = new SessionEventArgs(identify);
                // The child is added before Accepting is raised, so handlers can already find it
                // in Services by PeerId. Accepting is raised on this listener with the child as
                // sender, while Connected is raised on the child itself.
                AddService(child);
                child.State = SessionStates.Accepting;
                OnAccepting(child, sea);

                child.State = SessionStates.Connected;
                child.Receive();
                child.OnConnected(child, sea);
            }
            catch (Exception e)
            {
                if (Logger.ShouldLog(TraceEventType.Information, Category.Network))
                    Logger.Trace(TraceEventType.Information, Category.Network, "TcpipSession.OnAccept", this, e);
                // Close takes the child out of Services again if it was added.
                child.Close(new SessionEventArgs(null, new SessionException("Error Accepting", e)));
                client.Close();
            }
        }

        /// <summary>
        /// Closes the connection once; messages still waiting for their acknowledgement are
        /// reported as failed sends.
        /// </summary>
        private void Close(SessionEventArgs ea)
        {
            AsyncFormatter formatter;
            TcpClient client;
            lock (_closeLock)
            {
                // Taking both references out under the lock lets only the first caller go on;
                // later calls find both null and return.
                formatter = _formatter;
                client = _client;
                _formatter = null;
                _client = null;
                if (formatter == null && client == null)
                    return;
                State = SessionStates.Disconnected;
            }

            // Disconnecting is raised before the stream is disposed, and Disconnected only after
            // the session has left its listener's services.
            OnDisconnecting(this, ea);
            if (formatter != null)
                formatter.Dispose();
            if (client != null)
                client.Close();
            TcpipSession listener = Listener as TcpipSession;
            if (listener != null)
                listener.RemoveService(this);
            OnDisconnected(this, ea);
        }

        protected override void Cleanup()
        {
            // Dispose runs this, so disposing a session stops its listener or closes its
            // connection.
            Disconnect();
        }

        public override string ToString()
        {
            return string.Format("TcpipSession:[{0}]", base.ToString());
        }
    }
}
