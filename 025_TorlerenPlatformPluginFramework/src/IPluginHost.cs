using System.Collections.Generic;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// The host that loads the plugins.
    /// </summary>
    public interface IPluginHost
    {
        /// <summary>
        /// Gets the environment shared between the plugin components. The key is case insensitive.
        /// </summary>
        IDictionary<string, string> HostEnvironment { get; }
    }
}
