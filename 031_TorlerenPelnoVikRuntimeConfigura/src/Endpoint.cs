/*
 * Pairs a component with one of its network points; the discovery builder makes one per network
 * point of a host and later reads the point's name and address and the component's port.
 */
using Torleren.Platform.Net;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public class Endpoint
    {
        /// <summary>
        /// Kept so the port can be read from whichever wrapper type built the endpoint.
        /// </summary>
        private readonly TorlerenComponentWrapper _componentWrapper;

        private readonly NetworkPointWrapper _networkPointWrapper;

        public Endpoint(TorlerenComponentWrapper componentWrapper, NetworkPointWrapper networkPointWrapper)
        {
            _componentWrapper = componentWrapper;
            _networkPointWrapper = networkPointWrapper;
        }

        public TorlerenComponentWrapper ComponentWrapper
        {
            get
            {
                return _componentWrapper;
            }
        }

        public NetworkPointWrapper NetworkPointWrapper
        {
            get
            {
                return _networkPointWrapper;
            }
        }
    }
}
