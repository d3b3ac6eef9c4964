/*
 * Groups the discovered component types of one cluster under its name; the discovery builder looks
 * a type up by a "cluster:type" key and adds a new one when the lookup gives null.
 */
using Torleren.Platform.Collections;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public class Cluster
    {
        private readonly string _clusterName;

        /// <summary>
        /// Keys look like "A:Trends"; the dictionary is created once and handed out by the getter,
        /// so callers add entries to it directly.
        /// </summary>
        private readonly KeyNotFoundNullReturnDictionary<string, ComponentType> _componentTypes;

        public Cluster(string clusterName)
        {
            _clusterName = clusterName;
            _componentTypes = new KeyNotFoundNullReturnDictionary<string, ComponentType>();
        }

        public string ClusterName
        {
            get
            {
                return _clusterName;
            }
        }

        public KeyNotFoundNullReturnDictionary<string, ComponentType> ComponentTypes
        {
            get
            {
                return _componentTypes;
            }
        }
    }
}
