using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Configuration;
using System.Xml;
using Torleren.Platform.Xml;
using System.Diagnostics;
using System.Security.Policy;
using Torleren.Platform.Logging;

/// <remarks>
/// Does .NET provide an override method that we can use to detect a value change of xml elements inside the section?
///
/// OnDeserializeUnrecognizedElement Overload - http://msdn.microsoft.com/en-us/library/system.configuration.configurationsection.ondeserializeunrecognizedelement.aspx
///
/// Occurs when the configuration system fails to recognize an element within this section. The default implementation is to throw an exception.
/// Namespace:   System.Configuration
/// Assembly:  System.Configuration (in System.Configuration.dll)
/// 
/// <para>
///   If you override the OnDeserializeUnrecognizedElement(String, XmlReader) method, then the configuration system will not throw an exception. 
///   The section handler code implements appropriate processing for the data so that it is not lost. The implementation 
///   must be careful to read the exact amount of data that represents the element defined by elementName. The following code shows an example.
/// </para>
///
/// <para>
///   This feature is intended to support configuration file upgrade scenarios. 
///   When a new version of a section supports elements not defined in previous versions, 
///   code operating on old configuration files will have to deliberately throw an exception. 
///   Newer code operating on old files will succeed, but will have no support to move data to their new schemaactual locations.
/// </para>
/// </remarks>



namespace Torleren.Platform.PluginFramework
{
  public class PluginDynamicConfiguration : ConfigurationSection
  {
    private IList<IServiceProvider> _descriptors = null;   // Used to cache the last parsed value.
    private IPluginHost _host = null;
    private ConfigurationSectionAdapter _configurationSectionAdapter = new ConfigurationSectionAdapter();
    private TypeFilter _myInterfaceFilter = new TypeFilter(MyInterfaceFilter);

    public PluginDynamicConfiguration() : base()
    {
    }

    #region Dynamic configuration interface methods.
    /// <summary>
    /// Returning true stops the configuration system throwing on unknown elements; each one is
    /// passed to the adapter.
    /// </summary>
    protected override bool OnDeserializeUnrecognizedElement(string elementName, System.Xml.XmlReader reader)
    {
       _configurationSectionAdapter.AdaptXmlSection(elementName,reader);
       return true;
    }

    /// <summary>
    /// Must be called before Descriptors is first read, because the host is bound to the explorers
    /// only during that first resolution.
    /// </summary>
    public void SetHost(IPluginHost host)
    {
      _host = host;
    }

    #endregion

    /// <summary>
    /// Expose the parsed data after clicking on a physical item in config.exe i.e. whenever the 
    /// config file loaded triggers this code to run.
    ///
    /// This version of the code enhances parsing to resolve nodes to object for use by the host.
    /// i.e. the developer of this object is responsible in this instance for supplying a way for the plugin host to resolve that config
    /// should be supplied by seeking the classes - implementation and seeking an interface which has a custom interface - ServiceDescriptorExplorer.
    ///
    /// So once we have found all instances of ServiceDescriptorExplorer, we can ask them for one or more descriptors for
    /// serivce provider instances and config to pass back to the host.
    /// </summary>
    public IList<IServiceProvider> Descriptors
    {
      get
      {
        // We don't expect config values to change dynamically even if they did we don't
        // expect a plugin to be refereshed using new config.
        if (_descriptors != null)
          return _descriptors;

        _descriptors = new List<IServiceProvider>();

        #region Resolve xml data to a list of explorer descriptors used to supply service implementors and their config to the host.
        IList<ExplorerImplementerDescriptor> implementerDescriptors = null;

        // Complete the logic for building a list of explorer implementer descriptors.
        if (!ResolveExplorerImplementerDescriptors(out implementerDescriptors))
          return _descriptors;
        #endregion

        #region Seek the implementor and load the assembly, seek the implementer object and get an array of services to pass back to the calling plugin host.
        IList<IServiceDescriptorExplorer> implementers = null;

        // Load the assembly and iterate find the instance of the service explorer interface.
        if (!LoadAssembliesAndResolveImplementers(implementerDescriptors, out implementers))
          return _descriptors;
        #endregion

        #region Collect the service descriptors supplied by the implementers.
        GetServiceDescriptors( implementers, ref _descriptors);
        #endregion

        return _descriptors;

      }// End of getter.
    } // End of property.



    #region Private support methods.

    /// <summary>
    /// A value that cannot be set is only logged and the property keeps its default; parsing
    /// carries on.
    /// </summary>
    private void SetPropValue(PropertyInfo propertyInfo, object instance, object value)
    {
      try
      {
        propertyInfo.SetValue(instance, value, null);
      }
      catch (Exception e)
      {
        if (Logger.ShouldLog(10, TraceEventType.Verbose, PluginFrameworkLoggingCategories.PluginFramework))
        {
          string errMess = string.Format("Error: PluginDynamicConfiguration.SetPropValue() Failed to set value of property {0}. Value = {1} Instance Type = {2} Message:[{3}]{4}", propertyInfo.Name, value.ToString(), instance.GetType().ToString(), e.GetType().ToString(), e.Message);
          Logger.Trace( 10, TraceEventType.Verbose, PluginFrameworkLoggingCategories.PluginFramework, PluginFrameworkLoggingCategories.PluginFramework, "PluginDynamicConfiguration::SetPropValue", errMess);
        }
      }
    }

    private bool ResolveExplorerImplementerDescriptors(out IList<ExplorerImplementerDescriptor> implementerDescriptors)
    {
      implementerDescriptors = new List<ExplorerImplementerDescriptor>();

      // Get the parsed data.
      IndexedXmlDocument xmlDoc = _configurationSectionAdapter.GetAdaptedXmlConfiguration();

      // Check there is something of interest.
      if ((xmlDoc.DocumentElement == null) || (xmlDoc.DocumentElement.HasChildNodes == false))
        return false;

      // Extract an array describing the object we are about to create.
      Type dataType = typeof(ExplorerImplementerDescriptor);
      PropertyInfo[] dataPropertys = dataType.GetProperties();

      // Go through the child nodes and extract the sub elements...
      foreach (XmlNode childNode in xmlDoc.DocumentElement.ChildNodes)
      {
        XmlElement childElement = childNode as XmlElement;
        if (childElement == null)
          continue;

        ExplorerImplementerDescriptor descriptor = new ExplorerImplementerDescriptor();
        // Added before its properties are filled, so an element with no matching data still yields
        // a descriptor with empty strings.
        implementerDescriptors.Add(descriptor);

        #region Retreive config using propertys of the ExplorerImplementerDescriptor object.
        for (int i = 0; i < dataPropertys.Length; i++)
        {
          // Try the element attribute
          Boolean bFound = false;
          // Attributes take priority; a child element of the same name is only read when no
          // attribute matches, case-insensitively.
          foreach (XmlAttribute childElementAttribute in childElement.Attributes)
          {
            if (childElementAttribute.Name.Equals(dataPropertys[i].Name, StringComparison.InvariantCultureIgnoreCase))
            {
              SetPropValue(dataPropertys[i], descriptor, childElementAttribute.Value);
              bFound = true;
              break;
            }
          } // End of inner foreach
          if (bFound)
            continue;

          // Try the inner xml node.
          foreach (XmlNode childElementNode in childElement.ChildNodes)
          {
            if (childElementNode.Name.Equals(dataPropertys[i].Name, StringComparison.InvariantCultureIgnoreCase))
            {
              // InnerXml is used, so markup inside the element is kept as text in the value.
              SetPropValue(dataPropertys[i], descriptor, childElementNode.InnerXml);
              break;
            }
          } // End of inner foreach

        } // End of for loop i over the XmlDataStruct propertys.
        #endregion Retreive config using propertys of the ExplorerImplementerDescriptor object.

      }// End of foch XmlNode child node.

      return (implementerDescriptors.Count > 0);
    }

    private static bool MyInterfaceFilter(Type type, object filterCriteria)
    {
      // Only the exact interface type matches, not interfaces derived from it.
      if (type == (Type)filterCriteria)
        return true;
      else
        return false;
    }


    private bool LoadAssembliesAndResolveImplementers(IList<ExplorerImplementerDescriptor> implementerDescriptors, out IList<IServiceDescriptorExplorer> implementers)
    {
      implementers = new List<IServiceDescriptorExplorer>();

      // Check there is something of interest.
      if ((implementerDescriptors == null) || (implementerDescriptors.Count == 0))
        return false;
      
      // Go through the child nodes and extract the sub elements...
      foreach (ExplorerImplementerDescriptor implementerDescriptor in implementerDescriptors)
      {
        #region Load assembly using the decsriptor details.
        // First try and use the GAC.
        Assembly assemlby = null;
        Boolean bLoaded = false;

        try
        {
          // Loading by display name is tried first; the alternate location is only used if this
          // throws.
          assemlby = Assembly.Load(implementerDescriptor.AssemblyName);
          bLoaded = (assemlby != null);
        }
        catch (Exception e)
        {
          if (Logger.ShouldLog(10, TraceEventType.Verbose, PluginFrameworkLoggingCategories.PluginFramework))
          {
            string debugmess = string.Format("Error: Failed to load assembly {0} from GAC. Message:{1}", implementerDescriptor.AssemblyName, e.Message);
            Logger.Trace( 10, TraceEventType.Verbose, PluginFrameworkLoggingCategories.PluginFramework, PluginFrameworkLoggingCategories.PluginFramework, "PluginDynamicConfiguration.LoadAssembliesAndResolveImplementers", debugmess);
          }
        }


        if (!bLoaded)
        {
          // Now try and use the alt path
          try
          {
            assemlby = Assembly.LoadFrom(implementerDescriptor.AltAssemblyLocation);
            bLoaded = (assemlby != null);
          }
          catch (Exception e)
          {
            if (Logger.ShouldLog(10, TraceEventType.Verbose, PluginFrameworkLoggingCategories.PluginFramework))
            {
              string debugmess = string.Format("Error: Failed to load assembly {0}. Message:{1}", implementerDescriptor.AltAssemblyLocation, e.Message);
              Logger.Trace( 10, TraceEventType.Verbose, PluginFrameworkLoggingCategories.PluginFramework, PluginFrameworkLoggingCategories.PluginFramework, "PluginDynamicConfiguration.LoadAssembliesAndResolveImplementers", debugmess);
            }
          }
        }
        #endregion Load assembly using the decsriptor details.

        #region Assembly loaded successfully, now create the descriptor implementers.
        if (bLoaded)
        {
          Type[] exported_types = assemlby.GetExportedTypes();
          if ((exported_types != null) && (exported_types.Length > 0))
          {
            foreach (Type exported_type in exported_types)
            {
              #region Search for our magic interface which provides service descriptors.
              Type[] interfaces = exported_type.FindInterfaces(_myInterfaceFilter, typeof(IServiceDescriptorExplorer));
              // Abstract classes are skipped because Activator cannot create them; a type without
              // a public parameterless constructor throws here and nothing catches it.
              if ((interfaces != null) && (interfaces.Length > 0) && (exported_type.IsAbstract == false))
              {
                IServiceDescriptorExplorer descriptorExplorer = Activator.CreateInstance(exported_type) as IServiceDescriptorExplorer;
                if (descriptorExplorer != null)
                {
                  // Bind the host object so that they can be used by the implmenter without
                  // having to as the plugin for it (otherwise they would be in two places). 
                  descriptorExplorer.SetHost(_host);
                  implementers.Add(descriptorExplorer);
                }
              } // End of if

              #endregion Search for our magic interface which provides service descriptors.
            } // End of foreach check typese exported by this assembly.
          }
        }
        #endregion Assmbly loaded and ready for inspection.

      } //  End of foch ExplorerImplementerDescripto descriptor.

      return (implementers.Count > 0);
    }

    private bool GetServiceDescriptors( IList<IServiceDescriptorExplorer> implementers, ref IList<IServiceProvider> descriptors)
    {
      bool _bFoundConfigurationError = false;

      // Don't expect them to call get more than once.
      _descriptors.Clear();

      // Check there is something of interest.
      if ((implementers == null) || (implementers.Count == 0))
        return false;

      #region Go through the config elements and create objects that match tghe criteria of the instanced explorer.
      foreach (IServiceDescriptorExplorer implementer in implementers)
      {
        IList<ServiceProviderDescriptor> descriptorArray = implementer.GetServiceDescriptors();
        if ( descriptorArray != null)
        {
          // The list is declared of ServiceProviderDescriptor but enumerated as IServiceProvider,
          // so each element must implement that interface or the cast throws.
          foreach (IServiceProvider spd in descriptorArray)
            _descriptors.Add(spd);
        }
      }
      #endregion Go through the config elements and create objects that match tghe criteria of the instanced explorer.

      return _bFoundConfigurationError;
    }

    #endregion Private support methods.

  } // End of class.
}
