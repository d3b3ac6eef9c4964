using System;

namespace Torleren.Platform.Net.Discovery
{
    /// <summary>
    /// An operation that a discovery service cannot carry out.
    /// </summary>
    [Serializable]
    public class DiscoveryException : NetException
    {
        public DiscoveryException(string message)
            : base(message)
        {
        }
    }
}
