/*
 * Keeps one process-wide host that gathers environment values from "/env:key=value" command-line
 * switches and from an optional caller dictionary, loads the plugin assemblies whose descriptors
 * ask for startup loading, starts the plugins the housekeeper reports, and then hands out service
 * objects by interface type or by configured name. The first call to Initialise or Instance builds
 * the host under a lock in the order constructor, InitialiseHost, then StartPlugins (which runs
 * LoadPlugins first), and only then sets the ready flag. Descriptors are read lazily from
 * ServiceProviderSettings through FirstTimeInitialisation, which every lookup path calls before
 * touching them. A service is created by its owning Plugin and passed to that plugin's OnGetObject
 * hook; when the hook does not claim it, the settings configure it and it is asked to initialise
 * itself. ShutdownPlugins raises the shutting-down event, shuts each plugin down and raises the
 * exit event, collecting failures instead of stopping.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

using Torleren.Platform.Logging;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// Hosts the plugins and provides access to the services they implement.
    /// </summary>
    public sealed class PluginHost : IPluginHost
    {
        #region Fields

        /// <summary>
        /// Stores the singleton instance of the <see cref="PluginHost" /> class.
        /// </summary>
        private static readonly object _syncInstance = new object();
        /// <summary>
        /// Paired with the volatile _instanceReady flag below: readers test the flag without
        /// locking, and only while it is false do they take _syncInstance and check _instance, so
        /// steady-state calls to Instance never lock.
        /// </summary>
        private static PluginHost _instance = null;
        /// <summary>
        /// Set once the host has been constructed, initialised and its plugins started.
        /// </summary>
        private static volatile bool _instanceReady = false;

        /// <summary>
        /// The event handler that is called when the plugin framework is shutting down.
        /// </summary>
        public event EventHandler<ShuttingdownEventArgs> FrameworkShuttingdown;

        /// <summary>
        /// The event handler when the plugin framework exit.
        /// </summary>
        public event EventHandler FrameworkOnExit;

        /// <summary>
        /// A public delegate field rather than an event, so assigning to it replaces any handler
        /// already set, and outside code may also invoke it; it receives the sender, the raw event
        /// args and a prepared text message.
        /// </summary>
        public ManagedUnhandledExceptionEventHandler ManagedUnhandledException;

        /// <summary>
        /// Occurs when an assembly is loaded by the plugin framework.
        /// </summary>
        /// <remarks>
        /// The event handler is passed a <see cref="PluginAssemblyLoadEventArgs"/> describing the loaded assembly.
        /// </remarks>
        public event EventHandler<PluginAssemblyLoadEventArgs> AssemblyLoaded;

        /// <summary>
        /// Source of the service descriptors and of the per-service configuration applied to newly
        /// created service objects.
        /// </summary>
        private ServiceProviderSettings serviceProviderSettings;
        /// <summary>
        /// Filled from the settings on the first FirstTimeInitialisation call and reused after
        /// that; it stays null until then, which is why every reader calls FirstTimeInitialisation
        /// first.
        /// </summary>
        private IList<IServiceProvider> descriptors;
        /// <summary>
        /// Owns the loaded Plugin objects and resolves implementation types; its AssemblyLoaded
        /// event is forwarded to this host's AssemblyLoaded.
        /// </summary>
        private PluginHouseKeeper pluginHouseKeeper;
        /// <summary>
        /// Case-insensitive table shared with plugins through HostEnvironment; command-line values
        /// are added first and caller-supplied values then overwrite them.
        /// </summary>
        private IDictionary<string, string> hostEnvironment;

        #endregion

        #region Ctors

        /// <summary>
        /// Prevents a default instance of the <see cref="PluginHost"/> class from being created.
        /// </summary>
        private PluginHost()
        {
            // Stored before initialisation finishes, so a call to Instance made on the same thread
            // while plugins load or start passes the reentrant lock, finds _instance set and gets
            // this host back without a second construction.
            _instance = this;
            // Hooked once, in the only constructor, so every unhandled exception in the
            // application domain is traced and forwarded to ManagedUnhandledException.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomainUnhandledExceptionHandler);
            this.pluginHouseKeeper = new PluginHouseKeeper(this);
            this.pluginHouseKeeper.AssemblyLoaded += new EventHandler<PluginAssemblyLoadEventArgs>(OnPluginAssemblyLoadEventHandler);

            // The instance field _environmentCmdLineSwitch is set by its field initialiser before
            // this constructor body runs, so the switch prefix is ready when the command line is
            // parsed here.
            this.hostEnvironment = this.PrepopulateHostEnvironmentTable();            
            // The settings receive the host itself, created after the environment table exists.
            this.serviceProviderSettings = new ServiceProviderSettings(this);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets the instance.
        /// </summary>
        private static PluginHost GetInstance(IDictionary<string, string> environment)
        {
            // Fast path: once the flag is true, no lock is taken and the cached instance is
            // returned directly.
            if (!_instanceReady)
            {
                lock (_syncInstance)
                {
                    // Second check inside the lock, so two threads racing past the flag build only
                    // one host; the second thread finds _instance set and falls through.
                    if (_instance == null)
                    {
                        _instance = new PluginHost();
                        // The environment argument is only honoured by the call that builds the
                        // host; later calls to Initialise(environment) leave the table unchanged.
                        _instance.InitialiseHost(environment);
                        IList<Assembly> failedPlugins = null;
                        // The list of plugins that failed to start is not passed back; failures
                        // are only visible through the trace log.
                        _instance.StartPlugins(out failedPlugins);
                        // Set last, after plugins have started, so lock-free readers never see the
                        // flag before startup completes.
                        _instanceReady = true;
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Called when [plugin assembly load event handler].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="Torleren.Platform.PluginFramework.PluginAssemblyLoadEventArgs"/> instance containing the event data.</param>
        private void OnPluginAssemblyLoadEventHandler(object sender, PluginAssemblyLoadEventArgs args)
        {
            // Raised with the sender handed in, which is the housekeeper for forwarded events and
            // the host itself for events raised from LoadPlugin.
            if (this.AssemblyLoaded != null)
            {
                this.AssemblyLoaded(sender, args);
            }
        }

        /// <summary>
        /// Gets the service provider descriptor that matches the
        /// assembly name (<paramref name="asmName"/>).
        /// </summary>
        /// <param name="asmName">The name of the assembly.</param>
        private IServiceProvider GetServiceProviderByAssemblyName(AssemblyName asmName)
        {
            IServiceProvider serviceProvider = null;
            this.FirstTimeInitialisation();

            // Linear scan that returns the first descriptor whose AssemblyName string equals the
            // full display name of asmName, including version, culture and public key token,
            // compared case-sensitively; null when nothing matches.
            foreach (IServiceProvider item in this.descriptors)
            {
                if (item.AssemblyName.Equals(asmName.ToString()))
                {
                    serviceProvider = item;
                    break;
                }
            }

            return serviceProvider;
        }

        /// <summary>
        /// Firsts the time initialisation.
        /// </summary>
        private void FirstTimeInitialisation()
        {
            // The settings call runs on every invocation, while the descriptor list is copied only
            // once; a later change to the settings' Descriptors reference is therefore not picked
            // up.
            this.serviceProviderSettings.FirstTimeInitialisation();
            if (this.descriptors == null)
            {
                this.descriptors = this.serviceProviderSettings.Descriptors;
            }
        }

        /// <summary>
        /// Loads the and initialise plugin.
        /// </summary>
        /// <param name="descriptor">The descriptor.</param>
        private bool LoadPlugin(IServiceProvider descriptor)
        {
            bool shouldContinue = false;

            bool shouldInitialise;
            // The loader reports through shouldInitialise whether this call needs the plugin set
            // up; when it is false the assembly is returned but nothing below runs.
            Assembly pluginAssembly = AssemblyLoader.Load(descriptor.AssemblyName, descriptor.AltAssemblyLocation, out shouldInitialise);

            if (pluginAssembly != null)
            {
                if ( shouldInitialise )
                {
                    Plugin plugin = this.pluginHouseKeeper.GetPlugin(pluginAssembly);
                    if (plugin != null)
                    {
                        // Before the new plugin is initialised, any other plugin still in the
                        // Instantiated state is initialised and announced; for example, if
                        // assemblies A and B were both instantiated by loading B, A is initialised
                        // and announced first and B afterwards.
                        IList<Plugin> pluginsLoaded = this.pluginHouseKeeper.GetPlugins();
                        foreach (Plugin pl in pluginsLoaded)
                        {
                            // The current assembly is excluded here because it is initialised
                            // separately just below.
                            if (!pl.Assembly.Equals(pluginAssembly) && pl.PluginState == PluginState.Instantiated)
                            {
                                pl.InitialisePlugin(this);

                                this.OnPluginAssemblyLoadEventHandler(this, new PluginAssemblyLoadEventArgs(pl.Assembly, false));
                            }
                        }

                        plugin.InitialisePlugin(this);
                    }

                    // Announced even when the housekeeper had no Plugin for the assembly, so
                    // AssemblyLoaded subscribers also learn of assemblies without a plugin entry.
                    this.OnPluginAssemblyLoadEventHandler(this, new PluginAssemblyLoadEventArgs(pluginAssembly, false));
                }

                // True only when an assembly came back and the loader asked for initialisation;
                // LoadPlugins ignores this value.
                shouldContinue = shouldInitialise;
            }

            return shouldContinue;
        }

        /// <summary>
        /// Create a dictionary that contains the environment data that will be shared
        /// between the plugin components.
        /// Data that is supplied in the command line will be also inserted here.
        /// e.g. /env:key1=value1
        /// </summary>
        private Dictionary<string, string> PrepopulateHostEnvironmentTable()
        {
            // The comparer makes keys case-insensitive, so "/env:Region=x" and "/env:REGION=y"
            // name the same key and the first one read is kept.
            Dictionary<string, string> environmentTable = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            //First item is always exe name, thus we ignore that.
            if (System.Environment.GetCommandLineArgs().Length > 1)
            {
                // Index 0 is skipped because GetCommandLineArgs puts the executable name there.
                for (int i = 1; i < System.Environment.GetCommandLineArgs().Length; i++)
                {
                    string arg = System.Environment.GetCommandLineArgs()[i].Trim();

                    if (arg.StartsWith(_environmentCmdLineSwitch, StringComparison.InvariantCultureIgnoreCase))
                    {
                        // "/env:Region=North" becomes "Region=North" once the prefix is removed,
                        // since StartsWith above matched it ignoring case.
                        arg = arg.Remove(0, _environmentCmdLineSwitch.Length);
                        // Exactly one '=' is required: "Region=North" gives two parts and is kept,
                        // while "a=b=c" gives three parts and "Region" gives one, and both are
                        // dropped.
                        string[] kv = arg.Split(new char[] { '=' });
                        // Keys and values that are blank after trimming are rejected, so "/env:
                        // =x" and "/env:k= " add nothing.
                        if (kv.Length == 2 && !string.IsNullOrEmpty(kv[0].Trim()) && !string.IsNullOrEmpty(kv[1].Trim()))
                        {
                            //we dont override the existing value.
                            if (!environmentTable.ContainsKey(kv[0].Trim()))
                            {
                                // Key and value are stored trimmed, so "/env: Region = North "
                                // stores "Region" with "North".
                                environmentTable.Add(kv[0].Trim(), kv[1].Trim());
                            }
                        }
                    }
                }
            }

            return environmentTable;
        }

        /// <summary>
        /// Handles the UnhandledException event of the CurrentDomain control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.UnhandledExceptionEventArgs"/> instance containing the event data.</param>
        private void CurrentDomainUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // Tracing happens before the delegate call, so the failure is logged even if the
            // delegate throws.
            if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
            {
                string traceMessage = String.Format("**** Catastrophic failure: {0}", e.ToString());
                Logger.Trace(10, TraceEventType.Verbose, "PluginFramework", "PluginFramework", "PluginHost.CurrentDomainUnhandledExceptionHandler", traceMessage);
            }
            if (ManagedUnhandledException != null)
            {
                string eventMessage = String.Empty;
                // For a non-Exception thrown object the message stays empty and the delegate still
                // receives the raw event args.
                if (e.ExceptionObject is Exception)
                {
                    Exception ex = e.ExceptionObject as Exception;
                    eventMessage = String.Format("Critical Error in .NET code: {0}\n{1}", ex.Message, ex.StackTrace);
                }
                ManagedUnhandledException(sender, e, eventMessage);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialises the plugin framework.
        /// Note: Explicit initialisation is optional when the plugin framework acts as a library.
        /// </summary>
        public static void Initialise()
        {
            // Passing null means no caller environment; only command-line values end up in the
            // table.
            PluginHost.Initialise(null);
        }

        /// <summary>
        /// Initialises the plugin framework.
        /// Note: Explicit initialisation is optional when the plugin framework acts as a library.
        /// </summary>
        /// <param name="environment">The environment that you wish to set.</param>
        public static void Initialise(IDictionary<string, string> environment)
        {
            PluginHost.GetInstance(environment);
        }

        /// <summary>
        /// Shutdowns all plugins that loaded by the plugin framework.
        /// </summary>
        public void ShutdownPlugins(out IList<Assembly> failedAssemblies)
        {
            // Created before anything can fail, so callers always get a list, empty when every
            // shutdown succeeds.
            failedAssemblies = new List<Assembly>();

            // One plugin list is read and used for the event args and the shutdown loop alike.
            IList<Plugin> plugins = this.pluginHouseKeeper.GetPlugins();

            // A throwing shutting-down subscriber is ignored without tracing, so plugin shutdown
            // still proceeds.
            try
            {
                if (this.FrameworkShuttingdown != null)
                {
                    this.FrameworkShuttingdown(this, new ShuttingdownEventArgs(plugins));
                }
            }
            catch (Exception) { }

            // Each plugin gets its own try block, so one failing Shutdown does not stop the rest.
            foreach (Plugin plugin in plugins)
            {
                try
                {
                    plugin.Shutdown();
                }
                catch (Exception ex)
                {
                    if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
                    {
                        string traceMessage = string.Format("Error: Plugin.Shutdown Failed for {0}. Message:{1}", plugin.Assembly.ToString(), ex.Message);
                        Logger.Trace(10, TraceEventType.Verbose, "PluginFramework", "PluginFramework", "PluginHost.ShutdownPlugins", traceMessage);
                    }

                    // The list holds each failed assembly once even if several plugins share an
                    // assembly.
                    if (!failedAssemblies.Contains(plugin.Assembly))
                    {
                        failedAssemblies.Add(plugin.Assembly);
                    }
                }
            }

            //fire FrameworkOnExit
            try
            {
                // Raised after every plugin's Shutdown has been attempted; its exceptions are
                // traced and never rethrown.
                if (this.FrameworkOnExit != null)
                {
                    this.FrameworkOnExit(this, EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
                {
                    string traceMessage = string.Format("Error: FrameworkOnExit() throws an exception. {0}", ex.Message);
                    Logger.Trace(10, TraceEventType.Verbose, "PluginFramework", "PluginFramework", "PluginHost.ShutdownPlugins", traceMessage);
                }
            }
        }

        /// <summary>
        /// Delegates to the housekeeper with no framework initialisation of its own.
        /// </summary>
        public IList<Type> GetProvidedServicesForPlugin(Plugin plugin)
        {
            return this.pluginHouseKeeper.GetProvidedServicesForPlugin(plugin);
        }

        public IList<Type> GetServicesImplementersForPlugin(Plugin plugin)
        {
            return this.pluginHouseKeeper.GetServicesImplementersForPlugin(plugin);
        }

        /// <summary>
        /// Scans every assembly in the application domain, not only plugin assemblies, and maps
        /// each exported type marked with ServiceImplementerAttribute (inherited attributes
        /// included) to the service types named by its ImplementsServiceAttribute entries.
        /// </summary>
        public IDictionary<Type, IList<Type>> GetLoadedImplementers()
        {
            IDictionary<Type, IList<Type>> returnList = new Dictionary<Type, IList<Type>>();
            // The assembly list is a snapshot taken at call time; assemblies loaded afterwards are
            // not seen.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly asm in assemblies)
            {
                Type[] exportedTypes;
                try
                {
                    // Assemblies whose exported types cannot be read are skipped instead of
                    // failing the whole scan.
                    exportedTypes = asm.GetExportedTypes();
                }
                catch (Exception)
                {
                    continue;
                }

                foreach (Type t in exportedTypes)
                {
                    object[] attributes = t.GetCustomAttributes(typeof(ServiceImplementerAttribute), true);
                    if (attributes.Length > 0)
                    {
                        foreach (ServiceImplementerAttribute a in attributes)
                        {
                            // The key check means a type carrying several
                            // ServiceImplementerAttribute instances is entered once; for example a
                            // type with two such attributes and ImplementsService entries for IFoo
                            // and IBar maps to one list of two types.
                            if (!returnList.ContainsKey(t))
                            {
                                List<Type> serviceType = new List<Type>();
                                returnList.Add(t, serviceType);

                                object[] serviceAttributes = t.GetCustomAttributes(typeof(ImplementsServiceAttribute), true);
                                foreach (ImplementsServiceAttribute sa in serviceAttributes)
                                {
                                    serviceType.Add(sa.Type);
                                }
                            }
                        }
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Get the instances of the service.
        /// The services defined in the plugin framework settings will be returned.
        /// </summary>
        public IList<T> GetServices<T>() where T : IService
        {
            // Throws on the first creation or initialisation failure.
            return this.GetServices<T>(true);
        }
        /// <summary>
        /// Same lookup as GetServices&lt;T&gt;(); with throwOnError false, services that fail to
        /// build or initialise are traced and left out, so the result may be partial or empty but
        /// is never null.
        /// </summary>
        public IList<T> GetServices<T>(bool throwOnError) where T : IService
        {
            List<T> returnList = new List<T>();
            this.FirstTimeInitialisation();

            // The dictionary keys are logical service names and the values are their
            // implementation types; each entry is resolved to the plugin owning that type's
            // assembly.
            Dictionary<string, Type> types = this.pluginHouseKeeper.GetImplementationTypesForInterface<T>(this, this.descriptors);
            if (types != null)
            {
                //This could cause massive performance bottle neck, as it requires
                //to create instance of all service being inherited from
                //our T interface or class. We need to somehow detect which service
                //that a plugin requires in advance, so that it is not necessary
                //to create instance of all services during startup which means
                //plugin tends to load lazily.
                foreach (KeyValuePair<string, Type> kvp in types)
                {
                    Assembly assembly = kvp.Value.Assembly;
                    Plugin plugin = this.pluginHouseKeeper.GetPlugin(assembly);
                    // Implementation types whose assembly has no Plugin entry are skipped
                    // silently.
                    if (plugin != null)
                    {
                        // Stays default when creation fails with errors suppressed, so the null
                        // check below leaves that entry out.
                        T service = default(T);
                        try
                        {
                            service = plugin.GetObjectByName<T>(kvp.Key, kvp.Value);
                        }
                        catch (TargetInvocationException ex)
                        {
                            string traceMessage = string.Format("The constructor of {0} throws an exception.", kvp.Value.ToString());
                            PluginFrameworkException exception;
                            // The constructor's own exception is preferred as the inner exception,
                            // since the reflection wrapper carries little detail.
                            if (ex.InnerException != null)
                            {
                                traceMessage += string.Format("Could not create an instance of {0}. Message[{1}]: {2}", kvp.Value, ex.InnerException.GetType(), ex.InnerException.Message);
                                exception = new ServiceInitialisationException(traceMessage, ex.InnerException);
                            }
                            else
                            {
                                traceMessage += string.Format("Could not create an instance of {0}. Message[{1}]: {2}", kvp.Value, ex.GetType(), ex.Message);
                                exception = new ServiceInitialisationException(traceMessage, ex);
                            }
                            if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
                            {
                                Logger.Trace(10, TraceEventType.Verbose, "PluginFramework", "PluginFramework", "PluginHost.GetServices", string.Format("Error: {0}", traceMessage));
                            }
                            // With throwOnError true the loop stops here and the services already
                            // collected are discarded with the exception.
                            if (throwOnError)
                            {
                                throw exception;
                            }
                        }
                        catch (Exception ex)
                        {
                            string traceMessage = string.Format("Method {0}.GetObject<{1}>({2}) throws an exception.", plugin.GetType().ToString(), typeof(T).ToString(), kvp.Value.ToString());
                            traceMessage += string.Format("Could not create an instance of {0}. Message[{1}]: {2}", kvp.Value, ex.GetType(), ex.Message);
                            if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
                            {
                                Logger.Trace(10, TraceEventType.Verbose, "PluginFramework", "PluginFramework", "PluginHost.GetServices", string.Format("Error: {0}", traceMessage));
                            }

                            if (throwOnError)
                            {
                                throw new ServiceInitialisationException(traceMessage, ex);
                            }
                        }

                        if (service != null)
                        {
                            bool gotObjInvoker;
                            // The plugin sees the object first; when it reports gotObjInvoker as
                            // true, the host neither configures nor initialises the service,
                            // leaving that to the plugin.
                            plugin.OnGetObject<T>(kvp.Key, service, out gotObjInvoker);

                            if (!gotObjInvoker)
                            {
                                this.FirstTimeInitialisation();
                                try
                                {
                                    // Configuration from the settings is applied before
                                    // InitialiseService, so the service can rely on its configured
                                    // values while initialising.
                                    this.serviceProviderSettings.InitialiseServiceObject<T>(service);
                                    service.InitialiseService();
                                }
                                catch (Exception ex)
                                {
                                    string traceMessage = string.Format("Could not initialise the instance of {0}. Message[{1}]: {2}", kvp.Value, ex.GetType(), ex.Message);
                                    if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
                                    {
                                        Logger.Trace(10, TraceEventType.Verbose, "PluginFramework", "PluginFramework", "PluginHost.GetServices", string.Format("Error: {0}", traceMessage));
                                    }
                                    if (throwOnError)
                                    {
                                        throw new ServiceInitialisationException(traceMessage, ex);
                                    }
                                    // A service whose initialisation failed is left out of the
                                    // result.
                                    continue;
                                }
                            }

                            // Contains uses the service's equality, so a plugin returning the same
                            // object for two names adds it once.
                            if (!returnList.Contains(service))
                            {
                                returnList.Add(service);
                            }
                        }
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Gets the service by its logical instance <paramref name="name"/>.
        /// </summary>
        /// <param name="name">The name of the service as defined in the config file.</param>
        public IService GetServiceByName(string name)
        {
            return GetServiceByName(name, true);
        }
        /// <summary>
        /// With throwOnError false, every failure path ends in a null return instead of an
        /// exception.
        /// </summary>
        public IService GetServiceByName(string name, bool throwOnError)
        {
            IService service = null;
            this.FirstTimeInitialisation();

            string interfaceType;
            // The housekeeper resolves the name to an implementation type and also returns the
            // descriptor's interface type name, which is later passed to the settings.
            Type implementationType = pluginHouseKeeper.GetImplementationTypeForInterface(name, this, this.descriptors, out interfaceType);
            if (implementationType != null)
            {
                Assembly assembly = implementationType.Assembly;
                Plugin plugin = this.pluginHouseKeeper.GetPlugin(assembly);
                if (plugin != null)
                {
                    Type iFaceType = null;
                    // Each descriptor is treated as a ServiceProviderDescriptor; the first whose
                    // ServiceName matches ignoring case supplies the interface name.
                    foreach (ServiceProviderDescriptor entry in this.descriptors)
                    {
                        if (entry.ServiceName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Looks up the interface by name on the implementation type, ignoring
                            // case; when the type does not implement it, iFaceType stays null and
                            // the method returns null without creating anything.
                            iFaceType = implementationType.GetInterface(entry.Interface, true);
                            break;
                        }
                    }

                    if (iFaceType != null)
                    {
                        try
                        {
                            service = plugin.GetObjectByName<IService>(name, implementationType);
                        }
                        catch (TargetInvocationException ex)
                        {
                            string traceMessage = string.Format("The constructor of {0} throws an exception.", implementationType.ToString());
                            if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
                            {
                                Logger.Trace(10, TraceEventType.Verbose, "PluginFramework", "PluginFramework", "PluginHost.GetServiceByName", string.Format("Error: {0}", traceMessage));
                            }
                            if (throwOnError)
                            {
                                // The trace message names only the type, while the constructor's
                                // own exception, when present, travels as the inner exception.
                                Exception ex2 = ex;
                                if (ex.InnerException != null)
                                    ex2 = ex.InnerException;
                                throw new ServiceInitialisationException(traceMessage, ex2);
                            }
                        }
                        catch (Exception ex)
                        {
                            string traceMessage = string.Format("Method {0}.GetObject<IService>({1}) throws an exception.", plugin.GetType().ToString(), implementationType.ToString());
                            if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
                            {
                                Logger.Trace(10, TraceEventType.Verbose, "PluginFramework", "PluginFramework", "PluginHost.GetServiceByName", string.Format("Error: {0}", traceMessage));
                            }
                            if (throwOnError)
                            {
                                throw new ServiceInitialisationException(traceMessage, ex);
                            }
                        }

                        if (service != null)
                        {
                            bool gotObjInvoker;
                            // As in GetServices, a plugin that claims the object through
                            // gotObjInvoker takes over its setup.
                            plugin.OnGetObject<IService>(name, service, out gotObjInvoker);
                            if (!gotObjInvoker)
                            {
                                this.FirstTimeInitialisation();
                                try
                                {
                                    // Unlike the generic path, configuration here is chosen from
                                    // the resolved interface type and the interface name from the
                                    // descriptor.
                                    this.serviceProviderSettings.InitialiseServiceObject(service, iFaceType, interfaceType);
                                    service.InitialiseService();
                                }
                                catch (Exception ex)
                                {
                                    string traceMessage = string.Format("Could not initialise the instance of {0}. Message[{1}]: {2}", implementationType, ex.GetType(), ex.Message);
                                    if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
                                    {
                                        Logger.Trace(10, TraceEventType.Verbose, "PluginFramework", "PluginFramework", "PluginHost.GetServiceByName", string.Format("Error: {0}", traceMessage));
                                    }
                                    if (throwOnError)
                                    {
                                        throw new ServiceInitialisationException(traceMessage, ex);
                                    }
                                    else
                                    {
                                        // As in GetServices, a service whose initialisation
                                        // failed is not handed out when errors are suppressed.
                                        service = null;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return service;
        }

        /// <summary>
        /// Uses throwOnError true, but a service that is not a T still yields default rather than
        /// an exception.
        /// </summary>
        public T GetServiceByName<T>(string name)
            where T : IService
        {
            return this.GetServiceByName<T>(name, true);
        }

        public T GetServiceByName<T>(string name, bool throwOnError)
            where T : IService
        {
            T returnValue = default(T);
            IService service = this.GetServiceByName(name, throwOnError);

            // A service that exists but is not assignable to T is returned as default, so for a
            // reference type T the caller cannot tell a type mismatch from a missing service.
            if (service != null && service is T)
            {
                returnValue = (T)service;
            }

            return returnValue;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads the plugins.
        /// </summary>
        /// <param name="failedAssemblyNames"></param>
        private void LoadPlugins(out IList<string> failedAssemblyNames)
        {
            // Always returned non-null, empty when there are no descriptors or nothing failed.
            failedAssemblyNames = new List<string>();
            this.FirstTimeInitialisation();

            // An empty or absent descriptor list means nothing is loaded at startup; this is not
            // treated as an error.
            if (this.descriptors == null || this.descriptors.Count == 0)
            {
                return;
            }

            foreach (IServiceProvider descriptor in this.descriptors)
            {
                // LoadingStyle is stored as text and compared with the enum member's name ignoring
                // case, so "startup" and "Startup" both mean load now; any other value is left for
                // later.
                if (descriptor.LoadingStyle.Equals(LoadingStyle.Startup.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    try
                    {
                        // Each descriptor is loaded in its own try block so one bad assembly does
                        // not stop the others.
                        this.LoadPlugin(descriptor);
                    }
                    catch (Exception ex)
                    {
                        if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
                        {
                            string traceMessage = string.Format("Error: PluginHost.LoadPlugin() failed for {0}. Message:{1}", descriptor.AssemblyName, ex.Message);
                            Logger.Trace(10, TraceEventType.Verbose, "PluginFramework", "PluginFramework", "PluginHost.LoadPlugins", traceMessage);
                        }

                        // The list holds each assembly name once even if several descriptors point
                        // to the same assembly.
                        if (!failedAssemblyNames.Contains(descriptor.AssemblyName))
                        {
                            failedAssemblyNames.Add(descriptor.AssemblyName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts the plugins.
        /// </summary>
        /// <param name="failedAssemblies"></param>
        private void StartPlugins(out IList<Assembly> failedAssemblies)
        {
            IList<string> failedAssemblyNames;
            // Loading runs first so that the plugins loaded here are among those started below.
            this.LoadPlugins(out failedAssemblyNames);

            failedAssemblies = new List<Assembly>();

            // Every plugin the housekeeper holds is started, whether or not it was loaded by this
            // call.
            IList<Plugin> plugins = this.pluginHouseKeeper.GetPlugins();
            foreach (Plugin plugin in plugins)
            {
                try
                {
                    // A false return from Start is turned into an exception so it goes through the
                    // same trace-and-record path as a thrown failure.
                    if (!plugin.Start())
                    {
                        throw new CannotStartPluginException("Cannot start plugin.");
                    }
                }
                catch (Exception ex)
                {
                    string traceMessage = String.Format("Error: Plugin.Start() failed for {0}. Message:{1}",
                            plugin.Assembly.ToString(),
                            ex.Message);
                    if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
                    {
                        Logger.Trace(10, TraceEventType.Verbose, "PluginFramework", "PluginFramework", "PluginHost.StartPlugins", traceMessage);
                    }

                    if (!failedAssemblies.Contains(plugin.Assembly))
                    {
                        failedAssemblies.Add(plugin.Assembly);
                    }
                }
            }
        }

        /// <summary>
        /// Merges the caller's values over the command-line table: a key present in both takes the
        /// caller's value, matched ignoring case.
        /// </summary>
        private void InitialiseHost(IDictionary<string, string> environment)
        {
            if (environment != null)
            {
                foreach (KeyValuePair<string, string> item in environment)
                {
                    string key = item.Key;
                    string value = item.Value;
                    if (this.hostEnvironment.ContainsKey(key))
                    {
                        // The indexer replaces the value of a key already read from the command
                        // line, so "Region=North" from "/env:" becomes "Region=South" when the
                        // caller passes that.
                        hostEnvironment[key] = value;
                    }
                    else
                    {
                        hostEnvironment.Add(key, value);
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the instance of the plugin framework.
        /// </summary>
        /// <value>The instance.</value>
        public static PluginHost Instance
        {
            get
            {
                // Reading Instance before any Initialise call builds the host with no caller
                // environment, and that choice holds for the rest of the process.
                return PluginHost.GetInstance(null);
            }
        }

        /// <summary>
        /// Gets a list of plugins loaded by the plugin framework.
        /// </summary>
        /// <value>The plugins.</value>
        public IList<Plugin> Plugins
        {
            get
            {
                // Whatever list the housekeeper returns is passed straight through.
                IList<Plugin> returnPlugins = this.pluginHouseKeeper.GetPlugins();
                return returnPlugins;
            }
        }

        /// <summary>
        /// Gets the environment that the plugin framework is loaded.
        /// The key is case insensitive.
        /// </summary>
        /// <value>The host environment.</value>
        public IDictionary<string, string> HostEnvironment
        {
            // The live table itself is returned, so additions made by a caller are seen by
            // everything else reading HostEnvironment.
            get { return this.hostEnvironment; }
        }

        internal const string _environmentCmdLinePrefix = "env";

        /// <summary>
        /// Builds the prefix "/" + prefix + ":" that command-line arguments must start with;
        /// matching is case-insensitive.
        /// </summary>
        internal readonly string _environmentCmdLineSwitch = string.Format("/{0}:", _environmentCmdLinePrefix);

        #endregion

    }
}
