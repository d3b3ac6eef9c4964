using Torleren.Platform.PluginFramework;

namespace Torleren.Platform.Net.Session
{
    /// <summary>
    /// Registers the plugin that provides the ISessionManager service implemented by SessionManager.
    /// </summary>
    [Plugin]
    [ProvidesService(typeof(ISessionManager))]
    public sealed class SessionManagerPlugin : DefaultPlugin
    {
    }
}
