using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Threading;

namespace Torleren.Platform.PluginFramework
{
  /// <summary>
  /// An abstract base class which identifies a compiled Pipeline Component
  /// Plugin to the Pipeline Host.
  /// <para>
  /// Derived classes represent a pipeline object that can either supply
  /// diagnostics or process pipeline events based on the services framework.
  /// </para>
  /// <para>
  /// A plugin is responsible for exposing services that can be utilised by external applications.
  /// </para>
  /// </summary>
  public abstract class Plugin 
  {
    // An instantiated host that owns this plugin.
    private IPluginHost host;

    // This enumerated type is used to provide state information on the plugin.
    private PluginState pluginState;    // NOTE:: The property getter retrieves a localised copy of this member variable.

    // This member variable along with its synchronisation primitive provides
    // the load order index of a plugin so that they can be shut down in a reverse
    // order of loading.
    private static long sharedCounter;
    /// <summary>
    /// Assigned once in InitialisePlugin from the shared counter; the first plugin initialised gets
    /// 1, the next 2, so sorting by this value descending gives the reverse of load order.
    /// </summary>
    private long loadedId;

    /// <summary>
    /// Lock
    /// The locking object used to synchronise instance access to thread sensitive member data accross the system
    /// </summary>
    internal Object myLock = new Object();

    #region Plugin services

    /// <summary>
    /// exposed plugin services
    /// </summary>
    private readonly Dictionary<string, IService> availableSerices = new Dictionary<string,IService>();

    #endregion

    /// <summary>
    /// Initialises a Plugin object and its base properties.
    /// </summary>
    public Plugin()
    {
    }

    /// <summary>
    /// Allows the plugin to be initialised by the host.
    /// </summary>
    /// <param name="host">The host that is loading this plugin.</param>
    internal void InitialisePlugin( IPluginHost host )
    {
      lock ( myLock )
      {
        // Set under the lock together with the state and load index so a reader of PluginState
        // never sees Loaded before the host is assigned.
        this.host = host;
        this.pluginState = PluginState.Loaded;
        // Interlocked makes the increment atomic across plugins, since each instance holds only
        // its own lock and sharedCounter is static.
        this.loadedId    = Interlocked.Add( ref sharedCounter, 1 );
      }
    }

    /// <summary>
    /// Add this object to the available plugin services list
    /// if it implements the IServiceProvider interface.
    /// </summary>
    /// <param name="serviceName">
    /// Supplies a name that identifies the service.
    /// </param>
    /// <param name="instance">
    /// Represents the service that has been retreived by the host from this plugin.
    /// </param>
    /// <param name="bExistingInstance">
    /// Indicates to the caller whether this instance is a newly added instance or a previously exisitng instance.
    /// </param>
    internal void OnGetObject<T>(string serviceName, T instance, out bool bExistingInstance)
      where T : IService
    {
      lock ( myLock )
      {
        // Only instances that also implement IServiceProvider are cached; any other service leaves
        // the cache untouched and is reported as not existing.
        IServiceProvider provider = instance as IServiceProvider;
        if (provider == null)
        {
          bExistingInstance = false;
          return;
        }

        // Services are keyed by name only, so a second instance under a name already cached is not
        // stored and SetHost is not called on it.
        bExistingInstance = availableSerices.ContainsKey(serviceName);
        if ( !bExistingInstance )
        {
          availableSerices.Add( serviceName, instance );
          // SetHost runs only once per cached name, while still under the lock, so two callers
          // racing with the same name cannot both bind the host.
          provider.SetHost( this.host );
        }
      }
    }

    /// <summary>
    /// Start the plugin.
    /// Abstract base class uses this to change the plugin state property once the plugin has been started.
    /// </summary>
    /// <returns>
    /// True if the plugin could be started, otherwise false.
    /// </returns>
    internal bool Start()
    {
      // Allow the derived objects to establish whether they can start or not.
      bool result = OnStart();

      // If the derived object has been started then set the internal state of the plugin to started.
      // Otherwise adminstration tools will be able to identify whether the plugin has been started.
      lock ( myLock  )
      {
        // A failed start leaves the state unchanged, so it stays Loaded and administration tools
        // can tell the plugin did not start.
        if ( result )
        {
          this.pluginState = PluginState.Started;
        }
      }

      return result;
    }
    
    /// <summary>
    /// Shut down the plugin.
    /// Abstract base class uses this to change the plugin state property once the plugin has been stopped.
    /// </summary>
    internal void Shutdown()
    {
      // Get all the available services.
      IList<IService> availvableServices = GetAllAvailableSerices();
      
      // Allow each service provider to cleanup and release resources.
      foreach (IService plugin_service in availvableServices)
      {
        // Each FinaliseService runs in its own try so one failing service does not stop the rest;
        // exceptions are swallowed, not rethrown.
        try 
        {
          plugin_service.FinaliseService();
        }
        catch (Exception) 
        {
          // Do nothing we don't really care if it errors. We also want the other services to ...
        }
      }

      // Allow the derived objects to close down themselves.
      OnShutdown();

      // Signal that the plugin is unloaded.
      lock ( myLock  )
      {
        // Set only after OnShutdown returns; if OnShutdown throws, the state is not changed to
        // Stopped.
        this.pluginState = PluginState.Stopped;
      }
    }

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      sb.AppendFormat("Plugin {0}, {1}, {2}", this.loadedId, this.GetType(), this.PluginState);
      return sb.ToString();
    }

    #region Abstract properties and methods
    
    /// <summary>
    /// Start the plugin.
    /// The derived object manages the plugin startup phase.
    /// </summary>
    /// <returns>
    /// True if the plugin could be started, otherwise false.
    /// </returns>
    public abstract bool OnStart();
    
    /// <summary>
    /// Shut down the plugin.
    ///
    /// Called by the base class when it is about to switch itself off.
    /// </summary>
    public abstract void OnShutdown();

    /// <summary>
    /// Returns a reference object that is of type T matching the name given.
    /// </summary>
    /// <typeparam name="T">
    /// Supplies the type of object that the caller is expecting.
    /// </typeparam>
    /// <param name="serviceName">
    /// Supplies a name that idenitifies the service that your are interested in.
    /// </param>
    /// <returns>
    /// A service that implements your interface.
    /// </returns>
    public abstract T GetObjectByName<T>(string serviceName, System.Type implementationType)
      where T : IService;

#endregion

    #region Public properties

    /// <summary>
    /// Gets the state of the plugin.
    /// 
    /// This property allows administration tool to query the state of the plugin and any objects that derive from this base object.
    /// </summary>
    public PluginState PluginState
    {
      get
      {
        PluginState result;
        lock ( myLock  )
        {
          result = this.pluginState;
        }

        return result;
      }
    }

    /// <summary>
    /// Provide the plugin with access to the owning host's services by exposing it's host object.
    ///</summary>
    public IPluginHost Host
    {
      // Read without the lock; it is null until InitialisePlugin has run.
      get { return host; }
    }

    /// <summary>
    /// Provides access to the assembly that has defined this plugin.
    /// </summary>
    public Assembly Assembly
    {
      get
      {
        Assembly result = this.GetType().Assembly;
        return result;
      }
    }

    /// <summary>
    /// Get the load order for this plugin.
    /// </summary>
    public long LoadedId
    {
      get
      {
        return loadedId;
      }
    }
    /// <summary>
    /// Gets a reference to the available services dictionary. 
    /// </summary>
    /// <remarks>
    /// The returned dictionary shouldn't be iterated as it isn't thread safe.
    /// </remarks>
    public System.Collections.Generic.Dictionary<string, IService> AvailableSerices
    { get { return availableSerices; } }

#endregion

    #region Public methods

    /// <summary>
    /// Gets a completly new list of available services via the AvailableSerices dictionary.
    /// </summary>
    /// <returns>
    /// Returns all the available stored via the AvailableSerices[string serviceName] dictionary.
    /// </returns>
    public IList<IService> GetAllAvailableSerices()
    {
      // Count is read before taking the lock and only sizes the list; the copy itself is taken
      // under the lock.
      IList<IService> result = new List<IService>( AvailableSerices.Count );

      lock ( myLock  )
      {
        foreach (IService availableSerice in availableSerices.Values)
        {
          result.Add(availableSerice);
        }
      }
      return result; 
    }

    /// <summary>
    /// Clear all services cached/exposed by this plugin
    /// </summary>
    public void ClearServices()
    {
      lock ( myLock  )
      {
        AvailableSerices.Clear();
      }
    }

    /// <summary>
    /// Interrogate this assembly to retreive existing Service objects.
    /// </summary>
    /// <returns>
    /// Returns a dictionary of exported service types along which may be empty if this assembly doesn't contain any types that match.
    /// </returns>
    public Dictionary<Type, IList<Type>> GetServiceTypes()
    {
      // Every exported class that implements any interface gets an entry, even when none of its
      // interfaces derive from IService, so lists may be empty.
      Dictionary<Type, IList<Type>> serviceTypes = new Dictionary<Type, IList<Type>>();

      Type[] exported_types = Assembly.GetExportedTypes();

      IList<Type> interfaceTypes = null;
      Type[] exportedInterfaces;
      foreach (Type exported_type in exported_types)
      {
        // We are only interested in classes.
        if (exported_type.IsClass == false)
        {
          continue;
        }

        // OK, now look to see if it implements our "magic" interface.
        interfaceTypes = null;
        exportedInterfaces = exported_type.GetInterfaces();
        foreach (Type exportedInterface in exportedInterfaces)
        {
          // If this class hasn't already got an enrty we need to create one.
          if (interfaceTypes == null)
          {
            if (serviceTypes.ContainsKey(exported_type))
            {
              interfaceTypes = serviceTypes[exported_type];
            }
            else
            {
              interfaceTypes = new List<Type>();
              serviceTypes.Add(exported_type, interfaceTypes);
            }
          }
          // The check covers IService itself and any interface deriving from it.
          if (typeof(IService).IsAssignableFrom(exportedInterface))
          {
            interfaceTypes.Add(exportedInterface);
          }
        }
      }

      return serviceTypes;
    } // End of GetServiceTypes()

    #endregion
  } // End of class.
}
