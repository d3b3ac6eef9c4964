/*
 * Builds integrated-security SQL Server connection strings and converts between server names
 * (machine\instance), instance names and service names, with MSSQLSERVER as the default instance.
 * Local instances are found through WMI: a child namespace is chosen under
 * root\Microsoft\sqlserver, the SqlServiceAdvancedProperty class is checked for, and each matching
 * row's service name is mapped to an instance name. Discovery failures are traced and return an
 * empty or partly filled collection instead of throwing.
 */
using System;
using System.Collections.Specialized;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Management;
using System.Collections.Generic;

namespace Torleren.Common
{
    public static class MSSqlHelper
    {
        /// <summary>
        /// Read once when the type is initialized, so it holds the machine name as it was at that
        /// time.
        /// </summary>
        public static readonly string DefaultSqlServerName = Environment.MachineName;
        public static readonly string DefaultInstanceName = "MSSQLSERVER";

        public static readonly string MasterDatabaseName = "master";

        public static string CreateConnectionString(string server, string database)
        {
            return CreateConnectionString(server, database, true);
        }

        public static string CreateConnectionString(string server, string database, bool pooling)
        {
            // A fresh builder supplies the library's default connect timeout, so this overload
            // keeps that default without a literal value.
            return CreateConnectionString(server, database, pooling, new SqlConnectionStringBuilder().ConnectTimeout);
        }

        public static string CreateConnectionString(string server, string database, bool pooling, Int32 connectionTimeout)
        {
            // Only the database is required; a null or empty server falls back to the local
            // machine name.
            ArgumentCheck.IsNotNullOrEmpty(database, "database");

            if (string.IsNullOrEmpty(server))
            {
                server = DefaultSqlServerName;
            }

            // No user name or password is set: integrated security is used and PersistSecurityInfo
            // is off.
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder
                {
                    DataSource = server,
                    InitialCatalog = database,
                    IntegratedSecurity = true,
                    PersistSecurityInfo = false,
                    Pooling = pooling,
                    ApplicationName = "Vellelia",
                    ConnectTimeout = connectionTimeout
                };
            return sb.ToString();
        }

        public static SqlConnection CreateConnection(string server, string database)
        {
            string cs = CreateConnectionString(server, database);
            return new SqlConnection(cs);
        }

        public static StringCollection GetLocalServers()
        {
            StringCollection servers = new StringCollection();
            foreach (string instance in GetLocalInstances())
            {
                // Each instance becomes a server name on this machine: MSSQLSERVER gives the bare
                // machine name and INST1 gives MACHINE\INST1.
                servers.Add(InstanceNameToServerName(instance));
            }
            return servers;
        }

        public static StringCollection GetLocalInstances()
        {
            StringCollection instances = new StringCollection();

            try
            {
                // An empty result means neither ComputerManagement namespace was found under the
                // SQL Server WMI root.
                string sqlWmiNamespace = getWmiNamespaceForSqlServer();

                //Check we have successfully determined the WMI namepace 
                if (string.IsNullOrEmpty(sqlWmiNamespace))
                {
                    Trace.WriteLine(
                        "Unable to determine the WMI namespace for SQL Server information.");
                    return instances;
                }

                //Check that the WMI class exists under the newly determined namespace
                if (new ManagementObjectSearcher(
                        sqlWmiNamespace, "select * from meta_class where __CLASS = 'SqlServiceAdvancedProperty'")
                        .Get().Count == 0)
                {
                    Trace.WriteLine(
                        $"The WMI class 'SqlServiceAdvancedProperty' could not be found in namespace '{sqlWmiNamespace}'.");
                    return instances;
                }

                string query = $"select * from SqlServiceAdvancedProperty where SQLServiceType = 1 and PropertyName = 'instanceID'";
                ManagementObjectSearcher wmi = new ManagementObjectSearcher(sqlWmiNamespace, query);
                // Each row's ServiceName is converted to an instance name, so a service named
                // MSSQL$INST1 adds INST1.
                foreach (ManagementObject obj in wmi.Get())
                {
                    string serviceName = obj["ServiceName"].ToString();
                    instances.Add(ServiceNameToInstanceName(serviceName));
                }

                return instances;
            }
            catch (Exception ex)
            {
                // Any failure here, including a missing ServiceName property, ends discovery and
                // returns the instances gathered before it.
                Trace.WriteLine(ex);
                return instances;
            }
        }

        public static bool IsDefaultInstance(string instance)
        {
            ArgumentCheck.IsNotNullOrEmpty(instance, "instance");
            // The comparison ignores case, so mssqlserver also counts as the default instance.
            return string.Compare(instance, DefaultInstanceName, true) == 0;
        }

        public static string InstanceNameToServerName(string instance)
        {
            ArgumentCheck.IsNotNullOrEmpty(instance, "instance");
            string server = Environment.MachineName;
            // Upper-casing means a named instance comes back upper-cased, so inst1 gives
            // MACHINE\INST1.
            instance = instance.ToUpper();
            if (IsDefaultInstance(instance))
            {
                return server;
            }
            return string.Format("{0}\\{1}", server, instance);
        }

        public static string InstanceNameToServiceName(string instance)
        {
            ArgumentCheck.IsNotNullOrEmpty(instance, "instance");
            instance = instance.ToUpper();
            if (IsDefaultInstance(instance))
            {
                return instance;
            }
            // Named instances map to MSSQL$ plus the upper-cased name, so inst1 gives MSSQL$INST1;
            // the default instance keeps its own name as the service name.
            return string.Format("MSSQL${0}", instance);
        }

        public static string ServerNameToInstanceName(string server)
        {
            ArgumentCheck.IsNotNullOrEmpty(server, "server");
            // At most one backslash is allowed: "host" gives MSSQLSERVER, "host\inst1" gives
            // INST1, and "a\b\c" is rejected.
            string[] parts = server.Split('\\');
            if (parts.Length > 2)
            {
                throw new ArgumentException(string.Format("The SQL Server name '{0}' is invalid.", server), "server");
            }
            if (parts.Length != 2)
            {
                return DefaultInstanceName;
            }
            return parts[1].ToUpper();
        }

        public static string ServerNameToServiceName(string server)
        {
            ArgumentCheck.IsNotNullOrEmpty(server, "server");
            string instance = ServerNameToInstanceName(server);
            // Combines the two mappings, so "host\inst1" gives MSSQL$INST1 and "host" gives
            // MSSQLSERVER.
            return InstanceNameToServiceName(instance);
        }

        public static string ServiceNameToInstanceName(string serviceName)
        {
            if (!String.IsNullOrEmpty(serviceName))
            {
                if (!String.Equals(serviceName, "MSSQLSERVER", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Everything after the first $ is kept. When there is no $, IndexOf returns -1
                    // and the whole name is returned, so MSSQL$INST1 gives INST1 and ABC gives
                    // ABC.
                    return serviceName.Substring(serviceName.IndexOf('$') + 1,
                        serviceName.Length - serviceName.IndexOf('$') - 1);
                }
                return serviceName;
            }
            // Null or empty input gives an empty string rather than throwing.
            return string.Empty;
        }

        public static string BuildServerName(string server, string instance)
        {
            if (string.IsNullOrEmpty(server))
            {
                server = DefaultSqlServerName;
            }
            // Unlike InstanceNameToServerName, the instance keeps its given case here, and an
            // empty instance is treated as the default.
            if (string.IsNullOrEmpty(instance) || IsDefaultInstance(instance))
            {
                return server;
            }
            return string.Format("{0}\\{1}", server, instance);
        }

        private static string getWmiNamespaceForSqlServer()
        {
            // Base namespace; the name of a suitable child namespace is appended to it below.
            string _sqlWmiNamespace = @"root\Microsoft\sqlserver";
            List<string> availableNameSpaces = new List<string>();

            try
            {
                ManagementScope ms = new ManagementScope(_sqlWmiNamespace);
                ManagementPath mp = new ManagementPath("__namespace");
                ManagementClass mc = new ManagementClass(ms, mp, null);
                // Enumerating __namespace instances in this scope lists its child namespaces,
                // which are collected by Name.
                foreach (ManagementObject obj in mc.GetInstances())
                {
                    availableNameSpaces.Add(obj["Name"].ToString());
                }
            }
            catch (ManagementException ex)
            {
                // Only ManagementException is caught here; any other exception reaches
                // GetLocalInstances, which traces it.
                Trace.WriteLine(ex);
            }

            if (availableNameSpaces.Count > 0)
            {
                // ComputerManagement10 is chosen when both children exist; if neither exists the
                // result is empty, which the caller treats as a failed discovery.
                if (availableNameSpaces.Contains("ComputerManagement10"))
                {
                    _sqlWmiNamespace += @"\ComputerManagement10";
                }
                else if (availableNameSpaces.Contains("ComputerManagement"))
                {
                    _sqlWmiNamespace += @"\ComputerManagement";
                }
                else
                {
                    _sqlWmiNamespace = string.Empty;
                }
            }
            else
            {
                _sqlWmiNamespace = string.Empty;
            }

            return _sqlWmiNamespace;
        }
    }
}
