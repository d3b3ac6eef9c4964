using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Torleren.Platform.Logging;
using System.Diagnostics;
using System.IO;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// This class is responsible for plugin class discovery and plugin node cache
    /// </summary>
    internal sealed class PluginHouseKeeper
    {
        #region Internal Events

        /// <summary>
        /// Raised by LoadRequiredAssembliesFor once a freshly loaded library's plugin has been
        /// initialised and before it is started. The handler always receives the host as its
        /// sender.
        /// </summary>
        private EventHandler<PluginAssemblyLoadEventArgs> _assemblyLoaded;

        internal event EventHandler<PluginAssemblyLoadEventArgs> AssemblyLoaded
        {
            // The synchronised accessors lock the instance, so handlers added or removed on
            // different threads do not lose each other's updates to the delegate field.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                _assemblyLoaded += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                _assemblyLoaded -= value;
            }
        }

        #endregion

        #region class private members

        /// <summary>
        /// This is number 1. It is responsible for discovering and cacheing all the plugin (customised) 
        /// classes and configuration in a given assembly.
        /// This plugin cache holds only the object instance (i.e. cache hit), if found, an instances by 
        /// plugin authors. If not found using reflection, new instance will be created to
        /// cover, attempts. Because this is a server side cache (i.e. singleton), it is threadsafe.
        /// </summary>
        private Dictionary<Assembly, Plugin> _cache = new Dictionary<Assembly, Plugin>();
        /// <summary>
        /// Synchronised objects help to lock the access to the _cache.
        /// </summary>
        private Object _sync = new Object();

        /// <summary>
        /// To hold a ref to Plugin hosting object
        /// </summary>
        private IPluginHost _pluginHost;

        #endregion

        #region Constructor

        /// <summary>
        /// The host passed here is kept but never read by this class. The methods that initialise
        /// plugins take the host as their own argument.
        /// </summary>
        public PluginHouseKeeper(IPluginHost pluginHost)
        {
            _pluginHost = pluginHost;
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Returns the cached plugin for the library, or creates one from the first type that
        /// carries PluginAttribute. Returns null for a null library and for a library with no such
        /// type. A miss that finds nothing is not cached, so that library is scanned again on every
        /// call.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        internal Plugin GetPlugin(Assembly assembly)
        {
            if (assembly == null)
                return null;

            Plugin plugin = null;

            // Discovery and insertion run under one lock, so two threads cannot both miss the
            // cache and add the same library twice, which would make Dictionary.Add throw.
            lock (_sync)
            {
                //this is cache hit (i.e. returning plugin instaces) if the file is found in the below dictionary 
                if (_cache.ContainsKey(assembly))
                {
                    plugin = _cache[assembly];
                    return plugin;
                }
                
                //Cache miss (i.e. Creating plugin instance by reflection; 
                //wrapping all the discovered plugin objects into plugin node).
                else
                {
                    // for a given assembly, this code gets list of all types
                    Type[] types = assembly.GetTypes();

                    // search through each type eleement of the assembly by reflection 
                    foreach (Type type in types)
                    {
                        //get the types for which the plugin attribute was passed in
                        Attribute[] attrs = (Attribute[])type.GetCustomAttributes(typeof(PluginAttribute), true);

                        // The attribute is looked up with inherit set to true, so a type whose
                        // base class carries PluginAttribute also counts. The "as Plugin" cast
                        // yields null when the type is not a Plugin, and that null is cached for
                        // the library.
                        if (attrs != null && attrs.Length > 0)
                        {
                            //Yes, <Plugin > element has attribute passed in; 
                            //then create the instance of Plugin to uniquely represent that element!
                            plugin = Activator.CreateInstance(type) as Plugin;
                            //Cache the newly found plugin assembly by adding it to cache
                            _cache.Add(assembly, plugin);
                            // Only the first attributed type in GetTypes order becomes the plugin.
                            // Any later plugin types in the same library are ignored.
                            break; //for now break at the first plugin found.
                        }
                    }// end foreach Type
                }
            }
            return plugin;
        }

        /// <summary>
        /// Get list of  plugin definition in an assembly file into one single
        /// list.
        /// </summary>
        /// <returns>Returns list of plugins in the assembly files</returns>
        [System.Diagnostics.DebuggerNonUserCode]
        internal IList<Plugin> GetPlugins()
        {
            // get list of assembly upon which the current application domain based.
            // This should work with our site level plugin assembly as well as site data assembly
            List<Plugin> plugins = new List<Plugin>();
            // Every library loaded in the domain is scanned, and a call to GetPlugin is made for
            // each. A library whose GetTypes throws, for example on a type that fails to load,
            // stops this whole call.
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

            Plugin plugin;

            foreach (Assembly assembly in assemblies)
            {
                // Each library goes through the cache, so repeated calls return the same plugin
                // objects rather than creating new ones.
                plugin = GetPlugin(assembly);

                if (plugin != null)
                {
                    plugins.Add(plugin);
                }
            }
            return plugins;
        }

        /// <summary>
        /// Host object requests to get which service implementers to be loaded base on
        /// the configuration defined in custom assembly
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        internal IList<Type> GetProvidedServicesForPlugin(Plugin plugin)
        {
            // Returns the types named inside ProvidesServiceAttribute on the plugin's exported
            // types, not the attributed types themselves.
            return GetTypedAttributePropertyForPlugin<ProvidesServiceAttribute>(plugin);
        }
        /// <summary>
        /// Host object requests to get which service implementers to be loaded base on
        /// the configuration defined in custom assembly
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        internal IList<Type> GetServicesImplementersForPlugin(Plugin plugin)
        {
            // Returns the exported types that carry ServiceImplementerAttribute themselves.
            return GetAttributePropertyForPlugin<ServiceImplementerAttribute>(plugin);
            
        }

        /// <summary>
        /// This method discovers all assemblies with Service ImplementsServiceAttribute
        /// and create a dictionay holds their instances' type until the host
        /// requests for getting instance reference
        /// </summary>
        internal Dictionary<string, Type> GetImplementationTypesForInterface<T>(IPluginHost host,
            IList<IServiceProvider> descriptors)
            where T : IService
        {
            // Keys are descriptor service names and values are implementing classes.
            // DiscoverImplementers keeps only the first class found for each key.
            Dictionary<string, Type> implementationTypes = new Dictionary<string, Type>();

            string typeName = typeof(T).ToString();
            ParameterComparer comparer = new ParameterInterfaceTypeComparer<T>();

            // Matching on-demand libraries must be loaded before discovery, because
            // DiscoverImplementers only scans libraries already in the domain.
            LoadRequiredAssembliesFor(comparer, host, descriptors);

            DiscoverImplementers(ref implementationTypes, typeName, descriptors);

            return implementationTypes;
        }

        /// <summary>
        /// Finds the descriptor whose name matches, loads its library when it is on demand, and
        /// returns the implementer that lives in that descriptor's library. When nothing matches,
        /// it returns null and descriptorName stays empty.
        /// </summary>
        [DebuggerNonUserCode]
        internal Type GetImplementationTypeForInterface(string name,
            IPluginHost host, IList<IServiceProvider> descriptors, out string descriptorName)
        {
            Dictionary<string, Type> implementationTypes = new Dictionary<string, Type>();
            Type implementationType = null;
            string typeName = string.Empty;
            string assemblyName = string.Empty;
            string altAssemblyLocation = string.Empty;
            descriptorName = string.Empty;

            ParameterComparer comparer = new ParameterNameComparer(name);

            LoadRequiredAssembliesFor(comparer, host, descriptors);

            // The foreach casts each entry to ServiceProviderDescriptor, so any other
            // IServiceProvider in the list throws InvalidCastException.
            foreach (ServiceProviderDescriptor descriptor in descriptors)
            {
                if (comparer.Match(descriptor))
                {
                    typeName = descriptor.Interface;
                    assemblyName = descriptor.AssemblyName.Trim();
                    descriptorName = descriptor.ServiceName;

                    // Trim throws when AltAssemblyLocation is null. Descriptors built from
                    // configuration start with an empty string, so they never hold null here.
                    if (!string.IsNullOrEmpty(descriptor.AltAssemblyLocation.Trim()))
                    {
                        try
                        {
                            // FileInfo turns a relative path into a full one against the current
                            // directory, which lets it match Assembly.Location. A value that is
                            // not a valid path leaves the location empty.
                            FileInfo info = new FileInfo(descriptor.AltAssemblyLocation);
                            altAssemblyLocation = info.FullName;
                        }
                        catch
                        {
                            // Ignore as not a file path
                        }
                    }

                    // Only the first matching descriptor is used, even when several share the
                    // name.
                    break;
                }
            }

            // An empty typeName means no descriptor matched, so discovery is skipped and null is
            // returned.
            if (!string.IsNullOrEmpty(typeName))
            {
                DiscoverImplementers(ref implementationTypes, typeName, descriptors);

                if (implementationTypes != null && implementationTypes.Count > 0)
                {
                    foreach (Type type in implementationTypes.Values)
                    {
                        // A library counts as a match either by its full display name or by its
                        // load path. With an empty alternate location, the path check cannot match
                        // a library that has a location.
                        if (type.Assembly.FullName.Equals(assemblyName, StringComparison.InvariantCultureIgnoreCase)
                            || type.Assembly.Location.Equals(altAssemblyLocation, StringComparison.InvariantCultureIgnoreCase))
                        {
                            implementationType = type;
                            break;
                        }
                    }
                }
            }

            return implementationType;

        }
        #endregion

        #region Private Methods

        #region Get info for plugin object by comparing typename of plugin object

        /// <summary>
        /// Looks up the library behind a cached plugin by value and collects the Type stored in
        /// each TypeHolderAttribute on its exported types. Returns null for a null plugin and an
        /// empty list for a plugin that is not in the cache.
        /// </summary>
        private IList<Type> GetTypedAttributePropertyForPlugin<T>(Plugin plugin)
            where T : TypeHolderAttribute
        {
            if (plugin == null)
                return null;

            List<Type> registeredServices = new List<Type>(); 

            lock (_sync)
            {
                // Callers query under the same lock that guards insertion, so the cache is never
                // changed while it is being enumerated.
                if (_cache.ContainsValue(plugin))
                {
                    foreach (KeyValuePair<Assembly, Plugin> kvp in _cache)
                    {
                        // kvp.Value can be null when a library's plugin type was not a Plugin, and
                        // Equals on it would then throw. A null plugin argument has already
                        // returned.
                        if (kvp.Value.Equals(plugin))
                        {
                            Type[] types = kvp.Key.GetExportedTypes();

                            foreach (Type type in types)
                            {
                                Attribute[] attrs = (Attribute[])type.GetCustomAttributes(typeof(T), true);

                                if (attrs != null && attrs.Length > 0)
                                {
                                    foreach (Attribute attr in attrs)
                                    {
                                        // GetCustomAttributes(typeof(T)) returns only T or types
                                        // derived from it, so this cast always succeeds.
                                        T typeHolderAttr = (T)attr;
                                        registeredServices.Add(typeHolderAttr.Type);
                                    }
                                }
                            }
                            // Break after the first match, because plugin objects are stored one
                            // per library.
                            break;
                        }
                    }
                }
            }
            return registeredServices;
        }

        /// <summary>
        /// Gets the exported types of the plugin's assembly that carry the given attribute
        /// </summary>
        /// <param name="plugin" >plugin object</param>
        /// <returns>a list of service implementers that were specficed in plugin config section</returns>
        private IList<Type> GetAttributePropertyForPlugin<T>(Plugin plugin)
            where T : Attribute
        {
            if (plugin == null)
                return null;

            List<Type> registeredServices = new List<Type>(); 

            lock (_sync)
            {
                if (_cache.ContainsValue(plugin))
                {
                    foreach (KeyValuePair<Assembly, Plugin> kvp in _cache)
                    {
                        if (kvp.Value.Equals(plugin))
                        {
                            Type[] types = kvp.Key.GetExportedTypes();

                            foreach (Type type in types)
                            {
                                Attribute[] attrs = (Attribute[])type.GetCustomAttributes(typeof(T), true);
                                if (attrs != null && attrs.Length > 0)
                                {
                                    registeredServices.Add(type);
                                }
                            }
                            break;
                        }
                    }
                }
            }
            return registeredServices;
        }

        #endregion

        #region Get info by comparing assembly of plugin object

        /// <summary>
        /// Get all services declared as ProvidesServiceAttribute in assembly file either
        /// dynamically or statically.
        /// </summary>
        /// <param name="assembly">an assembly</param>
        /// <returns>an array list of services that were published in plugin file</returns>
        private static IList<Type> GetTypedAttributePropertyForAssembly<T>(Assembly assembly)
            where T : TypeHolderAttribute
        {
            if (assembly == null)
                return null;

            List<Type> registeredServices = new List<Type>();

            Type[] types = assembly.GetExportedTypes();

            foreach (Type type in types)
            {
                Attribute[] attrs = (Attribute[])type.GetCustomAttributes(typeof(T), true);

                if (attrs != null && attrs.Length > 0)
                {
                    foreach (Attribute attr in attrs)
                    {
                        T typeHolderAttr = (T)attr;
                        registeredServices.Add(typeHolderAttr.Type);
                    }
                }
            }

            return registeredServices;
        }

        private static IList<Type> GetAttributePropertyForAssembly<T>(Assembly assembly)
            where T : Attribute
        {
            if (assembly == null)
                return null;

            List<Type> registeredServices = new List<Type>();

            Type[] types = assembly.GetExportedTypes();

            foreach (Type type in types)
            {
                Attribute[] attrs = (Attribute[])type.GetCustomAttributes(typeof(T), true);
                if (attrs != null && attrs.Length > 0)
                {
                    registeredServices.Add(type);
                }
            }

            return registeredServices;
        }

        private static IList<Type> GetProvidedServicesForAssembly(Assembly assembly)
        {
            return GetTypedAttributePropertyForAssembly<ProvidesServiceAttribute>(assembly);
        }

        private static IList<Type> GetServicesImplementersForAssembly(Assembly assembly)
        {
            return GetAttributePropertyForAssembly<ServiceImplementerAttribute>(assembly);
        }

        /// <summary>
        /// Groups the classes that carry ImplementsServiceAttribute by the service type they name,
        /// keeping only those whose type name matches typeName. Unlike DiscoverImplementers, it
        /// scans non-public types as well and does not require IServiceProvider.
        /// </summary>
        private static IDictionary<Type, IList<Type>> GetServiceInterfacesForAssembly(Assembly assembly, string typeName)
        {
            if (assembly == null)
                return null;

            Dictionary<Type, IList<Type>> implementationTypes = new Dictionary<Type, IList<Type>>();

            Type[] types = assembly.GetTypes();

            // go through the list of classes, all the classes implementing the interface
            // has to be marked with 
            foreach (Type type in types)
            {
                if (type.IsClass)
                {
                    Attribute[] attrs = (Attribute[])type.GetCustomAttributes(typeof(ImplementsServiceAttribute), true);
                    if (attrs != null && attrs.Length > 0)
                    {
                        foreach (Attribute attr in attrs)
                        {
                            ImplementsServiceAttribute attribute = (ImplementsServiceAttribute)attr;

                            // The comparison uses Type.ToString, the namespace-qualified name, so
                            // two types with the same full name in different libraries are treated
                            // as one.
                            if (attribute.Type.ToString().Equals(typeName))
                            {
                                IList<Type> typeList;

                                if (!implementationTypes.ContainsKey(attribute.Type))
                                {
                                    typeList = new List<Type>();
                                    implementationTypes.Add(attribute.Type, typeList);
                                }
                                else
                                {
                                    typeList = implementationTypes[attribute.Type];
                                }

                                typeList.Add(type);
                            }
                        }
                    }
                }
            }
            return implementationTypes;
        }

        /// <summary>
        /// Returns the first descriptor whose AssemblyName equals the full display name exactly,
        /// case included. Returns null when none does.
        /// </summary>
        private static IServiceProvider GetServiceProviderByAssemblyName(AssemblyName asmName, IList<IServiceProvider> descriptors)
        {
            IServiceProvider descriptor = null;
            foreach (IServiceProvider dec in descriptors)
            {
                if (dec.AssemblyName.Equals(asmName.ToString()))
                {
                    descriptor = dec;
                    break;
                }
            }
            return descriptor;
        }
        #endregion

        #region Methods to load referenced plugin assemblies
        /// <summary>
        /// For each matching descriptor whose loading style is OnDemand, ignoring case, this loads
        /// its library. On a fresh load it initialises and starts any other plugins that are still
        /// uninitialised, then the library's own plugin.
        /// </summary>
        private void LoadRequiredAssembliesFor(ParameterComparer comparer,
            IPluginHost host, IList<IServiceProvider> descriptors)
        {

            bool wasLoaded;
            Assembly loadedAsm;
            Plugin plugin;
            IList<Plugin> plugins;
            string message;

            foreach (ServiceProviderDescriptor descriptor in descriptors)
            {
                if (comparer.Match(descriptor))
                {
                    if (descriptor.LoadingStyle.Equals(LoadingStyle.OnDemand.ToString(),
                            StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Attempt to load the assembly if already not loaded
                        loadedAsm = AssemblyLoader.Load(descriptor.AssemblyName, descriptor.AltAssemblyLocation, out wasLoaded);
                        // Nothing is initialised for a library that was already loaded. Its plugin
                        // is assumed to have been started when it was first loaded.
                        if (loadedAsm != null)
                        {
                            // Was freshly loaded i.e. wasn't loaded before
                            if (wasLoaded)
                            {
                                // Try to initialise any references plugin and the plugin itself
                                try
                                {
                                    plugin = GetPlugin(loadedAsm);

                                    //HACK/NOTE: we must initialize all the plugins in the assembly 
                                    // first before driver or plugin services like ClientRegistrationService 
                                    // can be initialized in the client plugin
                                    plugins = GetPlugins();
                                    // Other uninitialised plugins are started first, so that
                                    // services they provide exist before the new plugin
                                    // initialises and asks for them.
                                    foreach (Plugin p in plugins)
                                    {
                                        // The new library's plugin is skipped here so it is
                                        // initialised exactly once, after the others.
                                        if (!p.Assembly.Equals(loadedAsm)
                                            && p.PluginState == PluginState.Uninitialised)
                                        {
                                            p.InitialisePlugin(host);

                                            if (_assemblyLoaded != null)
                                            {
                                                _assemblyLoaded(host, new PluginAssemblyLoadEventArgs(p.Assembly, true));
                                            }

                                            p.Start();
                                        }
                                    }

                                    // When the new library has no plugin type, plugin is null and
                                    // this throws NullReferenceException. The catch below logs it,
                                    // so the plugins above stay started.
                                    plugin.InitialisePlugin(host);

                                    if (_assemblyLoaded != null)
                                    {
                                        _assemblyLoaded(host, new PluginAssemblyLoadEventArgs(loadedAsm, true));
                                    }

                                    plugin.Start();
                                }
                                catch (Exception exception)
                                {
                                    // Failures are swallowed, and the error is recorded only when
                                    // verbose logging is enabled. Lookup then continues and may
                                    // find no implementer.
                                    if (Logger.ShouldLog(10, TraceEventType.Verbose, "PluginFramework"))
                                    {
                                        message = String.Format("Error: PluginHouseKeeper.LoadRequiredAssembliesFor() Failed to initialise plugin object {0}. Message:{1}",
                                            descriptor.AssemblyName, exception.Message);
                                                                                
                                        Logger.Trace(10, TraceEventType.Error, "PluginFramework", "PluginFramework", "PluginHouseKeeper.LoadRequiredAssembliesFor", new object[] { message });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Method to discover implementers of a given service
        /// <summary>
        /// Scans the exported public classes of every loaded library. Each class must carry
        /// ImplementsServiceAttribute for typeName and implement IServiceProvider. It is then
        /// mapped to the service name of the first descriptor that points at its library.
        /// </summary>
        private static void DiscoverImplementers(
            ref Dictionary<string, Type> implementationTypes,
            string typeName, IList<IServiceProvider> descriptors)
        {
            
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            
            foreach (Assembly asm in assemblies)
            {
                // GetExportedTypes throws NotSupportedException for dynamic libraries, so they
                // are skipped.
                if (asm.IsDynamic)
                    continue;
                Type[] types = asm.GetExportedTypes(); 
                
                // go through the list of classes, all the classes implementing the interface
                // has to be marked with 
                foreach (Type type in types)
                {
                    if (type.IsClass)
                    {
                        Attribute[] attrs = (Attribute[])type.GetCustomAttributes(typeof(ImplementsServiceAttribute), true);
                           
                        if (attrs != null && attrs.Length > 0)
                        {
                            // The interface is found by its full name, so the check passes for any
                            // interface with that name, whichever library defines it.
                            Type typeInterface = type.GetInterface(typeof(IServiceProvider).ToString());
                            if (typeInterface != null)
                            {
                                foreach (Attribute attr in attrs)
                                {
                                    ImplementsServiceAttribute attribute =
                                        (ImplementsServiceAttribute)attr;

                                    if (attribute.Type.ToString().Equals(typeName))
                                    {
                                        //we need to look at the xml configuration to know which instance maps
                                        //to its descriptions
                                        string descriptorIdName = String.Empty;
                                        bool isDescriptorValid = false;
                                        foreach (ServiceProviderDescriptor descriptor in descriptors)
                                        {
                                            string configAsmName = descriptor.AssemblyName.Trim();
                                            string altAssemblyLocation = string.Empty;

                                            if (!string.IsNullOrEmpty(descriptor.AltAssemblyLocation.Trim()))
                                            {
                                                try
                                                {
                                                    FileInfo info = new FileInfo(descriptor.AltAssemblyLocation);
                                                    altAssemblyLocation = info.FullName;
                                                }
                                                catch
                                                {
                                                    // Ignore as not a file path
                                                }
                                            }

                                            // A class whose library matches no descriptor is left
                                            // out of the map.
                                            isDescriptorValid = 
                                                type.Assembly.FullName.Equals(configAsmName, StringComparison.InvariantCultureIgnoreCase) 
                                                || type.Assembly.Location.Equals(altAssemblyLocation, StringComparison.InvariantCultureIgnoreCase);

                                            if (isDescriptorValid)
                                            {
                                                descriptorIdName = descriptor.ServiceName;
                                                break;
                                            }
                                        }

                                        // This is keyed off service description primarily, but for SDK compatibility in case the plugin doesn't 
                                        // use service description in plugin configuration but uses dynamic plugins, we are falling back on type
                                        // name for all else, because the driver will have a type name instead of a service description when it 
                                        // requests a plugin service instance.
                                        if (isDescriptorValid && !implementationTypes.ContainsKey(descriptorIdName))
                                        {
                                            implementationTypes.Add(descriptorIdName, type);
                                        }
                                    }// end of if (attribute.Type.ToString().Equals (typeName))
                                }// end of foreach
                            }// end of typeInterface
                        }// end of if (attrs != null && attrs.Length > 0)
                    }// end of if (type.IsClass) 
                }// end of foreach type
            }// end of foreach Asm
        }
        #endregion

        #endregion
    }
}
