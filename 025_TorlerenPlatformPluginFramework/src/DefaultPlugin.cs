using System;

namespace Torleren.Platform.PluginFramework
{
  /// <summary>
  /// A default plugin which returns a cached service by name or otherwise creates
  /// a new instance of the requested implementation type.
  /// </summary>
  public abstract class DefaultPlugin : Plugin
  {
    /// <summary>
    /// Initialises a DefaultPlugin object.
    /// </summary>
    protected DefaultPlugin()
    {
    }

    /// <summary>
    /// The default plugin can always be started.
    /// </summary>
    public override bool OnStart()
    {
      return true;
    }

    /// <summary>
    /// Releases all services cached by this plugin.
    /// </summary>
    public override void OnShutdown()
    {
      ClearServices();
    }

    /// <summary>
    /// Returns the cached service matching the name given, or a new instance of the implementation type.
    /// </summary>
    public override T GetObjectByName<T>(string serviceName, Type implementationType)
    {
      T result = default(T);
      lock (myLock)
      {
        IService service = null;
        // The cache is read under the base class lock that OnGetObject and ClearServices also use.
        if (AvailableSerices.ContainsKey(serviceName))
        {
          service = AvailableSerices[serviceName];
          if (service is T)
          {
            result = (T)service;
          }
        }

        // A cached entry of an incompatible type is ignored and a new instance is created; the new
        // instance is not cached here.
        if (result == null)
        {
          // implementationType needs a public parameterless constructor, otherwise Activator
          // throws.
          result = (T)Activator.CreateInstance(implementationType);
        }
      }

      return result;
    }
  }
}
