/*
 * Describes one discovered process: its component, the endpoints built from its network points,
 * and whether a standard null-session endpoint should be published for it. Connector hosts get
 * that flag worked out when they are created. Server hosts use the one-argument constructor and
 * keep it false.
 */
using System.Collections.Generic;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public class Host
    {
        private readonly TorlerenComponentWrapper _torlerenComponentWrapper;

        private bool _requiresNullSession = false;

        /// <summary>
        /// Filled by the builder after the host is stored; the getter hands out this same list.
        /// </summary>
        private List<Endpoint> _endpoints;

        public Host(TorlerenComponentWrapper torlerenComponentWrapper)
        {
            _torlerenComponentWrapper = torlerenComponentWrapper;
            _endpoints = new List<Endpoint>();
        }

        public Host(TorlerenComponentWrapper torlerenComponentWrapper, bool requiresNullSession)
        {
            _torlerenComponentWrapper = torlerenComponentWrapper;
            _endpoints = new List<Endpoint>();
            _requiresNullSession = requiresNullSession;
        }

        public TorlerenComponentWrapper TorlerenComponentWrapper
        {
            get
            {
                return _torlerenComponentWrapper;
            }
        }

        public string ComponentName
        {
            get
            {
                // Used as the Host node name in the tree in place of the composite dictionary key.
                return _torlerenComponentWrapper.GetName();
            }
        }

        public List<Endpoint> Endpoints
        {
            get
            {
                return _endpoints;
            }
        }

        public bool RequiresNullSession
        {
            get
            {
                return _requiresNullSession;
            }
        }
    }
}
