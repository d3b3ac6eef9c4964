/*
 * Holds the sessions of one cluster as SessionProxy objects keyed by session name, and re-raises
 * each proxy's Connected and Disconnected as cluster events with this proxy as the sender.
 * Sessions are added either directly through AddSession, which also forwards the session to the
 * client, or through OnClusterSessionAdded, which runs on the task queue and skips names already
 * present. The cluster state changes only after HookupCluster subscribes to a Cluster; each state
 * change is applied on the task queue. Send passes a message to every connected session while the
 * state is Enabled. Every access to the session dictionary is made under a lock on it.
 */
using System.Collections.Generic;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Class that represents a local proxy of a remote cluster.  Logically
    /// partitioning the cluster from the session for different states and
    /// events.
    /// </summary>
    public class ClusterProxy : ICluster
    {
        /// <summary>
        /// The local cluster proxy's client.
        /// </summary>
        private IClient _client;

        /// <summary>
        /// The local cluster proxy's client task queue.
        /// </summary>
        private readonly ITaskQueue _taskQueue;

        /// <summary>
        /// The name of the cluster.
        /// </summary>
        private string _name;

        /// <summary>
        /// The state of the cluster.
        /// </summary>
        private ClusterState _state;

        /// <summary>
        /// The list of sessions added to the cluster.
        /// </summary>
        private IDictionary<string, SessionProxy> _sessions;

        /// <summary>
        /// Starts with an empty session map; the state keeps the enum's default value until a state
        /// change from a hooked cluster is handled.
        /// </summary>
        public ClusterProxy(IClient client, ITaskQueue taskQueue, string name)
        {
            _client = client;
            _taskQueue = taskQueue;
            _name = name;
            _sessions = new Dictionary<string, SessionProxy>();
        }
        
        public event ClusterSessionEventHandler SessionConnected;

        public event ClusterSessionEventHandler SessionDisconnected;

        public event ClusterStateChangedEventHandler ClusterStateChanged;

        public IList<SessionProxy> Sessions
        {
            get
            {
                lock (_sessions)
                {
                    // Returns a copy taken under the lock, so callers such as Send can iterate it
                    // while sessions are added or removed elsewhere.
                    return new List<SessionProxy>(_sessions.Values);
                }
            }
        }

        public SessionProxy GetSession(string sessionName)
        {
            lock (_sessions)
            {
                // The dictionary indexer throws KeyNotFoundException when no session has this
                // name.
                return _sessions[sessionName];
            }
        }

        public void AddSession(ISession session)
        {
            SessionProxy sessionProxy = new SessionProxy(session, _taskQueue);
            sessionProxy.Connected += OnSessionConnected;
            sessionProxy.Disconnected += OnSessionDisconnected;
            lock (_sessions)
            {
                // Dictionary.Add throws ArgumentException on a duplicate name, so a second session
                // with the same name fails here, before Attach and before the client is told.
                _sessions.Add(session.Name, sessionProxy);
            }
            
            // Attach is called outside the lock, after the proxy is stored and its events are
            // wired.
            sessionProxy.Attach();

            _client.AddSession(Name, session);
        }

        public void Shutdown()
        {
            lock (_sessions)
            {
                foreach (SessionProxy sessionProxy in _sessions.Values)
                {
                    // Each proxy is detached and unwired before the map is cleared, so none of its
                    // events reach this cluster afterwards.
                    sessionProxy.Detach();

                    sessionProxy.Connected -= OnSessionConnected;
                    sessionProxy.Disconnected -= OnSessionDisconnected;
                }
                _sessions.Clear();
            }
            
            // The client is asked to drop this proxy only after all sessions are released.
            _client.RemoveClusterProxy(this);
        }

        public string Name
        {
            get { return _name; }
        }

        public ClusterState State
        {
            get { return _state; }
        }

        protected void OnSessionConnected(SessionProxy sessionProxy)
        {
            ClusterSessionEventHandler sessionConnected = SessionConnected;
            if (sessionConnected != null)
            {
                sessionConnected(this, sessionProxy);
            }
        }

        protected void OnSessionDisconnected(SessionProxy sessionProxy)
        {
            ClusterSessionEventHandler sessionDisconnnected = SessionDisconnected;
            if (sessionDisconnnected != null)
            {
                sessionDisconnnected(this, sessionProxy);
            }
        }

        protected void OnClusterStateChanged(ICluster cluster)
        {
            ClusterState state = cluster.State;
            // The state is read now, before the task runs, so the queued task applies the value
            // reported by this change even if the cluster changes again before the task executes.
            Task task = new Task(_taskQueue, (t) =>
            {
                _state = state;
                ClusterStateChangedEventHandler clusterStateChanged = ClusterStateChanged;
                if (clusterStateChanged != null)
                {
                    clusterStateChanged(this);
                }
            });
            task.Enqueue();
        }

        internal void HookupCluster(Cluster cluster)
        {
            // Without this subscription, _state never leaves its default and Send always reports
            // the cluster as disabled unless that default is Enabled.
            cluster.ClusterStateChanged += OnClusterStateChanged;
        }

        internal void UnhookCluster(Cluster cluster)
        {
            cluster.ClusterStateChanged -= OnClusterStateChanged;
        }

        internal void OnClusterSessionAdded(ISession session)
        {
            Task task = new Task(_taskQueue, (t) =>
                {
                    lock (_sessions)
                    {
                        SessionProxy sessionProxy;
                        if (_sessions.TryGetValue(session.Name, out sessionProxy))
                        {
                            // A name already present is ignored here, unlike AddSession, which
                            // throws.
                            return;
                        }

                        sessionProxy = new SessionProxy(session, _taskQueue);
                        sessionProxy.Connected += OnSessionConnected;
                        sessionProxy.Disconnected += OnSessionDisconnected;
                        _sessions.Add(session.Name, sessionProxy);
                        
                        sessionProxy.Attach();
                    }
                });
            task.Enqueue();
        }

        internal void RemoveSession(ISession session)
        {
            Task task = new Task(_taskQueue, (t) =>
                {
                    lock (_sessions)
                    {
                        SessionProxy sessionProxy;
                        if (_sessions.TryGetValue(session.Name, out sessionProxy))
                        {
                            // A name that is not present is ignored; otherwise the proxy is
                            // detached and unwired before its removal.
                            sessionProxy.Detach();

                            sessionProxy.Connected -= OnSessionConnected;
                            sessionProxy.Disconnected -= OnSessionDisconnected;
                            _sessions.Remove(session.Name);
                        }
                    }
                });
            task.Enqueue();
        }

        public ClusterSendState Send(IMessage message)
        {
            // When the state is not Enabled, no session is tried.
            if (_state != ClusterState.Enabled)
            {
                return ClusterSendState.FailureClusterDisabled;
            }

            // With no sessions this value is returned. With a disconnected session followed by a
            // connected one, the result goes from FailureSessionNotConnected to Success. With the
            // connected session first, the result stays Success.
            ClusterSendState sendState = ClusterSendState.FailureNoSessionsFound;
            foreach (SessionProxy sessionProxy in Sessions)
            {
                ClusterSendState innerSendState = ClusterSendState.FailureSessionNotConnected;
                if (sessionProxy.State == ConnectionState.Connected)
                {
                    sessionProxy.Send(message);
                    innerSendState = ClusterSendState.Success;
                }
                // keep success once any session has sent the message
                if (sendState != ClusterSendState.Success)
                {
                    sendState = innerSendState;
                }
            }
            return sendState;
        }

    }
}
