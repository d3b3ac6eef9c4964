/*
 * Keeps a named set of sessions that are started and stopped together, and sends messages to every
 * connected one. Each added session is wrapped in a ClusterSessionProxy, keyed by session name,
 * and that proxy's Connected and Disconnected events are raised again as the cluster's
 * SessionConnected and SessionDisconnected. Registered ClusterProxy objects are told about each
 * session added or removed, and a proxy registered late is given the sessions already present.
 * Enable and Disable change the shared state, raise ClusterStateChanged and enqueue Start or Stop
 * tasks for every session, and AddSession and RemoveSession check the same state so sessions
 * joining or leaving an enabled cluster are started or stopped as well.
 */
using System.Collections.Generic;
using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Client
{
    ///<summary>
    ///The Cluster for Sessions with the PSI Service.
    ///</summary>
    internal class Cluster : ICluster
    {
        private string _name;
        private ClusterState _state;
        /// <summary>
        /// Keyed by ISession.Name, so a second session with the same name overwrites the earlier
        /// entry.
        /// </summary>
        private IDictionary<string, SessionProxy> _sessions;
        /// <summary>
        /// Queue handed to every ClusterSessionProxy this cluster creates.
        /// </summary>
        private ITaskQueue _taskQueue;
        private ClusterStateChangedEventHandler _clusterStateChanged;
        /// <summary>
        /// Notified of session adds and removes, in the order they were registered.
        /// </summary>
        private List<ClusterProxy> _clusterProxies;

        #region ICluster Members

        /// <summary>
        /// The accessors are synchronized, so add and remove lock on this Cluster instance while
        /// changing the delegate.
        /// </summary>
        public event ClusterStateChangedEventHandler ClusterStateChanged
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {_clusterStateChanged += value;}

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {_clusterStateChanged -= value;}
        }
        #endregion

        ///<summary>
        ///Default Constructor.
        ///</summary>
        public Cluster(string name, ITaskQueue taskQueue)
        {
            _name = name;
            _taskQueue = taskQueue;
            // A new cluster starts disabled: sessions added before Enable are attached but not
            // started.
            _state = ClusterState.Disabled;
            _sessions = new Dictionary<string, SessionProxy>();
            _clusterProxies = new List<ClusterProxy>();
        }

        #region ICluster Members

        public string Name
        {
            get { return _name; }
        }

        public ClusterState State
        {
            get { return _state; }
        }

        public IList<SessionProxy> Sessions
        {
            // Returns a copy, so callers can enumerate it while sessions are added or removed.
            get { return new List<SessionProxy>(_sessions.Values); }
        }
        #endregion

        ///<summary>
        ///Finally adds a session to the cluster.
        ///</summary>
        public SessionProxy AddSession(ISession session)
        {
            // The wrapper carries this cluster, which handlers can reach through its Cluster
            // property.
            SessionProxy sessionProxy = new ClusterSessionProxy(session, _taskQueue, this);

            _sessions[sessionProxy.Session.Name] = sessionProxy;

            sessionProxy.Connected += OnSessionConnected;
            sessionProxy.Disconnected += OnSessionDisconnected;

            // The handlers are hooked before Attach, so the proxy's Connected and Disconnected
            // events are already routed to this cluster when it is attached.
            sessionProxy.Attach();

            foreach (ClusterProxy proxy in _clusterProxies)
            {
                proxy.OnClusterSessionAdded(session);
            }

            if (_state == ClusterState.Enabled)
            {
                // Only an enabled cluster starts a new session here; otherwise Enable starts it
                // later. The Start task is enqueued here, not returned.
                session.Start().Enqueue();
            }

            return sessionProxy;
        }

        ///<summary>
        ///Finally removes the given session from cluster.
        ///</summary>
        public ITask RemoveSession(ISession session)
        {
            // Proxies are told first, while the session is still in the dictionary. The session
            // must have been added, because the indexer below throws KeyNotFoundException for an
            // unknown name.
            foreach (ClusterProxy proxy in _clusterProxies)
            {
                proxy.RemoveSession(session);
            }

            SessionProxy sessionProxy = _sessions[session.Name];
            sessionProxy.Detach();

            // Unhooking stops a removed proxy from raising this cluster's session events.
            sessionProxy.Connected -= OnSessionConnected;
            sessionProxy.Disconnected -= OnSessionDisconnected;

            _sessions.Remove(session.Name);

            // Unlike AddSession, this returns the Stop task for the caller to enqueue. A disabled
            // cluster has nothing running and returns null.
            if (_state == ClusterState.Enabled)
            {
                return session.Stop();
            }

            return null;
        }

        /// <summary>
        /// Adds the proxy.
        /// </summary>
        /// <param name="clusterProxy">The cluster proxy.</param>
        public void AddProxy(ClusterProxy clusterProxy)
        {
            _clusterProxies.Add(clusterProxy);

            clusterProxy.HookupCluster(this);

            // The event goes to every ClusterStateChanged subscriber, not only the new proxy. It
            // is raised only when the cluster is enabled, and only after HookupCluster, so a proxy
            // that subscribes there receives it.
            if (_state == ClusterState.Enabled)
            {
                OnClusterStateChanged(this);
            }

            // Gives the new proxy the existing sessions, so it ends with the same view as proxies
            // added earlier.
            foreach (SessionProxy sessionProxy in _sessions.Values)
            {
                clusterProxy.OnClusterSessionAdded(sessionProxy.Session);
            }
        }

        /// <summary>
        /// Removes the proxy.
        /// </summary>
        /// <param name="clusterProxy">The cluster proxy.</param>
        public void RemoveProxy(ClusterProxy clusterProxy)
        {
            // Reverses AddProxy: sessions are withdrawn from the proxy before it is unhooked and
            // dropped.
            foreach (SessionProxy sessionProxy in _sessions.Values)
            {
                clusterProxy.RemoveSession(sessionProxy.Session);
            }

            clusterProxy.UnhookCluster(this);
            _clusterProxies.Remove(clusterProxy);
        }

        ///<summary>
        ///Called to enable all sessions in cluster.
        ///</summary>
        public void Enable()
        {
            // Acts only on a Disabled cluster, so repeated Enable calls neither raise the event
            // again nor start sessions twice. The state is set before the event, so handlers read
            // Enabled.
            if (_state == ClusterState.Disabled)
            {
                _state = ClusterState.Enabled;

                OnClusterStateChanged(this);

                foreach (SessionProxy sessionProxy in _sessions.Values)
                {
                    sessionProxy.Session.Start().Enqueue();
                }
            }
        }

        ///<summary>
        ///Called to disable all sessions in cluster.
        ///</summary>
        public void Disable()
        {
            // Acts only on an Enabled cluster. The state is set before the event and before the
            // Stop tasks are enqueued.
            if (_state == ClusterState.Enabled)
            {
                _state = ClusterState.Disabled;

                OnClusterStateChanged(this);

                foreach (SessionProxy sessionProxy in _sessions.Values)
                {
                    sessionProxy.Session.Stop().Enqueue();
                }
            }
        }

        ///<summary>
        ///Interface Function to send a message to all connected Sessions in Cluster.
        ///</summary>
        public ClusterSendState Send(IMessage message, out short sendCount)
        {
            // sendCount is set first so that it has a value on every return path.
            sendCount = 0;

            if (_state != ClusterState.Enabled)
            {
                return ClusterSendState.FailureClusterDisabled;
            }

            // With no sessions the result stays FailureNoSessionsFound. Once any session succeeds
            // the result stays Success; otherwise it takes the last session's
            // FailureSessionNotConnected. Example: A is connected and B is not, so A gives
            // Success, B is skipped, and the result is Success with sendCount 1.
            ClusterSendState sessionSendState = ClusterSendState.FailureNoSessionsFound;

            foreach (SessionProxy sessionProxy in _sessions.Values)
            {
                ClusterSendState tempState = ClusterSendState.FailureSessionNotConnected;

                // Sessions that are not Connected are neither sent to nor counted.
                if (sessionProxy.State == ConnectionState.Connected)
                {
                    sessionProxy.Send(message);
                    sendCount++;
                    tempState = ClusterSendState.Success;
                }

                // that session will get the subscriptions
                if (sessionSendState == ClusterSendState.Success) continue;

                sessionSendState = tempState;
            }

            return sessionSendState;
        }

        #region ICluster Members

        private ClusterSessionEventHandler _sessionConnected;
        private ClusterSessionEventHandler _sessionDisconnected;

        public event ClusterSessionEventHandler SessionConnected
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { _sessionConnected += value; }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { _sessionConnected -= value; }
        }

        public event ClusterSessionEventHandler SessionDisconnected
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { _sessionDisconnected += value; }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { _sessionDisconnected -= value; }
        }

        #endregion

        #region Event invokation helpers

        /// <summary>
        /// Raises the event only when there is a subscriber, since invoking a null delegate throws.
        /// </summary>
        void OnClusterStateChanged(ICluster cluster)
        {
            if (_clusterStateChanged != null)
            {
                _clusterStateChanged(cluster);
            }
        }

        void OnSessionConnected(SessionProxy sessionProxy)
        {
            if (_sessionConnected != null)
            {
                _sessionConnected(this, sessionProxy);
            }
        }

        void OnSessionDisconnected(SessionProxy sessionProxy)
        {
            if (_sessionDisconnected != null)
            {
                _sessionDisconnected(this, sessionProxy);
            }
        }

        #endregion
    }
}
