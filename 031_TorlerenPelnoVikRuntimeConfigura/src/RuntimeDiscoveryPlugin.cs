/*
 * Declares this plugin as a provider of IDiscovery; it adds no members to DefaultPlugin.
 */
using Torleren.Platform.Net.Discovery;
using Torleren.Platform.PluginFramework;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    [Plugin]
    [ProvidesService(typeof(IDiscovery))]
    public sealed class RuntimeDiscoveryPlugin : DefaultPlugin
    {
    }
}
