/*
 * A cache store that is also a plugin service, looking up and advertising services by name.
 */
using Torleren.Platform.PluginFramework;
using Torleren.Platform.Net;

namespace Torleren.Platform.Net.Discovery
{
    public interface IDiscovery : ICacheStore, IService
    {
        ICacheItem Lookup(string serviceName);

        void Advertise(string serviceName);
    }
}
