using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;

namespace Torleren.Common.ConfigurationFileManagement
{
    /// <summary>
    /// The core configuration for the Vellelia applications.
    /// </summary>
    public sealed class AppSettingsSection : DictionaryOptionsSection
    {
        /// <summary>
        /// The default SQL Server name.
        /// </summary>
        public static readonly string DefaultSqlServerName = getDatabaseServerName(Environment.MachineName);
        /// <summary>
        /// The default database name.
        /// </summary>
        public static readonly string DefaultDatabaseName = "VelleliaProject";
        /// <summary>
        ///  The default extension to add to the project database name for the name of the state database.
        /// </summary>
        public static readonly string DefaultStateDatabaseNameSuffix = "State";
        /// <summary>
        /// The default database timeout.
        /// </summary>
        public static readonly TimeSpan DefaultDatabaseTimeout = TimeSpan.FromMinutes(5);
        /// <summary>
        /// The default database debug upgrade.
        /// </summary>
        public static readonly bool DefaultDebugUpgrade = false;
        /// <summary>
        /// The default heartbeat period.
        /// </summary>
        public static readonly TimeSpan DefaultHeartbeatPeriod = TimeSpan.FromSeconds(10);
        /// <summary>
        /// The default reconnect period.
        /// </summary>
        public static readonly TimeSpan DefaultReconnectPeriod = TimeSpan.FromSeconds(2);
        /// <summary>
        /// The default dependent service.
        /// </summary>
        public static readonly string DefaultDependentService = getDependentServiceName(string.Empty);
        /// <summary>
        /// The default service dependency timeout.
        /// </summary>
        public static readonly TimeSpan DefaultDependentServiceTimeout = TimeSpan.FromSeconds(5);
        /// <summary>
        /// The default service configuration source.
        /// </summary>
        public static readonly string DefaultServiceConfigurationSource = "Torleren.Vellelia.ServiceConfiguration.config";
        /// <summary>
        /// The default optimization scheme.
        /// </summary>
        public static readonly string DefaultOptimizationScheme = OptimizationScheme.Memory.ToString();
        /// <summary>
        /// The default value for enabling the service to create a separate application domain for user code assemblies.
        /// </summary>
        public static readonly bool DefaultEnableSeparateCodeAppDomain = false;
        /// <summary>
        /// The default value for whether a project is automatically loaded when a service starts.
        /// </summary>
        public static readonly bool DefaultLoadProject = true;
        /// <summary>
        /// The default value for whether a project is automatically started using the same state as when the service was last stopped - otherwise the project is left in the stopped state.
        /// </summary>
        public static readonly bool DefaultStartProject = true;
        /// <summary>
        /// The default UI culture.
        /// </summary>
        public static readonly string DefaultUICulture = "";
        /// <summary>
        /// The default security cache persistence period.
        /// </summary>
        public static readonly TimeSpan DefaultSecurityCachePersistencePeriod = TimeSpan.FromHours(8);
        /// <summary>
        /// The default value for whether the security cache is enabled by default.
        /// </summary>
        public static readonly bool DefaultEnableSecurityCache = true;
        /// <summary>
        /// The default managed thread pool maximum worker threads per processor for peak scheme.
        /// </summary>
        public static readonly int DefaultManagedThreadPoolMaxThreadsPerProcessor = 10;
        /// <summary>
        /// These bounds are enforced only by the SecurityCachePersistencePeriod setter. A value
        /// written directly into the file is returned by the getter without any check.
        /// </summary>
        private static readonly TimeSpan minSecurityCachePersistance = TimeSpan.FromHours(1);
        private static readonly TimeSpan maxSecurityCachePersistance = TimeSpan.FromDays(14);
        private const string sqlServerNameKeyName = "SQLServerName";
        private const string databaseNameKeyName = "DatabaseName";
        private const string databaseTimeoutKeyName = "DatabaseTimeout";
        private const string debugUpgradeKeyName = "DebugUpgrade";
        private const string heartbeatPeriodKeyName = "HeartbeatPeriod";
        private const string reconnectPeriodKeyName = "ReconnectPeriod";
        private const string dependentServiceKeyName = "DependentService";
        private const string dependentServiceTimeoutKeyName = "DependentServiceTimeout";
        /// <summary>
        /// A negative value marks the timeout as not yet read. The setter accepts only zero or
        /// more, so a value set through it never clashes with the marker.
        /// </summary>
        private TimeSpan cachedDatabaseTimeout = TimeSpan.FromSeconds(-1);
        private const string enableSeparateCodeAppDomainKeyName = "EnableSeparateCodeAppDomain";
        private const string loadProjectKeyName = "LoadProject";
        private const string startProjectKeyName = "StartProject";
        private const string uiCultureKeyName = "UICulture";
        private const string securityCachePersistencePeriodKeyName = "SecurityCachePersistencePeriod";
        private const string enableSecurityCacheKeyName = "EnableSecurityCache";
        private const string managedThreadPoolMaxThreadsPerProcessorKeyName = "ManagedThreadPoolMaxThreadsPerProcessor";
        private const string serviceConfigurationSourceKeyName = "ServiceConfigurationSource";
        private const string optimizationSchemeKeyName = "OptimizationScheme";
        private const string stateDatabaseServerNameKeyName = "StateDatabaseServerName";
        private const string stateDatabaseNameSuffixKeyName = "StateDatabaseNameSuffix";

        /// <summary>
        /// Initializes a new instance of the <see cref="AppSettingsSection"/> class.
        /// </summary>
        public AppSettingsSection(ApplicationConfig applicationConfig)
            : base(applicationConfig, "appSettings", "add", "key", "value")
        { }

        /// <summary>
        /// Gets or sets the optimization scheme.
        /// </summary>
        /// <value>The optimization scheme.</value>
        public OptimizationScheme OptimizationScheme
        {
            get
            {
                // Enum.Parse here is case-sensitive and throws ArgumentException for a name that
                // is not an OptimizationScheme member.
                return (OptimizationScheme)Enum.Parse(typeof(OptimizationScheme), GetValue(optimizationSchemeKeyName, DefaultOptimizationScheme));
            }
            set
            {
                SetValue(optimizationSchemeKeyName, value.ToString());
            }
        }


        /// <summary>
        /// Gets or sets the name of the Vellelia computer's SQL Server instance.
        /// </summary>
        /// <value>The name of the SQL Server instance.</value>
        public string SqlServerName
        {
            get
            {
                // The default already carries the instance name. getDatabaseServerName returns any
                // name containing a backslash unchanged, so the instance is not appended twice.
                string databaseServerName = GetValue(sqlServerNameKeyName, DefaultSqlServerName);
                return getDatabaseServerName(databaseServerName);
            }
            set
            {
                // Null is rejected but empty is accepted; an empty name makes the getter fall back
                // to the machine name.
                ArgumentCheck.IsNotNull(value, "value");

                SetValue(sqlServerNameKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the project to operate on.
        /// </summary>
        /// <value>The name of the project database.</value>
        public string DatabaseName
        {
            get
            {
                return GetValue(databaseNameKeyName, DefaultDatabaseName);
            }
            set
            {
                ArgumentCheck.IsNotNullOrEmpty(value, "value");

                SetValue(databaseNameKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the database timeout.
        /// </summary>
        /// <value>The database timeout.</value>
        public TimeSpan DatabaseTimeout
        {
            get
            {
                // Only the first read goes to the configuration. Later reads, and reads after the
                // setter, use the cached value, so changes made to the file by other code are not
                // seen by this instance.
                if (cachedDatabaseTimeout < TimeSpan.Zero)
                {
                    // If the stored value is negative, the cache stays below zero and the file is
                    // read again on every call.
                    cachedDatabaseTimeout = GetTimeSpanValue(databaseTimeoutKeyName, DefaultDatabaseTimeout);
                }
                return cachedDatabaseTimeout;
            }
            set
            {
                // Zero is allowed here, unlike the heartbeat, reconnect and dependency periods,
                // which must be greater than zero.
                ArgumentCheck.GreaterOrEqual(value, TimeSpan.Zero, "value");

                SetValue(databaseTimeoutKeyName, value);
                cachedDatabaseTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the Vellelia computer's SQL Server instance.
        /// </summary>
        /// <value>The name of the SQL Server instance used for the state database.</value>
        public string StateDatabaseServerName
        {
            get
            {
                // Falls back to SqlServerName, so the state database follows the project database
                // server unless it is set separately.
                string databaseServerName = GetValue(stateDatabaseServerNameKeyName, SqlServerName);
                return getDatabaseServerName(databaseServerName);
            }
            set
            {
                ArgumentCheck.IsNotNull(value, "value");

                SetValue(stateDatabaseServerNameKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the suffix added to the project database name for the name of the state database.
        /// </summary>
        /// <value>The state database name suffix.</value>
        public string StateDatabaseNameSuffix
        {
            get
            {
                return GetValue(stateDatabaseNameSuffixKeyName, DefaultStateDatabaseNameSuffix);
            }
            set
            {
                ArgumentCheck.IsNotNullOrEmpty(value, "value");

                SetValue(stateDatabaseNameSuffixKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets whether to debug the database upgrade process. 
        /// </summary>
        /// <value><c>true</c> if debug [database] upgrade; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// If true, will cause messages to be written when executing database
        /// upgrades. This will allow the new assemblies to be attached and baked
        /// during an upgrade.
        /// </remarks>
        public bool DebugUpgrade
        {
            get
            {
                return GetBooleanValue(debugUpgradeKeyName, DefaultDebugUpgrade);
            }
            set
            {
                SetValue(debugUpgradeKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the heartbeat period.
        /// </summary>
        /// <value>The heartbeat period.</value>
        public TimeSpan HeartbeatPeriod
        {
            get
            {
                return GetTimeSpanValue(heartbeatPeriodKeyName, DefaultHeartbeatPeriod);
            }
            set
            {
                ArgumentCheck.Greater(value, TimeSpan.Zero, "value");

                SetValue(heartbeatPeriodKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the reconnect period.
        /// </summary>
        /// <value>The reconnect period.</value>
        public TimeSpan ReconnectPeriod
        {
            get
            {
                return GetTimeSpanValue(reconnectPeriodKeyName, DefaultReconnectPeriod);
            }
            set
            {
                ArgumentCheck.Greater(value, TimeSpan.Zero, "value");

                SetValue(reconnectPeriodKeyName, value);
            }
        }

        /// <summary>
        /// When an instance name is registered, the argument is ignored and the service name is
        /// derived from the instance. The argument is returned only when no instance name is
        /// registered.
        /// </summary>
        private static string getDependentServiceName(string serviceName)
        {
            string instanceName = (string)RegistrySettings.GetVelleliaValue("InstanceName");

            if (!string.IsNullOrEmpty(instanceName))
            {
                return MSSqlHelper.InstanceNameToServiceName(instanceName);
            }

            return serviceName;
        }

        /// <summary>
        /// Gets or sets the name of the service that the web service depends on.
        /// </summary>
        /// <value>The name of the dependent service.</value>
        public string DependentService
        {
            get
            {
                // Because of that rule, the configured value takes effect only where no instance
                // name is registered.
                string serviceName = GetValue(dependentServiceKeyName, DefaultDependentService);

                return getDependentServiceName(serviceName);
            }
            set
            {
                ArgumentCheck.IsNotNull(value, "value");

                SetValue(dependentServiceKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the dependent service timeout.
        /// </summary>
        /// <value>The dependent service timeout.</value>
        public TimeSpan DependentServiceTimeout
        {
            get
            {
                return GetTimeSpanValue(dependentServiceTimeoutKeyName, DefaultDependentServiceTimeout);
            }
            set
            {
                ArgumentCheck.Greater(value, TimeSpan.Zero, "value");

                SetValue(dependentServiceTimeoutKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the service configuration source.
        /// </summary>
        /// <value>The service configuration source.</value>
        public string ServiceConfigurationSource
        {
            get
            {
                return GetValue(serviceConfigurationSourceKeyName, DefaultServiceConfigurationSource);
            }
            set
            {
                ArgumentCheck.IsNotNull(value, "value");

                SetValue(serviceConfigurationSourceKeyName, value);
            }
        }

        /// <summary>
        /// Resets the service configuration source to the default.
        /// </summary>
        public void ResetServiceConfigurationSource()
        {
            // Writes the default value explicitly rather than removing the key.
            SetValue(serviceConfigurationSourceKeyName, DefaultServiceConfigurationSource);
        }

        /// <summary>
        /// Gets or sets whether generated assemblies are to be created in a separate application domain.
        /// </summary>
        /// <value><c>true</c> if separate application domain is enabled for project code; otherwise, <c>false</c>.</value>
        public bool EnableSeparateCodeAppDomain
        {
            get
            {
                return GetBooleanValue(enableSeparateCodeAppDomainKeyName, DefaultEnableSeparateCodeAppDomain);
            }
            set
            {
                SetValue(enableSeparateCodeAppDomainKeyName, value);
            }
        }
        /// <summary>
        /// Gets or sets whether a project is automatically loaded when a service starts.
        /// </summary>
        /// <value><c>true</c> if a project should be automatically loaded; otherwise, <c>false</c>.</value>
        public bool LoadProject
        {
            get
            {
                return GetBooleanValue(loadProjectKeyName, DefaultLoadProject);
            }
            set
            {
                SetValue(loadProjectKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets whether a project is automatically started using the same state as when the service was last stopped - otherwise the project is left in the stopped state.
        /// </summary>
        /// <value><c>true</c> if a project should be started; otherwise, <c>false</c>.</value>
        public bool StartProject
        {
            get
            {
                return GetBooleanValue(startProjectKeyName, DefaultStartProject);
            }
            set
            {
                SetValue(startProjectKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the security cache persistence period.
        /// </summary>
        /// <value>The security cache persistence period.</value>
        public TimeSpan SecurityCachePersistencePeriod
        {
            get
            {
                return GetTimeSpanValue(securityCachePersistencePeriodKeyName, DefaultSecurityCachePersistencePeriod);
            }
            set
            {
                // The allowed range is 1 hour to 14 days inclusive; the 8-hour default lies inside
                // it.
                ArgumentCheck.GreaterOrEqual(value, minSecurityCachePersistance, "value");
                ArgumentCheck.LessOrEqual(value, maxSecurityCachePersistance, "value");

                SetValue(securityCachePersistencePeriodKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets whether the security cache is enabled.
        /// </summary>
        /// <value><c>true</c> if security cache is enabled; otherwise, <c>false</c>.</value>
        public bool EnableSecurityCache
        {
            get
            {
                return GetBooleanValue(enableSecurityCacheKeyName, DefaultEnableSecurityCache);
            }
            set
            {
                SetValue(enableSecurityCacheKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the managed thread pool maximum threads per processor.
        /// </summary>
        /// <value>The managed thread pool maximum threads per processor.</value>
        public int ManagedThreadPoolMaxThreadsPerProcessor
        {
            get
            {
                return GetInt32Value(managedThreadPoolMaxThreadsPerProcessorKeyName, DefaultManagedThreadPoolMaxThreadsPerProcessor);
            }
            set
            {
                // No range check is made, so zero or negative values are stored as given.
                SetValue(managedThreadPoolMaxThreadsPerProcessorKeyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the UI culture.
        /// </summary>
        /// <value>The UI culture.</value>
        public string UICulture
        {
            get
            {
                return GetValue(uiCultureKeyName, DefaultUICulture);
            }
            set
            {
                // The empty string is the default, and the culture name is not checked here.
                SetValue(uiCultureKeyName, value);
            }
        }

        /// <summary>
        /// Null or empty becomes the machine name. A name with a backslash after its first
        /// character already names an instance and is returned unchanged; a backslash at position 0
        /// does not count. Otherwise the registered instance name is appended, for example "SRV"
        /// with instance "OPS" gives "SRV\OPS".
        /// </summary>
        private static string getDatabaseServerName(string serverName)
        {
            if (String.IsNullOrEmpty(serverName))
            {
                serverName = Environment.MachineName;
            }
            else if (serverName.IndexOf("\\") > 0)
            {
                return serverName;
            }

            // The registry is read on every call, including every read of SqlServerName and
            // StateDatabaseServerName.
            string instanceName = (string)RegistrySettings.GetVelleliaValue("InstanceName");

            if (!String.IsNullOrEmpty(instanceName))
            {
                return serverName + "\\" + instanceName;
            }

            return serverName;
        }
    }
}
