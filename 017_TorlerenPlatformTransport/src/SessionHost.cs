namespace Torleren.Platform.Transport
{
    using Torleren.Platform.Tasks;
    using Torleren.Platform.Tasks.Diagnostics;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Security.Cryptography;

    /// <summary>
    /// This class represents a Session on the Server or the Host side.
    /// </summary>
    /// <remarks>
    /// All transport session communication is queued via the <see cref="ITaskQueue"/> interface including start-up, shut-down, send, received and event notifications.
    /// The <see cref="ITaskQueue.Enqueue"/> method is used to guarantee assynchonrous serialised execution.
    /// It is recommended to use the <see cref="SessionDispatcher"/> to simplify event handling from the Transport queue.
    /// </remarks>
    public class SessionHost : Session
    {
        private List<SessionTransport> _sessionTransportsList;

        private MessageVersion _requestedMessageVersion;
        private SessionTransport _activeSessionTransport;
        private SessionTransport _previousActiveSessionTransport;

        private static Dictionary<ConnectionState, int> _statePrecedenceTable;
        private int _sessionId = -1;
        private int _peerSessionId = -1;

        private uint _receivedMessageId;
        private static uint _defaultMessageId;

        private int _connectFailedCount;

        private DelayedEnqueueManager _delayedEnqueueManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionHost"/> class.
        /// </summary>
        /// <param name="name">
        /// The session name.
        /// </param>
        /// <param name="taskQueue">
        /// The CSE task queue on which all session transport events are enqueued and executed.
        /// </param>
        /// <param name="requestedMessageVersion">
        /// The message version this session will use from the server.
        /// </param>
        public SessionHost(string name, ITaskQueue taskQueue, MessageVersion requestedMessageVersion, IDiagnosticService diagnostics)
            : base(name, server: false, taskQueue: taskQueue, messageVersion: requestedMessageVersion, remoteAddress: null, diagnostics: diagnostics)
        {
            Torleren.Platform.Logging.Logger.Write("SessionHost::SessionHost(" + name + ")", Torleren.Platform.Logging.LogCategories.None, TraceEventType.Information, "Transport");
            _receivedMessageId = _defaultMessageId;
            _requestedMessageVersion = requestedMessageVersion;
            _activeSessionTransport = null;
            _previousActiveSessionTransport = null;
            _sessionTransportsList = new List<SessionTransport>();
            _sessionId = GenerateRandomId();
        }

        #region Constructors

        internal SessionHost(string name, TransportHost transportHost, int sessionId, int peerSessionId, ITaskQueue taskQueue, MessageVersion requestedMessageVersion, IDiagnosticService diagnostics, DelayedEnqueueManager delayedEnqueueManager)
            : base(name: name, server: true, taskQueue: taskQueue, messageVersion: (MessageVersion)Math.Min((short)requestedMessageVersion, (short)transportHost.MessageVersion), diagnostics: diagnostics, remoteAddress: transportHost.RemoteAddress)
        {
            _delayedEnqueueManager = delayedEnqueueManager;
            SessionTransport sessionTransport = new SessionTransport(taskQueue, transportHost, true, _delayedEnqueueManager);
            Torleren.Platform.Logging.Logger.Write("SessionHost::SessionHost(" + name + ")", Torleren.Platform.Logging.LogCategories.None, TraceEventType.Information, "Transport");
            _receivedMessageId = _defaultMessageId;
            _activeSessionTransport = null;
            _previousActiveSessionTransport = null;
            _sessionTransportsList = new List<SessionTransport>();
            _sessionTransportsList.Add(sessionTransport);
            _peerSessionId = peerSessionId;
            _sessionId = sessionId;
            _requestedMessageVersion = requestedMessageVersion;
        }

        static SessionHost()
        {
            // Higher values take precedence when combining the transport states.
            _statePrecedenceTable = new Dictionary<ConnectionState, int>();
            _statePrecedenceTable.Add(ConnectionState.DisconnectedClean, 0);
            _statePrecedenceTable.Add(ConnectionState.DisconnectedWithProblems, 1);
            _statePrecedenceTable.Add(ConnectionState.Disconnecting, 2);
            _statePrecedenceTable.Add(ConnectionState.Connecting, 3);
            _statePrecedenceTable.Add(ConnectionState.Connected, 4);
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the local session id.
        /// </summary>
        public int SessionId
        {
            get { return _sessionId; }
        }

        /// <summary>
        /// Gets the peer session id.
        /// </summary>
        public int PeerSessionId
        {
            get { return _peerSessionId; }
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Gets the security description for the first transport.
        /// </summary>
        public override string SecurityDescription => _activeSessionTransport?.SecurityDescription;

        #endregion

        #region Member Functions

        /// <summary>
        /// A server session can be reused when it is connected, or cleanly disconnected with its
        /// single original transport still attached.
        /// </summary>
        internal bool IsServerCanBeUsed => IsServer && ((State == ConnectionState.DisconnectedClean && _sessionTransportsList.Count == 1)
                                                        || State == ConnectionState.Connected);
        #endregion

        #region Protected and Internal Functions

        #region Task Methods

        /// <summary>
        /// Starts the session on listener startup.
        /// </summary>
        protected override void BeginStart(Torleren.Platform.Tasks.Task startTask, bool delayStart)
        {
            // Base start runs first. The empty-transport check below therefore fires after the
            // base has already begun.
            base.BeginStart(startTask, delayStart);

            _connectFailedCount = 0;

            if (_sessionTransportsList.Count == 0)
            {
                throw new InvalidOperationException("Add a transport host before calling Start method.");
            }

            // Iterate over a snapshot, because starting a transport can raise events that change
            // the list.
            foreach (SessionTransport sessionTransport in _sessionTransportsList.ToArray())
            {
                HookEvents(sessionTransport);
                sessionTransport.Start(_sessionId, delayStart);
            }

            if (IsServer)
            {
                // A server session is built with a transport already in the list, so its state is
                // computed right away. A client waits for transport events.
                UpdateCurrentState();
            }
        }

        /// <summary>
        /// (Public via Send method)Sends the message on the enqueued Transport task.
        /// </summary>
        /// <param name="message">The message being sent.</param>
        protected override void DoSend(IMessage message, bool delaySendAllowed)
        {
            if (_activeSessionTransport != null)
            {
                _activeSessionTransport.SendMessage(message, delaySendAllowed);
            }
        }

        /// <summary>
        /// Stops the session on listener shut-down.
        /// </summary>
        protected override void BeginStop(Torleren.Platform.Tasks.Task stopTask)
        {
            // Clear the active transport first, so sends issued during shutdown are dropped
            // instead of going to a closing transport.
            _activeSessionTransport = null;

            base.BeginStop(stopTask);

            foreach (SessionTransport sessionTransport in _sessionTransportsList)
            {
                UnhookEvents(sessionTransport);
            }

            // Disconnect from the remote host.
            ForkJoinTask sessionTransportDisconnectTask = new ForkJoinTask(TaskQueue, StopSessionTransports);
            sessionTransportDisconnectTask.Completed.Register(
                TaskQueue,
                delegate (ITask task)
                {
                    if (IsServer)
                    {
                        // A server's transports belong to this session only and are not reused. A
                        // client keeps its transports so it can start again.
                        _sessionTransportsList.Clear();
                    }

                    // Signal we are done.
                    EndStop(stopTask);
                },
                true);

            sessionTransportDisconnectTask.Enqueue();
        }

        protected override void EndStop(Torleren.Platform.Tasks.Task stopTask)
        {
            if (!IsServer)
            {
                // A client that restarts gets a new identity and a reset message sequence, so the
                // peer cannot confuse it with the old session.
                _sessionId = GenerateRandomId();
                _peerSessionId = -1;
                _receivedMessageId = _defaultMessageId;
            }
            base.EndStop(stopTask);
        }

        /// <summary>
        /// Adds to the the list of transports supported.
        /// This method runs in the Transport queue and will receive transports created on the
        /// <see cref="Transport.TransportListener" /> task queue.
        /// </summary>
        /// <param name="addTransportTask">The transport.</param>
        protected override void AddTransport(Torleren.Platform.Tasks.Task<ITransport, bool> addTransportTask)
        {
            TransportHost transportHost = new TransportHost(addTransportTask.Prop1, _requestedMessageVersion);
            SessionTransport sessionTransport = new SessionTransport(TaskQueue, transportHost, false, _delayedEnqueueManager, addTransportTask.Prop2);

            _sessionTransportsList.Add(sessionTransport);

            UpdateCurrentState();
        }

        protected override SessionDiagnosticRecord GetSessionDiagnosticRecord()
        {
            SessionDiagnosticRecord record = base.GetSessionDiagnosticRecord();

            record.Type = "Host";

            return record;
        }

        #endregion

        #region Others Functions
        internal ITask TryAddTransportHost(TransportHost transportHost)
        {
            return new Torleren.Platform.Tasks.Task<TransportHost, bool>(transportHost, false, TaskQueue, TryAddTransportHost);
        }

        internal void TryAddTransportHost(Tasks.Task<TransportHost, bool> addTransportHostTask)
        {
            // Only a connected session accepts an extra transport. A false result tells the
            // listener to dispose of the host or create a new session.
            if (State != ConnectionState.Connected)
            {
                addTransportHostTask.Prop2 = false;
                return;
            }

            TransportHost transportHost = addTransportHostTask.Prop1;
            SessionTransport sessionTransport = new SessionTransport(TaskQueue, transportHost, true, _delayedEnqueueManager);

            _sessionTransportsList.Add(sessionTransport);

            HookEvents(sessionTransport);

            addTransportHostTask.Prop2 = true;

            // Start only after the events are hooked, so no state change from the new transport is
            // missed.
            sessionTransport.Start(_sessionId);

            UpdateCurrentState();
        }

        /// <summary>
        /// Generate a random number greater than 0
        /// </summary>
        /// <returns>The random number</returns>
        public static int GenerateRandomId()
        {
            using (RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider())
            {
                int res = 0;

                // Zero and negative values are rejected because -1 marks an unset id and checks
                // elsewhere treat only ids above 0 as valid. Negative draws are retried.
                while (res <= 0)
                {
                    byte[] randomBytes = new byte[4];

                    provider.GetBytes(randomBytes);

                    res = BitConverter.ToInt32(randomBytes, 0);
                }

                return res;
            }
        }
        #endregion

        #region Event Functions

        private void HookEvents(SessionTransport sessionTransport)
        {
            sessionTransport.Connected += HandleConnectedEvent;
            sessionTransport.Connecting += HandleConnectingEvent;
            sessionTransport.Negotiated += HandleNegotiatedEvent;
            sessionTransport.ConnectFailed += HandleConnectFailedEvent;
            sessionTransport.Disconnected += HandleDisconnectedEvent;
            sessionTransport.Received += HandleReceivedMessagesEvent;
            sessionTransport.HighWaterMark += HandleHighWaterMarkEvent;
            sessionTransport.LowWaterMark += HandleLowWaterMarkEvent;
        }

        private void UnhookEvents(SessionTransport sessionTransport)
        {
            sessionTransport.Connected -= HandleConnectedEvent;
            sessionTransport.Connecting -= HandleConnectingEvent;
            sessionTransport.Negotiated -= HandleNegotiatedEvent;
            sessionTransport.ConnectFailed -= HandleConnectFailedEvent;
            sessionTransport.Disconnected -= HandleDisconnectedEvent;
            sessionTransport.Received -= HandleReceivedMessagesEvent;
            sessionTransport.HighWaterMark -= HandleHighWaterMarkEvent;
            sessionTransport.LowWaterMark -= HandleLowWaterMarkEvent;
        }

        private void HandleReceivedMessagesEvent(Queue<IMessage> messages, uint receivedMessageId)
        {
            // Received messages that are not disconnected.
            if (State == ConnectionState.Connected && messages != null && messages.Count > 0)
            {
                // Dequeue duplicate messages if they exist.
                if (_activeSessionTransport.ProtocolVersion >= PacketAdapter.ProtocolVersion)
                {
                    // Expected id after these messages if none repeat. Ids wrap at uint.MaxValue,
                    // so the sum is unsigned and may overflow.
                    uint calculatedMessageId = _receivedMessageId + (uint)messages.Count;

                    // calculatedMessageId overflowed
                    if (calculatedMessageId < _receivedMessageId)
                    {
                        // On wrap the count is bumped by one, so 0 is skipped as a message id. For
                        // example 0xFFFFFFFE + 3 wraps to 1 and becomes 2.
                        calculatedMessageId++;
                    }

                    // Are those messages already proccessed?
                    if (calculatedMessageId == receivedMessageId)
                    {
                        // We already processed those messages.
                        _receivedMessageId = calculatedMessageId;
                    }
                    else
                    {
                        // How many messages should we dequeue?
                        uint difference = calculatedMessageId - receivedMessageId;

                        // Same skip of id 0 as above: when the subtraction crosses the wrap point,
                        // the count is one too high.
                        if (calculatedMessageId < receivedMessageId)
                        {
                            difference--;
                        }

                        // Below a quarter of the id range this counts as a resend overlap. At or
                        // above it the unsigned result is really negative, meaning a gap.
                        if (difference < 0x40000000)
                        {
                            // Drop only the duplicates at the head of the batch, and never more
                            // than the batch holds.
                            for (; difference > 0 && messages.Count > 0; difference--)
                            {
                                messages.Dequeue();
                            }

                            // If the whole batch was duplicates, _receivedMessageId stays as it
                            // was and an empty queue goes to OnReceived.
                            if (messages.Count > 0)
                            {
                                _receivedMessageId = receivedMessageId;
                            }
                        }
                        else
                        {
                            // We are missing (uint.MaxValue - difference) messages
                            Torleren.Platform.Logging.Logger.Write(string.Format("SessionHost.HandleReceivedMessagesEvent, Missing {0} messages.", uint.MaxValue - difference), Torleren.Platform.Logging.LogCategories.None, TraceEventType.Critical, "Transport");
                            // A gap cannot be recovered on this session. The server side stops its
                            // session for good, and the client resets so it can reconnect under a
                            // fresh id.
                            OnDisconnected(this);

                            if (IsServer)
                            {
                                Stop().Enqueue();
                            }
                            else
                            {
                                Reset().Enqueue();
                            }
                            return;
                        }
                    }
                }

                // Proccess received messages.
                OnReceived(messages);
            }
        }

        private void HandleConnectingEvent(SessionTransport sessionTransport)
        {
            // Each Connecting event flips this flag, so a peer that rejects the cipher suite is
            // retried with plain peer identify on the next attempt.
            if (sessionTransport.TryCipherSuiteMessage)
            {
                // TryCipherSuiteMessage will alternate between True and False.
                // Try with the Cipher suite.
                sessionTransport.TryCipherSuiteMessage = false;
                sessionTransport.BeginCipherSuite();
            }
            else
            {
                // Not trying with Cipher suite.  For backward compatibility.    
                // Start peer identify by sending the Peer Id.
                sessionTransport.TryCipherSuiteMessage = true;
                sessionTransport.BeginPeerIdentify(_sessionId, true);
            }
        }

        private void HandleNegotiatedEvent(SessionTransport sessionTransport)
        {
            // BeginSecure completed.
            // Continue with the handshake.
            // Proceed with the protocol handshake as normal. 
            sessionTransport.TryCipherSuiteMessage = true; // Reset it to true so that the cipher suite is tried the next time.
            // Here false means the cipher suite was already negotiated, so peer identify does not
            // try it again.
            sessionTransport.BeginPeerIdentify(_sessionId, false); // to handshake, at this stage, we already choose not to try with the cliper suite.
        }

        private void HandleConnectedEvent(SessionTransport sessionTransport)
        {
            // The session already has a peer and a different peer id arrives. Consumers see a
            // disconnect and then a connect, and message numbering restarts for the new peer.
            if (_peerSessionId > 0 && _peerSessionId != sessionTransport.PeerId)
            {
                // A different peer has connected to this session.
                OnDisconnected(this);

                // Use the new connected one is higher version
                MessageVersion = sessionTransport.MessageVersion;
                OnConnected(this, MessageVersion);

                // Update peer id with new login peer.         
                _activeSessionTransport = sessionTransport;

                // The new peer has no history, so it starts from the default id, not from the id
                // the old transport sent.
                _activeSessionTransport.Activate(_defaultMessageId, false);

                _peerSessionId = sessionTransport.PeerId;

                // This sets 0, while other resets use _defaultMessageId.
                _receivedMessageId = 0;
            }
            else
            {
                // Use the new connected one is higher version
                MessageVersion = sessionTransport.MessageVersion;

                _peerSessionId = sessionTransport.PeerId;

                UpdateCurrentState();
            }

            // End the identify step only after the state and the active transport are settled.
            sessionTransport.EndPeerIdentify();
        }

        private void HandleDisconnectedEvent(SessionTransport sessionTransport)
        {
            if (IsServer)
            {
                UnhookEvents(sessionTransport);

                _sessionTransportsList.Remove(sessionTransport);
            }

            if (_activeSessionTransport == sessionTransport)
            {
                // Keep the dropped transport so UpdateCurrentState can carry its sent id and
                // unsent messages over to the next active transport.
                _previousActiveSessionTransport = _activeSessionTransport;
                _activeSessionTransport = null;
            }

            UpdateCurrentState();
        }

        private void HandleConnectFailedEvent(SessionTransport sessionTransport)
        {
            _connectFailedCount++;
            // If all session transports have connected failed, then the session has connect failed.
            if (_connectFailedCount == _sessionTransportsList.Count)
            {
                OnConnectFailed(this);
            }
        }

        /// <summary>
        /// The session state is the highest-precedence state among its transports. Connected
        /// outranks Connecting, which outranks Disconnecting, and so on. With no transports the
        /// state is DisconnectedClean.
        /// </summary>
        private void UpdateCurrentState()
        {
        #region Update Current State

            // Update to most precedent state.
            SessionTransport targetTransport = null;
            ConnectionState updateState = ConnectionState.DisconnectedClean;
            int targetPrecedenceVal = _statePrecedenceTable[updateState];

            foreach (SessionTransport transport in _sessionTransportsList)
            {
                // Strictly greater keeps the first transport found at the top state. That
                // transport becomes active if none is active yet.
                if (_statePrecedenceTable[transport.State] > targetPrecedenceVal)
                {
                    targetPrecedenceVal = _statePrecedenceTable[transport.State];
                    targetTransport = transport;
                }
            }

            updateState = TranslatePrecedenceStateToConnectionState(targetPrecedenceVal);

            if (updateState == ConnectionState.Connected && _activeSessionTransport == null)
            {
                // An already active transport is kept even if another one is also Connected.
                _activeSessionTransport = targetTransport;
            }

            if (State != updateState)
            {
                if (updateState == ConnectionState.Connected)
                {
                    OnConnected(this, MessageVersion);

                    // A first connect starts numbering at the default id. A reconnect below
                    // overrides this with the previous transport's id.
                    _activeSessionTransport.Activate(_defaultMessageId, false);
                }
                else if (updateState == ConnectionState.DisconnectedWithProblems || updateState == ConnectionState.Connecting)
                {
                    // When the first transport is connected, the session will be notified and connected.
                    // It will exchange connect messages with the local session and when the session is connected, the transports
                    // become active and the remaining pending transports ull go from Connecting to DisconnectedWithProblems state.
                    // Because the session is connected by then, it should be notified that it disconnnected.

                    // When we have problems disconnecting from all the transports, let's get back to our identified state.
                    OnDisconnected(this);

                    // After a failed or dropped connection the client presents a new identity. The
                    // peer then sees a new session and does not resume the old one.
                    _sessionId = GenerateRandomId();
                    _peerSessionId = -1;

                    MessageVersion = _requestedMessageVersion;

                    _receivedMessageId = _defaultMessageId;
                }
                else if (updateState == ConnectionState.DisconnectedClean)
                {
                    // Disconnect while connecting.
                    MessageVersion = _requestedMessageVersion;

                    OnDisconnected(this);
                }
            }

         #endregion
           

            // Check if we need to re-transmit unsent messages.
            if (_activeSessionTransport != null)
            {
                // Did we just reconnect a transport to a session that was disconnected?
                if (_previousActiveSessionTransport != null)
                {
                    // A reconnect continues the sequence and the flow-control state of the
                    // transport that dropped, so the peer's duplicate check lines up.
                    _activeSessionTransport.Activate(_previousActiveSessionTransport.SentMessageId, _previousActiveSessionTransport.HighWaterMarkReached);

                    if (_previousActiveSessionTransport.UnsentMessages != null && _previousActiveSessionTransport.UnsentMessages.Count > 0)
                    {
                        // Messages queued on the dead transport are resent on the new one in their
                        // original order.
                        _activeSessionTransport.SendMessages(_previousActiveSessionTransport.UnsentMessages, false);
                    }

                    _previousActiveSessionTransport = null;
                }
            }
            else
            {
                // If there is no active transport, no reconnect can be pending. A stale previous
                // transport must not be replayed on a later connect.
                _previousActiveSessionTransport = null;
            }
        }

        private System.Collections.Generic.IEnumerator<ITask> StopSessionTransports(ForkJoinTask fjTask)
        {
            foreach (SessionTransport sessionTransport in _sessionTransportsList)
            {
                ITask sessionTransportDisconnetTask = sessionTransport.Stop();
                yield return sessionTransportDisconnetTask;
            }
        }

        private static ConnectionState TranslatePrecedenceStateToConnectionState(int precedenceState)
        {
            foreach (KeyValuePair<ConnectionState, int> stateValue in _statePrecedenceTable)
            {
                if (precedenceState == stateValue.Value)
                {
                    return stateValue.Key;
                }
            }

            // Reached only if a precedence value missing from the table is passed in. Values taken
            // from the table always match.
            throw new InvalidOperationException("The parameter passed is invalid.");
        }

        #endregion

        #region High/Low Watermark

        private void HandleHighWaterMarkEvent(SessionTransport sessionTransport)
        {
            if (sessionTransport != _activeSessionTransport)
            {
                // Flow-control events are expected only from the transport that sends. Any other
                // source is treated as a state error.
                throw new InvalidOperationException("Only the active transport should be sending messages and raise the high water mark.");
            }

            FireHighWaterMark();
        }

        private void HandleLowWaterMarkEvent(SessionTransport sessionTransport)
        {
            if (sessionTransport != _activeSessionTransport)
            {
                throw new InvalidOperationException("Only the active transport should be sending messages and raise the low water mark.");
            }

            FireLowWaterMark();
        }

        #endregion

        #endregion
    }
}
