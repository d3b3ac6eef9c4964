using System.Resources;
using System.Security.Cryptography;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PluginFramework
{
  public class PluginFrameworkLoggingCategories
  {
    /// <summary>
    /// Logging category name for the Plugin framework. Any developer using classes in the framework needs to use this name in order to log to the plugin framework.
    /// </summary>
    public const string PluginFramework = "PluginFramework";
  }
}
