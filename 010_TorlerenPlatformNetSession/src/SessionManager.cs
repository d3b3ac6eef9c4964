/*
 * Builds session trees from the discovery tree and keeps the sessions it made until the service is
 * finalised. CreateClient and CreateListener find a node through discovery, Create turns it and
 * its children into sessions recursively, and Added records the top session and raises
 * SessionAddedEventHandler. Every listener built, at any depth, is also stored under its node's
 * FullName, which TryGetValue reads. InitialiseService must run first, since without discovery
 * Find returns null and no session is made.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Torleren.Platform.Net.Discovery;
using Torleren.Platform.PluginFramework;

namespace Torleren.Platform.Net.Session
{
    /// <summary>
    /// The "SessionManager" service: makes client and listener sessions for the nodes of the
    /// discovery tree, named by full path. An "Endpoint" node gets the session kind that its
    /// "type" property names in this service's "sessionTypes" setting; a "Host" node gets a
    /// HostSession over its endpoints, in their order; other nodes a BroadcastSession over their
    /// children. Listeners are made once per name, so a client can find the listener of its name.
    /// The manager is the store of its sessions; its StoreId tells its sessions' peers apart.
    /// </summary>
    [ServiceImplementer, ImplementsService(typeof(ISessionManager))]
    public sealed class SessionManager : ServiceProviderDescriptor, ISessionManager, ICacheStore
    {
        private const string _scopePropName = "Scope";
        private const string _endpointTagName = "Endpoint";
        private const string _hostTagName = "Host";
        private const string _endpointTypeProperty = "type";

        private static int _lastStoreId;

        /// <summary>
        /// Keys ignore case, so names differing only in case find the same listener; this
        /// dictionary is guarded by locking _sessions.
        /// </summary>
        private readonly Dictionary<string, ISession> _listeners = new Dictionary<string, ISession>(StringComparer.InvariantCultureIgnoreCase);
        private readonly List<ISession> _sessions = new List<ISession>();
        /// <summary>
        /// The tick count keeps bits 16 to 30, the counter fills bits 0 to 15, and bit 16 is forced
        /// on, so the id is positive and never 0: tick 0x12345678 with counter 1 gives 0x12340000 |
        /// 0x0001 | 0x10000 = 0x12350001. Counters 1 and 65537 give the same low bits.
        /// </summary>
        private readonly int _storeId = (Environment.TickCount & 0x7fff0000) | (Interlocked.Increment(ref _lastStoreId) & 0xffff) | 0x10000;
        private IDiscovery _discovery;
        private string _scope;
        private ServiceState _serviceState = ServiceState.UnInitialised;

        [ServiceProperty("discovery", IsRequired = false, DefaultValue = "Discovery")]
        public string DiscoveryName { get; set; }

        /// <summary>
        /// Endpoint type to session class, as "type=class name" pairs separated by ';'.
        /// </summary>
        [ServiceProperty("sessionTypes", IsRequired = false, DefaultValue = "tcpip=Torleren.Platform.Net.Session.TcpipSession;null=Torleren.Platform.Net.Session.Null.NullSession, Torleren.Platform.Net.Session.Null")]
        public string SessionTypeNames { get; set; }

        #region IService

        public void InitialiseService()
        {
            _serviceState = ServiceState.Initialising;
            string scope;
            // Scope is the host environment's "Scope" value, or null when the host has none.
            _scope = PluginHost.Instance.HostEnvironment.TryGetValue(_scopePropName, out scope) ? scope : null;
            _discovery = PluginHost.Instance.GetServiceByName<IDiscovery>(DiscoveryName);
            _serviceState = ServiceState.Running;
        }

        public void FinaliseService()
        {
            ISession[] sessions;
            // Sessions are taken out under the lock and disposed outside it, so event handlers run
            // without the lock held; disposing a session disposes its whole tree.
            lock (_sessions)
            {
                sessions = _sessions.ToArray();
                _sessions.Clear();
                _listeners.Clear();
            }
            foreach (ISession session in sessions)
            {
                ((IDisposable)session).Dispose();
                Raise(SessionRemovedEventHandler, new CacheEventArgs((ICacheItem)session, null, null, CacheChangedAction.NodeRemoved));
            }
            _serviceState = ServiceState.UnInitialised;
        }

        public ServiceState ServiceState
        {
            get { return _serviceState; }
        }

        #endregion

        #region ISessionManager

        public string Scope
        {
            get { return _scope; }
        }

        /// <summary>
        /// A client session for the named node (the whole tree for an empty name), or null when
        /// discovery does not know the name.
        /// </summary>
        public ISession CreateClient(string sessionName)
        {
            // Each call builds a new session tree; clients are not cached.
            ICacheItem item = Find(sessionName);
            if (item == null)
                return null;
            SessionBase session = Create(item, false);
            Added(session);
            return session;
        }

        /// <summary>
        /// The listener of the named node, made on the first call for that name.
        /// </summary>
        public ISession CreateListener(string sessionName)
        {
            // The cache is checked with the name as passed, while Create stores each listener it
            // builds under its node's FullName; the lock keeps two callers from both building a
            // listener for the same name.
            lock (_sessions)
            {
                ISession listener;
                if (_listeners.TryGetValue(sessionName, out listener))
                    return listener;
                ICacheItem item = Find(sessionName);
                if (item == null)
                    return null;
                SessionBase session = Create(item, true);
                Added(session);
                return session;
            }
        }

        public event EventHandler<CacheEventArgs> SessionAddedEventHandler;

        public event EventHandler<CacheEventArgs> SessionRemovedEventHandler;

        #endregion

        #region ICacheStore

        /// <summary>
        /// Only listeners are found here, never clients.
        /// </summary>
        public ICacheItem TryGetValue(string pathName)
        {
            lock (_sessions)
            {
                ISession listener;
                return _listeners.TryGetValue(pathName, out listener) ? (ICacheItem)listener : null;
            }
        }

        public ICacheItem Root
        {
            get { return _discovery == null ? null : _discovery.Root; }
        }

        public int StoreId
        {
            get { return _storeId; }
        }

        public ICacheItem CreateItem(string tagName, string nodeName)
        {
            return new DiscoveryItem(tagName, nodeName, this);
        }

        event EventHandler<CacheEventArgs> ICacheStore.NodeAddedEventHandler
        {
            // The store's node events are the manager's session events under another name.
            add { SessionAddedEventHandler += value; }
            remove { SessionAddedEventHandler -= value; }
        }

        event EventHandler<CacheEventArgs> ICacheStore.NodeRemovedEventHandler
        {
            add { SessionRemovedEventHandler += value; }
            remove { SessionRemovedEventHandler -= value; }
        }

        #endregion

        public void Dispose()
        {
            FinaliseService();
        }

        private ICacheItem Find(string sessionName)
        {
            if (_discovery == null)
                return null;
            // A null or empty name means the whole tree from the discovery root.
            return string.IsNullOrEmpty(sessionName) ? _discovery.Root : _discovery.Lookup(sessionName);
        }

        private SessionBase Create(ICacheItem item, bool isListener)
        {
            SessionBase session;
            if (item.Tag == _endpointTagName)
            {
                // The endpoint's "type" property picks the class name from SessionTypeNames.
                // Type.GetType with throwOnError true throws when the class cannot be loaded, and
                // a node without a "type" property fails at the dictionary lookup.
                Type type = Type.GetType(SessionTypeName(item.Properties[_endpointTypeProperty]), true);
                // The argument list selects the constructor: a listener gets (item, store, true,
                // priority) and a client gets (item, store, priority). The binding flags also
                // admit internal constructors, such as those TcpipSession declares.
                object[] args = isListener ? new object[] { item, this, true, item.Position } : new object[] { item, this, item.Position };
                session = (SessionBase)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, args, null);
            }
            else
            {
                session = item.Tag == _hostTagName
                    ? (isListener ? new HostSession(item, this, true, item.Position) : new HostSession(item, this, item.Position))
                    : (isListener ? new BroadcastSession(item, this, true, item.Position) : new BroadcastSession(item, this, item.Position));
                // Children are built with the same listener flag, added in Position order, and
                // registered so their events pass through this session.
                foreach (ICacheItem childItem in item.Children)
                {
                    SessionBase child = Create(childItem, isListener);
                    session.Add(child);
                    session.Register(child);
                }
            }
            // Runs for every node built, so nested listeners can be looked up by their own full
            // name too.
            if (isListener)
                _listeners[item.FullName] = session;
            return session;
        }

        private string SessionTypeName(string endpointType)
        {
            foreach (string pair in SessionTypeNames.Split(';'))
            {
                // Splits only at the first '=', so the class part may itself contain one, and an
                // entry without '=' is skipped. With the default setting, "TCPIP" matches "tcpip"
                // after trimming and case-insensitive comparison, and yields the TcpipSession
                // class name.
                string[] parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length == 2 && parts[0].Trim().Equals(endpointType, StringComparison.InvariantCultureIgnoreCase))
                    return parts[1].Trim();
            }
            throw new SessionException("Unknown endpoint type " + endpointType);
        }

        private void Added(SessionBase session)
        {
            lock (_sessions)
                _sessions.Add(session);
            // Raised outside the lock, with the manager as sender.
            Raise(SessionAddedEventHandler, new CacheEventArgs(session, null, null, CacheChangedAction.NodeAdded));
        }

        private void Raise(EventHandler<CacheEventArgs> handler, CacheEventArgs ea)
        {
            if (handler != null)
                handler(this, ea);
        }
    }
}
