/*
 * Keeps a scheduler's schedules, resource operating modes, special-day categories and special days
 * in step with a redundant peer over session proxies. The instance connects out through one
 * redundant session proxy and also wraps each session the server adds. It registers the same
 * static dispatcher on every proxy, so the attribute-tagged handlers below answer whichever side
 * sends. Once the outgoing session is peer-authenticated at a high enough message version, a full
 * pull runs as a chain of request/reply pairs: start; then, for each of the four kinds, a batched
 * key-and-modified-time listing, a request for newer or missing items and the item replies; then
 * an end exchange. Between pulls, single changes are pushed as notifications and applied with the
 * same rule: the newer modified time wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using Torleren.Platform.Xml;
using Torleren.Platform.PSI;

namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// Why redundancy stopped working. Only Disconnect makes OnRedundancyFailed reset both
    /// synchronisation statuses to pending; the other reasons leave them as they are.
    /// </summary>
    public enum RedundancyFailedReason
    {
        /// <summary>
        /// Raised when the outgoing redundant session drops.
        /// </summary>
        Disconnect,
        /// <summary>
        /// Raised when the outgoing redundant session could not connect.
        /// </summary>
        ConnectFailed,
        /// <summary>
        /// Raised on connect when the peer's message version is below the minimum this class checks
        /// for before synchronising.
        /// </summary>
        LegacyVersion
    };

    /// <summary>
    /// Receives the reason when the outgoing redundant link fails or the peer is too old.
    /// </summary>
    public delegate void RedundancyFailedEventHandler(RedundancyFailedReason failureReason);
    /// <summary>
    /// Synchronisation started event handler delegate
    /// </summary>
    public delegate void SynchronisationStartedEventHandler(Scheduler.SchedulerIdentifier schedulerIdentifier);
    /// <summary>
    /// Synchronisation completed event handler delegate
    /// </summary>
    public delegate void SynchronisationCompletedEventHandler(Scheduler.SchedulerIdentifier schedulerIdentifier);
    /// <summary>
    /// Synchronisation notification completed event handler delegate
    /// </summary>
    public delegate void SynchronisationNotificationCompletedEventHandler();
    /// <summary>
    /// Receives the peer's run state, or RunState.Unknown when the status request could not be
    /// sent.
    /// </summary>
    public delegate void PeerStatusReceivedEventHandler(RunState state);
    /// <summary>
    /// Receives the field values the peer returned for a resource runtime-info request, together
    /// with the task the dispatcher passed with the reply.
    /// </summary>
    public delegate void ResourceRuntimeInfoReceivedEventHandler(ITask originatingTask, Dictionary<string, IConvertible> fields);

    /// <summary>
    /// Each instance plays both roles. As the side that connected out, it pulls data and tracks
    /// SynchronisationStatus. As the side a peer connected to, it serves listings and item details
    /// and tracks PeerSynchronisationStatus.
    /// </summary>
    public class RedundancyManager
    {
        /// <summary>
        /// Progress of a full pull. The constructor starts this side at NoSyncRequired, and
        /// Initialise moves both statuses to SyncPending.
        /// </summary>
        public enum SynchronisationStages
        {
            SyncCompleted = 0,
            SyncPending = 1,
            SyncInProgress = 2,
            /// <summary>
            /// Set only by the constructor in this class, so it marks an instance on which
            /// Initialise has not yet run.
            /// </summary>
            NoSyncRequired = 128
        }
    
        /// <summary>
        /// Static, so every instance and proxy shares one dispatcher; each
        /// RegisterMessageDispatcher call pairs it with this instance.
        /// </summary>
        private static readonly MessageDispatcher<RedundancyManager> _dispatcher = new MessageDispatcher<RedundancyManager>();
        
        /// <summary>
        /// This side's own pull from the peer: SyncInProgress once StartSynchronisation sends the
        /// start request, SyncCompleted when the end reply arrives, back to SyncPending on
        /// disconnect.
        /// </summary>
        public SynchronisationStages SynchronisationStatus { get; private set; }
        /// <summary>
        /// The peer's pull from this side, inferred from the requests it sends here: SyncInProgress
        /// on its start request and SyncCompleted on its end request.
        /// </summary>
        public SynchronisationStages PeerSynchronisationStatus { get; private set; }
        
        /// <summary>
        /// Batch size for the key-and-time listings. For example, 250 schedules go out as 100, 100
        /// and a final 50 marked Last. Exactly 200 give 100, 100 and an empty final batch, and an
        /// empty collection gives one empty batch marked Last.
        /// </summary>
        private readonly int MaxObjectInMessage = 100;

        /// <summary>
        /// Sent in this side's start and end requests and passed to the started and completed
        /// events for its own pull.
        /// </summary>
        private Scheduler.SchedulerIdentifier _schedulerIdentifier;
        /// <summary>
        /// The local stores that merges write into and that listings and replies read from.
        /// </summary>
        private ScheduleConfigEntries _logicalScheduleEntries;
        private ResourceTree _resourceTree;
        private SpecialDayCategories _specialDayCategories;
        /// <summary>
        /// Supplies the run state for peer status replies and each resource's current state for
        /// runtime-info replies.
        /// </summary>
        private RuntimeTransitionsManager _runtimeTransitionsManager;
        /// <summary>
        /// Handed to every SessionProxy created here.
        /// </summary>
        private ITaskQueue _taskQueue;
        private IServer _server;
        private ISession _redundantSession;
        /// <summary>
        /// Proxy over the outgoing session to the peer. The constructor builds it only when both
        /// the redundant session and the server are non-null.
        /// </summary>
        private SessionProxy _redundantSessionProxy;
        /// <summary>
        /// Incoming peer proxies that have reached Connected, each keyed by itself. A proxy created
        /// in AddServerPeerSession enters this dictionary only when its Connected event fires.
        /// </summary>
        private Dictionary<SessionProxy, SessionProxy> _serverPeerSessionProxy = new Dictionary<SessionProxy, SessionProxy>();

        public event RedundancyFailedEventHandler RedundancyFailed;
        public event SynchronisationStartedEventHandler SynchronisationStarted;
        public event SynchronisationCompletedEventHandler SynchronisationCompleted;
        /// <summary>
        /// Raised after each single-item notification has been merged, whether or not the merge
        /// changed anything.
        /// </summary>
        public event SynchronisationNotificationCompletedEventHandler SynchronisationNotificationCompleted;
        public event PeerStatusReceivedEventHandler PeerStatusReceived;
        public event ResourceRuntimeInfoReceivedEventHandler ResourceRuntimeInfoReceived;

        /// <summary>
        /// Stores the shared stores and sessions. The outgoing proxy is created only when both
        /// redundantSession and server are supplied.
        /// </summary>
        public RedundancyManager(Scheduler.SchedulerIdentifier schedulerIdentifier, ScheduleConfigEntries logicalScheduleEntries, ResourceTree resourceTree, SpecialDayCategories specialDayCategories,
            RuntimeTransitionsManager runtimeTransitionsManager, ITaskQueue taskQueue, IServer server, ISession redundantSession)
        {
            _taskQueue = taskQueue;
            _schedulerIdentifier= schedulerIdentifier;
            _logicalScheduleEntries = logicalScheduleEntries;
            _resourceTree = resourceTree;
            _specialDayCategories = specialDayCategories;
            _runtimeTransitionsManager = runtimeTransitionsManager;
            _server = server;
            _redundantSession = redundantSession;
            // Stays NoSyncRequired until Initialise runs. Until then PeerSynchronisationStatus
            // keeps the enum default, 0, which is SyncCompleted.
            SynchronisationStatus = SynchronisationStages.NoSyncRequired;

            if (redundantSession != null && server != null)
            {
                _redundantSessionProxy = new SessionProxy(redundantSession, taskQueue);
            }
        }

        /// <summary>
        /// Moves both statuses to pending and hooks the outgoing proxy's connection events and
        /// message dispatcher before attaching it. It then subscribes to the server so that later
        /// incoming sessions get wrapped too.
        /// </summary>
        public void Initialise()
        {
            SynchronisationStatus = SynchronisationStages.SyncPending;
            PeerSynchronisationStatus = SynchronisationStages.SyncPending;

            // The redundant sesion is the one we are connecting to.
            _redundantSessionProxy.Connected += HandleRedundantSessionConnectedEvent;
            _redundantSessionProxy.Disconnected += HandleRedundantSessionDisconnectedEvent;
            _redundantSessionProxy.AuthenticationChanged += HandleRedundantSesionAuthenticationChangedEvent;
            _redundantSessionProxy.ConnectFailed += HandleRedundantSessionConnectFailedEvent;
            _redundantSessionProxy.RegisterMessageDispatcher(this, _dispatcher);
            _redundantSessionProxy.Attach();

            // The server peer sessions are the ones that are connected to us.
            _server.SessionAdded += AddServerPeerSession;
        }

        /// <summary>
        /// Undoes Initialise: it stops watching for new server sessions, unhooks and detaches the
        /// outgoing proxy, then detaches every incoming proxy held in the dictionary.
        /// </summary>
        public void Uninitialise()
        {
            _server.SessionAdded -= AddServerPeerSession;

            _redundantSessionProxy.Connected -= HandleRedundantSessionConnectedEvent;
            _redundantSessionProxy.Disconnected -= HandleRedundantSessionDisconnectedEvent;
            _redundantSessionProxy.AuthenticationChanged -= HandleRedundantSesionAuthenticationChangedEvent;
            _redundantSessionProxy.ConnectFailed -= HandleRedundantSessionConnectFailedEvent;
            _redundantSessionProxy.UnRegisterMessageDispatcher(_dispatcher);
            _redundantSessionProxy.Detach();

            // Disconnect the server peer sessions.
            foreach (SessionProxy serverPeerSessionProxy in _serverPeerSessionProxy.Values)
            {
                serverPeerSessionProxy.Disconnected -= HandleServerPeerSessionDisconnectedEvent;
                serverPeerSessionProxy.UnRegisterMessageDispatcher(_dispatcher);
                serverPeerSessionProxy.Detach();
            }
            
            // Cleared after the loop, because removing entries inside the foreach would change the
            // dictionary being enumerated.
            _serverPeerSessionProxy.Clear();
        }

        /// <summary>
        /// Pushes one resource's mode, state and drmode with its modified time; the receiver
        /// applies them only if its own copy is strictly older. If the peer link is not ready,
        /// nothing is sent and no error is reported.
        /// </summary>
        public void SendResourceOperatingModeModification(Resource resource)
        {
            Dictionary<string, IConvertible> fields = new Dictionary<string, IConvertible>();

            fields.Add("mode", (IConvertible)resource.GetfieldData("mode"));
            fields.Add("state", (IConvertible)resource.GetfieldData("state"));
            fields.Add("drmode", (IConvertible)resource.GetfieldData("drmode"));

            // Last is false because notifications are single items, not part of a batch chain.
            TrySendToPeer(new ResourceOperatingModeInfoNotificationMessage(resource.FullName(), fields, resource.ModifiedTime, false));
        }

        /// <summary>
        /// Pushes one schedule entry through the same add-or-update merge the full pull uses. It is
        /// dropped silently when the peer link is not ready.
        /// </summary>
        public void SendScheduleModification(ScheduleConfigEntry scheduleEntry)
        {
            TrySendToPeer(new ScheduleInfoNotificationMessage(new ScheduleInfo(scheduleEntry), false));
        }

        /// <summary>
        /// Pushes a category's name, id, modified time and deleted flag; dropped silently when the
        /// peer link is not ready.
        /// </summary>
        public void SendSpecialDayCategoryModification(SpecialDayCategory category)
        {
            TrySendToPeer(new SpecialDayCategoryInfoNotificationMessage(category.Name, category.Id, category.ModifiedTime, category.Deleted, false));
        }

        /// <summary>
        /// Pushes one special day with its category id, so the receiver can place it in the right
        /// category if it is new there.
        /// </summary>
        public void SendSpecialDayModification(SpecialDay day)
        {
            TrySendToPeer(new SpecialDayInfoNotificationMessage(day.Category.Id,
                                                                day.Name,
                                                                day.Id,
                                                                (Timestamp)day.Start,
                                                                (Timestamp)day.End,
                                                                day.ModifiedTime,
                                                                day.Deleted,
                                                                false));            
        }

        /// <summary>
        /// Asks the peer for its run state; the answer arrives later through PeerStatusReceived.
        /// When the request cannot be sent, the event fires at once with RunState.Unknown so the
        /// caller still gets a callback.
        /// </summary>
        public void SendPeerStatusRequest()
        {
            bool succeeded = TrySendToPeer(new PeerStatusRequestMessage());

            if (!succeeded)
            {
                if (PeerStatusReceived != null)
                {
                    PeerStatusReceived(RunState.Unknown);
                }
            }
        }

        /// <summary>
        /// Asks the peer for one resource's runtime fields as an async request bound to task and
        /// disconnectHandler. It returns false without sending when the peer link is not ready. The
        /// message id is taken from the outgoing proxy's NextMessageId.
        /// </summary>
        public bool SendResourceRuntimeInfoRequest(Resource resource, ITask task, AsyncMessageDisconnectHandler disconnectHandler)
        {
            List<ISynchronisable<string>> resourceList = new List<ISynchronisable<string>>();
            resourceList.Add(resource);

            return TryAsyncSendToPeer(new ResourceRuntimeInfoAsyncRequestMessage(_redundantSessionProxy.NextMessageId(), resourceList), task, disconnectHandler);
        }

        /// <summary>
        /// Resetting to SyncPending on a disconnect matters: a drop in the middle of a pull would
        /// otherwise leave SyncInProgress, and StartSynchronisation would refuse every later start.
        /// A failed connect or a legacy peer leaves both statuses untouched.
        /// </summary>
        protected virtual void OnRedundancyFailed(RedundancyFailedReason failureReason)
        {
            if (failureReason == RedundancyFailedReason.Disconnect)
            {
                SynchronisationStatus = SynchronisationStages.SyncPending;
                PeerSynchronisationStatus = SynchronisationStages.SyncPending;
            }

            if (RedundancyFailed != null)
            {
                RedundancyFailed(failureReason);
            }
        }

        /// <summary>
        /// Raised for this side's own pull with its identifier, and also when the peer starts
        /// pulling from here, with the peer's identifier.
        /// </summary>
        protected virtual void OnSynchronisationStarted(Scheduler.SchedulerIdentifier schedulerIdentifier)
        {
            if (SynchronisationStarted != null)
            {
                SynchronisationStarted(schedulerIdentifier);
            }
        }

        /// <summary>
        /// Raised when either direction of a pull finishes, with the identifier of the side that
        /// was pulling.
        /// </summary>
        protected virtual void OnSynchronisationCompleted(Scheduler.SchedulerIdentifier schedulerIdentifier)
        {
            if (SynchronisationCompleted != null)
            {
                SynchronisationCompleted(schedulerIdentifier);
            }
        }

        protected virtual void OnSynchronisationNotificationCompleted()
        {
            if (SynchronisationNotificationCompleted != null)
            {
                SynchronisationNotificationCompleted();
            }
        }

        /// <summary>
        /// A peer below the minimum message version is reported as LegacyVersion. Otherwise a pull
        /// is attempted, but StartSynchronisation still needs peer-level authentication, which may
        /// arrive only later through AuthenticationChanged.
        /// </summary>
        private void HandleRedundantSessionConnectedEvent(SessionProxy sender)
        {
            if (sender.MessageVersion >= ProductVersion.VERSION_V720_SP3)
            {
                StartSynchronisation(sender);
            }
            else
            {
                OnRedundancyFailed(RedundancyFailedReason.LegacyVersion);
            }
        }

        private void HandleRedundantSessionConnectFailedEvent(SessionProxy sender)
        {
            OnRedundancyFailed(RedundancyFailedReason.ConnectFailed);
        }

        /// <summary>
        /// Goes through OnRedundancyFailed, which also resets both statuses to pending.
        /// </summary>
        private void HandleRedundantSessionDisconnectedEvent(SessionProxy sender)
        {
            OnRedundancyFailed(RedundancyFailedReason.Disconnect);
        }

        /// <summary>
        /// Lets the pull start once the session becomes peer-authenticated after connecting.
        /// Because a completed status does not block StartSynchronisation, a later authentication
        /// change starts a fresh pull.
        /// </summary>
        private void HandleRedundantSesionAuthenticationChangedEvent(SessionProxy sender)
        {
            StartSynchronisation(sender);
        }

        /// <summary>
        /// Wraps a session the server accepted and attaches it with the shared dispatcher, so the
        /// peer can run its pull against this side. The proxy joins _serverPeerSessionProxy only
        /// when Connected fires.
        /// </summary>
        private void AddServerPeerSession(ISession session)
        {
            SessionProxy serverPeerSessionProxy = new SessionProxy(session, _taskQueue);
            serverPeerSessionProxy.Connected += HandleServerPeerSessionConnectedEvent;
            serverPeerSessionProxy.Disconnected += HandleServerPeerSessionDisconnectedEvent;
            serverPeerSessionProxy.RegisterMessageDispatcher(this, _dispatcher);
            serverPeerSessionProxy.Attach();
        }

        private void HandleServerPeerSessionConnectedEvent(SessionProxy sender)
        {
            // Uses indexer assignment, so a repeated Connected for the same proxy overwrites the
            // entry instead of throwing as Add would.
            _serverPeerSessionProxy[sender] = sender;
        }

        /// <summary>
        /// Unhooks and detaches the proxy, then drops it from the dictionary. Remove simply returns
        /// false if the proxy never connected.
        /// </summary>
        private void HandleServerPeerSessionDisconnectedEvent(SessionProxy sender)
        {
            sender.Connected -= HandleServerPeerSessionConnectedEvent;
            sender.Disconnected -= HandleServerPeerSessionDisconnectedEvent;
            sender.UnRegisterMessageDispatcher(_dispatcher);
            sender.Detach();

            _serverPeerSessionProxy.Remove(sender);
        }

        /// <summary>
        /// Starts this side's pull only on a peer-authenticated session at the minimum message
        /// version, and never while one is already in progress. A pending or completed status lets
        /// it run.
        /// </summary>
        private void StartSynchronisation(SessionProxy sender)
        {
            if (sender.AuthenticationLevel == SessionAuthenticationLevel.Peer &&
                sender.State == ConnectionState.Authenticated &&
                sender.MessageVersion >= ProductVersion.VERSION_V720_SP3)
            {
                if (SynchronisationStatus != SynchronisationStages.SyncInProgress)
                {
                    SynchronisationStatus = SynchronisationStages.SyncInProgress;

                    OnSynchronisationStarted(_schedulerIdentifier);

                    // Always sent on the outgoing proxy. The peer answers with
                    // StartSchedulingSyncReply, which drives the rest of the chain from this side.
                    _redundantSessionProxy.Send(new StartSchedulingSyncRequestMessage(_schedulerIdentifier));
                }
            }
        }

        /// <summary>
        /// Runs on the side being pulled from. It records that the peer is pulling, raises
        /// SynchronisationStarted with the peer's identifier and echoes that identifier back as the
        /// acknowledgement.
        /// </summary>
        [MessageHandler(typeof(StartSchedulingSyncRequestMessage))]
        private void HandleStartSchedulingSyncRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            PeerSynchronisationStatus = SynchronisationStages.SyncInProgress;

            StartSchedulingSyncRequestMessage req = request as StartSchedulingSyncRequestMessage;
            
            OnSynchronisationStarted(req.SchedulerIdentifier);

            StartSchedulingSyncReplyMessage reply = new StartSchedulingSyncReplyMessage(req.SchedulerIdentifier);
            sender.Send(reply);
        }

        /// <summary>
        /// Runs on the pulling side: the acknowledgement triggers the first listing request, for
        /// schedules.
        /// </summary>
        [MessageHandler(typeof(StartSchedulingSyncReplyMessage))]
        private void HandleStartSchedulingSyncReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            sender.Send(new ModifiedSchedulesRequestMessage());
        }

        /// <summary>
        /// Serves the schedule listing in batches of MaxObjectInMessage. Each full batch goes out
        /// with Last false, and the listing always ends with one Last-true batch, possibly empty,
        /// so the puller can tell when it is over. The puller reads only each item's key and
        /// modified time.
        /// </summary>
        [MessageHandler(typeof(ModifiedSchedulesRequestMessage))]
        private void HandleModifiedSchedulesRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            List<ISynchronisable<int>> list = new List<ISynchronisable<int>>();

            foreach (ScheduleConfigEntry schedule in _logicalScheduleEntries)
            {
                list.Add(schedule);

                if(list.Count >= MaxObjectInMessage)
                {
                    sender.Send(new ModifiedSchedulesReplyMessage(list, false));
                    list = new List<ISynchronisable<int>>();
                }
            }

            sender.Send(new ModifiedSchedulesReplyMessage(list, true));
        }

        /// <summary>
        /// Keeps keys that are missing locally or held locally with a strictly older modified time.
        /// Example: the peer lists id 7 at time 10. Local id 7 at time 8 is requested, at time 10
        /// it is not, and a missing id 7 is requested. The batch's Last flag is copied into the
        /// request, so only the final batch ends the schedule phase.
        /// </summary>
        [MessageHandler(typeof(ModifiedSchedulesReplyMessage))]
        private void HandleModifiedSchedulesReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            ModifiedSchedulesReplyMessage msg = (reply as ModifiedSchedulesReplyMessage);
            List<ISynchronisable<int>> list = new List<ISynchronisable<int>>();
           
            foreach (ISynchronisable<int> synch in msg.List)
            {
                ScheduleConfigEntry entry = null;
                
                if (_logicalScheduleEntries.TryGetValue(synch.GetKey(), out entry))
                {
                   if (entry.Schedule.ModifiedTime < synch.GetModifiedTime())
                   {
                       list.Add(synch);
                   }
                }
                else
                {
                    list.Add(synch);
                }
            }

            sender.Send(new ScheduleInfoRequestMessage(list, msg.Last));
        }

        /// <summary>
        /// Replies once per requested schedule that still exists here, each with Last false; a key
        /// removed since the listing gets no reply. When the request carries Last, a terminator
        /// with null ScheduleInfo follows, even if the list was empty.
        /// </summary>
        [MessageHandler(typeof(ScheduleInfoRequestMessage))]
        private void HandleScheduleInfoRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            ScheduleInfoRequestMessage req = request as ScheduleInfoRequestMessage;
            
            foreach (ISynchronisable<int> synch in req.List)
            {
                ScheduleConfigEntry entry = null;

                if (_logicalScheduleEntries.TryGetValue(synch.GetKey(), out entry))
                {
                    ScheduleInfoReplyMessage reply = new ScheduleInfoReplyMessage(new ScheduleInfo(entry), false);
                    sender.Send(reply);
                }
            }

            if (req.Last)
            {
                sender.Send(new ScheduleInfoReplyMessage(null, true));
            }
        }

        /// <summary>
        /// Merges each schedule; SynchroniseScheduleEntries ignores the null ScheduleInfo of the
        /// terminator. The terminator moves the pull on to resource operating modes.
        /// </summary>
        [MessageHandler(typeof(ScheduleInfoReplyMessage))]
        private void HandleScheduleInfoReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            ScheduleInfoReplyMessage msgReply = reply as ScheduleInfoReplyMessage;
            SynchroniseScheduleEntries(msgReply.ScheduleInfo);
            
            if (msgReply.Last)
            {
                sender.Send(new ModifiedResourceOperatingModeRequestMessage());
            }
        }

        /// <summary>
        /// Lists resources in top-to-bottom tree order, batched the same way as schedules.
        /// </summary>
        [MessageHandler(typeof(ModifiedResourceOperatingModeRequestMessage))]
        private void HandleModifiedResourceOperatingModeRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            List<ISynchronisable<string>> list = new List<ISynchronisable<string>>();

            foreach (Resource resource in _resourceTree.IterateTopToBottom()) 
            {
                list.Add(resource);

                if(list.Count >= MaxObjectInMessage)
                {
                    sender.Send(new ModifiedResourceOperatingModeReplyMessage(list, false));
                    list = new List<ISynchronisable<string>>();
                }
            }

            sender.Send(new ModifiedResourceOperatingModeReplyMessage(list, true));
        }

        /// <summary>
        /// Unlike schedules, a resource the local tree lacks is not requested. Requesting it would
        /// change nothing, since SynchroniseResourceOperatingMode only updates resources it finds.
        /// </summary>
        [MessageHandler(typeof(ModifiedResourceOperatingModeReplyMessage))]
        private void HandleModifiedResourceOperatingModeReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            ModifiedResourceOperatingModeReplyMessage msg = (reply as ModifiedResourceOperatingModeReplyMessage);
            List<ISynchronisable<string>> list = new List<ISynchronisable<string>>();

            foreach (ISynchronisable<string> synch in msg.List)
            {
                Resource resource = _resourceTree.FindByFullName(synch.GetKey());

                if (resource != null && resource.ModifiedTime < synch.GetModifiedTime())
                {
                    list.Add(synch);
                }
            }

            sender.Send(new ResourceOperatingModeInfoRequestMessage(list, msg.Last));
        }

        /// <summary>
        /// Replies with mode, state and drmode for each requested resource still in the tree, then
        /// sends a Last-only reply when the request carries Last.
        /// </summary>
        [MessageHandler(typeof(ResourceOperatingModeInfoRequestMessage))]
        private void HandleResourceOperatingModeInfoRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            ResourceOperatingModeInfoRequestMessage req = request as ResourceOperatingModeInfoRequestMessage;

            foreach (ISynchronisable<string> synch in req.List)
            {
                Resource resource = _resourceTree.FindByFullName(synch.GetKey());

                if (resource != null)
                {
                    Dictionary<string, IConvertible> fields = new Dictionary<string, IConvertible>();

                    // The same three fields SendResourceOperatingModeModification pushes, cast to
                    // IConvertible; the receiver writes them back as strings.
                    fields.Add("mode", (IConvertible)resource.GetfieldData("mode"));
                    fields.Add("state", (IConvertible)resource.GetfieldData("state"));
                    fields.Add("drmode", (IConvertible)resource.GetfieldData("drmode"));

                    sender.Send(new ResourceOperatingModeInfoReplyMessage(resource.FullName(), fields, resource.ModifiedTime, false));
                }
            }

            if (req.Last)
            {
                sender.Send(new ResourceOperatingModeInfoReplyMessage(true));
            }
        }

        /// <summary>
        /// The Last-only reply also goes through the merge. The next phase, special-day categories,
        /// starts only after it.
        /// </summary>
        [MessageHandler(typeof(ResourceOperatingModeInfoReplyMessage))]
        private void HandleResourceOperatingModeInfoReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            ResourceOperatingModeInfoReplyMessage msgReply = reply as ResourceOperatingModeInfoReplyMessage;

            this.SynchroniseResourceOperatingMode(msgReply);

            if (msgReply.Last)
            {
                sender.Send(new ModifiedSpecialDayCategoryRequestMessage());
            }
        }

        /// <summary>
        /// Batches the category listing the same way as schedules.
        /// </summary>
        [MessageHandler(typeof(ModifiedSpecialDayCategoryRequestMessage))]
        private void HandleModifiedSpecialDayCategoryRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            List<ISynchronisable<int>> list = new List<ISynchronisable<int>>();

            foreach(SpecialDayCategory category in _specialDayCategories)
            {
                list.Add(category);

                if (list.Count >= MaxObjectInMessage)
                {
                    sender.Send(new ModifiedSpecialDayCategoryReplyMessage(list, false));
                    list = new List<ISynchronisable<int>>();
                }
            }

            sender.Send(new ModifiedSpecialDayCategoryReplyMessage(list, true));
        }

        /// <summary>
        /// Same rule as schedules: request categories that are missing locally or strictly older
        /// locally.
        /// </summary>
        [MessageHandler(typeof(ModifiedSpecialDayCategoryReplyMessage))]
        private void HandleModifiedSpecialDayCategoryReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            ModifiedSpecialDayCategoryReplyMessage msg = (reply as ModifiedSpecialDayCategoryReplyMessage);
            List<ISynchronisable<int>> list = new List<ISynchronisable<int>>();

            foreach (ISynchronisable<int> synch in msg.List)
            {
                SpecialDayCategory category = null;

                if (_specialDayCategories.TryGetValue(synch.GetKey(), out category))
                {
                    if (category.ModifiedTime < synch.GetModifiedTime())
                    {
                        list.Add(synch);
                    }
                }
                else
                {
                    list.Add(synch);
                }
            }

            sender.Send(new SpecialDayCategoryInfoRequestMessage(list, msg.Last));
        }

        /// <summary>
        /// Replies once per requested category still present, then sends a Last-only terminator
        /// when the request carries Last.
        /// </summary>
        [MessageHandler(typeof(SpecialDayCategoryInfoRequestMessage))]
        private void HandleSpecialDayCategoryInfoRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            SpecialDayCategoryInfoRequestMessage req = request as SpecialDayCategoryInfoRequestMessage;

            foreach (ISynchronisable<int> synch in req.List)
            {
                SpecialDayCategory category = null;

                if (_specialDayCategories.TryGetValue(synch.GetKey(), out category))
                {
                    sender.Send(new SpecialDayCategoryInfoReplyMessage(category.Name, category.Id, category.ModifiedTime, category.Deleted,false));
                }
            }
            if (req.Last)
            {
                sender.Send(new SpecialDayCategoryInfoReplyMessage(true));
            }
        }

        /// <summary>
        /// After the terminator, the pull moves on to individual special days.
        /// </summary>
        [MessageHandler(typeof(SpecialDayCategoryInfoReplyMessage))]
        private void HandleSpecialDayCategoryInfoReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            SpecialDayCategoryInfoReplyMessage msgReply = reply as SpecialDayCategoryInfoReplyMessage;
            this.SynchroniseSpecialDayCategory(msgReply);

            if (msgReply.Last)
            {
                sender.Send(new ModifiedSpecialDayRequestMessage());
            }
        }

        /// <summary>
        /// The days come from GetSpecialDays(false) and are batched like the other listings.
        /// </summary>
        [MessageHandler(typeof(ModifiedSpecialDayRequestMessage))]
        private void HandleModifiedSpecialDayRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            List<ISynchronisable<int>> list = new List<ISynchronisable<int>>();

            foreach (SpecialDay specialDay in _specialDayCategories.GetSpecialDays(false))
            {
                list.Add(specialDay);

                if (list.Count >= MaxObjectInMessage)
                {
                    sender.Send(new ModifiedSpecialDayReplyMessage(list, false));
                    list = new List<ISynchronisable<int>>();
                }
            }

            sender.Send(new ModifiedSpecialDayReplyMessage(list, true));
        }

        /// <summary>
        /// Requests days unknown by id or strictly older locally. A day unknown by id but matching
        /// on start date is still requested; SynchroniseSpecialDay resolves that case.
        /// </summary>
        [MessageHandler(typeof(ModifiedSpecialDayReplyMessage))]
        private void HandleModifiedSpecialDayReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            ModifiedSpecialDayReplyMessage msg = (reply as ModifiedSpecialDayReplyMessage);
            List<ISynchronisable<int>> list = new List<ISynchronisable<int>>();

            foreach (ISynchronisable<int> synch in msg.List)
            {
                SpecialDay specialDay = _specialDayCategories.GetSpecialDay(synch.GetKey());

                if (specialDay != null)
                {
                    if (specialDay.ModifiedTime < synch.GetModifiedTime())
                    {
                        list.Add(synch);
                    }
                }
                else
                {
                    list.Add(synch);
                }
            }

            sender.Send(new SpecialDayInfoRequestMessage(list, msg.Last));
        }

        /// <summary>
        /// Replies once per day still present and includes its category id, so the puller can place
        /// a new day in the right category. A terminator follows when Last is set.
        /// </summary>
        [MessageHandler(typeof(SpecialDayInfoRequestMessage))]
        private void HandleSpecialDayInfoRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            SpecialDayInfoRequestMessage req = request as SpecialDayInfoRequestMessage;

            foreach (ISynchronisable<int> synch in req.List)
            {
                SpecialDay specialDay = _specialDayCategories.GetSpecialDay(synch.GetKey());

                if (specialDay != null)
                {
                    sender.Send(new SpecialDayInfoReplyMessage(specialDay.Category.Id,
                                                               specialDay.Name,
                                                               specialDay.Id,
                                                               (Timestamp)specialDay.Start,
                                                               (Timestamp)specialDay.End,
                                                               specialDay.ModifiedTime,
                                                               specialDay.Deleted,
                                                               false));
                }
            }
            if (req.Last)
            {
                sender.Send(new SpecialDayInfoReplyMessage(true));
            }
        }

        /// <summary>
        /// Final data phase: after its terminator the puller sends the end request carrying its own
        /// identifier.
        /// </summary>
        [MessageHandler(typeof(SpecialDayInfoReplyMessage))]
        private void HandleSpecialDayInfoReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            SpecialDayInfoReplyMessage msgReply = reply as SpecialDayInfoReplyMessage;
            this.SynchroniseSpecialDay(msgReply);

            if (msgReply.Last)
            {
                sender.Send(new EndSchedulingSyncRequestMessage(_schedulerIdentifier));
            }
        }

        /// <summary>
        /// Runs on the side that was pulled from. It acknowledges first, then marks the peer's pull
        /// complete and raises SynchronisationCompleted with the peer's identifier.
        /// </summary>
        [MessageHandler(typeof(EndSchedulingSyncRequestMessage))]
        private void HandleEndSchedulingSyncRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            EndSchedulingSyncRequestMessage req = request as EndSchedulingSyncRequestMessage;
            
            EndSchedulingSyncReplyMessage reply = new EndSchedulingSyncReplyMessage(req.SchedulerIdentifier);
            sender.Send(reply);

            PeerSynchronisationStatus = SynchronisationStages.SyncCompleted;
            OnSynchronisationCompleted(req.SchedulerIdentifier);
        }

        /// <summary>
        /// Runs on the pulling side and closes its own pull; SyncCompleted does not stop
        /// StartSynchronisation from running again.
        /// </summary>
        [MessageHandler(typeof(EndSchedulingSyncReplyMessage))]
        private void HandleEndSchedulingSyncReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            EndSchedulingSyncReplyMessage msgReply = reply as EndSchedulingSyncReplyMessage;
            SynchronisationStatus = SynchronisationStages.SyncCompleted;

            OnSynchronisationCompleted(msgReply.SchedulerIdentifier);
        }

        /// <summary>
        /// Answers with this side's current run state from the runtime transitions manager.
        /// </summary>
        [MessageHandler(typeof(PeerStatusRequestMessage))]
        private void HandlePeerStateRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            sender.Send(new PeerStatusReplyMessage(_runtimeTransitionsManager.State));
        }

        /// <summary>
        /// Passes the peer's state to PeerStatusReceived if anyone is listening.
        /// </summary>
        [MessageHandler(typeof(PeerStatusReplyMessage))]
        private void HandlePeerStateReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            PeerStatusReplyMessage msgReply = reply as PeerStatusReplyMessage;

            if (PeerStatusReceived != null)
            {
                PeerStatusReceived(msgReply.State);
            }
        }

        /// <summary>
        /// Replies once per requested resource found, with its current runtime state under the key
        /// state; unknown resources get no reply. Each reply carries the request's TaskId.
        /// </summary>
        [MessageHandler(typeof(ResourceRuntimeInfoAsyncRequestMessage))]
        private void HandleResourceRuntimeInfoAsyncRequestMessage(SessionProxy sender, IMessage request, ITask originatingTask)
        {
            ResourceRuntimeInfoAsyncRequestMessage req = request as ResourceRuntimeInfoAsyncRequestMessage;

            foreach (ISynchronisable<string> synch in req.List)
            {
                Resource resource = _resourceTree.FindByFullName(synch.GetKey());

                if (resource != null)
                {
                    Dictionary<string, IConvertible> fields = new Dictionary<string, IConvertible>();

                    fields.Add("state", (IConvertible)_runtimeTransitionsManager.GetCurrentState(resource));

                    sender.Send(new ResourceRuntimeInfoAsyncReplyMessage(req.TaskId, resource.FullName(), fields));
                }
            }
        }

        /// <summary>
        /// Passes originatingTask straight to listeners along with the returned fields.
        /// </summary>
        [MessageHandler(typeof(ResourceRuntimeInfoAsyncReplyMessage))]
        private void HandleResourceRuntimeInfoAsyncReplyMessage(SessionProxy sender, IMessage reply, ITask originatingTask)
        {
            ResourceRuntimeInfoAsyncReplyMessage msgReply = reply as ResourceRuntimeInfoAsyncReplyMessage;

            if (ResourceRuntimeInfoReceived != null)
            {
                ResourceRuntimeInfoReceived(originatingTask, msgReply.Fields);
            }
        }

        /// <summary>
        /// Notifications use the same merges as the full pull, then raise
        /// SynchronisationNotificationCompleted whether or not anything changed.
        /// </summary>
        [MessageHandler(typeof(ResourceOperatingModeInfoNotificationMessage))]
        private void HandleResourceOperatingModeInfoNotificationMessage(SessionProxy sender, IMessage notification, ITask originatingTask)
        {
            ResourceOperatingModeInfoNotificationMessage msgNotfiy = notification as ResourceOperatingModeInfoNotificationMessage;

            SynchroniseResourceOperatingMode(msgNotfiy);
            OnSynchronisationNotificationCompleted();
        }

        /// <summary>
        /// A schedule notification can create a new entry as well as update one, because it goes
        /// through the same add-or-update merge.
        /// </summary>
        [MessageHandler(typeof(ScheduleInfoNotificationMessage))]
        private void HandleScheduleInfoNotificationMessage(SessionProxy sender, IMessage notification, ITask originatingTask)
        {
            ScheduleInfoNotificationMessage msgNotfiy = notification as ScheduleInfoNotificationMessage;

            SynchroniseScheduleEntries(msgNotfiy.ScheduleInfo);
            OnSynchronisationNotificationCompleted();
        }

        /// <summary>
        /// A category notification can add an unknown category or update an older one.
        /// </summary>
        [MessageHandler(typeof(SpecialDayCategoryInfoNotificationMessage))]
        private void HandleSpecialDayCategoryInfoNotificationMessage(SessionProxy sender, IMessage notification, ITask originatingTask)
        {
            SpecialDayCategoryInfoNotificationMessage msgNotfiy = notification as SpecialDayCategoryInfoNotificationMessage;
            
            SynchroniseSpecialDayCategory(msgNotfiy);
            OnSynchronisationNotificationCompleted();
        }

        /// <summary>
        /// A day notification is matched by id, then by start date within its category, as in the
        /// full pull.
        /// </summary>
        [MessageHandler(typeof(SpecialDayInfoNotificationMessage))]
        private void HandleSpecialDayInfoNotificationMessage(SessionProxy sender, IMessage notification, ITask originatingTask)
        {
            SpecialDayInfoNotificationMessage msgNotfiy = notification as SpecialDayInfoNotificationMessage;

            SynchroniseSpecialDay(msgNotfiy);
            OnSynchronisationNotificationCompleted();
        }

        /// <summary>
        /// Applies fields only to a resource that exists here and is strictly older than the
        /// message. A null name or a resource missing from the tree changes nothing. Each value is
        /// written as its ToString form and stamped with the message's modified time.
        /// </summary>
        private void SynchroniseResourceOperatingMode(ResourceOperatingModeInfoReplyMessage message)
        {
            Resource resource = null;

            if (message.ResourceName != null)
            {
                resource = _resourceTree.FindByFullName(message.ResourceName);
            }
            
            if (resource != null && resource.ModifiedTime < message.ModifiedTime)
            {
                foreach (KeyValuePair<string, IConvertible> pair in message.Fields)
                {
                    resource.SetProperty(pair.Key, pair.Value.ToString(), false, message.ModifiedTime);
                }
            }
        }

        /// <summary>
        /// A null ScheduleInfo, as sent in the terminator, does nothing. A known id is updated only
        /// when it belongs to the same resource by full name and is strictly older. An unknown id
        /// is created only when its resource exists and the entry is not marked deleted.
        /// </summary>
        private void SynchroniseScheduleEntries(ScheduleInfo scheduleInfo)
        {
            if (scheduleInfo != null)
            {
                ScheduleConfigEntry entry = null;

                if (_logicalScheduleEntries.TryGetValue(scheduleInfo.Id, out entry))
                {
                    // string.Compare returns 0 for equal names, so a schedule whose id now points
                    // to a different resource is left untouched.
                    if (string.Compare(entry.Resource.FullName(), scheduleInfo.ResourceName) == 0 && (entry.Schedule.ModifiedTime < scheduleInfo.ModifiedTime))
                    {
                        entry.ModifySchedule(scheduleInfo.StateName, scheduleInfo.Start, scheduleInfo.End, scheduleInfo.Description, scheduleInfo.Deleted, scheduleInfo.ModifiedTime);

                        Recurrence recurrence = null;
                        RecurrenceInfo recurrenceInfo = scheduleInfo.RecurrenceInfo;

                        // Create a recurrence object that will be passed to the schedule
                        if (recurrenceInfo != null && recurrenceInfo.Frequency != Recurrence.RecurrenceFrequency.None)
                        {
                            recurrence = new Recurrence(recurrenceInfo.Frequency,
                                                        recurrenceInfo.Interval,
                                                        recurrenceInfo.DayOfWeek,
                                                        recurrenceInfo.DayOfWeekMask,
                                                        recurrenceInfo.MaxRecurrences,
                                                        recurrenceInfo.RecursUntil,
                                                        recurrenceInfo.DayOrdinal,
                                                        recurrenceInfo.DayOfMonth,
                                                        recurrenceInfo.MonthOfYear,
                                                        recurrenceInfo.SpecialDaysIncluded,
                                                        recurrenceInfo.SelectedCategories,
                                                        _specialDayCategories);

                            entry.SetRecurrence(recurrence, scheduleInfo.ModifiedTime);
                        }

                    }
                }
                else
                {
                    Resource resource = _resourceTree.FindByFullName(scheduleInfo.ResourceName);

                    // A deleted schedule this side never had is not created, and neither is one
                    // whose resource is missing from the tree.
                    if (resource != null && !scheduleInfo.Deleted)
                    {
                        // Create a recurrence object that will be passed to the schedule
                        Recurrence recurrence = null;
                        RecurrenceInfo recurrenceInfo = scheduleInfo.RecurrenceInfo;

                        if (recurrenceInfo != null && recurrenceInfo.Frequency != Recurrence.RecurrenceFrequency.None)
                        {
                            recurrence = new Recurrence(recurrenceInfo.Frequency,
                                                        recurrenceInfo.Interval,
                                                        recurrenceInfo.DayOfWeek,
                                                        recurrenceInfo.DayOfWeekMask,
                                                        recurrenceInfo.MaxRecurrences,
                                                        recurrenceInfo.RecursUntil,
                                                        recurrenceInfo.DayOrdinal,
                                                        recurrenceInfo.DayOfMonth,
                                                        recurrenceInfo.MonthOfYear,
                                                        recurrenceInfo.SpecialDaysIncluded,
                                                        recurrenceInfo.SelectedCategories,
                                                        _specialDayCategories);
                        }

                        ScheduleConfigEntry scheduleConfigEntry = null;

                        // Added under the peer's id, with the DR states the resource gives for the
                        // state name. The out entry is not used afterwards.
                        _logicalScheduleEntries.Add(resource,
                                                    scheduleInfo.Id,
                                                    false,
                                                    scheduleInfo.ModifiedTime,
                                                    resource.GetDRStates(scheduleInfo.StateName),
                                                    scheduleInfo.Start,
                                                    scheduleInfo.End,
                                                    scheduleInfo.Description,
                                                    recurrence,
                                                    out scheduleConfigEntry);
                    }
                }
            }
        }

        /// <summary>
        /// A null CategoryName is skipped, so such a reply changes nothing. An existing category is
        /// modified only when strictly older. An unknown id is added even when marked deleted,
        /// unlike schedules.
        /// </summary>
        private void SynchroniseSpecialDayCategory(SpecialDayCategoryInfoReplyMessage message)
        {
            SpecialDayCategory specialDay;

            if (message.CategoryName != null)
            {
                if (_specialDayCategories.TryGetValue(message.Id, out specialDay))
                {
                    if (specialDay.ModifiedTime < message.ModifiedTime)
                    {
                        specialDay.Modify(message.CategoryName, message.Id, message.ModifiedTime, message.Deleted);
                    }
                }
                else
                {
                    _specialDayCategories.Add(message.Id, message.CategoryName, message.ModifiedTime, message.Deleted);
                }
            }
        }

        /// <summary>
        /// A null Name is skipped. Days are looked up by id first. If none matches, the message's
        /// category is searched for a day with the same start, which is updated when strictly
        /// older; if there is none, a new day is added. A day whose category is not known here is
        /// dropped, so categories must be synchronised before days.
        /// </summary>
        private void SynchroniseSpecialDay(SpecialDayInfoReplyMessage message)
        {
            if (message.Name != null)
            {
                SpecialDay specialDay = _specialDayCategories.GetSpecialDay(message.Id);

                if (specialDay != null)
                {
                    if (specialDay.ModifiedTime < message.ModifiedTime)
                    {
                        specialDay.Modify(message.Name, message.Id, message.StartTime, message.EndTime, message.ModifiedTime, message.Deleted);
                    }
                }
                else
                {
                    SpecialDayCategory specialDayCategory;

                    if (_specialDayCategories.TryGetValue(message.CategoryId, out specialDayCategory))
                    {
                        // A day with the same start in this category counts as the same day even
                        // under a different id; Modify is given the peer's id.
                        specialDay = specialDayCategory.SpecialDays.GetSpecialDay((DateTime)message.StartTime); 
                        
                        if (specialDay != null)
                        {
                            if (specialDay.ModifiedTime < message.ModifiedTime)
                            {
                                specialDay.Modify(message.Name, message.Id, message.StartTime, message.EndTime, message.ModifiedTime, message.Deleted);
                            }
                        }
                        else
                        {
                            specialDayCategory.SpecialDays.Add(message.Id,
                                                               message.Name,
                                                               message.StartTime,
                                                               message.ModifiedTime,
                                                               message.Deleted,
                                                               specialDayCategory,
                                                               out specialDay);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks peer authentication, authenticated state and the minimum message version, the
        /// same three conditions as StartSynchronisation. It returns false without sending when any
        /// fails, and callers decide whether to report that.
        /// </summary>
        private bool TrySendToPeer(IMessage message)
        {
            bool succeeded = false;

            if (_redundantSessionProxy.AuthenticationLevel == SessionAuthenticationLevel.Peer &&
                _redundantSessionProxy.State == ConnectionState.Authenticated &&
                _redundantSessionProxy.MessageVersion >= ProductVersion.VERSION_V720_SP3)
            {
                _redundantSessionProxy.Send(message);
                succeeded = true;
            }

            return succeeded;
        }

        /// <summary>
        /// Same three checks as TrySendToPeer, but sends as an async request bound to task and
        /// disconnectHandler.
        /// </summary>
        private bool TryAsyncSendToPeer(IAsyncMessage message, ITask task, AsyncMessageDisconnectHandler disconnectHandler)
        {
            bool succeeded = false;

            if (_redundantSessionProxy.AuthenticationLevel == SessionAuthenticationLevel.Peer &&
                _redundantSessionProxy.State == ConnectionState.Authenticated &&
                _redundantSessionProxy.MessageVersion >= ProductVersion.VERSION_V720_SP3)
            {
                _redundantSessionProxy.SendAsyncRequest(message, task, disconnectHandler);
                succeeded = true;
            }

            return succeeded;
        }
    }
}
