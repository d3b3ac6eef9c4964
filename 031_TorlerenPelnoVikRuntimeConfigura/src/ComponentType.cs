/*
 * Holds the hosts of one component type in one cluster, keyed by "cluster:type:component name".
 * The indexer and HostList reach the same dictionary, so a host added through either one shows
 * through both. The builder reads a host first and creates it only when that read gives null.
 */
using Torleren.Platform.Collections;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public class ComponentType
    {
        private readonly string _clusterName;

        private readonly DiscoveryComponentTypeWrapper _componentTypeWrapper;

        /// <summary>
        /// Assigned only in the constructor; a null result from reading it is taken by the builders
        /// to mean the host is not added yet.
        /// </summary>
        private KeyNotFoundNullReturnDictionary<string, Host> _hostList;

        public ComponentType(string clusterName, DiscoveryComponentTypeWrapper serverTypeWrapper)
        {
            _clusterName = clusterName;
            _componentTypeWrapper = serverTypeWrapper;
            _hostList = new KeyNotFoundNullReturnDictionary<string, Host>();
        }

        /// <summary>
        /// Forwards straight to the host dictionary and adds no checks of its own.
        /// </summary>
        public Host this[string key]
        {
            get
            {
                return _hostList[key];
            }
            set
            {
                _hostList[key] = value;
            }
        }

        public string ClusterName
        {
            get
            {
                return _clusterName;
            }
        }

        public DiscoveryComponentTypeWrapper ComponentTypeWrapper
        {
            get
            {
                return _componentTypeWrapper;
            }
        }

        public KeyNotFoundNullReturnDictionary<string, Host> HostList
        {
            get
            {
                return _hostList;
            }
        }
    }
}
