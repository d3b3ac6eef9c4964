/*
 * Resolves tag references against remote servers grouped into named clusters, and tracks each tag
 * from request to resolution, timeout, unresolution and eviction. ResolveTag sends TAG-EXISTS to a
 * cluster; a positive reply from a session triggers RESOLVE-TAG to that session, and the resolve
 * reply moves the tag from the unresolved to the resolved dictionary with a key naming the serving
 * session and datasource. A timer on the client's task queue evicts unused tags past their
 * eviction time and times out tags still initialising. Cluster, session and datasource events push
 * tags back to unresolved and re-ask. Shutdown detaches all of this before disposing the tags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Torleren.Platform.Instrumentation;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;

using MessagesV1 = Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// A tag known to this resolver sits in at most one of the unresolved and resolved
    /// dictionaries, keyed by its reference; eviction and Shutdown drop it from both. The
    /// initialising list holds only unresolved tags waiting on TAG-EXISTS replies.
    /// </summary>
    internal sealed class RemoteTagResolver : ITagResolver
    {
        /// <summary>
        /// The processing timer starts here with the resolve period in force at construction, so
        /// later changes to ResolvePeriod do not reach the running timer.
        /// </summary>
        public RemoteTagResolver(ClientBase client, DelayedEnqueueManager delayedEnqueueManager)
        {
            _delayedEnqueueManager = delayedEnqueueManager;
            _client = client;

            // This dispatcher is registered on every session in AddSession and is told of each
            // session disconnect.
            _defaultSubscriptionDispatcher = new SubscriptionDispatcher(_client);

            _unresolvedTags = new Dictionary<TagReference, RemoteTag>();
            _resolvedTags = new Dictionary<TagReference, RemoteTag>();
            _initialisingTagsList = new LinkedList<RemoteTag>();
            // Keys are eviction times in ticks, so the first entry is always the earliest; each
            // value holds every tag due to expire at that exact tick.
            _sortedUnusedTagMap = new SortedDictionary<long, Dictionary<TagReference, RemoteTag>>();
            // Maps "cluster.datasource" names to small numbers that group tags served through the
            // same datasource subscription.
            _datasourceClientHashes = new Dictionary<string, int>();

            // Each timer tick runs ProcessingTask on the client's task queue.
            _processingTask = new TimerTask(_client.TaskQueue, delegate { ProcessingTask(); });
            _processingTask.Start((int)_resolvePeriod);

            // The tolerance is read here once; changes to the staleness period of a tag are fed to
            // this manager through StalenessPeriodChanged.
            _stalenessPeriodManager = new StalenessPeriodManager(_client.TaskQueue, _stalenessPeriodTolerance);
        }

        /// <summary>
        /// Exposed in milliseconds but stored in ticks (10,000 per millisecond): setting 5000
        /// stores 50,000,000. A negative value turns eviction off: EvictTag returns false,
        /// EvictExpiredTags does nothing, and ResolveTag skips the unused-tag map.
        /// </summary>
        public long EvictTimeout
        {
            get
            {
                return _evictTimeout / TimeSpan.TicksPerMillisecond;
            }
            set
            {
                _evictTimeout = value * TimeSpan.TicksPerMillisecond;
            }
        }
        
        /// <summary>
        /// The setter only updates the field; the constructor has already used it to start the
        /// timer.
        /// </summary>
        public uint ResolvePeriod
        {
            get
            {
                return _resolvePeriod;
            }
            set
            {
                _resolvePeriod = value;
            }
        }

        public DelayedEnqueueManager DelayedEnqueueManager
        {
            get
            {
                return _delayedEnqueueManager;
            }
        }

        public ITaskQueue TaskQueue
        {
            get
            {
                return _client.TaskQueue;
            }
        }

        /// <summary>
        /// Milliseconds that a tag may stay initialising after its TAG-EXISTS request is stamped;
        /// read on every timer pass, so a change applies to tags stamped after it.
        /// </summary>
        public uint ResolveRetryBackoff
        {
            get
            {
                return _resolveRetryBackoff;
            }
            set
            {
                _resolveRetryBackoff = value;
            }
        }

        private uint _resolvePeriod = ClientSettings.Default.ResolvePeriod;
        private uint _resolveRetryBackoff = ClientSettings.Default.ResolveRetryBackoff;
        /// <summary>
        /// Held in ticks to compare directly with DateTime.Now.Ticks.
        /// </summary>
        private long _evictTimeout = (ClientSettings.Default.EvictTimeout * TimeSpan.TicksPerMillisecond);
        /// <summary>
        /// Applied to each tag on a resolve reply: 0 leaves the tag's period alone, -1 takes the
        /// period sent by the server, any other value is used as is.
        /// </summary>
        private int _stalenessPeriod = ClientSettings.Default.StalenessPeriod;
        /// <summary>
        /// Passed to the staleness manager and logged as a percentage.
        /// </summary>
        private int _stalenessPeriodTolerance = ClientSettings.Default.StalenessPeriodTolerance;

        #region Shutdown
        /// <summary>
        /// The order matters: message dispatchers and cluster events are detached first so no reply
        /// or event changes the tag dictionaries during teardown, then the timer and staleness
        /// manager stop, then every session is removed. Only after all removals finish are the tags
        /// marked disposed and the given task completed, which must be a BaseManualCompletionTask
        /// or the cast throws.
        /// </summary>
        public void Shutdown(Task task)
        {
            Logger.Write("RemoteTagResolver - Stopping the resolver ...", 0, TraceEventType.Information, "PSIClient");
            #region Deregister from events
            // The dispatchers are static and shared, so they are unregistered from each session
            // one by one.
            foreach (Cluster cluster in _clusters.Values)
            {
                IList<SessionProxy> sessions;
                sessions = cluster.Sessions;
                foreach (SessionProxy sessionProxy in sessions)
                {
                    sessionProxy.UnRegisterMessageDispatcher<ClientBase>(_tagOperationDispatcher);
                    sessionProxy.UnRegisterMessageDispatcher<SubscriptionDispatcher>(_subscriptionDispatcher);
                    sessionProxy.UnRegisterMessageDispatcher<RemoteTagResolver>(_tagResolverDispatcher);
                }
                // Removing a newly built delegate works because delegates to the same method on
                // the same instance compare equal.
                cluster.ClusterStateChanged -= HandleClusterStateChangedEvent;
                cluster.SessionConnected -= new ClusterSessionEventHandler(HandleSessionConnectedEvent);
                cluster.SessionDisconnected -= new ClusterSessionEventHandler(HandleSessionDisconnectedEvent);
            }
            #endregion

            // stop processing task
            _processingTask.Stop();
            _processingTask.Dispose();
            _processingTask = null;

            // The staleness manager is disposed before sessions are removed so it raises no
            // further work on tags being torn down.
            _stalenessPeriodManager.Dispose();
            _stalenessPeriodManager = null;

            // stop clusters and sessions
            ITask subtask = new ForkJoinTask(_client.TaskQueue, StopClusters);
            // Runs on the client's task queue once the fork-join task has finished every session
            // removal that StopClusters yielded.
            subtask.Completed.Register(_client.TaskQueue, delegate(ITask sCTask)
            {
                #region Complete tags
                foreach (RemoteTag tag in _resolvedTags.Values)
                {
                    // Disposed tags lose their key, data type and properties.
                    tag.UpdateRemoteTagDetails(RemoteTagStatus.Disposed, Quality.BadOutOfService, null, null, null);
                }
                _resolvedTags.Clear();

                foreach (RemoteTag tag in _unresolvedTags.Values)
                {
                    tag.UpdateRemoteTagDetails(RemoteTagStatus.Disposed, Quality.BadOutOfService, null, null, null);
                }
                _unresolvedTags.Clear();
                // Every initialising tag is also an unresolved tag, so clearing both dictionaries
                // already covers its entries.
                _initialisingTagsList.Clear();
                #endregion
                Logger.Write("RemoteTagResolver - Resolver stopped.", 0, TraceEventType.Information, "PSIClient");
                ((BaseManualCompletionTask)task).Complete();

            });
            // Nothing above runs until the fork-join task is queued here.
            subtask.Enqueue();
        }
        #endregion

        #region Client
        /// <summary>
        /// Lookup is case-insensitive; an unknown name throws KeyNotFoundException.
        /// </summary>
        public void ClusterEnable(string clusterName)
        {
            _clusters[clusterName].Enable();
        }

        public void ClusterDisable(string clusterName)
        {
            _clusters[clusterName].Disable();
        }
        #endregion
        #region Cluster Functions
        /// <summary>
        /// Must run before AddSession or AddClusterProxy name this cluster. A second cluster with
        /// the same name, ignoring case, makes Add throw ArgumentException before any event is
        /// hooked.
        /// </summary>
        public void AddCluster(string clusterName)
        {
            Cluster cluster = new Cluster(clusterName, _client.TaskQueue);
            _clusters.Add(clusterName, cluster);
            cluster.ClusterStateChanged += new ClusterStateChangedEventHandler(HandleClusterStateChangedEvent);
            cluster.SessionConnected += new ClusterSessionEventHandler(HandleSessionConnectedEvent);
            cluster.SessionDisconnected += new ClusterSessionEventHandler(HandleSessionDisconnectedEvent);
        }
        #endregion
        #region Session Functions
        /// <summary>
        /// Registers three dispatchers on the new session: tag operations go to the client,
        /// subscription messages go to the default subscription dispatcher, and the third binds
        /// this resolver as target, pairing with the MessageHandler-marked methods below. Shutdown
        /// unregisters the same three.
        /// </summary>
        public void AddSession(string clusterName, ISession session)
        {
            SessionProxy sessionProxy = _clusters[clusterName].AddSession(session);
            #region Register for dispatching ...

            // register the message dispatchers
            sessionProxy.RegisterMessageDispatcher<ClientBase>(_client, _tagOperationDispatcher);
            sessionProxy.RegisterMessageDispatcher<SubscriptionDispatcher>(_defaultSubscriptionDispatcher, _subscriptionDispatcher);
            sessionProxy.RegisterMessageDispatcher<RemoteTagResolver>(this, _tagResolverDispatcher);
            #endregion
        }
        #endregion
        #region ClusterProxy Functions
        /// <summary>
        /// Proxies are matched to clusters by name, so the cluster must already have been added.
        /// </summary>
        public void AddClusterProxy(ClusterProxy clusterProxy)
        {
            _clusters[clusterProxy.Name].AddProxy(clusterProxy);
        }

        public void RemoveClusterProxy(ClusterProxy clusterProxy)
        {
            _clusters[clusterProxy.Name].RemoveProxy(clusterProxy);
        }
        #endregion

        #region Private data

        private ClientBase _client;

        private Dictionary<TagReference, RemoteTag> _unresolvedTags;
        private Dictionary<TagReference, RemoteTag> _resolvedTags;
        private LinkedList<RemoteTag> _initialisingTagsList;
        private SortedDictionary<long, Dictionary<TagReference, RemoteTag>> _sortedUnusedTagMap;

        private TimerTask _processingTask;

        /// <summary>
        /// Names compare ignoring case, so "A" and "a" are the same cluster.
        /// </summary>
        private IDictionary<string, Cluster> _clusters = new Dictionary<string, Cluster>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Returns the live values collection, not a copy.
        /// </summary>
        internal IEnumerable<ICluster> Clusters
        {
            get { return _clusters.Values; }
        }

        private SubscriptionDispatcher _defaultSubscriptionDispatcher;

        private IDictionary<string, int> _datasourceClientHashes;

        private StalenessPeriodManager _stalenessPeriodManager;
        #endregion

        #region Utility Functions

        /// <summary>
        /// Receives the previous period so the staleness manager can move the tag from its old
        /// setting to the current one; the log line is built only when verbose tracing at level 30
        /// is on.
        /// </summary>
        public void StalenessPeriodChanged(RemoteTag remoteTag, int oldStalenessPeriod)
        {
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                string log;
                log = string.Format("Staleness Period for tag \"{0}\" changed from {1} to {2} (tolerance {3})%",
                    remoteTag.Reference.TagName, oldStalenessPeriod, remoteTag.StalenessPeriod, _stalenessPeriodTolerance);
                Logger.Trace(30, TraceEventType.Verbose, "PSIClient", "", log);
            }
            _stalenessPeriodManager.AddOrUpdateTag(remoteTag, oldStalenessPeriod);
        }

        #endregion
        #region Resolution Functions
        /// <summary>
        /// A known reference returns the same RemoteTag instance; a new one is created, stored as
        /// unresolved and sent out for TAG-EXISTS, which leaves it Initialising on a successful
        /// send or Unresolved with a quality from the send state. Resolve is called on both paths.
        /// </summary>
        public ITag ResolveTag(TagReference reference)
        {
            RemoteTag remoteTag = null;

            // add to unresolved list if not already there
            if ((_resolvedTags.TryGetValue(reference, out remoteTag)) ||
                (_unresolvedTags.TryGetValue(reference, out remoteTag)))
            {
                // tag resolution has a +ve refcount. if the tag is in the unused list, remove it
                if (_evictTimeout >= 0L && remoteTag.RefCount == 0)
                {
                    Dictionary<TagReference, RemoteTag> expiringTags = null;
                    _sortedUnusedTagMap.TryGetValue(remoteTag.EvictionTime, out expiringTags);
                    expiringTags.Remove(reference);
                    // Empty buckets are dropped so EvictExpiredTags never meets a key with no
                    // tags.
                    if (expiringTags.Count == 0)
                    {
                        _sortedUnusedTagMap.Remove(remoteTag.EvictionTime);
                    }
                    remoteTag.EvictionTime = 0L;
                }
            }
            else
            {
                remoteTag = new RemoteTag(this, reference);
                _unresolvedTags.Add(reference, remoteTag);
                // kick off the tag for resolution
                SendSingleTagExistsRequestToCluster(remoteTag, true);
            }

            remoteTag.Resolve();
            return remoteTag;
        }

        /// <summary>
        /// Queues the tag to be evicted one timeout from now. With a 5000 ms timeout a tag released
        /// at tick T lands in the bucket for T + 50,000,000. Tags released in the same tick share a
        /// bucket; Add throws if the same reference is already in it. Returns false, queueing
        /// nothing, when eviction is off.
        /// </summary>
        public bool EvictTag(ITag tag)
        {
            if (_evictTimeout < 0L)
                return false;
            RemoteTag remoteTag = (RemoteTag)tag;
            // always update eviction time
            remoteTag.EvictionTime = DateTime.Now.Ticks + _evictTimeout;

            // add ourselves to that time's quiver
            Dictionary<TagReference, RemoteTag> expiringTags = null;
            if (!_sortedUnusedTagMap.TryGetValue(remoteTag.EvictionTime, out expiringTags))
            {
                expiringTags = new Dictionary<TagReference, RemoteTag>();
                _sortedUnusedTagMap.Add(remoteTag.EvictionTime, expiringTags);
            }
            expiringTags.Add(remoteTag.Reference, remoteTag);
            return true;
        }
        #endregion

        internal SubscriptionDispatcher DefaultSubscriptionDispatcher
        {
            get { return (_defaultSubscriptionDispatcher); }
        }

        #region Tasks
        /// <summary>
        /// Eviction runs first so an expired tag still initialising is removed from the
        /// initialising list before the timeout pass could mark it timed out.
        /// </summary>
        private void ProcessingTask()
        {
            EvictExpiredTags();
            UnresolveTimedOutTags();

            ClientCounters.Instance.SetCounterValue(ClientCounters.ResolvedTags, _resolvedTags.Count);
            ClientCounters.Instance.SetCounterValue(ClientCounters.UnresolvedTags, _unresolvedTags.Count);
        }

        /// <summary>
        /// New tags are added at the front of the initialising list with no expiry time. Each pass
        /// stamps the unstamped run at the front with now plus the backoff, so stamps only grow
        /// towards the front and the back holds the oldest. The pass can therefore stop at the
        /// first stamped entry from the front and at the first unexpired entry from the back. With
        /// a 2000 ms backoff a request sent between passes times out on the first pass at least
        /// 2000 ms after it was stamped.
        /// </summary>
        private void UnresolveTimedOutTags()
        {
            #region Handle timeouts
            // processes (and deletes) all tags that are due to time out (per sending tag exists requests).

            // time now ...
            long timeNow = DateTime.Now.Ticks;
            // when will these request expire?
            long expiredTime = timeNow + (_resolveRetryBackoff * TimeSpan.TicksPerMillisecond);

            // foreach tag, set the expired time
            foreach (RemoteTag remoteTag in _initialisingTagsList)
            {
                // since we don't remove items from the initialising list until it times out the first entry without a timeout
                // is the place at which all new entries will be added
                // we just assume each new entry in the initialising list needs to be set with a timeout
                if (remoteTag.InitialisationExpiredTime != 0L)
                    break;
                // All entries stamped in one pass share the same expiry time.
                remoteTag.InitialisationExpiredTime = expiredTime;
            }

            while (_initialisingTagsList.Count > 0)
            {
                RemoteTag remoteTag = _initialisingTagsList.Last.Value;

                if (remoteTag.InitialisationExpiredTime > timeNow) // still pending resolution, so we assume no timeouts further on
                    break;

                // Timed-out tags stay in the unresolved dictionary, so a later cluster enable or
                // session connect can ask for them again.
                _initialisingTagsList.RemoveLast();
                // Outstanding replies are no longer counted once the tag has timed out.
                remoteTag.PendingTagExistsRequests = 0;
                remoteTag.UpdateRemoteTagDetails(RemoteTagStatus.Unresolved, Quality.BadTagResolveTimeout, null, null, null);
            }
            #endregion
        }

        /// <summary>
        /// Sent only to the session that answered TAG-EXISTS; its reply is handled by
        /// HandleTagResolvedEvent.
        /// </summary>
        private void SendSingleTagResolveRequest(SessionProxy session, TagReference reference)
        {
            ClientCounters.Instance.Increment(ClientCounters.ResolveRequestsPerSecond, 1L);
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Write("", "client sending RESOLVE-TAG request message (tag, server)", 30, TraceEventType.Verbose, "PSIClient",
                             reference, session.Session.Name);
            }
            session.Send(new MessagesV1.ResolveTagRequestMessage(reference));
        }

        /// <summary>
        /// A reference with no cluster name is sent only when exactly one cluster exists; with none
        /// or several it fails as no cluster specified. A named reference goes to that cluster,
        /// found ignoring case, or fails as no such cluster. When updateRemoteTagDetails is false
        /// the tag's state, list position and pending count are left untouched, which lets a
        /// resolved tag look for a better source without losing its current one.
        /// </summary>
        private void SendSingleTagExistsRequestToCluster(RemoteTag remoteTag, bool updateRemoteTagDetails)
        {
            ClientCounters.Instance.Increment(ClientCounters.ExistsRequestsPerSecond, 1L);

            ClusterSendState state = ClusterSendState.FailureNoClustersFound;
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Trace(30, TraceEventType.Verbose, "PSIClient", "",
                             "client sending TAG-EXISTS request to cluster (tag)", remoteTag.Reference);
            }

            // send TAG-EXISTS to the right cluster
            MessagesV1.TagExistsRequestMessage reqMessage = new MessagesV1.TagExistsRequestMessage(remoteTag.Reference);
            // Set by Cluster.Send to the number of requests it sent; it becomes the count of
            // replies the tag waits for.
            short numberSent = 0;

            // check if we have to send to all clusters, i.e. no cluster specified in reference
            if (remoteTag.Reference.ClusterName.Length == 0)
            {
                if (_clusters.Count == 1) // only do this if there is one cluster
                {
                    foreach (Cluster cluster in _clusters.Values)
                    {
                        state = cluster.Send(reqMessage, out numberSent);
                    }
                }
                else
                {
                    state = ClusterSendState.FailureNoClusterSpecified;
                }
            }
            else
            {
                Cluster cluster;
                if (_clusters.TryGetValue(remoteTag.Reference.ClusterName, out cluster))
                {
                    state = cluster.Send(reqMessage, out numberSent);
                }
                else
                {
                    state = ClusterSendState.FailureNoSuchCluster;
                }
            }
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Write("", "client sent (count) TAG-EXISTS request to cluster (tag)", 30, TraceEventType.Verbose, "PSIClient",
                             numberSent, remoteTag.Reference);
            }
            if (updateRemoteTagDetails)
            {
                if (state == ClusterSendState.Success)
                {
                    // A zero expiry time marks the entry for stamping on the next timer pass.
                    remoteTag.InitialisationExpiredTime = 0L;
                    _initialisingTagsList.AddFirst(remoteTag);
                    remoteTag.UpdateRemoteTagDetails(RemoteTagStatus.Initialising, Quality.BadWaitingForInitialData, null, null, null);
                    remoteTag.PendingTagExistsRequests = numberSent;
                }
                else
                {
                    // The tag stays in the unresolved dictionary, so a later cluster or session
                    // event can retry it.
                    remoteTag.UpdateRemoteTagDetails(RemoteTagStatus.Unresolved, SendStateToQuality(state), null, null, null);
                }
            }
        }

        /// <summary>
        /// Asks one session, used when a session connects or a datasource comes online. The same
        /// routing rule as the cluster path applies: a reference without a cluster name is sent
        /// only when a single cluster exists. An unresolved tag becomes Initialising waiting for
        /// one reply; any other tag just waits for one more.
        /// </summary>
        private void SendSingleTagExistsRequestToSession(RemoteTag remoteTag, SessionProxy sessionProxy)
        {
            ClientCounters.Instance.Increment(ClientCounters.ExistsRequestsPerSecond, 1L);

            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Write("", "client sending TAG-EXISTS request to session (tag, server)", 30, TraceEventType.Verbose, "PSIClient",
                             remoteTag.Reference, sessionProxy.Session.Name);
            }

            // send TAG-EXISTS to the right cluster
            bool sent = false;

            // check if we have to send to all clusters, i.e. no cluster specified in reference
            if (remoteTag.Reference.ClusterName.Length != 0 || _clusters.Count == 1)
            {
                sessionProxy.Send(new MessagesV1.TagExistsRequestMessage(remoteTag.Reference));
                // mark us down as having a request out
                sent = true;
            }

            if (sent)
            {
                if (remoteTag.Status == RemoteTagStatus.Unresolved)
                {
                    remoteTag.InitialisationExpiredTime = 0L;
                    _initialisingTagsList.AddFirst(remoteTag);
                    remoteTag.PendingTagExistsRequests = 1;
                    remoteTag.UpdateRemoteTagDetails(RemoteTagStatus.Initialising, Quality.BadWaitingForInitialData, null, null, null);
                }
                else
                {
                    ++remoteTag.PendingTagExistsRequests;
                }
            }
        }
        /// <summary>
        /// Several session failures collapse to SessionNotConnected, both not-found cases give
        /// BadClusterNotFound, and FailureUnknown or any value not listed gives BadGeneral.
        /// </summary>
        private Quality SendStateToQuality(ClusterSendState sendState)
        {
            switch (sendState)
            {
                case (ClusterSendState.Success):
                    return Quality.GoodGeneral;
                case (ClusterSendState.FailureNoClustersFound):
                    return Quality.BadClusterNotFound;
                case (ClusterSendState.FailureNoClusterSpecified):
                    return Quality.BadNoClusterSpecified;
                case (ClusterSendState.FailureNoSuchCluster):
                    return Quality.BadClusterNotFound;
                case (ClusterSendState.FailureClusterDisabled):
                    return Quality.BadClusterDisabled;
                case (ClusterSendState.FailureNoSessionsFound):
                    return Quality.SessionNotConnected;
                case (ClusterSendState.FailureSessionNotConnected):
                    return Quality.SessionNotConnected;
                case (ClusterSendState.FailureSessionCannotSend):
                    return Quality.SessionNotConnected;
                case (ClusterSendState.FailureUnknown):
                default:
                    return Quality.BadGeneral;
            }
        }
        #endregion

        #region Eviction

        /// <summary>
        /// Gathers tags in two phases: whole buckets are taken from the front of the sorted map
        /// until one lies in the future, then each gathered tag is taken out of whichever
        /// dictionary holds it and marked Evicted. Evicted tags are in neither dictionary, so a
        /// later ResolveTag for the same reference builds a new RemoteTag.
        /// </summary>
        private void EvictExpiredTags()
        {
            if (_evictTimeout < 0L)
                return;
            List<RemoteTag> unresolveTags = new List<RemoteTag>();

            // go through all the possible expiring tags
            // and evict them
            long timeNow = DateTime.Now.Ticks;
            while (_sortedUnusedTagMap.Count > 0)
            {
                // get the first set of expiring tags and see if it is ready to go
                SortedDictionary<long, Dictionary<TagReference, RemoteTag>>.Enumerator enumerator = _sortedUnusedTagMap.GetEnumerator();
                enumerator.MoveNext();
                // Keys are sorted, so the first future key means every later bucket is in the
                // future too.
                if (enumerator.Current.Key > timeNow)
                    break;

                // prepare unresolved batch
                foreach (RemoteTag remoteTag in enumerator.Current.Value.Values)
                {
                    unresolveTags.Add(remoteTag);
                }
                // now clean up regardless of what happens
                enumerator.Current.Value.Clear();
                _sortedUnusedTagMap.Remove(enumerator.Current.Key);
            }

            // processing the actual tags
            foreach (RemoteTag remoteTag in unresolveTags)
            {
                // set state and see happens
                if (_resolvedTags.ContainsKey(remoteTag.Reference))
                {
                    // Passing false drops the tag from the resolved dictionary without putting it
                    // back into the unresolved one.
                    UnresolveTag(remoteTag, false);
                }
                else
                {
                    _unresolvedTags.Remove(remoteTag.Reference);
                    if (remoteTag.Status == RemoteTagStatus.Initialising)
                    {
                        // An initialising tag must leave the list as well, or the timeout pass
                        // would later update a tag that has already been evicted.
                        _initialisingTagsList.Remove(remoteTag);
                    }
                }
                remoteTag.UpdateRemoteTagDetails(RemoteTagStatus.Evicted, Quality.BadOutOfService, null, null, null);
            }
        }

        #endregion

        #region Fork join helpers
        /// <summary>
        /// Yields each session removal task that is not null so the fork-join task waits for all of
        /// them before its completion callback runs.
        /// </summary>
        IEnumerator<ITask> StopClusters(ForkJoinTask fjTask)
        {
            foreach (Cluster cluster in _clusters.Values)
            {
                IList<SessionProxy> sessions;
                sessions = cluster.Sessions;
                foreach (SessionProxy sessionProxy in sessions)
                {
                    ITask task;
                    task = cluster.RemoveSession(sessionProxy.Session);
                    if (task != null)
                        yield return task;
                }
            }
        }
        #endregion

        /// <summary>
        /// Static, so one dispatcher of each kind serves every resolver instance; each registration
        /// supplies its own target.
        /// </summary>
        private static MessageDispatcher<ClientBase> _tagOperationDispatcher = new MessageDispatcher<ClientBase>();
        private static MessageDispatcher<SubscriptionDispatcher> _subscriptionDispatcher = new MessageDispatcher<SubscriptionDispatcher>();
        private static MessageDispatcher<RemoteTagResolver> _tagResolverDispatcher = new MessageDispatcher<RemoteTagResolver>();
        #region Private functions
        /// <summary>
        /// For cluster "A" and datasource "B" this gives "A.B", the key into the datasource client
        /// number map.
        /// </summary>
        string ConcatClusterDatasourceName(string clusterName, string datasourceName)
        {
            return clusterName + "." + datasourceName;
        }
        #endregion

        /// <summary>
        /// Taking a tag out of the resolved dictionary also resets its staleness period to 0. With
        /// moveToUnresolved true it goes back into the unresolved dictionary, where Add throws if
        /// the reference is already there.
        /// </summary>
        private void UnresolveTag(RemoteTag tag, bool moveToUnresolved)
        {
            _resolvedTags.Remove(tag.Reference);
            if (moveToUnresolved)
            {
                _unresolvedTags.Add(tag.Reference, tag);
            }

            tag.StalenessPeriod = 0;
        }

        #region Event Handlers
        /// <summary>
        /// An unresolved tag accepts the first session that says the tag exists, while a resolved
        /// tag accepts a later offer only if its key rates it better. Either way RESOLVE-TAG goes
        /// to that session and the pending count is lowered only when its reply arrives; a declined
        /// offer lowers the count here.
        /// </summary>
        [MessageHandler(typeof(MessagesV1.TagExistsReplyMessage))]
        private void HandleTagFoundEvent(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            MessagesV1.TagExistsReplyMessage eventMessage = (MessagesV1.TagExistsReplyMessage)message;
            bool haveSentTagResRequest = false;

            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Write("", "client received TAG-EXISTS reply (tag, priority, online, peerState, server)", 30, TraceEventType.Verbose, "PSIClient",
                             eventMessage.TagReference, eventMessage.DatasourcePriority, eventMessage.DatasourceOnlineStatus, eventMessage.DatasourcePeerState, sender.Session.Name);
            }
            RemoteTag remoteTag = null;
            if (_unresolvedTags.TryGetValue(eventMessage.TagReference, out remoteTag))
            {
                SendSingleTagResolveRequest(sender, eventMessage.TagReference);
                haveSentTagResRequest = true;
            }
            else
            {
                remoteTag = null;
                if (_resolvedTags.TryGetValue(eventMessage.TagReference, out remoteTag)
                    && remoteTag.RemoteTagKey.IsBetterOffer(
                       eventMessage.DatasourcePriority,
                       eventMessage.DatasourceOnlineStatus,
                       eventMessage.DatasourcePeerState
                       )
                    )
                {
                    SendSingleTagResolveRequest(sender, eventMessage.TagReference);
                    haveSentTagResRequest = true;
                }
            }

            // remoteTag is null only when the reference is unknown, and then there is nothing to
            // count.
            if (!haveSentTagResRequest && remoteTag != null)
            {
                --remoteTag.PendingTagExistsRequests;
            }
        }

        /// <summary>
        /// Each negative reply lowers the tag's pending count. When an unresolved tag's count
        /// reaches zero, no asked session has it: with requests sent to three sessions, the third
        /// negative reply marks it BadInvalidTag and takes it off the initialising list. A resolved
        /// tag only has its count lowered.
        /// </summary>
        [MessageHandler(typeof(MessagesV1.TagNotExistReplyMessage))]
        private void HandleTagNotFoundEvent(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            MessagesV1.TagNotExistReplyMessage eventMessage = (MessagesV1.TagNotExistReplyMessage)message;
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Write("", "client received TAG DOES NOT EXIST reply (tag, server)", 30, TraceEventType.Verbose, "PSIClient",
                             eventMessage.TagReference, sender.Session.Name);
            }

            RemoteTag remoteTag = null;
            if (_unresolvedTags.TryGetValue(eventMessage.TagReference, out remoteTag))
            {
                --remoteTag.PendingTagExistsRequests;
                if (remoteTag.PendingTagExistsRequests == 0)
                {
                    _initialisingTagsList.Remove(remoteTag);
                    remoteTag.UpdateRemoteTagDetails(RemoteTagStatus.Unresolved, Quality.BadInvalidTag, null, null, null);
                }
            }
            else if (_resolvedTags.TryGetValue(eventMessage.TagReference, out remoteTag))
            {
                --remoteTag.PendingTagExistsRequests;
            }
        }

        /// <summary>
        /// Turns a resolve reply into a RemoteTagKey tying the tag to the replying session and
        /// datasource. Online datasources give ResolvedOnline with GoodGeneral, offline ones
        /// ResolvedOffline with BadDeviceFailure. An unresolved tag takes the first reply; a
        /// resolved tag is updated only by a better offer. Both lower the pending count and may set
        /// the staleness period.
        /// </summary>
        [MessageHandler(typeof(MessagesV1.ResolveTagReplyMessage))]
        private void HandleTagResolvedEvent(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            MessagesV1.ResolveTagReplyMessage eventMessage = (MessagesV1.ResolveTagReplyMessage)message;
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Write("", "client received RESOLVE-TAG reply (tag, priority, online, peerState, server)", 30, TraceEventType.Verbose, "PSIClient",
                             eventMessage.TagReference, eventMessage.DatasourcePriority, eventMessage.DatasourceOnline, eventMessage.DatasourcePeerState, sender.Session.Name);
            }
            int datasourceClientHash = RemoteTagKey.DefaultDatasourceClientHash;
            if (eventMessage.DatasourceName != null)
            {
                ClusterSessionProxy sessionProxy = (ClusterSessionProxy)sender;
                string subscriptionName = ConcatClusterDatasourceName(sessionProxy.Cluster.Name, eventMessage.DatasourceName);

                // A name whose stored value equals DefaultDatasourceClientHash is given the next
                // number, Count + 1, so the first name gets 1 and the second 2. Entries are only
                // added, so a number is never reused.
                _datasourceClientHashes.TryGetValue(subscriptionName, out datasourceClientHash);
                if (datasourceClientHash == RemoteTagKey.DefaultDatasourceClientHash)
                {
                    datasourceClientHash = _datasourceClientHashes.Count + 1; // don't want to use the no subscription value
                    _datasourceClientHashes.Add(subscriptionName, datasourceClientHash);
                }
            }

            RemoteTag remoteTag = null;
            if (_unresolvedTags.TryGetValue(eventMessage.TagReference, out remoteTag))
            {
                // now resolved, so
                RemoteTagKey remoteTagKey = new RemoteTagKey(sender, eventMessage.TagHash, eventMessage.DatasourceHash, eventMessage.DatasourcePriority, eventMessage.DatasourceOnline, eventMessage.DatasourcePeerState, datasourceClientHash);
                RemoteTagStatus status = eventMessage.DatasourceOnline ? RemoteTagStatus.ResolvedOnline : RemoteTagStatus.ResolvedOffline;
                Quality quality = eventMessage.DatasourceOnline ? Quality.GoodGeneral : Quality.BadDeviceFailure;

                _unresolvedTags.Remove(eventMessage.TagReference);
                _resolvedTags.Add(eventMessage.TagReference, remoteTag);
                // A tag that already timed out is Unresolved and no longer in the list, so only an
                // initialising tag needs removing.
                if (remoteTag.Status == RemoteTagStatus.Initialising)
                {
                    _initialisingTagsList.Remove(remoteTag);
                }
                remoteTag.UpdateRemoteTagDetails(status, quality, remoteTagKey, eventMessage.DataType, eventMessage.Properties);
            }
            else
            {
                remoteTag = null;
                if (_resolvedTags.TryGetValue(eventMessage.TagReference, out remoteTag))
                {
                    if (remoteTag.RemoteTagKey.IsBetterOffer(
                        eventMessage.DatasourcePriority,
                        eventMessage.DatasourceOnline,
                        eventMessage.DatasourcePeerState))
                    {
                        // don't check for priority updates because if it IS a priority update
                        // this message is obsolete since a newer one will have
                        // been sent by the correct source
                        RemoteTagKey remoteTagKey = new RemoteTagKey(sender, eventMessage.TagHash, eventMessage.DatasourceHash, eventMessage.DatasourcePriority, eventMessage.DatasourceOnline, eventMessage.DatasourcePeerState, datasourceClientHash);
                        RemoteTagStatus status = eventMessage.DatasourceOnline ? RemoteTagStatus.ResolvedOnline : RemoteTagStatus.ResolvedOffline;
                        Quality quality = eventMessage.DatasourceOnline ? Quality.GoodGeneral : Quality.BadDeviceFailure;
                        remoteTag.UpdateRemoteTagDetails(status, quality, remoteTagKey, eventMessage.DataType, eventMessage.Properties);
                    }
                }
                else
                {
                    // Left null by TryGetValue, remoteTag skips the counting and staleness steps
                    // below.
                    Logger.Write("RemoteTagResolver received an offer for an unknown tag - " + eventMessage.TagReference, 0, TraceEventType.Warning, "PSIClient");
                }
            }

            if (remoteTag != null)
            {
                --remoteTag.PendingTagExistsRequests;
                if (_stalenessPeriod != 0)
                {
                    // With _stalenessPeriod at -1 the server's value is used; for example 5000
                    // configured overrides whatever the server sent.
                    int stalenessPeriod = (_stalenessPeriod == -1) ? eventMessage.StalenessPeriod : _stalenessPeriod;
                    remoteTag.StalenessPeriod = stalenessPeriod;
                }
            }
        }

        /// <summary>
        /// Reports the datasource's connection change to the client, then checks each resolved tag.
        /// Tags served by this datasource over this session either get a new online key, are
        /// collected to be unresolved and re-asked when the datasource went offline, or take on a
        /// new priority and peer state. Tags served over another session through the same cluster
        /// datasource ask this session when its offer is better. Collected tags are handled after
        /// the loop, since the dictionary cannot change while it is enumerated.
        /// </summary>
        [MessageHandler(typeof(MessagesV1.DatasourceStatusMessage))]
        private void HandleDatasourceStatusChangedEvent(SessionProxy sender, IMessage message, ITask originatingTask)
        {
            List<RemoteTag> unresolveTags = new List<RemoteTag>();
            MessagesV1.DatasourceStatusMessage eventMessage = (MessagesV1.DatasourceStatusMessage)message;
            _client.OnIOStateChanged(eventMessage.DatasourceName, eventMessage.DatasourceOnlineStatus ? IOServerStateChange.Connected : IOServerStateChange.Disconnected);
            if (Logger.ShouldLog(30, TraceEventType.Verbose, "PSIClient"))
            {
                Logger.Write("", "client received DATASOURCE-STATUS reply (dsName, online, priority, peerState, server)", 30, TraceEventType.Verbose, "PSIClient",
                             eventMessage.DatasourceName, eventMessage.DatasourceOnlineStatus, eventMessage.DatasourcePriority, eventMessage.DatasourcePeerState, sender.Session.Name);
            }
            int datasourceClientHash = RemoteTagKey.DefaultDatasourceClientHash;
            if (eventMessage.DatasourceName != null)
            {
                ClusterSessionProxy sessionProxy = (ClusterSessionProxy)sender;
                string subscriptionName = ConcatClusterDatasourceName(sessionProxy.Cluster.Name, eventMessage.DatasourceName);

                _datasourceClientHashes.TryGetValue(subscriptionName, out datasourceClientHash);
                if (datasourceClientHash == RemoteTagKey.DefaultDatasourceClientHash)
                {
                    datasourceClientHash = _datasourceClientHashes.Count + 1; // don't want to use the no subscription value
                    _datasourceClientHashes.Add(subscriptionName, datasourceClientHash);
                }
            }

            foreach (RemoteTag remoteTag in _resolvedTags.Values)
            {
                // find any tags that are connected to this datasource
                if (remoteTag.RemoteTagKey.DatasourceHash == eventMessage.DatasourceHash &&
                    remoteTag.RemoteTagKey.Session == sender)
                {
                    // found one (hash check not necssary, but added to be safe)
                    if (eventMessage.DatasourceOnlineStatus != remoteTag.RemoteTagKey.DatasourceOnline)
                    {
                        // if the status is online and it was offline, update our status (dont do update dispatch) or
                        // if the status is offline and the (connected-to) datasources just went offline, send exist updates for that tag
                        if (eventMessage.DatasourceOnlineStatus)
                        {
                            // The tag hash, data type and properties are carried over from the
                            // current key and tag; only the datasource details change.
                            RemoteTagKey remoteTagKey = new RemoteTagKey(sender, remoteTag.RemoteTagKey.TagHash, eventMessage.DatasourceHash, eventMessage.DatasourcePriority, eventMessage.DatasourceOnlineStatus, eventMessage.DatasourcePeerState, datasourceClientHash);
                            remoteTag.UpdateRemoteTagDetails(RemoteTagStatus.ResolvedOnline, Quality.GoodGeneral, remoteTagKey, remoteTag.DataType, remoteTag.PropertyIds);
                        }
                        else
                        {
                            // keep track of possibility to unresolve (its undefined to be modifying a collection during its enumeration)
                            unresolveTags.Add(remoteTag);
                        }
                    }
                    else if (eventMessage.DatasourceOnlineStatus &&
                             (remoteTag.RemoteTagKey.DatasourcePriority != eventMessage.DatasourcePriority ||
                              remoteTag.RemoteTagKey.DatasourcePeerState != eventMessage.DatasourcePeerState)
                            )
                    {
                        // The re-request leaves the tag resolved and its state untouched, so it
                        // keeps its current source until a better reply arrives.
                        if (eventMessage.DatasourcePriority > remoteTag.RemoteTagKey.DatasourcePriority)
                        {
                            // if were were dropping in priority, do a re-request
                            SendSingleTagExistsRequestToCluster(remoteTag, false);
                        }
                        // update ourselves
                        remoteTag.RemoteTagKey.DatasourcePriority = eventMessage.DatasourcePriority;
                        remoteTag.RemoteTagKey.DatasourcePeerState = eventMessage.DatasourcePeerState;
                    }
                }
                else if (
                    remoteTag.RemoteTagKey.DatasourceClientHash != RemoteTagKey.DefaultDatasourceClientHash &&
                    remoteTag.RemoteTagKey.DatasourceClientHash == datasourceClientHash &&
                    remoteTag.RemoteTagKey.Session != sender &&
                    remoteTag.RemoteTagKey.IsBetterOffer(
                        eventMessage.DatasourcePriority,
                        eventMessage.DatasourceOnlineStatus,
                        eventMessage.DatasourcePeerState)
                    )
                {
                    // we were using another datasource, if the subscription has just started, we ask this new
                    // datasource if its preferable to the existing connected datasource
                    SendSingleTagExistsRequestToSession(remoteTag, sender);
                }
            }

            // if any tags were sent for unresolving by the above foreach do it.
            foreach (RemoteTag tag in unresolveTags)
            {
                // The tag goes back to the unresolved dictionary first so the TAG-EXISTS replies
                // find it there and resolve it afresh.
                UnresolveTag(tag, true);
                SendSingleTagExistsRequestToCluster(tag, true);
            }
        }

        #region Cluster events
        /// <summary>
        /// A reference with no cluster name matches every cluster. Enabled sends TAG-EXISTS again
        /// for each matching unresolved tag. Any other state moves matching resolved tags back to
        /// unresolved and marks every matching unresolved tag, moved or not, Unresolved with
        /// BadClusterDisabled, taking initialising ones off the list.
        /// </summary>
        private void HandleClusterStateChangedEvent(ICluster cluster)
        {
            string clusterName = cluster.Name;
            List<RemoteTag> unresolveTags;

            if (cluster.State == ClusterState.Enabled)
            {
                foreach (RemoteTag remoteTag in _unresolvedTags.Values)
                {
                    if (!remoteTag.Reference.HasClusterName ||
                         remoteTag.Reference.ClusterName == clusterName)
                    {
                        SendSingleTagExistsRequestToCluster(remoteTag, true);
                    }
                }
            }
            else
            {
                unresolveTags = new List<RemoteTag>();
                // change all live tags over to non-live
                foreach (RemoteTag remoteTag in _resolvedTags.Values)
                {
                    if (!remoteTag.Reference.HasClusterName ||
                        remoteTag.Reference.ClusterName == clusterName)
                    {
                        unresolveTags.Add(remoteTag);
                    }
                }
                foreach (RemoteTag remoteTag in unresolveTags)
                {
                    // Moved tags become Unresolved before the later loop runs, so they never take
                    // the Initialising branch there.
                    UnresolveTag(remoteTag, true);
                    remoteTag.UpdateRemoteTagDetails(RemoteTagStatus.Unresolved, Quality.BadClusterDisabled, null, null, null);
                }

                // update up all requesting tags status
                foreach (RemoteTag remoteTag in _unresolvedTags.Values)
                {
                    if (!remoteTag.Reference.HasClusterName ||
                        remoteTag.Reference.ClusterName == clusterName)
                    {
                        if (remoteTag.Status == RemoteTagStatus.Initialising)
                        {
                            _initialisingTagsList.Remove(remoteTag);
                        }
                        remoteTag.UpdateRemoteTagDetails(RemoteTagStatus.Unresolved, Quality.BadClusterDisabled, null, null, null);
                    }
                }
            }
        }

        /// <summary>
        /// Every matching unresolved tag is asked on the new session. A matching resolved tag is
        /// asked only when its source has priority above 1 or is offline; tags online at priority 1
        /// are left alone.
        /// </summary>
        private void HandleSessionConnectedEvent(ICluster cluster, SessionProxy sessionProxy)
        {
            string clusterName = cluster.Name;

            // ask the new session about unresolved tags
            // if tag is already resolved, also add this new datasource
            foreach (RemoteTag remoteTag in _unresolvedTags.Values)
            {
                if (!remoteTag.Reference.HasClusterName ||
                     remoteTag.Reference.ClusterName == clusterName)
                {
                    SendSingleTagExistsRequestToSession(remoteTag, sessionProxy);
                }
            }
            foreach (RemoteTag remoteTag in _resolvedTags.Values)
            {
                if (!remoteTag.Reference.HasClusterName ||
                    remoteTag.Reference.ClusterName == clusterName)
                {
                    if (remoteTag.RemoteTagKey.DatasourcePriority > 1 || !remoteTag.RemoteTagKey.DatasourceOnline)
                    {
                        SendSingleTagExistsRequestToSession(remoteTag, sessionProxy);
                    }
                }
            }
        }

        /// <summary>
        /// Every resolved tag served by the lost session goes back to unresolved and is asked of
        /// its cluster again, becoming Initialising or Unresolved by the send result. Unresolved
        /// tags are not touched; waiting ones time out in the timer pass. The default subscription
        /// dispatcher is told last.
        /// </summary>
        private void HandleSessionDisconnectedEvent(ICluster cluster, SessionProxy sessionProxy)
        {
            List<RemoteTag> unresolveTags = new List<RemoteTag>();
            // change the remote tags over that are attached to this session.
            foreach (RemoteTag remoteTag in _resolvedTags.Values)
            {
                // unresolved tags will complete their timeout at the task level.

                // any tag that was being serviced by this sesion should be either taken away and sent back for increasing the count
                // (which by definition should then take it to off/disconnected)
                if (remoteTag.RemoteTagKey.Session == sessionProxy)
                {
                    unresolveTags.Add(remoteTag);
                }
            }
            foreach (RemoteTag remoteTag in unresolveTags)
            {
                UnresolveTag(remoteTag, true);
                SendSingleTagExistsRequestToCluster(remoteTag, true);
            }
            _defaultSubscriptionDispatcher.SessionDisconnected(sessionProxy);
        }
        #endregion
        #endregion

        #region Members

        /// <summary>
        /// Set in the constructor and only handed out through the DelayedEnqueueManager property;
        /// nothing else here uses it.
        /// </summary>
        private DelayedEnqueueManager _delayedEnqueueManager;

        #endregion
    }
}
