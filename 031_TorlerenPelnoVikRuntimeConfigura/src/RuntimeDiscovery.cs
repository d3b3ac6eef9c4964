/*
 * Provides the discovery service from the runtime system configuration. Initialise reads the
 * component list and builds an in-memory model of clusters, component types, hosts and endpoints.
 * Connectors go in first, then servers whose name is not already present in their cluster. It then
 * turns that model into a cache-item tree under Root shaped Scope, Cluster, Server, Host,
 * Endpoint, which Lookup searches by full name. The service properties must be set before
 * Initialise runs, and Dispose releases the configuration wrapper and terminates the configuration
 * layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torleren.Platform.Net;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.Net.Discovery;
using System.Diagnostics;
using Torleren.Platform.Collections;
using Torleren.Platform.Logging;
using Torleren.PelnoVik.RuntimeConfiguration;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    /// <summary>
    /// Marks this class for the plugin framework as an implementer of IDiscovery.
    /// </summary>
    [ImplementsService(typeof(IDiscovery))]
    [ServiceImplementer()]
    public class RuntimeDiscovery : ServiceProviderDescriptor, IDiscovery
    {
        /// <summary>
        /// Service property names bound by the ServiceProperty attributes below.
        /// </summary>
        private const string _scopeValueProperty = "scope";

        private const string _resolveAllComponentsProperty = "resolveAllComponents";

        /// <summary>
        /// Node name of the root item; the configured scope value is used as its tag name.
        /// </summary>
        private const string _rootNodeName = "Scope";

        private const string _endpointTagName = "Endpoint";

        private const string _portProperty = "port";

        private const string _addressProperty = "address";

        private const string _hostTagName = "Host";

        private const string _serverTypeTagName = "Server";

        private const string _clusterTagName = "Cluster";

        /// <summary>
        /// Property keys written on each Endpoint item: type is tcpip or null, and tcpip items also
        /// carry address, plus port when the component is a server or connector.
        /// </summary>
        private const string _endpointTypeProperty = "type";

        private const string _tcpipEndpointType = "tcpip";

        private const string _nullEndpointType = "null";

        private const string _torlerenIniProperty = "TorlerenIni";

        private string _scopeValue;

        private bool _resolveAllComponents;

        private SystemConfigurationWrapper _systemConfigurationWrapper;

        /// <summary>
        /// Created on the first Initialise and null until then, so Lookup through Root needs
        /// Initialise to have run.
        /// </summary>
        private ICacheItem _root;

        /// <summary>
        /// Model of cluster name to Cluster, cleared and rebuilt by every LoadConfiguration.
        /// </summary>
        private KeyNotFoundNullReturnDictionary<string, Cluster> _clusters;

        private ServiceState _serviceState;

        /// <summary>
        /// Never changed in this class, so whether a connector gets a null session depends only on
        /// process mode and the component list.
        /// </summary>
        private bool _createNullSession = true;

        private string _torlerenIni;

        public RuntimeDiscovery()
            : base()
        {
            _serviceState = ServiceState.Uninitialized;
        }

        /// <summary>
        /// Only the first call, or the first after Dispose (which nulls the wrapper), initialises
        /// the configuration layer and creates Root and the cluster dictionary; every call reloads
        /// the configuration. If loading throws, the state stays Initialising.
        /// </summary>
        public void Initialise()
        {
            _serviceState = ServiceState.Initialising;
            if (_systemConfigurationWrapper == null)
            {
                // Initialise the underlying SCADA configuration assembly.
                // RuntimeConfigurationWrapper is used to trigger intialisation
                // once.
                RuntimeConfigurationWrapper.Initialise(_torlerenIni, string.Empty);

                _systemConfigurationWrapper = new SystemConfigurationWrapper(_torlerenIni, string.Empty);
                _systemConfigurationWrapper.Initialise();

                // Root gets the scope value as tag and "Scope" as node name; all Cluster items are
                // added under it.
                _root = CreateItem(_scopeValue, _rootNodeName);
                _clusters = new KeyNotFoundNullReturnDictionary<string, Cluster>();
            }

            LoadConfiguration();
            _serviceState = ServiceState.Operational;
        }

        [ServiceProperty(_scopeValueProperty, IsRequired = true)]
        public string ScopeValue
        {
            get { return _scopeValue; }
            set { _scopeValue = value; }
        }

        /// <summary>
        /// Defaults to true, which discovers every component in the configuration; when false only
        /// GetMyComponentList is used.
        /// </summary>
        [ServiceProperty(_resolveAllComponentsProperty, IsRequired = false, DefaultValue = "true")]
        public bool ResolveAllComponents
        {
            get { return _resolveAllComponents; }
            set { _resolveAllComponents = value; }
        }

        /// <summary>
        /// Passed to both configuration initialisers, so it must be set before Initialise.
        /// </summary>
        [ServiceProperty(_torlerenIniProperty, IsRequired = true)]
        public string TorlerenINI
        {
            get { return _torlerenIni; }
            set { _torlerenIni = value; }
        }

        /// <summary>
        /// Order matters: connectors go in first so that BuildServerTree can skip servers whose
        /// name a connector already holds, and only then is the model turned into cache items.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                List<TorlerenComponentWrapper> components;
                if (_resolveAllComponents)
                {
                    components = _systemConfigurationWrapper.GetComponentList();
                }
                else
                {
                    components = _systemConfigurationWrapper.GetMyComponentList();
                }

                // Clears only the model; items already added under Root are not removed here.
                _clusters.Clear();

                // Build PSI connector only tree
                BuildConnectorTree(components);

                // Build the "Full server" tree
                BuildServerTree(components);

                // Lets start building the net connectivity sections
                BuildNetworkingTree(Root);
            }
            catch (DiscoveryException)
            {
                throw;
            }
        }

        /// <summary>
        /// Files each connector under cluster, then the PSIConnector type, then host. Example:
        /// connector P1 in cluster A goes under type key "A:PSIConnector" and host key
        /// "A:PSIConnector:P1". If a host key is already present, the first entry and its endpoints
        /// stay and the later connector is dropped.
        /// </summary>
        private void BuildConnectorTree(List<TorlerenComponentWrapper> components)
        {
            List<NetworkPointWrapper> networkpoints = _systemConfigurationWrapper.GetNetworkPointList();
            foreach (TorlerenComponentWrapper component in components)
            {
                // Components of other kinds are left to BuildServerTree.
                if (component is TorlerenConnectorWrapper)
                {
                    TorlerenConnectorWrapper connectorComponent = component as TorlerenConnectorWrapper;
                    string clusterName = connectorComponent.GetCluster();

                    // A null from these dictionaries is taken as not present yet, and the entry is
                    // then created; the chained assignment stores it and keeps it in the local.
                    Cluster cluster = _clusters[clusterName];

                    // Create the cluster entry if it does not exist.
                    if (cluster == null)
                    {
                        cluster = _clusters[clusterName] = new Cluster(clusterName);
                    };

                    // Find the type dictionary appropriate for this component and create if not found.
                    string componentTypeEntryName = string.Format("{0}:{1}", clusterName, DiscoveryComponentTypeWrapper.PSIConnector.ToString());

                    ComponentType componentType = cluster.ComponentTypes[componentTypeEntryName];
                    if (componentType == null)
                    {
                        componentType = cluster.ComponentTypes[componentTypeEntryName] = new ComponentType(clusterName, DiscoveryComponentTypeWrapper.PSIConnector);
                    }

                    // Get or create the host service entry in the service entry in the service tree.
                    string serviceNameStr = string.Format("{0}:{1}", componentTypeEntryName, component.GetName());

                    Host host = componentType.HostList[serviceNameStr];
                    if (host == null)
                    {
                        bool requiresNullSession = ConnectorHostRequiresNullSession(connectorComponent);

                        host = componentType.HostList[serviceNameStr] = new Host(connectorComponent, requiresNullSession);

                        // Add in all the network points for the host.
                        foreach (NetworkPointWrapper networkPoint in connectorComponent.GetNetworkPointList())
                        {
                            Endpoint endpoint = new Endpoint(connectorComponent, networkPoint);
                            host.Endpoints.Add(endpoint);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// multiProcessMode holds the negation of IsMultiProcess(), so this returns true only when
        /// _createNullSession is set, IsMultiProcess() returns false and the connector is in
        /// GetMyComponentList(). That list is fetched again for each new connector host.
        /// </summary>
        private bool ConnectorHostRequiresNullSession(TorlerenConnectorWrapper connectorComponent)
        {
            bool multiProcessMode = !_systemConfigurationWrapper.IsMultiProcess();

            if (_createNullSession)
            {
                if (multiProcessMode && (_systemConfigurationWrapper.GetMyComponentList().Contains(connectorComponent)))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans every host of every type in the cluster, so it matches servers added earlier in
        /// the same pass as well as connectors. The name compare is ordinal and case-sensitive, and
        /// a missing cluster means no match.
        /// </summary>
        private bool ConnectorWithSameNameExists(string clusterName, string componentName)
        {
            Cluster cluster = _clusters[clusterName];
            if (cluster == null)
            {
                return false;
            }

            foreach (ComponentType componentType in cluster.ComponentTypes.Values)
            {
                foreach (Host host in componentType.HostList.Values)
                {
                    if (host.ComponentName.Equals(componentName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same shape as BuildConnectorTree, but the type key comes from the server's own type
        /// number. Example: server T1 in cluster A with type 3 goes under "A:Trends" and
        /// "A:Trends:T1". It is skipped if any host named T1, connector or server of any type, is
        /// already in cluster A.
        /// </summary>
        private void BuildServerTree(List<TorlerenComponentWrapper> components)
        {
            List<NetworkPointWrapper> networkpoints = _systemConfigurationWrapper.GetNetworkPointList();
            foreach (TorlerenComponentWrapper component in components)
            {
                if (component is TorlerenServerWrapper)
                {
                    TorlerenServerWrapper serverComponent = component as TorlerenServerWrapper;
                    string clusterName = serverComponent.GetCluster();

                    // This is a work around for the case when multiprocess mode
                    // is enabled.  Processes are configured as PSI Connectors and
                    // Servers.  The tree has already been built using the psi connectors.
                    // The server entry is merely a duplication and is ignored.
                    if (!ConnectorWithSameNameExists(clusterName, component.GetName()))
                    {
                        Cluster cluster = _clusters[clusterName];

                        // Create the cluster entry if it does not exist.
                        if (cluster == null)
                        {
                            cluster = _clusters[clusterName] = new Cluster(clusterName);
                        };

                        // Find the type dictionary appropriate for this component and create if not found.
                        DiscoveryComponentTypeWrapper componentTypeWrapper = (DiscoveryComponentTypeWrapper)serverComponent.GetType();
                        string componentTypeEntryName = string.Format("{0}:{1}", clusterName, componentTypeWrapper.ToString());

                        ComponentType componentType = cluster.ComponentTypes[componentTypeEntryName];
                        if (componentType == null)
                        {
                            componentType = cluster.ComponentTypes[componentTypeEntryName] = new ComponentType(clusterName, componentTypeWrapper);
                        }

                        // Get or create the host service entry in the service entry in the service tree.
                        string serviceNameStr = string.Format("{0}:{1}", componentTypeEntryName, component.GetName());

                        Host host = componentType.HostList[serviceNameStr];
                        if (host == null)
                        {
                            // One-argument constructor, so servers never get the Default null
                            // endpoint.
                            host = componentType.HostList[serviceNameStr] = new Host(serverComponent);

                            // Add in all the network points for the host.
                            foreach (NetworkPointWrapper networkPoint in serverComponent.GetNetworkPointList())
                            {
                                Endpoint endpoint = new Endpoint(serverComponent, networkPoint);
                                host.Endpoints.Add(endpoint);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes Endpoint items under a host item: first an optional null endpoint named Default,
        /// then, only when networking is enabled, one tcpip endpoint per network point, named after
        /// that point. With networking off, a host gets at most the Default endpoint.
        /// </summary>
        private void AddEndpoints(List<Endpoint> endpoints, ICacheItem destNode, bool addNullSession)
        {
            if (Logger.ShouldLog(System.Diagnostics.TraceEventType.Start, Category.Discovery))
            {
                Logger.Trace(TraceEventType.Start, Category.Discovery, "RuntimeDiscovery.AddEndpoints", this);
            }

            // if the service has a null session then it means that the process can accept null sessions.  Add standard
            // null endpoint.

            if (addNullSession)
            {
                // Fixed id, so each eligible host gets one endpoint named Default of type null.
                string endpointId = "Default";

                ICacheItem endpointSubTreeItem = CreateItem(_endpointTagName, endpointId);
                endpointSubTreeItem.Properties.Add(_endpointTypeProperty, _nullEndpointType);

                if (Logger.ShouldLog(10, TraceEventType.Verbose, Category.Discovery))
                {
                    Logger.Trace(10, TraceEventType.Verbose, Category.Discovery, "RuntimeDiscovery.AddEndpoints", this, endpointSubTreeItem);
                }

                destNode.Add(endpointSubTreeItem);
            }

            // Checked again for each host, so the setting is read at build time.
            if (_systemConfigurationWrapper.IsNetworkingEnabled())
            {
                foreach (Endpoint endpoint in endpoints)
                {
                    string endpointId = string.Format("{0}", endpoint.NetworkPointWrapper.Name);

                    ICacheItem endpointSubTreeItem = CreateItem(_endpointTagName, endpointId);
                    endpointSubTreeItem.Properties.Add(_endpointTypeProperty, _tcpipEndpointType);
                    endpointSubTreeItem.Properties.Add(_addressProperty, endpoint.NetworkPointWrapper.NetworkAddress.ToString());

                    // The port comes from whichever wrapper built the endpoint; other component
                    // kinds leave the port property out.
                    if (endpoint.ComponentWrapper is TorlerenServerWrapper)
                    {
                        endpointSubTreeItem.Properties.Add(_portProperty, (endpoint.ComponentWrapper as TorlerenServerWrapper).GetPort().ToString());
                    }
                    else if (endpoint.ComponentWrapper is TorlerenConnectorWrapper)
                    {
                        endpointSubTreeItem.Properties.Add(_portProperty, (endpoint.ComponentWrapper as TorlerenConnectorWrapper).GetPort().ToString());
                    }

                    if (Logger.ShouldLog(10, TraceEventType.Verbose, Category.Discovery))
                    {
                        Logger.Trace(10, TraceEventType.Verbose, Category.Discovery, "RuntimeDiscovery.AddEndpoints", this, endpointSubTreeItem);
                    }

                    destNode.Add(endpointSubTreeItem);
                }
            }

            if (Logger.ShouldLog(TraceEventType.Stop, Category.Discovery))
            {
                Logger.Trace(TraceEventType.Stop, Category.Discovery, "RuntimeDiscovery.AddEndpoints", this);
            }
        }

        /// <summary>
        /// Each host becomes a Host item named by its component name and is added to the parent
        /// before its endpoints are written under it; the composite key only keeps hosts unique in
        /// the model.
        /// </summary>
        private void AddHosts(KeyNotFoundNullReturnDictionary<string, Host> hosts, ICacheItem destNode)
        {
            foreach (KeyValuePair<string, Host> kvp in hosts)
            {
                Host host = kvp.Value;

                ICacheItem serviceSubTreeItem = CreateItem(_hostTagName, host.ComponentName);

                destNode.Add(serviceSubTreeItem);

                if (Logger.ShouldLog(10, TraceEventType.Verbose, Category.Discovery))
                {
                    Logger.Trace(10, TraceEventType.Verbose, Category.Discovery, "RuntimeDiscovery.AddHosts", this, serviceSubTreeItem);
                }

                AddEndpoints(host.Endpoints, serviceSubTreeItem, host.RequiresNullSession);
            }
        }

        /// <summary>
        /// One Server item per component type, named by the enum name such as Trends, so the
        /// cluster prefix of the dictionary key is left out.
        /// </summary>
        private void AddServerTypes(KeyNotFoundNullReturnDictionary<string, ComponentType> serverTypes, ICacheItem destNode)
        {
            foreach (ComponentType generic in serverTypes.Values)
            {
                ICacheItem service = CreateItem(_serverTypeTagName, generic.ComponentTypeWrapper.ToString());
                destNode.Add(service);
                if (Logger.ShouldLog(10, TraceEventType.Verbose, Category.Discovery))
                {
                    Logger.Trace(10, TraceEventType.Verbose, Category.Discovery, "RuntimeDiscovery.AddServerTypes", this, service);
                }
                AddHosts(generic.HostList, service);
            }
        }

        /// <summary>
        /// Builds the item tree from the model: one Cluster item per cluster under the given root,
        /// then types, hosts and endpoints below it, in the dictionaries' enumeration order.
        /// </summary>
        private void BuildNetworkingTree(ICacheItem root)
        {
            foreach (KeyValuePair<string, Cluster> kvp in _clusters)
            {
                string clusterName = kvp.Key;

                ICacheItem clusterSubTreeItem = CreateItem(_clusterTagName, clusterName);

                root.Add(clusterSubTreeItem);

                if (Logger.ShouldLog(10, TraceEventType.Verbose, Category.Discovery))
                {
                    Logger.Trace(10, TraceEventType.Verbose, Category.Discovery, "RuntimeDiscovery.BuildNetworkingTree", this, root);
                }

                AddServerTypes(kvp.Value.ComponentTypes, clusterSubTreeItem);
            }
        }

        #region IDiscovery Members

        /// <summary>
        /// Depth-first, parent before children: compares each item's FullName with the path,
        /// ignoring case, and returns the first match, or null when the subtree has none. Sibling
        /// subtrees are searched in the order of Children.
        /// </summary>
        private ICacheItem Lookup(ICacheItem startNode, string nodePath)
        {
            ICacheItem result = null;

            if (string.Compare(startNode.FullName, nodePath, true) == 0)
            {
                return startNode;
            }

            foreach (ICacheItem childItem in startNode.Children)
            {
                ICacheItem resultChildItem = Lookup(childItem, nodePath);
                if (resultChildItem != null)
                {
                    return resultChildItem;
                }
            }
            return result;
        }

        /// <summary>
        /// Starts from Root, which is null until Initialise has run.
        /// </summary>
        public ICacheItem Lookup(string serviceName)
        {
            return Lookup(Root, serviceName);
        }

        /// <summary>
        /// Advertising is not offered by this provider; every call throws.
        /// </summary>
        public void Advertise(string serviceName)
        {
            throw new DiscoveryException("Invalid Operation");
        }

        public ICacheItem TryGetValue(string pathName)
        {
            return null;
        }

        public ICacheItem Root
        {
            get { return _root; }
        }

        /// <summary>
        /// Returns the configured scope value, the same one used as the root item's tag.
        /// </summary>
        public string Scope
        {
            get { return _scopeValue; }
        }

        public int StoreId
        {
            get { throw new Exception("The method or operation is not implemented."); }
        }

        /// <summary>
        /// Each item gets this instance as its store, through RuntimeCacheItem.
        /// </summary>
        public ICacheItem CreateItem(string tagName, string nodeName)
        {
            return new RuntimeCacheItem(tagName, nodeName, this);
        }

        public event EventHandler<CacheEventArgs> NodeAddedEventHandler;

        public event EventHandler<CacheEventArgs> NodeRemovedEventHandler;

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes and drops the configuration wrapper, so a later Initialise would build it
        /// again, and terminates the configuration layer on each disposing call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_systemConfigurationWrapper != null)
                {
                    _systemConfigurationWrapper.Dispose();
                    _systemConfigurationWrapper = null;
                }
                // Terminate the underlying SCADA configuration assembly.
                // RuntimeConfigurationWrapper is used to trigger Terminate
                // once.
                RuntimeConfigurationWrapper.Terminate();
            }
        }

        #endregion

        #region IServiceLifecycle Members

        /// <summary>
        /// Lifecycle entry point; it does the same as calling Initialise.
        /// </summary>
        public void InitialiseService()
        {
            Initialise();
        }

        /// <summary>
        /// Does nothing; resources are released in Dispose.
        /// </summary>
        public void FinaliseService()
        {
        }

        #endregion

        #region IService Members

        /// <summary>
        /// Uninitialized after construction, Initialising while Initialise runs, and Operational
        /// once loading succeeds.
        /// </summary>
        public ServiceState ServiceState
        {
            get { return _serviceState; }
        }

        #endregion
    }
}
