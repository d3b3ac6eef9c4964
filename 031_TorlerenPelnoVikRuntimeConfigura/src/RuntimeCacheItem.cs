/*
 * Cache item type made by RuntimeDiscovery.CreateItem; passes tag, node name and store unchanged
 * to DiscoveryItem.
 */
using Torleren.Platform.Net;
using Torleren.Platform.Net.Discovery;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public class RuntimeCacheItem : DiscoveryItem
    {
        public RuntimeCacheItem(string tagName, string nodeName, ICacheStore store)
            : base(tagName, nodeName, store)
        {
        }
    }
}
