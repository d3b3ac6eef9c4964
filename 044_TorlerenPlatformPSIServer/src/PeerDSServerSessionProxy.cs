namespace Torleren.Platform.PSI.Server
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using Torleren.Platform.Logging;
    using Torleren.Platform.PSI.Messages.V1;
    using Torleren.Platform.Tasks;
    using Torleren.Platform.Transport;

    /// <summary>
    /// This object is used by the peer DS to setup a central point to message peer data sources.  This object is keyed by
    /// server name so that when a connection is made to this peer, it is linked up to the established data source peer.
    /// </summary>
    public class PeerDSServerSessionProxy : SessionProxy
    {
        /// <summary>
        /// Initialises a new instance of the PeerDSServerSessionProxy class.
        /// </summary>
        /// <param name="session">
        /// The session.
        /// </param>
        /// <param name="taskQueue">
        /// The task queue.
        /// </param>
        /// <param name="peerServerName">
        /// The peer server name.
        /// </param>
        public PeerDSServerSessionProxy(ISession session, ITaskQueue taskQueue, string peerServerName)
            : base(session, taskQueue)
        {
            this._peerServerName = peerServerName;
        }

        /// <summary>
        /// Gets the peer server name.
        /// </summary>
        public string PeerServerName
        {
            get
            {
                return this._peerServerName;
            }
        }

        /// <summary>
        /// Attach the session and Register message handlers.
        /// </summary>
        public override void Attach()
        {
            // The filter is registered before attaching so that no peer message arriving on attach
            // is missed.
            base.RegisterMessageFilter(PeerReplyMessageFilter);
            base.Attach();
        }

        /// <summary>
        /// Detach the session and Un-register message handlers.
        /// </summary>
        public override void Detach()
        {
            // The filter is removed before detaching, the reverse of Attach.
            base.UnRegisterMessageFilter(PeerReplyMessageFilter);
            base.Detach();
        }

        /// <summary>
        /// Add the peer data source to the core session along with the ability to send and receive calls on the data source.
        /// </summary>
        public void AddPeerDataSource(IDataSource dataSource, bool standbyWrite)
        {
            // The id returned is the one the data source assigned to the new peer entry, and it is
            // passed back when replies are routed.
            int remoteDataSourceId = dataSource.AddPeerDataSource(this._peerServerName, standbyWrite, base.Session);
            // Keyed by the local data source id; adding the same data source twice throws.
            this._DatasourceIdMap.Add(dataSource.Id, new KeyValuePair<IDataSource, int>(dataSource, remoteDataSourceId));
        }

        /// <summary>
        /// Returning true consumes the message. Every peer message is consumed, including rejected
        /// or unroutable ones, while other message types pass on to other filters.
        /// </summary>
        private bool PeerReplyMessageFilter(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            BaseDataSourcePeerMessage dataSourcePeerMessage = message as BaseDataSourcePeerMessage;
            if (dataSourcePeerMessage != null)
            {
                if (Logger.ShouldLog(0, TraceEventType.Information, PSIServerLoggingCategories.PSIServer))
                {
                    Logger.Write("DSServer message filter received a peer message " + message.GetType(), 0, TraceEventType.Information, PSIServerLoggingCategories.PSIServer);
                }

                KeyValuePair<IDataSource, int> kvp;
                // Receiver names the local data source that the message is addressed to.
                if (this._DatasourceIdMap.TryGetValue(dataSourcePeerMessage.Receiver, out kvp))
                {
                    if (sender.AuthenticationLevel != SessionAuthenticationLevel.Authenticated)
                    {
                        if (Logger.ShouldLog(0, TraceEventType.Error, PSIServerLoggingCategories.PSIServer))
                        {
                            Logger.Write("Unauthorised " + message.GetType() + " received", 0, TraceEventType.Error, PSIServerLoggingCategories.PSIServer);
                        }

                        // A message from an unauthenticated session is dropped but still consumed,
                        // so no other filter processes it.
                        return true;
                    }

                    // Handling is queued as a task instead of run inline on the transport
                    // callback.
                    kvp.Key.ReceivePeerReplyMessage(kvp.Value, message).Enqueue();
                }
                else
                {
                    if (Logger.ShouldLog(0, TraceEventType.Error, PSIServerLoggingCategories.PSIServer))
                    {
                        string msg = string.Format("The receiver of a peer message is incorrect. DataSource '{0}' does not exist.", dataSourcePeerMessage.Receiver);
                        Logger.Write(msg, 0, TraceEventType.Error, PSIServerLoggingCategories.PSIServer);
                    }
                }
                return true;
            }

            return false;
        }

        private readonly string _peerServerName;

        private Dictionary<int, KeyValuePair<IDataSource, int>> _DatasourceIdMap = new Dictionary<int, KeyValuePair<IDataSource, int>>();
    }
}
