/*
 * Connects two sessions in the same process by linking each to the other as a peer, so sending is
 * a direct method call rather than network I/O. A client's Connect asks the session manager for a
 * listener by name and passes itself to that listener's OnAccepting. The listener then builds a
 * child session bound to the client, registers it in Services and connects it, completes the
 * client side, and returns to Listening. Send calls the peer's OnReceived on the caller's thread,
 * which then raises OnSent back on the sender. Abort raises OnDisconnected, which either detaches
 * a child from its listener or arms a one-shot reconnect timer.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

using Torleren.Platform.Net;
using Torleren.Platform.Net.Message;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.Logging;

namespace Torleren.Platform.Net.Session.Null
{
    /// <summary>
    /// Provides the in-process client and listener session mechanisms and services.
    /// </summary>
    public sealed class NullSession : SessionBase
    {
        /// <summary>
        /// The other end of the pair, set by BeginValidatePeer during the handshake; it stays null
        /// until then, and Send dereferences it only once State is Connected.
        /// </summary>
        private NullSession _peer;
        private const string _scopePropName = "Scope";
        private const string _defaultScope = "MyScope";
        private Timer _reconnectTimer;
        /// <summary>
        /// The field initializer does not go through the RetryTime setter, so constructing a
        /// session never starts the reconnect timer.
        /// </summary>
        private int _retryTime = Settings.Default.RetryTime;

        #region Constructors

        internal NullSession(ICacheItem item, ICacheStore store, bool isListener, int priority) 
            : base(item, store, isListener, priority) { }
        /// <summary>
        /// Used by OnAccepting to create the child session, passing the accepting listener so that
        /// OnDisconnected can later find it through Listener.
        /// </summary>
        internal NullSession(ICacheItem item, ICacheStore store, SessionBase listener, int priority) 
            : base(item, store, listener, priority)
        {
        }
        internal NullSession(ICacheItem item, ICacheStore store, int priority) 
            : base(item, store, priority) { }

        #endregion

        public int RetryTime
        {
            get { return _retryTime; }
            // Setting the value re-arms the one-shot timer at once, even while connected; Connect
            // then does nothing unless State is still below Connecting.
            internal set { _retryTime = value; SetReconnectTimer(_retryTime); }
        }

        #region Session Initialization

        /// <summary>
        /// Performs a synchronous open listen session and sets the session state to the open listen state.
        /// </summary>
        public override void Listen()
        {
            // Listening starts only from Null; calls in any other state are ignored.
            if (State == SessionStates.Null)
                BeginListen();
        }

        /// <summary>
        /// Performs a synchronous open connect session and sets the session state to the open connect state.
        /// </summary>
        public override void Connect()
        {
            // Set before the checks so that any Abort on the paths below sees Connected as
            // requested, and OnDisconnected may schedule a retry.
            RequestedState = SessionStates.Connected;
            try
            {
                if (State < SessionStates.Connecting)
                {
                    if (!IsListener && State != SessionStates.Listening)
                    {
                        State = SessionStates.Connecting;

                        // Adds a Scope entry with _defaultScope only when the host environment has
                        // none, so an existing value is kept.
                        if (!PluginHost.Instance.HostEnvironment.ContainsKey(_scopePropName))
                            PluginHost.Instance.HostEnvironment.Add(_scopePropName, _defaultScope);

                        ISessionManager sm = PluginHost.Instance.GetServiceByName<ISessionManager>("SessionManager");
                        if (sm != null)
                        {
                            NullSession listener = sm.CreateListener(FullName) as NullSession;
                            // The whole handshake runs synchronously inside this call; by the time
                            // it returns, the session is either Connected or has been aborted
                            // through the two-argument OnConnecting.
                            listener.OnAccepting(this);
                        }
                        else
                        {
                            // With no session manager, the session is aborted without throwing, so
                            // the caller sees only the state change and the disconnect event.
                            Abort(new SessionEventArgs());
                        }
                    }
                    else
                        throw new SessionException("Invalid Socket");
                }
            }
            catch (Exception e)
            {
                // Every failure, including the "Invalid Socket" exception thrown just above,
                // reaches the caller as "Error Connecting" with the cause as its inner exception,
                // after the session has been aborted.
                SessionException sex = new SessionException("Error Connecting", e);
                Abort(new SessionEventArgs((IMessage)null, sex));
                throw sex;
            }
        }

        /// <summary>
        /// Performs a synchronous close of the connect or listen session and sets the session state to the closed state.
        /// </summary>
        public override void Disconnect()
        {
            RequestedState = SessionStates.Closed;
            if (State > SessionStates.Closed)
            {
                // Clearing the request before the teardown stops OnDisconnected from arming the
                // reconnect timer for a deliberate close.
                RequestedState = SessionStates.Null;
                // Called synchronously; the argument is not used.
                DisconnectThread(null);
            }
        }
        #endregion

        #region Receipt of Data

        /// <summary>
        /// Passes the message directly to the connected peer.
        /// </summary>
        /// <param name="msg">Validated message to send.</param>
        /// <returns>true if msg is sent.</returns>
        public override bool Send(IMessage msg)
        {
            // ShouldLog guards every trace call, so trace arguments are only passed when that
            // event type is enabled.
            if (Logger.ShouldLog(System.Diagnostics.TraceEventType.Start, Category.NetSession)) { Logger.Trace(TraceEventType.Start, Category.NetSession, "NullSession.Send", this, msg); }

            bool sent = false;
            if (State == SessionStates.Connected)
            {
                SessionEventArgs sea = new SessionEventArgs(msg);
                // The peer's OnReceived raises OnSent back on this session, so the peer's received
                // handlers and then this session's sent handlers all run before Send returns true.
                _peer.OnReceived(this, sea);
                sent = true;
            }

            if (Logger.ShouldLog(System.Diagnostics.TraceEventType.Stop, Category.NetSession)) { Logger.Trace(TraceEventType.Stop, Category.NetSession, "NullSession.Send", this, msg); }
            return sent;
        }

        /// <summary>
        /// Not supported by this session; data is delivered directly to the peer.
        /// </summary>
        /// <returns>Always false.</returns>
        public override bool Receive()
        {
            return false;
        }
        #endregion


        #region Disconnect

        private void DisconnectThread(Object o)
        {
            SessionException sex = new SessionException("Shutdown was Requested");
            SessionEventArgs sea = new SessionEventArgs(sex);

            // State becomes Closed before the peer is aborted, so the peer cannot see this session
            // as still connected.
            State = SessionStates.Closed;
            if (!IsListener)
                _peer.Abort(sea);
            OnDisconnecting(this, sea);
            Abort(sea);
        }
        #endregion

        #region Server New Connection Requests
        private void OnAccepting(NullSession client)
        {
            if (State == SessionStates.Listening)
            {
                NullSession child = null;

                // Opening blocks a second client while this handshake runs, because a nested
                // OnAccepting would fail the state check and fall to the error branch; BeginListen
                // restores Listening at the end.
                State = SessionStates.Opening;

                child = new NullSession(this, Store, this, Position);
                IdentifyMessage msgIdentify = new IdentifyMessage(Store.StoreId);

                // The child is linked to the client here, and the client is linked back to the
                // child later in its own OnConnecting.
                child.BeginValidatePeer(msgIdentify, client);

                SessionEventArgs sea = new SessionEventArgs(msgIdentify);
                // The same lock guards RemoveService in OnDisconnected, so adding and removing
                // children on Services do not overlap.
                lock (Services)
                {
                    AddService(child);
                }
                OnAccepting(child, sea);
                
                // complete the connection                
                child.State = SessionStates.Connecting;
                // The two-argument override raises the event and aborts the child if the event
                // args carry an exception or no message.
                child.OnConnecting(child, sea);

                // Called for symmetry with other sessions; the result is always false and is
                // ignored.
                child.Receive();
                child.State = SessionStates.Connected;
                child.OnConnected(this, sea);

                // complete the client side of the connection
                client.OnConnecting(child);

                // Finished Connection clear state
                BeginListen();
            }
            else
            {
                SessionException sex = new SessionException("Connect Error");
                SessionEventArgs sea = new SessionEventArgs(sex);
                // The args carry an exception, so the client's two-argument OnConnecting aborts
                // it, and it may then schedule a reconnect.
                client.OnConnecting(null, sea);
            }
        }

        #endregion

        private void BeginValidatePeer(IdentifyMessage msgIdentify, NullSession peer)
        {
            // PeerId comes from the identify message's ServiceId, and _peer is linked in the same
            // step.
            PeerId = msgIdentify.ServiceId;
            this._peer = peer;
        }

        private void OnConnecting(NullSession server)
        {
            // Only a client still in Connecting is completed; otherwise the call does nothing and
            // the client keeps its current state.
            if (State == SessionStates.Connecting)
            {
                NullSession client = this;
                IdentifyMessage msgIdentify = new IdentifyMessage(Store.StoreId);

                client.BeginValidatePeer(msgIdentify, server);

                SessionEventArgs sea = new SessionEventArgs(msgIdentify);
                client.OnConnecting(client, sea);

                client.Receive();
                client.State = SessionStates.Connected;
                client.OnConnected(client, sea);
            }
        }
        private void BeginListen()
        {
            State = SessionStates.Listening;
            ReportedState = SessionStates.Listening;
        }

        #region Events

        #region OnConnecting

        /// <summary>
        /// Each event override passes this session as the sender to the base, and the sender
        /// argument is ignored.
        /// </summary>
        protected override void OnConnecting(Object sender, SessionEventArgs ea)
        {
            base.OnConnecting(this, ea);

            // Look for errors
            if (ea != null)
            {
                // A missing message counts as a failure as well as an exception; this is how the
                // error branch in OnAccepting ends the client's attempt.
                if (ea.Exception != null || ea.Message == null)
                {
                    Abort(ea);
                }
            }
        }
        #endregion

        protected override void OnConnected(Object sender, SessionEventArgs ea)
        {
            base.OnConnected(this, ea);
        }

        protected override void OnDisconnecting(Object sender, SessionEventArgs ea)
        {
            base.OnDisconnecting(this, ea);
        }

        protected override void OnDisconnected(Object sender, SessionEventArgs ea)
        {
            base.OnDisconnected(this, ea);
            // Children, created with a listener, only detach from their parent and never
            // reconnect; only a connect session with no NullSession listener and a request still
            // set to Connected retries.
            NullSession parent = Listener as NullSession;
            if(parent != null)
            {
                lock(parent.Services)
                    parent.RemoveService(this);
            }
            else
            if (SessionType == SessionTypes.Connect && RequestedState == SessionStates.Connected)
            {
                SetReconnectTimer(RetryTime);
            }
        }

        protected override void OnReceived(Object sender, SessionEventArgs ea)
        {
            if (Logger.ShouldLog(System.Diagnostics.TraceEventType.Start, Category.NetSession)) { Logger.Trace(TraceEventType.Start, Category.NetSession, "NullSession.OnReceived", this, ea.Message); }

            base.OnReceived(this, ea);
            // Here _peer is the sender, so its OnSent completes the Send round trip.
            if (_peer != null)
                _peer.OnSent(this, ea);

            if (Logger.ShouldLog(System.Diagnostics.TraceEventType.Stop, Category.NetSession)) { Logger.Trace(TraceEventType.Stop, Category.NetSession, "NullSession.OnReceived", this, ea.Message); }
        }

        protected override void OnSent(Object sender, SessionEventArgs ea)
        {
            if (Logger.ShouldLog(System.Diagnostics.TraceEventType.Start, Category.NetSession)) { Logger.Trace(TraceEventType.Start, Category.NetSession, "NullSession.OnSent", this, ea.Message); }

            base.OnSent(this, ea);

            if (Logger.ShouldLog(System.Diagnostics.TraceEventType.Stop, Category.NetSession)) { Logger.Trace(TraceEventType.Stop, Category.NetSession, "NullSession.OnSent", this, ea.Message); }
        }

        #endregion


        /// <summary>
        /// Abort does not check the current State, so repeated calls raise OnDisconnected each
        /// time.
        /// </summary>
        internal void Abort(SessionEventArgs ea)
        {
            State = SessionStates.Null;
            OnDisconnected(this, ea);
        }

        private void Reconnect(Object o)
        {
            NullSession session = o as NullSession;

            try
            {
                // Exceptions other than NetException are not caught here.
                if (session != null)
                    session.Connect();
            }
            catch (NetException e)
            {
                if (Logger.ShouldLog(0, Category.NetSession))
                { Logger.Trace(0, Category.NetSession, "NullSession.Reconnect", e, session); }
            }
        }

        private void SetReconnectTimer(int retryTime)
        {
            try
            {
                // A local copy is used so that a field cleared by Dispose is not read twice; a
                // timer disposed in between throws ObjectDisposedException, which is logged below.
                Timer timer = _reconnectTimer;
                if(timer != null)
                    timer.Change(retryTime, Timeout.Infinite);
                else
                {
                    // A new timer is only created for a finite delay, so an infinite retry time
                    // with no timer creates nothing.
                    if(retryTime != Timeout.Infinite)
                    _reconnectTimer = new Timer(Reconnect, this, retryTime, Timeout.Infinite);
                }
            }
            catch(ObjectDisposedException e)
            {
                if (Logger.ShouldLog(0, Category.NetSession))
                { Logger.Trace(0, Category.NetSession, "NullSession.SetReconnectTimer", e); }
            }
        }

        protected override void Cleanup()
        {
        }

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (disposing)
                {
                    if (_reconnectTimer != null)
                    {
                        // The timer is disposed before Abort, so no reconnect can start during or
                        // after disposal.
                        _reconnectTimer.Dispose();
                        _reconnectTimer = null;
                    }
                    // Clearing the request keeps the Abort below from arming a new timer through
                    // OnDisconnected.
                    RequestedState = SessionStates.Null;
                    Abort(new SessionEventArgs());
                }
            }
            finally
            {
                // The base dispose runs even if Abort throws.
                base.Dispose(disposing);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("NullSession:[{0}]", base.ToString());
            return sb.ToString();
        }
    }
}
