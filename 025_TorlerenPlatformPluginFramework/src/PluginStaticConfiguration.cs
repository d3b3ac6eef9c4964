using System.Configuration;
using System.Xml;
using System.Reflection;
using System.Collections.Generic;
using System;
using Torleren.Platform.Xml;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// Overrite ConfigurationSection to rewrite deserialisation of IConfigurationSectionHandler
    ///     which is depreciated with .Net 2.0 anyway.
    /// This IConfigurationSectionHandler here is to make use of XmlUtils.dll to serialize
    /// and deserialize environment variables in the custom section of a configuration file.
    /// For any environment variable that does not exist in host app domain it 
    /// will not be resolved by environmentVariablesResolver.  Instead it will
    /// be return an empty string.
    ///
    /// This is probably very close to what it is intended for ConfigurationSection,
    /// </summary>
    public class PluginStaticConfiguration : ConfigurationSection
    {
        #region Constructor
        public PluginStaticConfiguration()
            : base()
        {
        }
        #endregion

        /// <summary>
        /// Every child element of the section is handed to the adapter instead of being rejected.
        /// Returning true stops ConfigurationSection from raising an unrecognised element error.
        /// </summary>
        protected override bool OnDeserializeUnrecognizedElement(string elementName, XmlReader reader)
        {
            _configurationSectionAdapter.AdaptXmlSection(elementName, reader);
            return true;
        }

        ConfigurationSectionAdapter _configurationSectionAdapter = new ConfigurationSectionAdapter();
        
        private const string interfaceAttribute = "interface";
        private List<IServiceProvider> _descriptors;

        /// <summary>
        /// Built on the first read and then cached. Configuration read after that first call is not
        /// reflected. Each element child of the section becomes one descriptor, and each
        /// ServicePropertyAttribute property is filled from the element's attribute first, then
        /// from a child element, then from its default value.
        /// </summary>
        public IList<IServiceProvider> Descriptors
        {
            get
            {
                if(_descriptors != null)
                {
                    return _descriptors;
                }

                _descriptors = new List<IServiceProvider>();

                IndexedXmlDocument xmlConfiguration = _configurationSectionAdapter.GetAdaptedXmlConfiguration();

                // With an empty section the empty list is cached, so later reads also return
                // empty.
                if (xmlConfiguration.DocumentElement == null || !xmlConfiguration.DocumentElement.HasChildNodes)
                {
                    return _descriptors;
                }

                Type descriptorType = typeof(ServiceProviderDescriptor);
                PropertyInfo[] propertyInfos = descriptorType.GetProperties();

                foreach (XmlNode xmlNode in xmlConfiguration.DocumentElement.ChildNodes)
                {
                    XmlElement element = xmlNode as XmlElement;

                    if (element != null)
                    {
                        ServiceProviderDescriptor descriptor = new ServiceProviderDescriptor();
                        // The descriptor is added before it is filled. A required property that is
                        // missing is not rejected here and simply stays empty.
                        _descriptors.Add(descriptor);

                        //Go through all the properties in interface ServiceProviderDescriptor
                        for (int i = 0; i < propertyInfos.Length; ++i)
                        {
                            
                            ServicePropertyAttribute attr =
                                Attribute.GetCustomAttribute(propertyInfos[i], typeof(ServicePropertyAttribute),
                                true) as ServicePropertyAttribute;

                            
                            if (attr != null)
                            {
                                bool isPropertySet = false;

                                //Attempt to laod properties from attributes in the plugin xml element
                                foreach (XmlAttribute xmlAttribute in element.Attributes)
                                {
                                    // Attribute names are compared case sensitively against the
                                    // ServicePropertyAttribute name.
                                    if (xmlAttribute.Name.Equals(attr.Name))
                                    {
                                        SetPropValue(propertyInfos[i], descriptor, xmlAttribute.Value);

                                        isPropertySet = true;
                                        break;
                                    }
                                }

                                //Attempt to laod proeprties from child nodes of the plugin xml element
                                if (!isPropertySet)
                                {
                                    //Loop through child nodes of the plugin element
                                    foreach (XmlNode childNode in element.ChildNodes)
                                    {
                                        if (childNode.Name.Equals(attr.Name))
                                        {
                                            // Continue to support the original serialisation method for plugin properties,
                                            // but it will not support at least 7.20 and possibly later versions as XmlNode is depricated
                                            // in XmlConfigurationAdapter which XmlUtils.dll will be converted to
                                            SetPropValue(propertyInfos[i], descriptor, childNode.InnerXml);

                                            isPropertySet = true;
                                            break;
                                        }
                                    }
                                }
                                // assign the configured property with a default value
                                if (!isPropertySet && attr.DefaultValue != null)
                                {
                                    // non-configured property with no default value is normally handled through
                                    // a check that the object has all required values
                                    SetPropValue(propertyInfos[i], descriptor, attr.DefaultValue);
                                }
                            }// end of if (attr != null)
                        }// end of for (int i = 0;  i < propertyInfos.Length;  ++i)

                    }// end of if (element != null)
                }// End of foreach (XmlNode child in xmlDoc.DocumentElement.ChildNodes)
              
                return _descriptors;
            }
        }

        /// <summary>
        /// Initialises the service object from the configuration element matching the interface type
        /// </summary>
        /// <param name="service"></param>
        internal void InitialiseServiceObject<T>(IService service)
            where T : IService
        {

            //From an plugin's implementation of a given interface
            //Get metadata by reflection on how to serialse from an XML document
            Type interfaceType = typeof(T);
            InitialiseServiceObject(service, interfaceType, string.Empty);
            
        }

        /// <summary>
        /// Initialises the service object from the configuration element matching the descriptor name,
        /// or the interface type if no descriptor name is given
        /// </summary>
        /// <param name="service"></param>
        /// <param name="interfaceType"></param>
        /// <param name="descriptorName"></param>
        internal void InitialiseServiceObject(IService service,
            Type interfaceType, string descriptorName)
        {
            //From an plugin's implementation of a given interface
            //Get metadata by reflection on how to serialse from an XML document
            IndexedXmlDocument xmlDoc = _configurationSectionAdapter.GetAdaptedXmlConfiguration();

            if (xmlDoc.DocumentElement == null || !xmlDoc.DocumentElement.HasChildNodes)
            {
                return;
            }

            // get list of available properties of interface 
            // which are attribute typed by ServicePropertyAttribute
            // ServicePropertyAttribute is a custom attribute to indicate a property is serialisable
            // in this file, unless otherwise specified - i.e. it is optional serialisation.
            PropertyInfo[] propertyInfos = service.GetType().GetProperties();

            XmlElement configurationElement = null;

            //Loop through child nodes of the plugin element
            foreach (XmlElement element in xmlDoc.DocumentElement.ChildNodes)
            {
                if (element != null && element.ChildNodes != null)
                {
                    //Value to indicate whether there is an matching interface is found
                    bool exist = false;

                    //if a decsriptor name is specified then match the descriptor
                    //name regardless of whether it matches the type name
                    if (descriptorName != string.Empty)
                    {
                        if (element.Attributes != null
                            && element.Attributes.Count == 1)
                        {
                            // Work under the assumption that there is only one attribute to the
                            // service element
                            exist = element.Attributes[0].Value.Equals(descriptorName);
                            if (exist)
                            {
                                configurationElement = element;
                            }
                        }
                    }
                    else
                    {
                        //Loop through child nodes of the plugin element
                        foreach (XmlNode childNode in element.ChildNodes)
                        {
                            exist = childNode.Name.Equals(interfaceAttribute)
                                    && childNode.InnerXml.Trim().Equals(interfaceType.ToString());
                            if (exist)
                            {
                                configurationElement = element;
                                break;
                            }
                        }
                    }// end of if else

                    if (configurationElement != null)
                    {
                        break;
                    }
                }// end of if (element != null && element.ChildNodes != null)
            }// end of foreach

            if (configurationElement != null)
            {
                // This for loop is to loop through the configuration fields
                for (int i = 0; i < propertyInfos.Length; ++i)
                {
                    ServicePropertyAttribute attr =
                        Attribute.GetCustomAttribute(propertyInfos[i],
                        typeof(ServicePropertyAttribute), true) as ServicePropertyAttribute;

                    if (attr != null)
                    {
                        bool isPropertySet = false;

                        //Attempt to laod properties from attributes in the plugin xml element
                        foreach (XmlAttribute xmlAttribute in configurationElement.Attributes)
                        {
                            if (xmlAttribute.Name.Equals(attr.Name))
                            {
                                SetPropValue(propertyInfos[i], service, xmlAttribute.Value);

                                isPropertySet = true;
                                break;
                            }
                        }

                        //Attempt to laod proeprties from child nodes of the plugin xml element
                        if (!isPropertySet)
                        {
                            //Loop through child nodes of the plugin element
                            foreach (XmlNode childNode in configurationElement.ChildNodes)
                            {
                                if (childNode.Name.Equals(attr.Name))
                                {
                                    // Continue to support the original serialisation method for plugin properties,
                                    // but it will not support at least 7.20 and possibly later versions as XmlNode is depricated
                                    // in XmlConfigurationAdapter which XmlUtils.dll will be converted to
                                    
                                    SetPropValue(propertyInfos[i], service, childNode.InnerXml);

                                    isPropertySet = true;
                                    break;
                                }
                            }
                        }

                        // check whether or not a required config value has been entered - if not fall back to defaults or throw
                        if (!isPropertySet)
                        {
                            if (attr.IsRequired)
                            {
                                // A required property missing from the element aborts
                                // initialisation. A property without a default keeps the value the
                                // service already had.
                                throw new ServiceInitialisationException(string.Format("Required field \"{0}\" is missing",attr.Name));
                            }
                            else if (attr.DefaultValue != null)
                            {
                                SetPropValue(propertyInfos[i], service, attr.DefaultValue);
                            }
                        }
                        
                    }// end of if (attr != null)
                }// end of for (int i = 0;  i < propertyInfos.Length;  ++i)
            }
        }
        /// <summary>
        /// Sets a property value, resolving host environment variables in string values
        /// </summary>
        /// <param name="propertyInfo"></param>
        /// <param name="instance"></param>
        /// <param name="value"></param>
        private void SetPropValue(PropertyInfo propertyInfo, object instance, object value)
        {
            
            try
            {
                // Check for environment variable, support only for strings for now
                string strVal = value as string;
                if (strVal != null && strVal.StartsWith(PluginHost.Instance._environmentCmdLineSwitch, StringComparison.InvariantCultureIgnoreCase))
                {
                    // Splitting on every colon means a value such as a drive path after the
                    // variable is cut at its own colon. Only args[1] is used.
                    string[] args = strVal.Split(':');
                    if (args.Length > 1)
                    {
                        string pathVar = args[1];
                        // Match on paths at this stage, this is to be improved upon as no longer relevant to just torleren paths
                        // Should at least isolate any directory by checking for '\' and passing the result to getTorlerenPath() as currently.
                        //
                        if (pathVar.IndexOf("\\") != -1)
                        {
                            string torlerenCtxVar = pathVar.Substring(0, pathVar.IndexOf("\\"));
                            // With an empty host environment map, strVal keeps the raw
                            // "switch:..." text, and the remainder is then appended to it.
                            if (PluginHost.Instance.HostEnvironment.Count > 0)
                            {
                                strVal = PluginHost.Instance.HostEnvironment[torlerenCtxVar] ?? string.Empty;
                            }
                            if (pathVar.IndexOf("\\") < (pathVar.Length - 1))
                            {
                                // Append any remaining text after the environment variable
                                if (strVal != string.Empty && strVal[strVal.Length - 1] != '\\')
                                {
                                    strVal += pathVar.Substring(pathVar.IndexOf("\\"));
                                }
                                else
                                {
                                    strVal += pathVar.Substring(pathVar.IndexOf("\\")+1);
                                }
                            }
                        }
                        else
                        {
                            // Get the environment variable, note: if the Environment Variable "COMMON-ROOT" this will be (i.e. C:\Torleren60), and 
                            // if the Envrionment Varible "TORLEREN-ROOT" then this will be (C:\Ci60\Data)
                            strVal = PluginHost.Instance.HostEnvironment[pathVar]; 
                        }
                    }

                }

                // Branch on the original value's type. A non-string default, for example one typed
                // as bool in the attribute, is set as is.
                if (value.GetType() == typeof(string))
                {
                    if (propertyInfo.PropertyType == typeof(String))
                    {
                        propertyInfo.SetValue(instance, strVal, null);
                    }
                    else if (propertyInfo.PropertyType == typeof(int))
                    {
                        propertyInfo.SetValue(instance, int.Parse(strVal), null);
                    }
                    else if (propertyInfo.PropertyType == typeof(bool))
                    {
                        propertyInfo.SetValue(instance, Boolean.Parse(strVal), null);
                    }
                    else
                    {
                        // Other property types receive the raw value without environment
                        // resolution, and SetValue throws unless the types match.
                        propertyInfo.SetValue(instance, value, null);
                    }
                }
                else
                {
                    propertyInfo.SetValue(instance, value, null);
                }
            }
            catch (Exception exception)
            {
                if (Logging.Logger.ShouldLog(10, System.Diagnostics.TraceEventType.Verbose, "PluginFramework"))
                {
                    string message;
                    message = string.Format("Error: PluginStaticConfiguration.SetPropValue() Failed to set value of property {0}. Value = {1} Instance Type = {2} Message:[{3}]{4}",
                        propertyInfo.Name, value.ToString(), instance.GetType().ToString(), exception.GetType().ToString(), exception.Message);

                    Logging.Logger.Trace(10, System.Diagnostics.TraceEventType.Error, "PluginFramework", "PluginFramework", "PluginStaticConfiguration.SetPropValue", new object[] { message });
                }
            }
        }

    }

}
