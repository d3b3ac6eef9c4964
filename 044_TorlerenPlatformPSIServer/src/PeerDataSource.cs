namespace Torleren.Platform.PSI.Server
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Torleren.Platform.Logging;
    using Torleren.Platform.PSI.Messages.V1;
    using Torleren.Platform.Tasks;
    using Torleren.Platform.Transport;

    /// <summary>
    /// Represents the state of a peer data source server.
    /// </summary>
    public enum PeerDataSourceState
    {
        /// <summary>
        /// The peer server is online.
        /// </summary>
        Online,

        /// <summary>
        /// The peer server is offline.
        /// </summary>
        Offline,

        /// <summary>
        /// The peer server is in sync.
        /// </summary>
        InSync,
    }

    /// <summary>
    /// This is the type of function that the PeerDataSource will call when there is a state change.
    /// </summary>
    /// <param name="peerDataSource">An instance of the peer data source that fired the event.</param>
    /// <param name="oldState">State before the change.</param>
    /// <param name="newState">State after the change.</param>
    public delegate void PeerDataSourceStateChangedEventHandler(PeerDataSource peerDataSource, PeerDataSourceState oldState, PeerDataSourceState newState);

    /// <summary>
    /// One side of a redundant pair. It exchanges ids with the peer, replicates cache values both
    /// ways, tracks whether the peer's sync has finished, and signals shutdown.
    /// </summary>
    public class PeerDataSource
    {
        /// <summary>
        /// A remote id of zero means no id reply has arrived yet; IsConnected treats it as not
        /// connected.
        /// </summary>
        public const int InvalidId = 0;

        public delegate void ReceivedPeerReplyMessageHandler(IMessage message);

        /// <summary>
        /// The constructor for the PeerDataSource class.
        /// </summary>
        /// <param name="dataSource">
        /// The data source this is to pass updates from/to.
        /// </param>
        /// <param name="id">
        /// The id for this peer data source.
        /// </param>
        /// <param name="taskQueue">
        /// The task queue to send update messages on.
        /// </param>
        /// <param name="name">
        /// The name of this peer.
        /// </param>
        /// <param name="standbyWrite">
        /// If this is set to true then all write updates from this data source will be transmitted to this peer.
        /// </param>
        /// <param name="server">
        /// The name of the server for this peer.
        /// </param>
        /// <param name="session">
        /// The TCP socket to pass messages to the peer over.
        /// </param>
        public PeerDataSource(
            DataSource dataSource,
            int id,
            ITaskQueue taskQueue,
            string name,
            bool standbyWrite,
            string server,
            ISession session)
        {
            this._taskQueue = taskQueue;
            this._dataSource = dataSource;
            this._id = id;
            // Stays at InvalidId until HandlePeerIdReplyMessage, so messages sent before then
            // carry receiver zero.
            this._remoteDataSourceId = InvalidId;
            this._standbyWrite = standbyWrite;
            this._name = name;
            this._server = server;
            // Raises StateChanged, but nothing can have subscribed yet inside the constructor.
            this.State = PeerDataSourceState.Online;

            this._sessionProxy = new SessionProxy(session, this._taskQueue);
            this._sessionProxy.AuthenticationChanged += new SessionClientEventHandler(OnSessionAuthenticationChanged);
            // Connected uses the authentication handler too, so the id request goes out on
            // whichever event finds the session both connected and authenticated.
            this._sessionProxy.Connected += new SessionClientEventHandler(OnSessionAuthenticationChanged);
            this._sessionProxy.Disconnected += new SessionClientEventHandler(OnSessionDisconnected);
            this._sessionProxy.ConnectFailed += new SessionClientEventHandler(this.HandleConnectFailed);

            // Attach comes last so that no session event can fire before all handlers are wired
            // up.
            this._sessionProxy.Attach();
        }

        /// <summary>
        /// Events are fired when there is a state change to this object.
        /// </summary>
        public event PeerDataSourceStateChangedEventHandler StateChanged;

        /// <summary>
        /// Gets the name of the peer data source.
        /// </summary>
        public string Name
        {
            get
            {
                return this._name;
            }
        }

        /// <summary>
        /// Gets the id of the peer data source.
        /// </summary>
        public int Id
        {
            get
            {
                return this._id;
            }
        }

        /// <summary>
        /// Gets the id of the local data source.
        /// </summary>
        public int LocalDataSourceId
        {
            get
            {
                return this._dataSource.Id;
            }
        }

        /// <summary>
        /// Gets the id of the remote data source.
        /// </summary>
        public int RemoteDataSourceId
        {
            get
            {
                return this._remoteDataSourceId;
            }
        }

        /// <summary>
        /// Gets the setting indicating whether a standby write is used.
        /// </summary>
        public bool StandbyWrite
        {
            get
            {
                return this._standbyWrite;
            }
        }

        /// <summary>
        /// Gets the task used for asynchronous queueing.
        /// </summary>
        public ITaskQueue TaskQueue
        {
            get
            {
                return this._taskQueue;
            }
        }

        /// <summary>
        /// Gets the server name of the peer data source.
        /// </summary>
        public string Server
        {
            get
            {
                return this._server;
            }
        }

        /// <summary>
        /// Gets a Boolean indicating whether the data source is connected.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Requires both a live session and a received remote id; a connected session still
                // waiting for its id reply counts as not connected.
                return (this._remoteDataSourceId != InvalidId) && (this._sessionProxy.State == ConnectionState.Connected);
            }
        }

        /// <summary>
        /// Gets a Boolean indicating whether the data source is synchronised.
        /// </summary>
        public bool IsSynchronised
        {
            get
            {
                return this._syncronisationFromPeerFinished;
            }
        }

        /// <summary>
        /// Gets the current state of the data source.
        /// </summary>
        public PeerDataSourceState State
        {
            get
            {
                return this._state;
            }

            private set
            {
                PeerDataSourceState old = this._state;
                this._state = value;
                // Fires on every assignment, even when the value is unchanged, and runs
                // synchronously on the setter's thread.
                if (this.StateChanged != null)
                    this.StateChanged(this, old, this._state);
            }
        }

        /// <summary>
        /// Gets the task representing data source shutdown signalling.
        /// </summary>
        public Task SignalTask
        {
            get { return _signalTask; }
        }

        #region Public Methods
        /// <summary>
        /// Send a cache replication message with the updated tag elements to this peer machine.
        /// </summary>
        /// <param name="tagName">The name of the tag.</param>
        /// <param name="tagElementsUpdates">The updated values of the tag elements.</param>
        public void SendValueUpdateToPeer(string tagName, List<KeyValuePair<string, TagValue>> tagElementsUpdates)
        {
            // Receiver is the remote id; it is InvalidId if this is called before the id exchange
            // completes.
            CacheReplicationPeerMessage cacheReplicationMessage = new CacheReplicationPeerMessage(this._remoteDataSourceId, this.LocalDataSourceId, tagName, tagElementsUpdates);
            this._sessionProxy.Send(cacheReplicationMessage);

            // The string is built only when logging is enabled, to avoid the concatenation cost on
            // this frequent path.
            if (Logger.ShouldLog(0, TraceEventType.Information, PSIServerLoggingCategories.DataSource))
            {
                Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, PSIServerLoggingCategories.DataSource, "CacheReplicationPeerMessage sent sender " + cacheReplicationMessage.Sender + " receiver " + this.Server + "." + cacheReplicationMessage.Receiver);
            }
        }

        /// <summary>
        /// Send a standby write peer message to the data source peers.
        /// </summary>
        /// <param name="message">The message to send.</param>
        public void SendStandbyWritePeerMessage(StandbyWritePeerMessage message)
        {
            this._sessionProxy.Send(message);

            if (Logger.ShouldLog(0, TraceEventType.Information, PSIServerLoggingCategories.DataSource))
            {
                Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, PSIServerLoggingCategories.DataSource, "SendStandbyWritePeerMessage sent sender " + message.Sender + " receiver " + this.Server + "." + message.Receiver);
            }
        }

        /// <summary>
        /// Used to remove all the delegates for this peer.
        /// </summary>
        public void Clear()
        {
            // Detach comes first so no session event reaches these handlers while they are being
            // removed.
            this._sessionProxy.Detach();
            // Removing a new delegate over the same instance method matches the one added in the
            // constructor.
            this._sessionProxy.AuthenticationChanged -= new SessionClientEventHandler(OnSessionAuthenticationChanged);
            this._sessionProxy.Connected -= new SessionClientEventHandler(OnSessionAuthenticationChanged);
            this._sessionProxy.Disconnected -= new SessionClientEventHandler(OnSessionDisconnected);
            this._sessionProxy.ConnectFailed -= new SessionClientEventHandler(this.HandleConnectFailed);
        }

        /// <summary>
        /// Every peer reply message that is sent from the peer comes here.  This finds the correct message handler function and calls it.
        /// </summary>
        public bool ReceivePeerReplyMessage(IMessage message)
        {
            // The handler table is built lazily on the first reply and bound to this instance
            // through the shared static dispatcher.
            if (this._receivedMessageHandlers == null)
            {
                this._receivedMessageHandlers = new Dictionary<Type, ReceivedPeerReplyMessageHandler>();
                this.RegisterMessageDispatcher(this, _dispatcher);
            }

            Type t = message.GetType();
            ReceivedPeerReplyMessageHandler messageHandler = null;
            // An unknown message type returns false and is not handled here.
            if (this._receivedMessageHandlers.TryGetValue(t, out messageHandler))
            {
                messageHandler(message);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends the local data source's shutdown signal to the peer.
        /// </summary>
        public Task SignalShutdownToPeer()
        {
            // Creates a task that runs the private overload on the task queue. It replaces any
            // earlier signal task, and the acknowledge handler completes whichever task is
            // current.
            _signalTask = new Task(this._taskQueue, SignalShutdownToPeer);
            return SignalTask;
        }
        #endregion

        protected void OnSessionAuthenticationChanged(SessionProxy sessionProxy)
        {
            // The id request goes only once the session is both connected and authenticated; any
            // other combination is ignored.
            if (sessionProxy.State == ConnectionState.Connected && sessionProxy.AuthenticationLevel == SessionAuthenticationLevel.Authenticated)
            {
                PeerIdRequestMessage requestMessage = new PeerIdRequestMessage(this._name, this.LocalDataSourceId);
                this._sessionProxy.Send(requestMessage);

                if (Logger.ShouldLog(0, TraceEventType.Information, PSIServerLoggingCategories.DataSource))
                {
                    Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, PSIServerLoggingCategories.DataSource, "PeerIdRequestMessage sent sender " + requestMessage.Name);
                }
            }
        }

        protected void OnSessionDisconnected(SessionProxy sessionProxy)
        {
            // Clearing the id makes IsConnected false and forces a fresh id exchange and full
            // resync after reconnecting.
            this._remoteDataSourceId = InvalidId;
            this._syncronisationFromPeerFinished = false;
            // No acknowledgement can arrive over a lost session, so a pending shutdown signal ends
            // here.
            if (_signalTask != null && _signalTask.CompleteManually)
            {
                _signalTask.Complete();
                _signalTask = null;
            }

            this.State = PeerDataSourceState.Offline;
        }

        /// <summary>
        /// Shared by all instances; it holds the MessageHandler-tagged methods of this class, keyed
        /// by message type.
        /// </summary>
        private static readonly MessageDispatcher<PeerDataSource> _dispatcher = new MessageDispatcher<PeerDataSource>();

        /// <summary>
        /// The local id that this peer data source is assigned.
        /// </summary>
        private int _id;

        /// <summary>
        /// The remote id that the server peer data source is assigned.
        /// </summary>
        private int _remoteDataSourceId;

        /// <summary>
        /// The name of the remote data source.
        /// </summary>
        private string _name;

        /// <summary>
        /// If this is set to true then all write updates from this data source will be transmitted to this peer.
        /// </summary>
        private bool _standbyWrite;

        /// <summary>
        /// The server of the remote data source.
        /// </summary>
        private string _server;
       
        /// <summary>
        /// Used to pass updates to this data source to the dispatcher.
        /// </summary>
        private ITaskQueue _taskQueue;

        /// <summary>
        /// This sends the messages to the peer applications..
        /// </summary>
        private SessionProxy _sessionProxy;

        /// <summary>
        /// This is set to false when this object is created.  Once the sync has finished from the peer this is set to true.
        /// </summary>
        private bool _syncronisationFromPeerFinished;

        /// <summary>
        /// This is a container holding all the reply message handlers that need to be fired when messages are received from the peer.
        /// </summary>
        private Dictionary<Type, ReceivedPeerReplyMessageHandler> _receivedMessageHandlers;

        /// <summary>
        /// This is the data source object. Used to pass updates to it to the dispatcher.
        /// </summary>
        private DataSource _dataSource;

        /// <summary>
        /// This is the current state of this peer object.
        /// </summary>
        private PeerDataSourceState _state;

        /// <summary>
        /// The task used to signal the peer data source's shutdown.
        /// </summary>
        private Task _signalTask;

        private void HandleConnectFailed(SessionProxy sender)
        {
            // No ids or sync flag are reset here, because a failed connect has not established
            // them.
            this.State = PeerDataSourceState.Offline;
        }

        [MessageHandler(typeof(PeerIdReplyMessage))]
        private void HandlePeerIdReplyMessage(IMessage message)
        {
            PeerIdReplyMessage peerIdReplyMessage = (PeerIdReplyMessage)message;
            if (Logger.ShouldLog(0, TraceEventType.Information, PSIServerLoggingCategories.DataSource))
            {
                Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, PSIServerLoggingCategories.DataSource, "Handling the reply with remote data source ID: Remote Data Source name " + this._name + ", Remote Data Source ID " + peerIdReplyMessage.Receiver);
            }

            // The peer's own id is the message Sender; Receiver in the log above is this side's
            // id.
            this._remoteDataSourceId = peerIdReplyMessage.Sender;
            
            // Request full cache synchronisation
            RequestCacheReplicationPeerMessage requestCacheReplicationMessage = new RequestCacheReplicationPeerMessage(this._remoteDataSourceId, this.LocalDataSourceId);
            // First this side asks the peer for its full cache, then it pushes its own cache to
            // the peer, so both directions sync.
            this._sessionProxy.Send(requestCacheReplicationMessage);

            this._dataSource.ReplicateAllToPeer(this);
        }

        [MessageHandler(typeof(CacheReplicationPeerMessage))]
        private void HandleCacheReplicationPeerMessage(IMessage message)
        {
            CacheReplicationPeerMessage cacheReplicationPeerMessage = (CacheReplicationPeerMessage)message;
            if (Logger.ShouldLog(0, TraceEventType.Information, PSIServerLoggingCategories.DataSource))
            {
                Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, PSIServerLoggingCategories.DataSource, "CacheReplicationPeerMessage received sender " + cacheReplicationPeerMessage.Sender + " receiver " + cacheReplicationPeerMessage.Receiver);
            }

            this._dataSource.UpdateReceivedFromPeer(cacheReplicationPeerMessage.Name, cacheReplicationPeerMessage.Data);
        }

        [MessageHandler(typeof(CacheReplicationCompletionPeerMessage))]
        private void HandleCacheReplicationCompletionPeerMessage(IMessage message)
        {
            CacheReplicationCompletionPeerMessage receiveCacheSyncSignalPeerMessage = (CacheReplicationCompletionPeerMessage)message;
            if (Logger.ShouldLog(0, TraceEventType.Information, PSIServerLoggingCategories.DataSource))
            {
                Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, PSIServerLoggingCategories.DataSource, "CacheReplicationCompletionPeerMessage received sender " + receiveCacheSyncSignalPeerMessage.Sender + " receiver " + receiveCacheSyncSignalPeerMessage.Receiver); 
            }

            // Set only when the peer reports that its full replication has finished; a disconnect
            // clears it.
            this._syncronisationFromPeerFinished = true;
            this.State = PeerDataSourceState.InSync;
        }

        [MessageHandler(typeof(DataSourceShutdownAcknowledgeMessage))]
        private void HandleDataSourceShutdownAcknowledgeMessage(IMessage message)
        {
            DataSourceShutdownAcknowledgeMessage datasourceShutdownAckMessage = (DataSourceShutdownAcknowledgeMessage)message;
            if (Logger.ShouldLog(0, TraceEventType.Information, PSIServerLoggingCategories.DataSource))
            {
                Logger.Write("DataSource Cache", "DatasourceShutdown", 0, TraceEventType.Information, PSIServerLoggingCategories.DataSource, "Handling data source shutdown acknowledge message: DataSourceShutdownAcknowledgeMessage sender " + datasourceShutdownAckMessage.Sender + " receiver " + datasourceShutdownAckMessage.Receiver);
            }

            // Throws if no shutdown signal is pending, because _signalTask is null then.
            _signalTask.Complete();
            _signalTask = null;
        }

        private void RegisterMessageDispatcher<T>(T obj, MessageDispatcher<T> dispatcher)
        {
            foreach (KeyValuePair<Type, System.Reflection.MethodInfo> kvp in dispatcher.DispatchTable)
            {
                // Every dispatch method must match the handler signature (a void method taking one
                // IMessage), or CreateDelegate throws.
                ReceivedPeerReplyMessageHandler dispatch = (ReceivedPeerReplyMessageHandler)Delegate.CreateDelegate(typeof(ReceivedPeerReplyMessageHandler), obj, kvp.Value);
                // Add throws if a type is registered twice, so registration must run only once per
                // instance.
                this._receivedMessageHandlers.Add(kvp.Key, dispatch);
            }
        }

        private void UnRegisterMessageDispatcher<T>(MessageDispatcher<T> dispatcher)
        {
            if (dispatcher.DispatchTable.Count > 0)
            {
                foreach (Type tableKey in dispatcher.DispatchTable.Keys)
                {
                    this._receivedMessageHandlers.Remove(tableKey);
                }
            }
        }

        private void SignalShutdownToPeer(Task signalTask)
        {
            // Peers older than this message version get no shutdown message, and the task
            // completes normally without waiting.
            if (IsConnected && _sessionProxy.MessageVersion >= ProductVersion.VERSION_V720_REV_5)
            {
                DataSourceShutdownMessage datasourceShutdownMessage = new DataSourceShutdownMessage(this.RemoteDataSourceId, this.LocalDataSourceId);
                if (Logger.ShouldLog(0, TraceEventType.Information, PSIServerLoggingCategories.DataSource))
                {
                    Logger.Write("DataSource Cache", "DatasourceShutdown", 0, TraceEventType.Information, PSIServerLoggingCategories.DataSource, "Sending data source shutdown message: DataSourceShutdownMessage sender " + datasourceShutdownMessage.Sender + " receiver " + datasourceShutdownMessage.Receiver);
                }

                _sessionProxy.Send(datasourceShutdownMessage);
                // Completion is left pending until the peer's acknowledgement arrives in
                // HandleDataSourceShutdownAcknowledgeMessage.
                signalTask.CompleteManually = true;
            }
        }
    }
}
