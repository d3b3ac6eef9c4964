/*
 * Reads the plugin configuration sections from the application configuration and presents their
 * service provider descriptors as one list. FirstTimeInitialisation has to run first. Under a
 * lock, it fetches the dynamic section, hands it the host, and then fetches the static section.
 * Until that happens, Descriptors returns an empty list and InitialiseServiceObject has no section
 * to work with. Every read of Descriptors builds a fresh list, with the static entries ahead of
 * the dynamic ones. Service objects are filled from the static section only.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PluginFramework
{
    /// <summary>
    /// This class is responsbile for get setting data regarding static plugin configuration and 
    /// dynamic plugin configuration.
    /// </summary>
    public sealed class ServiceProviderSettings
    {
        #region private data
        //finale stiring const 
        private const string _sectionNameForStaticConfiguration = "pluginStaticConfiguration";
        private const string _sectionNameForDynamicConfiguration = "pluginDynamicConfiguration";
        
        /// <summary>
        /// Kept only so it can be passed to the dynamic section through SetHost during first-time
        /// initialisation.
        /// </summary>
        private IPluginHost _host;
        private PluginStaticConfiguration _pluginStaticConfiguration;
        private PluginDynamicConfiguration _pluginDynamicConfiguration;
        //to indicate whether initialisation has been called or not
        private bool _initialising;
        //provides sychronisation to the initilisation process.
        private readonly Object _sync = new Object();
        #endregion

        /// <summary>
        /// PluginSetting class defines two different plugin settings
        /// 1. pluginStaticConfiguration
        /// 2. pluginDynamicConfiguration
        /// </summary>
        public ServiceProviderSettings(IPluginHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Descriptors of the static configuration followed by those of the dynamic configuration
        /// </summary>
        public IList<IServiceProvider> Descriptors
        {
            get
            {
                // Each section stays null until FirstTimeInitialisation has loaded it. A section
                // missing from the configuration file also leaves it null, so both lists are
                // optional here.
                IList<IServiceProvider> staticDescriptors = null;
                if (_pluginStaticConfiguration != null)
                {
                    staticDescriptors = _pluginStaticConfiguration.Descriptors;
                }
                
                IList<IServiceProvider> dynamicDescriptors = null;
                if (_pluginDynamicConfiguration != null)
                {
                    dynamicDescriptors = _pluginDynamicConfiguration.Descriptors; 
                }

                // Static descriptors come first. For example, two static entries and one dynamic
                // entry give a three-item list in which the dynamic entry sits at index 2. Callers
                // that stop at the first matching descriptor therefore prefer the static entry.
                IList<IServiceProvider> finalDescriptors = Append(staticDescriptors, dynamicDescriptors);
                return finalDescriptors;
            }
        }

        internal void FirstTimeInitialisation()
        {
            // The lock serialises callers, so a second thread waits here until the first has
            // finished loading.
            lock (_sync)
            {
                //We could have two different starting new threads are competing for the same lock?
                if (_initialising)
                    return;

                // The flag is cleared in the finally block. Once the lock is released it is
                // therefore always false. It only turns away a nested call from the same thread
                // while loading is still under way. The null checks below are what stop a section
                // from being fetched twice.
                _initialising = true;

                try
                {
                    // load dynamic configuration
                    if (_pluginDynamicConfiguration == null)
                    {
                        try
                        {
                            // GetSection returns null when the section is absent, and the cast
                            // passes that null through. The null check that follows is needed
                            // before SetHost is called.
                            _pluginDynamicConfiguration = (PluginDynamicConfiguration)ConfigurationManager.GetSection(_sectionNameForDynamicConfiguration);
                            if (_pluginDynamicConfiguration != null)
                            {   // Give the plugin configuration a reference to the host 
                                // before the descriptors of the plugin configuration are requested
                                _pluginDynamicConfiguration.SetHost(_host);
                            }
                        }
                        catch (ConfigurationErrorsException exception)
                        {
                            // inner exception  includes the configuration element.
                            string message = String.Format("Invalid configuration file {0}.",
                                AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                            // Configuration errors are wrapped without being logged. Any other
                            // failure is logged first and then wrapped in the same exception type.
                            // Both messages name the configuration file in use.
                            throw new PluginConfigInvalidException(message, exception);
                        }
                        catch (Exception exception)
                        {
                            // inner exception  includes the configuration element.
                            string message = String.Format("Invalid configuration file {0}.",
                                AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                            if (Logging.Logger.ShouldLog(
                                10, TraceEventType.Verbose, "PluginFramework"))
                            {
                                Logging.Logger.Trace(10,
                                    TraceEventType.Error, "PluginFramework",
                                    "PluginFramework", @"ServiceProviderSettings.FirstTimeInitialisation", new object[] { String.Format("Error: {0}", message) });
                            }
                            throw new PluginConfigInvalidException(message, exception);
                        }
                    }

                    // The static section is loaded after the dynamic one. If the dynamic load
                    // throws, the static section is never attempted.
                    if (_pluginStaticConfiguration == null)
                    {
                        try
                        {

                            _pluginStaticConfiguration = (PluginStaticConfiguration)ConfigurationManager.GetSection(_sectionNameForStaticConfiguration);
                        }
                        catch (ConfigurationErrorsException exception)
                        {
                            // inner exception  includes the configuration element.
                            string message = String.Format("Invalid configuration file {0}.",
                                AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
                            throw new PluginConfigInvalidException(message, exception);
                        }
                        catch (Exception exception)
                        {
                            // inner exception  includes the configuration element.
                            string message = String.Format("Invalid configuration file {0}.",
                                AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);

                            if (Logging.Logger.ShouldLog(
                            10, TraceEventType.Verbose, "PluginFramework"))
                            {
                                Logging.Logger.Trace(10,
                                    TraceEventType.Error, "PluginFramework",
                                    "PluginFramework", @"ServiceProviderSettings.FirstTimeInitialisation", new object[] { String.Format("Error: {0}", message) });
                            }
                            throw new PluginConfigInvalidException(message, exception);
                        }
                    }
                }
                finally
                {
                    _initialising = false;
                }
            }//end of locking
        }

        /// <summary>
        /// Matches the configuration element by the interface's full type name, because the
        /// descriptor name passed on is empty.
        /// </summary>
        internal void InitialiseServiceObject<T>(IService service)
            where T : IService
        {
            //From an plugin's implementation of a given interface
            //Get metadata by reflection on how to serialse from an XML document
            Type interfaceType = typeof(T);
            InitialiseServiceObject(service, interfaceType, string.Empty);
        }

        internal void   InitialiseServiceObject(IService service,
            Type interfaceType, string descriptorName)
        {
            // Only the static section is used here, so FirstTimeInitialisation must already have
            // loaded it. When descriptorName is not empty, the element is chosen by its single
            // attribute value rather than by interface type.
            _pluginStaticConfiguration.InitialiseServiceObject(service, interfaceType, descriptorName);
        }

        #region private methods
        /// <summary>
        /// Always returns a new list, even when both inputs are null. Callers can therefore modify
        /// the result without touching either section's own cached descriptor list. Duplicates are
        /// kept and the input order is preserved.
        /// </summary>
        private IList<IServiceProvider> Append(IList<IServiceProvider> lhs, IList<IServiceProvider> rhs)
        {
            IList<IServiceProvider> result = new List<IServiceProvider>();

            if (lhs != null)
            {
                foreach (IServiceProvider item in lhs)
                {
                    result.Add(item);
                }
            }

            if (rhs != null)
            {
                foreach (IServiceProvider item in rhs)
                {
                    result.Add(item);
                }
            }

            return result;
        }
        #endregion
    }
}
