/*
 * Accepts incoming transports from one or more transport listeners and binds each one to a
 * server-side SessionHost. Each accepted transport is wrapped in a TransportHost, held as pending
 * and identified; on success it is either offered to an existing session with the same peer id or
 * given a new SessionHost with its own task queue. Listener events are re-enqueued onto this
 * listener's TaskQueue, so list and map updates run in queue order. _serviceIdHosts links pending
 * hosts to the session id they will use, so several connections from one peer resolve to the same
 * id.
 */
namespace Torleren.Platform.Transport
{
    using Torleren.Platform.Tasks;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Tasks.Diagnostics;

    /// <summary>
    /// This class represents a SessionListener that uses the Host aka Client end.   It can be used to listen 
    /// for incoming Sessions from SessionHost Sessions.
    /// </summary>
    public sealed class SessionHostListener : SessionListener
    {
        private List<ITransportListener> _transportListeners;
        /// <summary>
        /// Pending hosts are also removed when identification fails; whatever is still listed at
        /// stop time is disconnected by StopTransportHosts.
        /// </summary>
        private List<TransportHost> _transportHosts;  // Note these are removed when they are identified (in OnTransportHostIdentified())
        private readonly IDiagnosticService _diagnostics;
        
        /// A session normally has a unique ID. It is used to locate the session pair in the buffer.
        /// If the session connection is lost, the client will attempt to reconnect using the same session ID.
        /// When the server receives a connection request it will check the buffer for existing sessions and connection details.
        /// If the connection attempt is less than a defined threshold the server will attempt to reuse the existing session.
        /// To do that, session IDs needs to be unique cluster wide any many how server having multiple network addresses.
        /// _serviceIdHosts is a local buffer to map session ID to the (new) server connecting request.
        private Dictionary<TransportHost, Tuple<int, int>> _serviceIdHosts;

        private readonly MessageVersion _requestedMessageVersion;
        /// <summary>
        /// May be null when the shorter constructor is used; it is passed unchanged to every
        /// SessionHost this listener creates.
        /// </summary>
        private readonly DelayedEnqueueManager _delayedEnqueueManager;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="SessionHostListener"/> class.
        /// </summary>
        /// <param name="name">The session name. It must be unique.</param>
        /// <param name="taskQueue">The CSE task queue on which all session manager events are enqueued and executed.</param>
        /// <param name="taskManager">The task manager.  We add a task queue for each <see cref="SessionHost"/>.</param>
        /// <param name="diagnostics">The diagnostics service.</param>
        /// <param name="requestedMessageVersion">
        /// The requested message version this session needs from the server.
        /// </param>
        public SessionHostListener(string name, ITaskQueue taskQueue, ITaskManager taskManager, MessageVersion requestedMessageVersion, IDiagnosticService diagnostics)
            : this(name, taskQueue, taskManager, requestedMessageVersion, diagnostics, null)
        {
        }

        public SessionHostListener(string name, ITaskQueue taskQueue, ITaskManager taskManager, MessageVersion requestedMessageVersion, IDiagnosticService diagnostics, DelayedEnqueueManager delayedEnqueueManager)
            : base(name, taskQueue, taskManager)
        {
            // Checked first, so a null service fails construction before any list or log entry is
            // created.
            _diagnostics = diagnostics ?? throw new ArgumentNullException(nameof(diagnostics));
            Torleren.Platform.Logging.Logger.Write("SessionHostListener::SessionHostListener(" + name + ")", Torleren.Platform.Logging.LogCategories.None, TraceEventType.Information, "Transport");
            _transportListeners = new List<ITransportListener>();
            _transportHosts = new List<TransportHost>();
            _serviceIdHosts = new Dictionary<TransportHost, Tuple<int, int>>();
            _requestedMessageVersion = requestedMessageVersion;

            _delayedEnqueueManager = delayedEnqueueManager;
        }
        #endregion

        #region Protected and Internal Functions

        #region Task Methods

        /// <summary>
        /// Starts the manager.
        /// </summary>
        protected override ITask BeginStart(Torleren.Platform.Tasks.Task startTask)
        {
            // Listeners must be added through AddTransportListener before start, because the start
            // loop only walks the listeners present at that moment.
            if (_transportListeners.Count == 0)
            {
                throw new InvalidOperationException("Add a transport listener before calling Start");
            }

            // The base start task is only created here; it is enqueued after every listener has
            // started, so base start logic runs with the listeners already up.
            ITask baseStartTask = base.BeginStart(startTask);

            // Start each one of the transport listeners
            ForkJoinTask startTransportListenersFJTask = new ForkJoinTask(TaskQueue, StartTransportListeners);
            startTransportListenersFJTask.Completed.Register(TaskQueue, task =>
                                                                           {
                                                                               baseStartTask.Enqueue();
                                                                           }, true);

            // The caller enqueues the returned fork-join task, which drives the whole start chain.
            return startTransportListenersFJTask;
        }

        protected override ITask BeginStop(Torleren.Platform.Tasks.Task stopTask)
        {
            // Stop runs as a chain: listener shutdown, then disconnecting pending transport hosts,
            // then clearing the maps and enqueuing the base stop task.
            ITask baseBeginStopTask = base.BeginStop(stopTask);

            // Disconnect from the remote host.
            ITask transportHostStopTask = new ForkJoinTask(TaskQueue, StopTransportHosts);
            transportHostStopTask.Completed.Register(TaskQueue, task =>
                                                                {
                                                                    _transportHosts.Clear();
                                                                    _serviceIdHosts.Clear();
                                                                    baseBeginStopTask.Enqueue();
                                                                }, true);

            // Without this, sessions disconnecting during shutdown would each enqueue a removal
            // through HandleDisconnectedEvent.
            UnhookServerEvents();

            ForkJoinTask shutdownTransportListensersFJTask = new ForkJoinTask(TaskQueue, ShutdownTransportListeners);
            shutdownTransportListensersFJTask.Completed.Register(TaskQueue, task =>
                                                                            {
                                                                                transportHostStopTask.Enqueue();
                                                                            }, true);

            // Returned unenqueued; its completion starts transportHostStopTask, whose completion
            // in turn releases the base stop.
            return shutdownTransportListensersFJTask;
        }


        /// <summary>
        /// Yields one disconnect task per pending host; hosts already identified belong to sessions
        /// and are not disconnected here.
        /// </summary>
        private IEnumerator<ITask> StopTransportHosts(ForkJoinTask fjTask)
        {
            // All the SessionHosts created should be stopped first (this is done before this method is called).
            // Now, we should stop the transport hosts.
            foreach (TransportHost hostTransport in _transportHosts)
            {
                Task<TransportHost> transportHostDisconnectTask = new Task<TransportHost>(hostTransport, TaskQueue, dTask =>
                                                                                                         {
                                                                                                             // When BeginDisconnect returns false the task
                                                                                                             // completes at once; otherwise the callback enqueues
                                                                                                             // EndDisconnect on this queue and completes the task
                                                                                                             // there.
                                                                                                             if (!dTask.Prop1.BeginDisconnect(
                                                                                                                 asyncResult =>
                                                                                                                 new Task(TaskQueue, eDTask =>
                                                                                                                         {
                                                                                                                             dTask.Prop1.EndDisconnect(
                                                                                                                                 asyncResult);
                                                                                                                             dTask.Complete();
                                                                                                                         })
                                                                                                                         .
                                                                                                                         Enqueue()))
                                                                                                             {
                                                                                                                 dTask.Complete();
                                                                                                             }
                                                                                                         });
                // The task stays open after its delegate returns and finishes only on
                // dTask.Complete(), so the fork-join waits for the real disconnect.
                transportHostDisconnectTask.CompleteManually = true;
                yield return transportHostDisconnectTask;
            }

        }

        private IEnumerator<ITask> StartTransportListeners(ForkJoinTask fjTask)
        {
            foreach (ITransportListener transportListener in _transportListeners)
            {
                // The Accepted handler is attached before Startup, so a connection accepted as
                // soon as the listener starts is already handled.
                HookTransportListenerEvent(transportListener);
                yield return transportListener.Startup();
            }
        }

        private IEnumerator<ITask> ShutdownTransportListeners(ForkJoinTask fjTask)
        {
            foreach (ITransportListener transportListener in _transportListeners)
            {
                // Detaching before Shutdown stops new accepts from creating pending hosts while
                // the listeners close.
                UnhookTransportListenerEvent(transportListener);
                ITask shutdownTransportListener = transportListener.Shutdown();
                yield return shutdownTransportListener;
            }
        }
        #endregion

        #region Session Manager-aka Listener Overrides

        /// <summary>
        /// Adds the transport as the active transport.  This method runs in the Session manager queue.
        /// </summary>
        /// <param name="addTask">The transport.</param>
        protected override void AddTransportListener(Torleren.Platform.Tasks.Task<ITransportListener> addTask)
        {
            _transportListeners.Add(addTask.Prop1);
        }

        /// <summary>
        /// Chooses the session id for an incoming host in three steps: the SessionId of a server
        /// session with the same peer id that can still be used (connected, or clean-disconnected
        /// with exactly one transport); otherwise an id already recorded for a pending host of the
        /// same peer; otherwise the host's InstanceId.
        /// </summary>
        internal int GetServiceId(TransportHost transportHost)
        {
            int serviceId;

            SessionHost peerSessionHost = ServerSessionList.OfType<SessionHost>().FirstOrDefault(x => x.PeerSessionId == transportHost.PeerId && x.IsServerCanBeUsed);

            if (peerSessionHost != null)
            {
                serviceId = peerSessionHost.SessionId;
            }
            else
            {
                // Example: peer 7 connects over two addresses; the first host gets InstanceId 100
                // and stores (7, 100), and the second finds that tuple here and also gets 100.
                Tuple<int, int> serviceIdHost = _serviceIdHosts.Values.FirstOrDefault(p => p.Item1 == transportHost.PeerId);

                if (serviceIdHost != null)
                {
                    serviceId = serviceIdHost.Item2;
                }
                else
                {
                    serviceId = transportHost.InstanceId;
                }
            }

            // Recorded per host, overwriting any earlier value, so AddNewSessionHost and later
            // hosts of the same peer see the chosen id.
            _serviceIdHosts[transportHost] = Tuple.Create(transportHost.PeerId, serviceId);
            return serviceId;
        }
        #endregion

        #region Event Functions

        private void HookTransportListenerEvent(ITransportListener transportListener)
        {
            transportListener.Accepted += HandleAcceptedEvent;
        }

        private void UnhookTransportListenerEvent(ITransportListener transportListener)
        {
            transportListener.Accepted -= HandleAcceptedEvent;
        }

        private void UnhookServerEvents()
        {
            for (int i = 0; i < ServerSessionList.Count; i++)
            {
                ServerSessionList[i].Disconnected -= HandleDisconnectedEvent;
            }
        }

        private void HandleAcceptedEvent(ITransport accepted)
        {
            // The listener raises Accepted outside this queue; re-enqueueing keeps _transportHosts
            // and _serviceIdHosts changes in queue order.
            Torleren.Platform.Tasks.Task<ITransport> acceptedTask = new Torleren.Platform.Tasks.Task<ITransport>(accepted, TaskQueue, HandleAcceptedEvent);
            acceptedTask.Enqueue();
        }

        private void HandleDisconnectedEvent(ISession sender)
        {
            // Same re-enqueueing as for accepts, so session removal runs on this listener's queue.
            Torleren.Platform.Tasks.Task<ISession> initiatedTask = new Torleren.Platform.Tasks.Task<ISession>(sender, TaskQueue, HandleDisconnectedEvent);
            initiatedTask.Enqueue();
        }

        private void HandleAcceptedEvent(Tasks.Task<ITransport> acceptedTask)
        {
            TransportHost transportHost = new TransportHost(acceptedTask.Prop1, _requestedMessageVersion);
            _transportHosts.Add(transportHost);
            TransportHostIdentifier transportIdentifier = new TransportHostIdentifier(this, transportHost);
            // Identification ends in one of two callbacks; each removes the host from the pending
            // list.
            transportIdentifier.IdentifyTransportHost(() => OnTransportHostIdentified(transportHost), () => OnTransportHostFailed(transportHost));
        }

        private void HandleDisconnectedEvent(Tasks.Task<ISession> taskInstance)
        {
            // Detached first so that this session's removal is reported only once.
            taskInstance.Prop1.Disconnected -= HandleDisconnectedEvent;
            OnSessionRemoved(taskInstance.Prop1);
        }

        #endregion

        #region Others Functions
        private void OnTransportHostIdentified(TransportHost transportHost)
        {
            _transportHosts.Remove(transportHost);

            bool foundSession = false;
            // Only the first session whose PeerSessionId matches is tried, because of the break
            // below.
            foreach (SessionHost host in ServerSessionList)
            {
                if (host.PeerSessionId == transportHost.PeerId)
                {
                    // The session runs the add on its own queue and sets Prop2 to false if it is
                    // not connected, leaving the transport unused.
                    ITask addTransportHostTask = host.TryAddTransportHost(transportHost);
                    addTransportHostTask.Completed.Register(TaskQueue, completedTask =>
                        {
                            // The completed task is the Task<TransportHost, bool> created by
                            // TryAddTransportHost, so the cast holds for this callback.
                            Task<TransportHost, bool> completedTempTask = completedTask as Task<TransportHost, bool>;

                            // Check the result
                            if (completedTempTask.Prop2 == false)
                            {
                                // When it is not successful.
                                if (State == ConnectionState.Disconnecting || State == ConnectionState.DisconnectedClean)
                                {
                                    _serviceIdHosts.Remove(transportHost);

                                    transportHost.BeginDisconnect(asyncDisconnectResult =>
                                        new Torleren.Platform.Tasks.Task(TaskQueue, eDTask => transportHost.EndDisconnect(asyncDisconnectResult)).Enqueue());
                                }
                                else
                                {
                                    // The mapping is still present, so the new session reuses the
                                    // id picked by GetServiceId.
                                    AddNewSessionHost(transportHost);
                                }
                            }
                            else
                            {
                                // The existing session now owns the transport, so the pending
                                // mapping is no longer needed.
                                _serviceIdHosts.Remove(transportHost);
                            }
                        }, true);
                    addTransportHostTask.Enqueue();
                    foundSession = true;
                    break;
                }
            }

            // Create new host session when no existing session or existing but not matched one.
            if (!foundSession)
            {
                // Also covers peers seen for the first time, where no session matches.
                AddNewSessionHost(transportHost);
            }
        }

        private void OnTransportHostFailed(TransportHost transportHost)
        {
            _transportHosts.Remove(transportHost);
            _serviceIdHosts.Remove(transportHost);

            // EndDisconnect is enqueued from the callback so that it runs on this listener's
            // queue.
            transportHost.BeginDisconnect(asyncDisconnectResult =>
                    new Torleren.Platform.Tasks.Task(TaskQueue, eDTask => transportHost.EndDisconnect(asyncDisconnectResult)).Enqueue());
        }

        /// <summary>
        /// Builds a server-side SessionHost whose message version is the lower of the requested
        /// version and the host's, with the host as its only transport and a task queue named after
        /// the endpoint.
        /// </summary>
        private void AddNewSessionHost(TransportHost transportHost)
        {
            var endpoint = transportHost.ToString();
            string fullName = string.Format("{0}:{1}", Name, endpoint);
            // Example: a mapped host with tuple (7, 100) gets session id 100 and peer id 7; an
            // unmapped host falls back to its InstanceId.
            int sessionId = _serviceIdHosts.ContainsKey(transportHost) ? _serviceIdHosts[transportHost].Item2 : transportHost.InstanceId;
            SessionHost sessionHost = new SessionHost(name: fullName, transportHost: transportHost, sessionId: sessionId, peerSessionId: transportHost.PeerId,
                taskQueue: TaskManager.CreateQueue("Server.Session." + endpoint), requestedMessageVersion: _requestedMessageVersion, diagnostics: _diagnostics, delayedEnqueueManager: _delayedEnqueueManager);
            // Subscribed before the session is announced and started, so a disconnect during
            // startup still removes it.
            sessionHost.Disconnected += HandleDisconnectedEvent;
            OnSessionAdded(sessionHost);
            // Later hosts from the same peer locate this session through ServerSessionList in
            // GetServiceId, so the pending mapping is dropped.
            _serviceIdHosts.Remove(transportHost);
            // Starting the session hooks its transport's events and begins the handshake on the
            // session's own queue.
            sessionHost.Start().Enqueue();
        }

        #endregion
        #endregion
    }
}
