/*
 * A disposable plugin service within a scope that creates client and listener sessions by name and
 * reports added or removed sessions through cache events.
 */
using System;
using Torleren.Platform.Net.Session;
using Torleren.Platform.PluginFramework;

namespace Torleren.Platform.Net
{
    public interface ISessionManager : IDisposable, IService
    {
        string Scope { get; }

        ISession CreateClient(string sessionName);

        ISession CreateListener(string sessionName);

        event EventHandler<CacheEventArgs> SessionAddedEventHandler;
        event EventHandler<CacheEventArgs> SessionRemovedEventHandler;
    }
}
