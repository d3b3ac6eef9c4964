/*
 * Presents several sub-sessions as one redundant session, forwarding sends and received messages
 * through whichever sub-session is currently active. Sessions are registered with a priority
 * before Start, which subscribes the host to each sub-session's events and then starts every
 * sub-session. Connect and disconnect events update a per-session SessionInfo record. They also
 * choose the active session: the first to connect, then on loss the connected session with the
 * lowest priority number. All state changes run as tasks on the one shared task queue, which every
 * sub-session must also use, so the handlers and the queued operations never run concurrently with
 * each other.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Torleren.Platform.Tasks;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks.Diagnostics;

namespace Torleren.Platform.Transport
{
    public class RedundantSessionHost : IRedundantSession, ISession, IDiagnosticProvider<SessionDiagnosticRecord>
    {

        public RedundantSessionHost(string name, ITaskQueue taskQueue)
        {
            this._sessionsToSessionInfo = new Dictionary<ISession, SessionInfo>();
            this._sessions = new List<ISession>();
            this._activeSession = null;

            this._taskQueue = taskQueue;

            this._started = false;
            this._name = name;
        }

        /// <summary>
        /// All sessions must be added to the redundant session in the same context before the host is started.
        /// </summary>
        /// <param name="priority">Session priority, where 0 is the highest priority.</param>
        public void AddSession(Session session, int priority)
        {
            // The work is queued rather than done inline so the checks in the private AddSession
            // run on the shared queue and are ordered against Start; adding after Start has run
            // fails there rather than here.
            new Task<Session, int>(session, priority, _taskQueue, AddSession)
                .Enqueue();
        }


        public string Name
        {
            get
            {
                return _name;
            }
        }

        public bool IsServer
        {
            get
            {
                return false;
            }
        }

        public SessionAuthenticationLevel AuthenticationLevel
        {
            get
            {
                return _authenticationLevel;
            }
            set
            {
                // The getter returns the old level until this queued task runs;
                // AuthenticationChanged is raised only when the value actually differs.
                new Task(_taskQueue, t =>
                    {
                        if (_authenticationLevel != value)
                        {
                            _authenticationLevel = value;

                            if (AuthenticationChanged != null)
                                AuthenticationChanged(this, value);
                        }
                    }).Enqueue();
            }
        }

        public ITaskQueue TaskQueue
        {
            get
            {
                return _taskQueue;
            }
        }

        public string SecurityDescription
        {
            get
            {
                return _activeSession?.SecurityDescription;
            }
        }

        public long NextMessageId()
        {
            // Interlocked makes this callable from any thread without the queue; the first id
            // returned is 1.
            return Interlocked.Increment(ref _nextMessageId);
        }

        public event ConnectedEventHandler Connected;
        public event SessionEventHandler ConnectFailed;
        public event SessionEventHandler Disconnected;
        public event ReceivedEventHandler Received;
        public event AuthenticationChangedEventHandler AuthenticationChanged;
        public event SessionEventHandler HighWaterMark;
        public event SessionEventHandler LowWaterMark;

        public ITask Start()
        {
            // Start first subscribes to the sub-session events and only then yields each
            // sub-session's Start, so no early Connected or ConnectFailed event is missed.
            return new ForkJoinTask(_taskQueue, StartTasks);
        }

        public ITask<ConnectionState> StartAndWaitForFirstConnectAttempt()
        {
            throw new NotSupportedException("StartAndWaitForFirstConnectAttempt is not supported by RedundantSessionHost.");
        }

        public ITask Stop()
        {
            return new IterativeTask(_taskQueue, StopTasks);
        }

        public ITask Reset()
        {
            // Runs the private Reset, which resets only the active sub-session.
            return new Task(_taskQueue, Reset);
        }

        public Task<SessionAttachData> GetSessionProperties()
        {
            return new Task<SessionAttachData>(_taskQueue, GetSessionProperties);
        }

        public void Send(IMessage msg, bool delayedSendAllowed)
        {
            new Task<IMessage, bool>(msg, delayedSendAllowed, _taskQueue, Send)
                .Enqueue();
        }

        /// <summary>
        /// Sends the given message to the given user.
        /// </summary>
        public void Send(IMessage msg, bool delayedSendAllowed, IUser user)
        {
            new Task<SendUserMessageProperties>(new SendUserMessageProperties(msg, delayedSendAllowed, user), _taskQueue, Send)
                .Enqueue();
        }

        /// <summary>
        /// RemoveUserReference is called after the Receive event is finished dispatching.
        /// If all references to a particular IUser object are removed, then it means that a user can be disconnected from the session.
        /// </summary>
        public void RemoveUserReference(IUser user)
        {
            new Task<IUser>(user, _taskQueue, RemoveUserReference)
                .Enqueue();
        }

        public string ActiveSessionName
        {
            get
            {
                return _activeSession?.Name;
            }
        }

        public string Key
        {
            get
            {
                // A fresh Guid per host, so two hosts with the same name still have distinct keys.
                return _key.ToString();
            }
        }

        public void AddTransport(ITransport transport, bool autoReconnect = true)
        {
            throw new InvalidOperationException("Transports cannot be added directly to RedundantSessionHost.");
        }

        public event SessionEventHandler SubSessionConnected;
        public event SessionEventHandler SubSessionDisconnected;

        public event SessionEventHandler ActiveSessionConnected;
        public event SessionEventHandler ActiveSessionDisconnected;

        private void HandleReceivedEvent(ISession sender, Queue<KeyValuePair<IMessage, IUser>> messages)
        {
            if (Received != null)
            {
                // Messages from standby sub-sessions are discarded; only traffic from the active
                // one reaches subscribers.
                if (sender == _activeSession)
                {
                    Received(this, messages);
                }
            }
        }

        private void HandleConnectedEvent(ISession sender, MessageVersion version)
        {
            // The indexer throws for a sender never added, but only added sessions are subscribed
            // in StartThis.
            SessionInfo sessionInfo = _sessionsToSessionInfo[sender];
            sessionInfo.SessionState = ConnectionState.Connected;
            sessionInfo.Version = version;

            // The first sub-session to connect becomes active regardless of priority; priority
            // only matters once one is already active.
            if (_activeSession == null)
            {
                _activeSession = sender;
                _activeSessionInfo = sessionInfo;

                if (Connected != null)
                    Connected(this, version);

                if (ActiveSessionConnected != null)
                    ActiveSessionConnected(_activeSession);
            }
            else
            {
                // A lower number means higher priority, e.g. primary 0 reconnecting while backup 1
                // is active. Resetting the active session is what moves traffic off it; if that
                // reset raises Disconnected, the failover below can choose the newly connected
                // primary.
                if (sessionInfo.Priority < _activeSessionInfo.Priority)
                {
                    //reconnect to higher priority server
                    _activeSession.Reset()
                        .Enqueue();
                }
            }

            if (SubSessionConnected != null)
                SubSessionConnected(sender);
        }

        private void HandleHighWaterMarkEvent(ISession sender)
        {
            // Sends go only to the active session, so flow-control events from any other session
            // are treated as an error.
            if (sender != _activeSession)
                throw new InvalidOperationException("Only the active session should be sending messages and raise the high water mark.");

            if (HighWaterMark != null)
                HighWaterMark(this);
        }

        private void HandleLowWaterMarkEvent(ISession sender)
        {
            if (sender != _activeSession)
                throw new InvalidOperationException("Only the active session should be sending messages and raise the low water mark.");

            if (LowWaterMark != null)
                LowWaterMark(this);
        }

        private void HandleDisconnectedEvent(ISession sender)
        {
            // The state is recorded before any event is raised so subscribers and the failover
            // scan see this session as Disconnected.
            _sessionsToSessionInfo[sender].SessionState = ConnectionState.Disconnected;

            if (SubSessionDisconnected != null)
                SubSessionDisconnected(sender);

            if (sender == _activeSession) //handle loss of active session connection
            {
                // The position in _sessions is the starting point for the circular scan below.
                int activeIndex = _sessions.IndexOf((Session)_activeSession);
                if (activeIndex < 0)
                    throw new ApplicationException("Active session must be a member of the _sessions list.");

                if (ActiveSessionDisconnected != null)
                    ActiveSessionDisconnected(_activeSession);

                _activeSession = null;
                _activeSessionInfo = null;

                // The host as a whole reports Disconnected only when the active link drops; a
                // standby going down only raises SubSessionDisconnected.
                if (Disconnected != null)
                    Disconnected(this); //disconnected this only when active sub connection is lost

                ISession candidateSession = null;
                SessionInfo candidateSessionInfo = null;

                //go through the other sessions in circular order
                int index = (activeIndex + 1) % _sessions.Count;
                while (index != activeIndex)
                {
                    ISession session = _sessions[index];
                    SessionInfo sessionInfo = _sessionsToSessionInfo[session];

                    if (sessionInfo.SessionState == ConnectionState.Connected) //find connected sessions
                    {
                        // Strict less-than means that on equal priority the first connected
                        // session after the lost one in circular order wins.
                        if (candidateSessionInfo == null || sessionInfo.Priority < candidateSessionInfo.Priority) //find highest priority session
                        {
                            candidateSession = session;
                            candidateSessionInfo = sessionInfo;
                        }
                    }

                    //go to next
                    index = (index + 1) % _sessions.Count;
                }

                // If no other session is connected the host stays without an active session, and
                // HandleConnectedEvent later picks whichever connects first.
                if (candidateSession != null)
                {
                    _activeSession = candidateSession;
                    _activeSessionInfo = candidateSessionInfo;

                    if (Connected != null)
                        Connected(this, candidateSessionInfo.Version);

                    if (ActiveSessionConnected != null)
                        ActiveSessionConnected(_activeSession);
                }
            }
        }

        private void HandleConnectFailedEvent(ISession sender)
        {
            _sessionsToSessionInfo[sender].SessionState = ConnectionState.Disconnected;
            if (ConnectFailed != null)
            {
                // ConnectFailed is raised for the host only when no sub-session is left in any
                // other state, e.g. with A failed and B still Idle or Connected nothing is raised.
                if (_sessionsToSessionInfo.Values.All(s => s.SessionState == ConnectionState.Disconnected))
                    ConnectFailed(this);
            }
        }

        private void AddSession(Task<Session, int> addSessionTask)
        {
            Session session = addSessionTask.Prop1;
            int priority = addSessionTask.Prop2;

            // Sharing one queue is what lets the handlers and queued tasks use the dictionaries
            // and active-session fields without locks.
            if (session.TaskQueue != _taskQueue)
                throw new InvalidOperationException("All sessions must be in the same context for a redundant session.");

            if (_started)
                throw new InvalidOperationException("Sessions must be added before session is started.");

            foreach (Session s in _sessions)
            {
                if (s == session)
                {
                    throw new InvalidOperationException("Session '" + s.Name + "' has already been added.");
                }
            }

            // New sessions start Idle, which keeps ConnectFailed from firing until each has
            // actually failed or disconnected.
            SessionInfo sessionInfo = new SessionInfo();
            sessionInfo.SessionState = ConnectionState.Idle;
            sessionInfo.Priority = priority;
            _sessionsToSessionInfo.Add(session, sessionInfo);

            // List order is the order used for the failover scan and for starting and stopping
            // sub-sessions.
            _sessions.Add(session);
        }

        private void Send(Task<IMessage, bool> sendTask)
        {
            IMessage msg = sendTask.Prop1;
            bool delayedSendAllowed = sendTask.Prop2;

            if (_activeSession != null)
            {
                _activeSession.Send(msg, delayedSendAllowed);
            }
            else
            {
                // Nothing is buffered; with no active session the message is lost and only this
                // warning records it.
                Logger.Write("Message dropped due to no active session", 0, TraceEventType.Warning, "Transport");
            }
        }

        private void Send(Task<SendUserMessageProperties> sendMsgTask)
        {
            if (_activeSession != null)
            {
                _activeSession.Send(sendMsgTask.Prop1.Message, sendMsgTask.Prop1.AllowDelayedSend, sendMsgTask.Prop1.User);
            }
            else
            {
                Logger.Write("Message dropped due to no active session", 0, TraceEventType.Warning, "Transport");
            }
        }

        private void RemoveUserReference(Task<IUser> removeUserTask)
        {
            if (_activeSession != null)
            {
                // With no active session the reference release is silently skipped.
                _activeSession.RemoveUserReference(removeUserTask.Prop1);
            }
        }

        private void Reset(Task restartTask)
        {
            if (_activeSession != null)
            {
                // Keeps the outer task open until the sub-session's reset finishes; the Completed
                // callback then completes it on the shared queue. With no active session the task
                // completes straight away.
                restartTask.CompleteManually = true;

                ITask resetTask = _activeSession.Reset();
                resetTask.Completed
                    .Register(_taskQueue, t => restartTask.Complete());
                resetTask.Enqueue();
            }
        }

        protected virtual void GetSessionProperties(Task<SessionAttachData> getStateTask)
        {
            // With no active session the state reports Idle; a version is filled in only for a
            // Connected state and otherwise stays at its default value.
            ConnectionState state = _activeSession == null ? ConnectionState.Idle : _activeSessionInfo.SessionState;
            MessageVersion version = new MessageVersion();
            if (state == ConnectionState.Connected)
                version = _activeSessionInfo.Version;

            getStateTask.Prop1 = new SessionAttachData(state, version, _authenticationLevel, null);
        }

        private IEnumerator<ITask> StopTasks(IterativeTask itTask)
        {
            // Unsubscribing first means the Disconnected events raised by stopping each
            // sub-session no longer drive failover or raise events on the host.
            yield return StopThis();

            // Stop any sub sessions.
            foreach (Session s in _sessions)
            {
                yield return s.Stop();
            }

            // Host-level Disconnected is raised here because the handlers were detached before the
            // sub-sessions stopped.
            yield return new Task(_taskQueue, t =>
                {
                    if (Disconnected != null)
                        Disconnected(this);
                });
        }

        private ITask StopThis()
        {
            return new Task(_taskQueue, t =>
                {
                    // Guarded by _started so stopping twice does not try to unsubscribe again;
                    // resetting states to Idle keeps the ConnectFailed check from seeing stale
                    // Disconnected values after a later start.
                    if (_started)
                    {
                        foreach (Session s in _sessions)
                        {
                            s.Received -= HandleReceivedEvent;
                            s.Connected -= HandleConnectedEvent;
                            s.Disconnected -= HandleDisconnectedEvent;
                            s.HighWaterMark -= HandleHighWaterMarkEvent;
                            s.LowWaterMark -= HandleLowWaterMarkEvent;
                            s.ConnectFailed -= HandleConnectFailedEvent;
                            _sessionsToSessionInfo[s].SessionState = ConnectionState.Idle;
                        }

                        _started = false;
                    }

                    _activeSession = null;
                });
        }

        private IEnumerator<ITask> StartTasks(ForkJoinTask fjTask)
        {
            yield return StartThis();

            // Start any sub sessions.
            foreach (Session s in _sessions)
            {
                yield return s.Start();
            }
        }

        private ITask StartThis()
        {
            return new Task(_taskQueue, t =>
                {
                    // The _started guard keeps a second Start from subscribing each handler twice.
                    if (!_started)
                    {
                        _started = true;

                        foreach (Session s in _sessions)
                        {
                            s.Received += HandleReceivedEvent;
                            s.Connected += HandleConnectedEvent;
                            s.Disconnected += HandleDisconnectedEvent;
                            s.HighWaterMark += HandleHighWaterMarkEvent;
                            s.LowWaterMark += HandleLowWaterMarkEvent;
                            s.ConnectFailed += HandleConnectFailedEvent;
                        }
                    }
                });
        }


        #region IDiagnosticProvider<SessionDiagnosticRecord> Members

        public ITask<SessionDiagnosticRecord> GetDiagnosticRecord()
        {
            // With no active session, the record names this host and, as GetSessionProperties
            // does, reports Idle.
            return _activeSession?.GetDiagnosticRecord() ?? new Task<SessionDiagnosticRecord>(_taskQueue,
                t => { t.Prop1 = new SessionDiagnosticRecord { Name = _name, State = ConnectionState.Idle }; });
        }
        #endregion
        
        /// <summary>
        /// Per-session bookkeeping keyed by sub-session, updated by the event handlers and read
        /// when choosing the active session.
        /// </summary>
        private class SessionInfo
        {
            public ConnectionState SessionState;
            public MessageVersion Version;

            public int Priority; //priority 0 is highest
        }

        /// <summary>
        /// Every sub-session in _sessions has an entry here; the two are filled together in
        /// AddSession.
        /// </summary>
        private Dictionary<ISession, SessionInfo> _sessionsToSessionInfo;

        private List<ISession> _sessions;
        /// <summary>
        /// Set and cleared together with _activeSession by the connect and disconnect handlers, so
        /// its Priority and Version describe the active link.
        /// </summary>
        private SessionInfo _activeSessionInfo;
        private ISession _activeSession;

        private readonly Guid _key = Guid.NewGuid();
        private ITaskQueue _taskQueue;

        private readonly string _name;
        private bool _started;
        
        private SessionAuthenticationLevel _authenticationLevel;

        private long _nextMessageId;
    }
}
