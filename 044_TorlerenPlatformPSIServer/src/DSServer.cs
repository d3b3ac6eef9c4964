/*
 * Routes client requests for tags to the data sources that own them. A tag table, kept in two maps
 * by name and by numeric id, links each tag to its owning data source. Resolve and exists requests
 * turn a name into an id, and the client later sends that id back as TagHash with read, write,
 * property and subscribe requests. Each of those is forwarded as a task to the owning data source,
 * and the reply is sent from a completion callback on the server's task queue. Tags from
 * static-definition sources enter the table at startup. Tags from dynamic sources enter it the
 * first time a client resolves them. Startup and shutdown are chains of fork-join tasks that
 * start, replicate and stop the data sources and peer sessions around the base server's own tasks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Server
{
    /// <summary>
    /// This class implements the base data source server.
    /// </summary>
    public class DSServer : Torleren.Platform.Transport.Server, IDSServer
    {

        #region Private Class

        /// <summary>
        /// One entry of the tag table. The same instance is stored in both the name map and the id
        /// map. RemoveTag deletes it from both maps together.
        /// </summary>
        protected class TagData
        {
            /// <summary>
            /// The source that owns the tag. Every read, write, property read and subscription for
            /// this tag is sent here.
            /// </summary>
            public IDataSource DataSource;
            public String Name;
            /// <summary>
            /// Taken from _tagIdGen and sent to the client in ResolveTagReplyMessage. Clients
            /// return it as TagHash, which is the key into _tagIdMap.
            /// </summary>
            public long Id;
            /// <summary>
            /// Defaults to false. HandleTagRemoving sets it, and after that ResolveTag answers with
            /// not-exist instead of asking the data source.
            /// </summary>
            public bool MarkedForRemoval;

            public TagData(IDataSource dataSource, String name, long id)
            {
                DataSource = dataSource;
                Name = name;
                Id = id;
            }
        }

        #endregion // Private Class

        #region Private Fields

        // Unique ID Generator for data items
        private long _tagIdGen;

        // List of Data Sources with non-tag persistence support
        protected List<IDataSource> _staticTagDataSources = new List<IDataSource>();

        // List of Data Sources with tag persistence support
        protected List<IDataSource> _dynamicTagDataSources = new List<IDataSource>();

        // Data Source ID map
        protected IDictionary<long, IDataSource> _dataSourceIDMap = new Dictionary<long, IDataSource>();

        // Data Source Name map
        protected IDictionary<String, IDataSource> _dataSourceNameMap = new Dictionary<String, IDataSource>();
        
        // Server Tag Name map
        private Dictionary<String, TagData> _tagNameMap = new Dictionary<string, TagData>(StringComparer.InvariantCultureIgnoreCase);

        // Server Tag Id map
        private Dictionary<long, TagData> _tagIdMap = new Dictionary<long, TagData>();

        // List of Client Session Proxies
        private IList<DSClientSessionProxy> _sessionList = new List<DSClientSessionProxy>();

        // List of Peer Session Proxies
        protected IList<PeerDSServerSessionProxy> _peerSessionProxies = new List<PeerDSServerSessionProxy>();

        // Message dispatcher - coupling to server type with static constructor
        private static readonly MessageDispatcher<DSServer> _dispatcher = new MessageDispatcher<DSServer>();

        // A repeating task used to periodically attempt the replication of data across peers
        private TimerTask _replicationTimer;

        // The time period between replications attempts
        private int _replicationTimePeriodMs;

        // The reported replication suspension
        private Boolean _reportedReplicationSuspension;

        // Routes the tag browse messages of every client session
        private TagBrowseDispatcher _tagBrowseDispatcher;

        // Unique handle generator for tag browse sessions
        private long _tagBrowseHandleGen;

        #endregion // Private Fields

        #region Public Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="taskQueue"></param>
        /// <param name="name"></param>
        /// <param name="cluster"></param>
        public DSServer(ITaskQueue taskQueue, String name, String cluster, int replicationTimePeriodms)
            : base(taskQueue, name, cluster)
        {
            // A value of zero or less means StartupTask never creates the replication timer.
            _replicationTimePeriodMs = replicationTimePeriodms;
        }

        #endregion // Public Constructors

        #region Public Methods

        /// <summary>
        /// Adds a new data source to be used by the service.
        /// </summary>
        /// <param name="dataSource"></param>
        public virtual void AddDatasource(IDataSource dataSource)
        {
            // Static sources have their tag names loaded into the table at startup. Dynamic
            // sources are asked in list order when a client resolves a name the table does not
            // hold.
            if (dataSource.UsesDynamicTagDefinitions)
                _dynamicTagDataSources.Add(dataSource);
            else
                _staticTagDataSources.Add(dataSource);

            // Dictionary.Add throws ArgumentException on a duplicate id or name. The name map uses
            // the default comparer, so it is case-sensitive, unlike the tag name map.
            _dataSourceIDMap.Add(dataSource.Id, dataSource);
            _dataSourceNameMap.Add(dataSource.Name, dataSource);
            // Only concrete DataSource instances are given the server's cluster. Other IDataSource
            // implementations keep whatever they have.
            if (dataSource is DataSource)
                ((DataSource)dataSource).Cluster = Cluster;
        }

        /// <summary>
        /// Creates a browse session for a client connection, with one data source browse for each
        /// data source of this server, in the order they were added.
        /// </summary>
        internal Task<SessionProxy, TagBrowseClientSession> CreateTagBrowseClientSession(SessionProxy sender)
        {
            // The task is only built here and runs once the caller queues it. Sources that are not
            // DataSource instances get no TagBrowse entry.
            return new Task<SessionProxy, TagBrowseClientSession>(sender, _taskQueue, task =>
                {
                    // Pre-increment gives the first browse session handle 1 and the next one
                    // handle 2, so no session gets handle 0.
                    task.Prop2 = new TagBrowseClientSession(_taskQueue, ++_tagBrowseHandleGen, task.Prop1);
                    foreach (IDataSource dataSource in _dataSourceIDMap.Values)
                    {
                        DataSource source = dataSource as DataSource;
                        if (source != null)
                            task.Prop2.AddTagBrowse(new TagBrowse(source.TaskQueue, task.Prop2.Handle, source));
                    }
                });
        }

        /// <summary>
        /// Add a peer session to be used by the service
        /// </summary>
        /// <param name="session">The peer session</param>
        /// <param name="serverName"></param>
        public void AddPeerSession(ISession session, String serverName)
        {
            // The proxy is only stored here. It gets the message dispatcher, is attached and has
            // its session started when the startup fork task completes.
            var peersession = new PeerDSServerSessionProxy(session, _taskQueue, serverName);
            _peerSessionProxies.Add(peersession);
        }

        /// <summary>
        /// Binds a local data source to every peer session whose server name matches. Peer sessions
        /// must already have been added through AddPeerSession. Throws ArgumentException if the
        /// data source name is unknown or no peer matches.
        /// </summary>
        public void AddPeerDataSource(String dataSourceName, String peerServerName, Boolean standbyWrite)
        {

            IDataSource localDataSource;

            // This name lookup is case-sensitive, while the peer server name comparison below
            // ignores case.
            if (_dataSourceNameMap.TryGetValue(dataSourceName, out localDataSource) == true)
            {

                Boolean foundMatchingPeer = false;

                // Add the data source to each matching peer session
                foreach (var peerSessionProxy in _peerSessionProxies)
                {
                    // More than one proxy can match, for example "NodeB" and "nodeb". Each of them
                    // receives the data source.
                    if (peerSessionProxy.PeerServerName.Equals(peerServerName, StringComparison.InvariantCultureIgnoreCase) == true)
                    {
                        foundMatchingPeer = true;
                        peerSessionProxy.AddPeerDataSource(localDataSource, standbyWrite);
                    }
                }

                if (foundMatchingPeer == false)
                    throw new ArgumentException(String.Format("Failed to locate a matching peer session for data source {0}.", localDataSource));

            }
            else
            {
                throw new ArgumentException(String.Format("Failed to locate a data source with {0} name.", dataSourceName));
            }

        }

        #endregion // Public Methods

        #region Protected Methods

        /// <summary>
        /// Handle a session added event.
        /// </summary>
        /// <param name="session">The session.</param>
        protected override void HandleSessionAddedEvent(ISession session)
        {
            // Create the session proxy
            var sessionProxy = new DSClientSessionProxy(session, _taskQueue);
            // These two handlers are removed again in HandleSesionClientDisconnectedEvent.
            sessionProxy.Connected += HandleSesionClientConnectedEvent;
            sessionProxy.Disconnected += HandleSesionClientDisconnectedEvent;

            // PeerMessageFilter returns true for peer messages, marking them consumed. It routes
            // them to data sources by receiver id.
            sessionProxy.RegisterMessageFilter(PeerMessageFilter);
            sessionProxy.RegisterMessageDispatcher(this, _dispatcher);
            // Created on the first session and then shared by every later client session.
            if (_tagBrowseDispatcher == null)
                _tagBrowseDispatcher = new TagBrowseDispatcher(_taskQueue, this);
            _tagBrowseDispatcher.HookupSession(sessionProxy);
            // Attached only after the filter, the dispatcher and the browse hookup are in place.
            sessionProxy.Attach();

            base.HandleSessionAddedEvent(session);
        }

        #endregion // Protected Methods

        #region Private Event Handlers

        /// <summary>
        /// The data source may raise this outside the server's task queue. The broadcast is
        /// therefore run as a task on _taskQueue, and it reaches only sessions that have raised
        /// Connected.
        /// </summary>
        private void HandleDatasourceStatusChangedEvent(DSStatusChangedData dsStatusChangedData)
        {
            var task = new Task<DSStatusChangedData>(dsStatusChangedData, _taskQueue, task =>
                {
                    var message = new DatasourceStatusMessage(task.Prop1.Name, task.Prop1.Id, task.Prop1.Online, task.Prop1.Priority, task.Prop1.PeerState);
                    foreach (SessionProxy sessionProxy in _sessionList)
                    {
                        sessionProxy.Send(message);
                    }
                });
            task.Enqueue();
        }

        private void HandleSesionClientConnectedEvent(SessionProxy sender)
        {
            // A session receives status, tag-added and tag-removed broadcasts only after it
            // appears in this list.
            _sessionList.Add((DSClientSessionProxy)sender);
        }

        private void HandleSesionClientDisconnectedEvent(SessionProxy sender)
        {
            // Teardown mirrors HandleSessionAddedEvent. It removes the event hooks and the browse
            // hookup first, then detaches, drops the session from the broadcast list and finally
            // clears the proxy.
            var sessionProxy = (DSClientSessionProxy)sender;
            sessionProxy.Connected -= HandleSesionClientConnectedEvent;
            sessionProxy.Disconnected -= HandleSesionClientDisconnectedEvent;

            _tagBrowseDispatcher.UnhookSession(sessionProxy);
            sessionProxy.Detach();
            _sessionList.Remove(sessionProxy);
            sessionProxy.Clear();
        }

        [MessageHandler(typeof(TagExistsRequestMessage))]
        private void HandleTagExistsMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            // Exists and resolve requests share ResolveTag, which tells them apart by the message
            // type.
            ResolveTag(sender, request);
        }

        /// <summary>
        /// The entry stays in the table until TagRemoved arrives. Until then, resolve and exists
        /// requests for this name get a not-exist reply or none, while read, write and subscribe by
        /// id still find the entry.
        /// </summary>
        private void HandleTagRemoving(String tagName)
        {
            var task = new Task<String>(tagName, _taskQueue, task =>
            {
                // A dynamic tag that no client has resolved yet is not in the map.
                TagData data;
                // The removal notice is broadcast even when the name has no entry.
                if (_tagNameMap.TryGetValue(task.Prop1, out data))
                    data.MarkedForRemoval = true;
                var message = new TagRemovedMessage(new TagReference(Cluster, task.Prop1));
                foreach (var session in _sessionList)
                    session.Send(message);
            });
            task.Enqueue();
        }

        private void HandleTagAdded(String tagName)
        {
            var task = new Task<String>(tagName, _taskQueue, task =>
            {
                // Only clients are told. The tag table is not changed here.
                var message = new TagAddedMessage(new TagReference(Cluster, task.Prop1));
                foreach (var session in _sessionList)
                    session.Send(message);
            });
            task.Enqueue();
        }

        private void HandleTagRemoved(String tagName)
        {
            var task = new Task<String>(tagName, _taskQueue, task =>
            {
                // Runs on the task queue so the maps are changed in the same context as the
                // resolve callbacks.
                RemoveTag(task.Prop1);
            });
            task.Enqueue();
        }

        [MessageHandler(typeof(ResolveTagRequestMessage))]
        private void HandleResolveTagMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            ResolveTag(sender, request);
        }

        #endregion // Private Event Handlers

        #region Private Methods

        /// <summary>
        /// Deletes the entry from both maps together. An unknown name does nothing. Ids are never
        /// reused, so a tag that is resolved again later gets a new id.
        /// </summary>
        private void RemoveTag(String tagName)
        {
            TagData data;
            if (_tagNameMap.TryGetValue(tagName, out data))
            {
                _tagIdMap.Remove(data.Id);
                _tagNameMap.Remove(tagName);
            }
        }

        /// <summary>
        /// There are three outcomes. A known, unmarked name is resolved by its owning source. A
        /// marked name gets a not-exist reply, or no reply for older clients. An unknown name is
        /// offered to the dynamic sources in turn.
        /// </summary>
        private void ResolveTag(SessionProxy sender, IMessage request)
        {
            // Determine if the request is an exists or resolve request
            var isExistsRequest = request is TagExistsRequestMessage;

            // The request must be one of the two message types. Any other type fails the cast.
            TagReference tagRef = isExistsRequest
                ? ((TagExistsRequestMessage)request).Reference
                : ((ResolveTagRequestMessage)request).Reference;

            TagData data;
            // The name map ignores case, so "Tank1.Level" and "TANK1.LEVEL" share one entry and
            // one id.
            if (_tagNameMap.TryGetValue(tagRef.TagName, out data))
            {
                if (!data.MarkedForRemoval)
                {
                    Task<String, ResolveTagData> resolveTask = data.DataSource.ResolveTag(tagRef.TagName);
                    resolveTask.Completed.Register(_taskQueue, itask =>
                        {
                            // If the client connection closed while the source was resolving, the
                            // result is dropped and nothing is sent.
                            if (sender.State != ConnectionState.ESTABLISHED)
                                return;

                            var task = (Task<String, ResolveTagData>)itask;

                            if (isExistsRequest)
                            {
                                // Depending on the source's priority and online state this may
                                // send a full resolve reply. See SendExistsReply.
                                SendExistsReply(sender, data.Id, tagRef, task.Prop2);
                            }
                            else
                            {
                                sender.Send(new ResolveTagReplyMessage(tagRef, data.Id, task.Prop2.DataSourcePriority, task.Prop2.DataSourceHash, task.Prop2.DataSourceOnline, task.Prop2.DataSourcePeerState, task.Prop2.DataSource.Name, task.Prop2.DataType, task.Prop2.Properties, task.Prop2.DataSource.StalenessPeriod));
                            }
                        });
                    resolveTask.Enqueue();
                    // The return skips the not-exist reply below, which is only for tags marked
                    // for removal.
                    return;
                }

                // Clients whose message version is below V720 rev 0 get no reply at all for a tag
                // that is being removed.
                if (sender.MessageVersion >= ProductVersion.VERSION_V720_REV_0)
                    sender.Send(new TagNotExistReplyMessage(tagRef));
            }
            else
            {
                // DynamicResolveTag tries each dynamic source. The result, if any, lands in the
                // task's Prop2.
                var iterTask = new IterativeTask<String, ResolveTagData>(tagRef.TagName, _taskQueue, DynamicResolveTag);

                iterTask.Completed.Register(_taskQueue, itask =>
                    {
                        if (sender.State != ConnectionState.ESTABLISHED)
                            return;

                        var task = (IterativeTask<String, ResolveTagData>)itask;

                        // Prop2 stays null when there are no dynamic sources or none of them
                        // resolved the name.
                        if (task.Prop2 != null)
                        {
                            // The name is looked up again because another resolve for the same
                            // name may have added it while this one ran. Without this check, the
                            // second Add would throw on the duplicate key.
                            if (!_tagNameMap.TryGetValue(tagRef.TagName, out data))
                            {
                                // If 41 ids have been handed out so far, this tag gets id 42. The
                                // id counter is shared with the static tags loaded at startup.
                                data = new TagData(task.Prop2.DataSource, tagRef.TagName, ++_tagIdGen);
                                _tagIdMap.Add(data.Id, data);
                                _tagNameMap.Add(tagRef.TagName, data);
                            }

                            if (isExistsRequest)
                            {
                                SendExistsReply(sender, data.Id, tagRef, task.Prop2);
                            }
                            else
                            {
                                sender.Send(new ResolveTagReplyMessage(tagRef, data.Id, task.Prop2.DataSourcePriority, task.Prop2.DataSourceHash, task.Prop2.DataSourceOnline, task.Prop2.DataSourcePeerState, task.Prop2.DataSource.Name, task.Prop2.DataType, task.Prop2.Properties, task.Prop2.DataSource.StalenessPeriod));
                            }
                        }
                        else
                        {
                            // As above, older clients receive no reply when no source knows the
                            // name.
                            if (sender.MessageVersion >= ProductVersion.VERSION_V720_REV_0)
                                sender.Send(new TagNotExistReplyMessage(tagRef));
                        }
                    });
                iterTask.Execute();
            }
        }

        /// <summary>
        /// Yields one resolve task per dynamic source, in list order. Prop2 is checked before each
        /// source, so once a source has produced a result the loop breaks and later sources are not
        /// asked. For example, with sources A, B and C, where A returns null and B resolves the
        /// name, C is never asked.
        /// </summary>
        private IEnumerator<ITask> DynamicResolveTag(IterativeTask<String, ResolveTagData> iterTask)
        {
            foreach (var dataSource in _dynamicTagDataSources)
            {
                if (iterTask.Prop2 == null)
                {
                    var resolveTask = dataSource.ResolveTag(iterTask.Prop1);
                    // Copies the source's result into the iterative task. A null result leaves
                    // Prop2 null, so the next source is tried.
                    resolveTask.Completed.Register(_taskQueue, completedTask => iterTask.Prop2 = resolveTask.Prop2);

                    yield return resolveTask;
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// A full ResolveTagReplyMessage, which carries the tag id, is sent only when the source
        /// has priority 1 and is online. For example, a priority 2 source, or a priority 1 source
        /// that is offline, yields a TagExistsReplyMessage with status fields only.
        /// </summary>
        private void SendExistsReply(SessionProxy sender, long tagId, TagReference tagRef, ResolveTagData resolveData)
        {
            if (resolveData.DataSourcePriority == 1 && resolveData.DataSourceOnline)
            {
                sender.Send(new ResolveTagReplyMessage(tagRef, tagId, resolveData.DataSourcePriority, resolveData.DataSourceHash, resolveData.DataSourceOnline, resolveData.DataSourcePeerState, resolveData.DataSource.Name, resolveData.DataType, resolveData.Properties, resolveData.DataSource.StalenessPeriod));
            }
            else
            {
                sender.Send(new TagExistsReplyMessage(tagRef, resolveData.DataSourcePriority, resolveData.DataSourceHash, resolveData.DataSourceOnline, resolveData.DataSourcePeerState));
            }
        }

         [MessageHandler(typeof(TagWriteRequestMessage))]
         private void HandleWriteTagMessage(SessionProxy sender, IMessage request, ITask originatingTask)
         {
             // TagHash is the id this server assigned when the tag was resolved or loaded.
             var tagWriteRequest = (TagWriteRequestMessage)request;
             TagData data;
             if (_tagIdMap.TryGetValue(tagWriteRequest.TagHash, out data))
             {
                 // The client's transport session is passed along with the write.
                 Task<WriteTagData, TagWriteStatus> writeTask = data.DataSource.WriteTag(data.Name, tagWriteRequest.ElementName, tagWriteRequest.Value, tagWriteRequest.Indices, tagWriteRequest.Attributes, sender.Session);
                 writeTask.Completed.Register(_taskQueue, itask =>
                     {
                         if (sender.State != ConnectionState.ESTABLISHED)
                             return;

                         var task = (Task<WriteTagData, TagWriteStatus>)itask;
                         sender.Send(new TagWriteReplyMessage(tagWriteRequest.TaskId, task.Prop2));
                     });

                 writeTask.Enqueue();
             }
             else
             {
                 // An unknown id is answered at once with TagNotFound, without contacting any data
                 // source.
                 sender.Send(new TagWriteReplyMessage(tagWriteRequest.TaskId, new TagWriteStatus(OperationStatus.TagNotFound, null, true)));
             }
         }

         [MessageHandler(typeof(TagReadRequestMessage))]
         private void HandleReadTagMessage(SessionProxy sender, IMessage message, ITask originatingTask)
         {
             var request = (TagReadRequestMessage)message;
             TagData data;
             if (_tagIdMap.TryGetValue(request.TagHash, out data))
             {
                Task<ReadTagData, TagValue> readTask = data.DataSource.ReadTag(data.Name, request.ElementName, request.Attributes);
                 readTask.Completed.Register(_taskQueue, itask =>
                     {
                         if (sender.State != ConnectionState.ESTABLISHED)
                             return;

                         var task = (Task<ReadTagData, TagValue>)itask;
                         sender.Send(new TagReadReplyMessage(request.TaskId, task.Prop2));
                     });

                 readTask.Enqueue();
             }
             else
             {
                 // An unknown id is answered with a null value of quality InvalidGeneral.
                 sender.Send(new TagReadReplyMessage(request.TaskId, new TagValue(null, Quality.InvalidGeneral, 0)));
             }
         }

         [MessageHandler(typeof(ReadPropertiesRequestMessage))]
         private void HandleReadTagPropertiesMessage(SessionProxy sender, IMessage message, ITask originatingTask)
         {
             var request = (ReadPropertiesRequestMessage)message;
             TagData data;
             if (_tagIdMap.TryGetValue(request.TagHash, out data))
             {
                 Task<ReadTagPropertiesData, IList<TagProperty>> readTask = data.DataSource.ReadTagProperties(data.Name, request.PropertyIds);
                 readTask.Completed.Register(_taskQueue, itask =>
                     {
                         if (sender.State != ConnectionState.ESTABLISHED)
                             return;

                         var task = (Task<ReadTagPropertiesData, IList<TagProperty>>)itask;
                         sender.Send(new ReadPropertiesReplyMessage(request.TaskId, task.Prop2));
                     });

                 readTask.Enqueue();
             }
             else
             {
                 // An unknown id is answered with a null property list.
                 sender.Send(new ReadPropertiesReplyMessage(request.TaskId, null));
             }
         }

        /// <summary>
        /// Handle subscribe request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        /// <param name="originatingTask"></param>
         [MessageHandler(typeof(SubscribeRequestMessage))]
         private void HandleSubscribeMessage(SessionProxy sender, IMessage message, ITask originatingTask)
         {
             // Unlike read and write, an unknown id is ignored here and the client gets no reply.
             var sessionProxy = (DSClientSessionProxy)sender;
             var subscribeRequest = (SubscribeRequestMessage)message;
             TagData data;
             if (!_tagIdMap.TryGetValue(subscribeRequest.TagHash, out data))
                 return;
             var dataSource = data.DataSource;

             var subscriptionProxy = new SessionSubscriptionProxy(data.Name, subscribeRequest.ElementName, dataSource, subscribeRequest.SubscriptionHash, _taskQueue);
             // The proxy is added to the session before the subscribe task runs.
             // HandleUnsubscribeMessage removes it again by its subscription hash.
             sessionProxy.Add(subscriptionProxy);

             Task<SubscribeData, SubscriptionProxy> subscribeTask = dataSource.Subscribe(subscriptionProxy, subscribeRequest.Attributes, subscribeRequest.Active);
             subscribeTask.Completed.Register(_taskQueue, itask =>
                 {
                     var task = (Task<SubscribeData, SubscriptionProxy>)itask;
                     var subscribedProxy = (SessionSubscriptionProxy)task.Prop2;
                     if (sender.State != ConnectionState.ESTABLISHED)
                         return;

                     IMessage outboundMessage;

                     // The light reply is used only when the proxy is lightweight and the client's
                     // message version is V720 rev 0 or later. Otherwise the full value is sent.
                     if (subscribedProxy.IsLightweight && sender.MessageVersion >= ProductVersion.VERSION_V720_REV_0)
                     {
                         outboundMessage = new SubscribeReplyLightMessage(subscribeRequest.SubscriptionHash, task.Prop2.Value.TagValueLight, SubscriptionQuality.Subscribed);
                     }
                     else
                     {
                         outboundMessage = new SubscribeReplyMessage(subscribeRequest.SubscriptionHash, task.Prop2.Value, SubscriptionQuality.Subscribed);
                     }

                     sender.Send(outboundMessage);
                 });

             subscribeTask.Enqueue();
         }

        /// <summary>
        /// Handle unsubscribe request
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="message"></param>
        /// <param name="originatingTask"></param>
         [MessageHandler(typeof(UnsubscribeMessage))]
         private void HandleUnsubscribeMessage(SessionProxy sender, IMessage message, ITask originatingTask)
         {
             // An unknown id is ignored. The unsubscribe task is queued, and no reply is sent
             // either way.
             var sessionProxy = (DSClientSessionProxy)sender;
             var unsubscribeMessage = (UnsubscribeMessage)message;
             TagData data;
             if (!_tagIdMap.TryGetValue(unsubscribeMessage.TagHash, out data))
                 return;
             var dataSource = data.DataSource;
             var subscriptionProxy = sessionProxy.Remove(unsubscribeMessage.SubscriptionHash);

             dataSource.Unsubscribe(subscriptionProxy).Enqueue();
         }

         /// <summary>
         /// Respond to a request for our peer id
         /// </summary>
         /// <param name="sender"></param>
         /// <param name="message"></param>
         /// <param name="originatingTask"></param>
         [MessageHandler(typeof(PeerIdRequestMessage))]
         private void HandlePeerIdRequestMessage(SessionProxy sender, IMessage message, ITask originatingTask)
         {
             var peerIdRequest = (PeerIdRequestMessage)message;
             IDataSource dataSource;
             // An unknown data source name gets no reply.
             _dataSourceNameMap.TryGetValue(peerIdRequest.Name, out dataSource);
             if (dataSource != null)
             {
                 sender.Send(new PeerIdReplyMessage(peerIdRequest.Id, dataSource.Id));
             }
         }

        #endregion // Private Methods

        #region Protected Overrides
        /// <summary>
        /// Returns the fork task that starts the data sources. The base server's startup task is
        /// only queued after every source has started and the peer sessions are attached.
        /// </summary>
        protected override ITask StartupTask(Task startupTask)
        {
            ITask baseSubTask = base.StartupTask(startupTask);

            // Create fork join task to start the data sources
            var forkTask = new ForkJoinTask(_taskQueue, StartupDatasources);
            forkTask.SubTaskCompleted.Register(_taskQueue, completedSubTask =>
                {
                    // Each completed subtask is one data source's start task. For a static source,
                    // its Prop2 is the list of tag names it defines.
                    var dsTask = (Task<IDataSource, List<String>>)completedSubTask;
                    if (dsTask.Prop1.UsesDynamicTagDefinitions == false)
                    {
                        // populate the tag definitions
                        foreach (var t in dsTask.Prop2)
                        {
                            // Each name gets the next id. A name that repeats across static
                            // sources, ignoring case, makes the name map's Add throw.
                            var data = new TagData(dsTask.Prop1, t, ++_tagIdGen);
                            _tagIdMap.Add(data.Id, data);
                            _tagNameMap.Add(t, data);
                        }
                    }
                });
            // Runs after every start subtask has completed, so the tag table is populated before
            // peers attach and before replication begins.
            forkTask.Completed.Register(_taskQueue, completedTask =>
                {
                    foreach (PeerDSServerSessionProxy peerSessionProxy in _peerSessionProxies)
                    {
                        peerSessionProxy.RegisterMessageDispatcher(this, _dispatcher);
                        peerSessionProxy.Attach();
                        var session = peerSessionProxy.Session;
                        session.Start().Enqueue();
                    }
                    
                    // A period of zero or less disables periodic replication.
                    if (_replicationTimePeriodMs > 0)
                    {
                        _replicationTimer = new TimerTask(_taskQueue, AttemptDatasourceReplication);
                        _replicationTimer.Start(_replicationTimePeriodMs);
                    }
                    
                    // The base server's own startup runs last.
                    baseSubTask.Enqueue();
                });
            return forkTask;
        }

        /// <summary>
        /// Each persistent source gets an equal share of a 0 to 1 range as its start offset, in
        /// order: static sources first, then dynamic ones. With four sources of which two persist,
        /// the increment is 0.5. The first persistent source starts at 0.0 and the second at 0.5,
        /// while non-persistent sources receive the current offset without advancing it.
        /// </summary>
        private IEnumerator<ITask> StartupDatasources(ForkJoinTask forkTask)
        {
            var currentPersistanceOffset = 0.0d;
            var count = 0;
            foreach (var dataSource in _staticTagDataSources)
            {
                if (dataSource.Persist)
                    count++;
            }
            foreach (var dataSource in _dynamicTagDataSources)
            {
                if (dataSource.Persist)
                    count++;
            }
            // The zero check avoids dividing by zero. When no source persists, the offset is never
            // advanced anyway.
            var persistanceOffsetIncrement = (count == 0) ? 0 : 1.0/count;
            foreach (var dataSource in _staticTagDataSources)
            {
                // The event hooks are attached before the start task is yielded.
                // ShutdownDatasources removes them again.
                dataSource.StatusChanged += HandleDatasourceStatusChangedEvent;
                dataSource.TagRemoving += HandleTagRemoving;
                dataSource.TagRemoved += HandleTagRemoved;
                dataSource.TagAdded += HandleTagAdded;
                yield return dataSource.Start(currentPersistanceOffset);
                if (dataSource.Persist)
                    currentPersistanceOffset += persistanceOffsetIncrement;
            }
            foreach (var dataSource in _dynamicTagDataSources)
            {
                dataSource.StatusChanged += HandleDatasourceStatusChangedEvent;
                dataSource.TagRemoving += HandleTagRemoving;
                dataSource.TagRemoved += HandleTagRemoved;
                dataSource.TagAdded += HandleTagAdded;
                yield return dataSource.Start(currentPersistanceOffset);
                if (dataSource.Persist)
                    currentPersistanceOffset += persistanceOffsetIncrement;
            }
        }

        /// <summary>
        /// Requires StopListeningTask to have emptied the session list first. The returned task
        /// starts a chain: replicate, then the shutdown handshake with peers, then stop the peer
        /// sessions, then stop the data sources and clear the maps, and finally the base server's
        /// shutdown.
        /// </summary>
        protected override ITask ShutdownTask(Task shutdownTask)
        {
            if (_sessionList.Count != 0)
            {
                throw new InvalidOperationException("Must stop listening before shutting down");
            }

            // Stop the timer
            if (_replicationTimer != null)
            {
                // The timer is stopped first so a periodic replication cannot begin during the
                // shutdown replication.
                _replicationTimer.Stop();
                _replicationTimer.Dispose();
                _replicationTimer = null;
            }
            
            ITask baseSubTask = base.ShutdownTask(shutdownTask);

            // Create fork join task to stop the data sources
            var datasourcesForkTask = new ForkJoinTask(_taskQueue, ShutdownDatasources);
            datasourcesForkTask.Completed.Register(_taskQueue, completedTask =>
                {
                    // Everything is cleared only after all sources have stopped. Restarting the
                    // server requires adding the data sources again.
                    _staticTagDataSources.Clear();
                    _dynamicTagDataSources.Clear();
                    _tagIdMap.Clear();
                    _tagNameMap.Clear();
                    _dataSourceIDMap.Clear();
                    _dataSourceNameMap.Clear();
                    baseSubTask.Enqueue();
                });

            // Create fork join task to stop the peer session proxies
            var peerSessionsForkTask = new ForkJoinTask(_taskQueue, ShutdownPeerSessions);
            peerSessionsForkTask.Completed.Register(_taskQueue, completedTask =>
                {
                    _peerSessionProxies.Clear();
                    datasourcesForkTask.Enqueue();
                });

            // Create fork join task to handshake the shutdown of inter-server communications
            var handshakeForkTask = new ForkJoinTask(_taskQueue, ShutdownHandshake);
            // The peer sessions are stopped only after every source has signalled shutdown to its
            // peers.
            handshakeForkTask.Completed.Register(_taskQueue, completedTask => peerSessionsForkTask.Enqueue());

            // Create fork join task to replicate data sources
            var forkTask = new ForkJoinTask(_taskQueue, ReplicateDatasources);
            forkTask.Completed.Register(_taskQueue, completedTask => handshakeForkTask.Enqueue());

            // Only the first link of the chain is returned. Each later link is queued by the
            // completion of the one before it.
            return forkTask;
        }

        /// <summary>
        /// Removes the same four event hooks that StartupDatasources added, then yields each
        /// source's stop task, static sources first.
        /// </summary>
        private IEnumerator<ITask> ShutdownDatasources(ForkJoinTask forkTask)
        {
            foreach (var dataSource in _staticTagDataSources)
            {
                dataSource.StatusChanged -= HandleDatasourceStatusChangedEvent;
                dataSource.TagRemoving -= HandleTagRemoving;
                dataSource.TagRemoved -= HandleTagRemoved;
                dataSource.TagAdded -= HandleTagAdded;
                yield return dataSource.Stop();
            }
            foreach (var dataSource in _dynamicTagDataSources)
            {
                dataSource.StatusChanged -= HandleDatasourceStatusChangedEvent;
                dataSource.TagRemoving -= HandleTagRemoving;
                dataSource.TagRemoved -= HandleTagRemoved;
                dataSource.TagAdded -= HandleTagAdded;
                yield return dataSource.Stop();
            }
        }

        /// <summary>
        /// Once the base server stops listening, every client session is detached and cleared and
        /// the list is emptied. This satisfies the precondition checked by ShutdownTask.
        /// </summary>
        protected override ITask StopListeningTask(Task stopListenTask)
        {
            ITask baseSubTask = base.StopListeningTask(stopListenTask);
            baseSubTask.Completed.Register(_taskQueue, taskInstance =>
                    {
                        for (var i = 0; i < _sessionList.Count; i++)
                        {
                            _sessionList[i].Detach();
                            _sessionList[i].Clear();
                        }
                        _sessionList.Clear();
                    });
            return baseSubTask;
        }

        private IEnumerator<ITask> ShutdownPeerSessions(ForkJoinTask forkTask)
        {
            foreach (PeerDSServerSessionProxy sessionProxy in _peerSessionProxies)
            {
                // Each proxy is detached and loses its dispatcher before its session's stop task
                // is yielded.
                sessionProxy.Detach();
                sessionProxy.UnRegisterMessageDispatcher(_dispatcher);
                var session = sessionProxy.Session;
                yield return session.Stop();
            }

        }

        /// <summary>
        /// Peer message filter for the session proxy
        /// </summary>
        /// <param name="sender">The sender of the message</param>
        /// <param name="message">The message</param>
        /// <param name="originatingTask">The originating task</param>
        /// <returns>true if the message is a peer message and therefore consumed</returns>
        private Boolean PeerMessageFilter(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            // Peer messages go to the data source whose id equals the message's Receiver and are
            // consumed whatever the outcome. Any other message returns false and continues to
            // normal dispatch.
            var peerMessage = message as BaseDataSourcePeerMessage;
            if (peerMessage != null)
            {
                // The ShouldLog check avoids building the log string when information logging is
                // off.
                if (Logger.ShouldLog(0, TraceEventType.Information, "PSIServer"))
                {
                    Logger.Write("DSServer message filter received a peer message " + peerMessage.GetType(), 0, TraceEventType.Information, "PSIServer");
                }

                IDataSource dataSource = null;
                if (_dataSourceIDMap.TryGetValue(peerMessage.Receiver, out dataSource))
                {
                    // The sender's transport session is passed along so the data source can answer
                    // that peer.
                    dataSource.ReceivePeerRequestMessage(sender.Session, peerMessage).Enqueue();
                }
                else if (Logger.ShouldLog(0, TraceEventType.Error, "PSIServer"))
                {
                    String errorText = String.Format("The receiver of a peer message is incorrect. DataSource '{0}' does not exist.", peerMessage.Receiver);
                    Logger.Write(errorText, 0, TraceEventType.Error, "PSIServer");
                }

                // A message for an unknown receiver is still consumed, after the error is logged.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts the datasource replication.
        /// </summary>
        /// <param name="timerTask">The timer task.</param>
        private void AttemptDatasourceReplication(Task timerTask)
        {
            ((BaseManualCompletionTask)timerTask).CompleteManually = true;

            // The timer task completes manually, so the next period waits until this round ends. A
            // round is skipped if any peer proxy has reached its high water mark. Suspension is
            // logged once, and resumption is logged once on the first round that goes ahead.
            foreach (var peerSessionProxy in _peerSessionProxies)
            {
                if (peerSessionProxy.HighWaterMarkReached)
                {
                    // Only write a log entry about this occurring for the first time.
                    if (!_reportedReplicationSuspension)
                    {
                        Logger.Write(String.Format("Cache Replication has been suspended as a result of the high water mark being reached on {0}.",
                            peerSessionProxy.Session), 0, TraceEventType.Error, "PSIServer");
                        _reportedReplicationSuspension = true;
                    }
                    ((BaseManualCompletionTask)timerTask).Complete();
                    return;
                }
            }
            // Reached only when no peer proxy is at its high water mark, so a suspension reported
            // earlier has ended.
            if (_reportedReplicationSuspension)
            {
                Logger.Write(String.Format("Cache Replication has been resumed as the low water mark has been reached."), 0, TraceEventType.Error, "PSIServer");
                _reportedReplicationSuspension = false;
            }

            var replicationTask = new ForkJoinTask(_taskQueue, ReplicateDatasources);

            // Register for replication complete event
            TaskCallbackMethod<ITask> replicationTaskCompleted = null;
            // The callback unregisters itself after completing the timer task, so the ForkJoinTask
            // keeps no reference to this round's timer task.
            replicationTaskCompleted = fjTask =>
            {
                ((BaseManualCompletionTask)timerTask).Complete();
                replicationTask.Completed.Unregister(replicationTaskCompleted);
            };
            replicationTask.Completed.Register(_taskQueue, replicationTaskCompleted);
            replicationTask.Enqueue();
        }

        /// <summary>
        /// Yields each source's replication task, static sources first. The timer and ShutdownTask
        /// share this method.
        /// </summary>
        private IEnumerator<ITask> ReplicateDatasources(ForkJoinTask forkTask)
        {
            foreach (var dataSource in _staticTagDataSources)
                yield return dataSource.ReplicateChangesToPeers();

            foreach (var dataSource in _dynamicTagDataSources)
                yield return dataSource.ReplicateChangesToPeers();

        }

        /// <summary>
        /// Yields each source's shutdown signal to its peers, in the same source order as
        /// replication.
        /// </summary>
        private IEnumerator<ITask> ShutdownHandshake(ForkJoinTask forkTask)
        {
            foreach (var dataSource in _staticTagDataSources)
                yield return dataSource.SignalShutdownToPeers();

            foreach (var dataSource in _dynamicTagDataSources)
                yield return dataSource.SignalShutdownToPeers();
        }

        #endregion // Protected Overrides
    }
}
