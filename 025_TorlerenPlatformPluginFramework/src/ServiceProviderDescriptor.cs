using System;
using System.Collections.Generic;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// Describes a service provider declared in the plugin configuration
    /// </summary>
    public class ServiceProviderDescriptor : IServiceProvider
    {
        #region Property names
        private const string nameProperty = "name";
        private const string interfaceProperty = "interface";
        private const string assemblyNameProperty = "assemblyName";
        private const string loadingStyleProperty = "loadingStyle";
        private const string descriptionProperty = "description";
        private const string altAssemblyLocationProperty = "altAssemblyLocation";
        #endregion

        #region IService class members
        /// <summary>
        /// serrvice name
        /// </summary>
        private string serviceName = string.Empty;

        /// <summary>
        /// interface service implemented
        /// </summary>
        private string interfaceImplemented = string.Empty;

        /// <summary>
        /// assembly name
        /// </summary>
        private string assemblyName = string.Empty;

        /// <summary>
        /// how a packaged is to be loaded
        /// </summary>
        private string loadingStyleStr = string.Empty;
        /// <summary>
        /// The parse is cached only once it succeeds. An unparsable string falls back to OnDemand
        /// and is parsed again on each read.
        /// </summary>
        private bool loadingStyleParsed = false;
        private LoadingStyle loadingStyle = Torleren.Platform.PluginFramework.LoadingStyle.OnDemand;

        /// <summary>
        /// service description
        /// </summary>
        private string description = string.Empty;

        /// <summary>
        /// Alternate assembly location
        /// </summary>
        private string altAssemblyLocation = string.Empty;

        #endregion

        #region Constructor
        public ServiceProviderDescriptor()
        {
            // No init needs to be defined
        }
        #endregion

        #region IServiceProvider Members

        /// <summary>
        /// Get/Set name of a service
        /// </summary>
        [ServicePropertyAttribute(nameProperty, IsRequired = true)]
        public string ServiceName
        {
            get
            {
                return serviceName;
            }
            set
            {
                serviceName = value;
            }
        }
        /// <summary>
        /// Get/Set interface provided by an service.  Currently it has to be one of the builtin interfaces
        /// </summary>
        [ServicePropertyAttribute(interfaceProperty, IsRequired = true)]
        public string Interface
        {
            get
            {
                return interfaceImplemented;
            }
            set
            {
                interfaceImplemented = value;
            }
        }

        /// <summary>
        /// Get/Set assembly of a service
        /// </summary>
        [ServicePropertyAttribute(assemblyNameProperty, IsRequired = true)]
        public string AssemblyName
        {
            get
            {
                return assemblyName;
            }
            set
            {
                assemblyName = value;
            }
        }
        /// <summary>
        /// Get/Set service loading style
        /// </summary>
        [ServicePropertyAttribute(loadingStyleProperty, IsRequired = true)]
        public string LoadingStyle
        {
            get
            {
                return loadingStyleStr;
            }
            set
            {
                loadingStyleStr = value;
            }
        }

        /// <summary>
        /// Get LoadingStyle as an enum - useful for case insensitive value
        /// </summary>
        public LoadingStyle LoadingStyleEnum
        {
            get
            {
                if (!loadingStyleParsed)
                {
                    try
                    {
                        loadingStyle = (LoadingStyle)Enum.Parse(typeof(LoadingStyle), loadingStyleStr, true);
                        loadingStyleParsed = true;
                    }
                    catch
                    {
                        loadingStyle = Torleren.Platform.PluginFramework.LoadingStyle.OnDemand;
                    }
                }

                return loadingStyle;
            }
        }

        /// <summary>
        /// Get/Set service description
        /// </summary>
        [ServicePropertyAttribute(descriptionProperty, IsRequired = false, DefaultValue = "")]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// Get/Set alternative assembly location to normal AssemblyName attribute 
        /// </summary>
        [ServicePropertyAttribute(altAssemblyLocationProperty, IsRequired = false, DefaultValue="")]
        public string AltAssemblyLocation
        {
            get
            {
                return altAssemblyLocation;
            }
            set
            {
                altAssemblyLocation = value;
            }
        }
        #endregion

        #region Private Members
        private IPluginHost host;

        /// <summary>
        /// Set the host object
        /// </summary>
        /// <param name="host">Host object</param>
        public void SetHost(IPluginHost host)
        {
            this.host = host;
        }

        /// <summary>
        /// Get the host environment (a map of {variable, value} pairs)
        /// </summary>
        /// <returns>Host environment map, or null if the host is not defined</returns>
        public IDictionary<string, string> HostEnvironment
        {
            get
            {
                IDictionary<string, string> hostEnv = null;
                if (host != null)
                {
                    hostEnv = host.HostEnvironment;
                }
                return hostEnv;
            }
        }
        #endregion
    }
}
