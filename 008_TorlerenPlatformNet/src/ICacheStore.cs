/*
 * A disposable tree of cache items under one root, looked up by path name, that raises events as
 * nodes are added or removed.
 */
using System;

namespace Torleren.Platform.Net
{
    public interface ICacheStore : IDisposable
    {
        ICacheItem TryGetValue(string pathName);

        ICacheItem Root { get; }

        string Scope { get; }

        int StoreId { get; }

        ICacheItem CreateItem(string tagName, string nodeName);

        event EventHandler<CacheEventArgs> NodeAddedEventHandler;
        event EventHandler<CacheEventArgs> NodeRemovedEventHandler;
    }
}
