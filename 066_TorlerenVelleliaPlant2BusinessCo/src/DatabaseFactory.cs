using System;
using System.Configuration;
using System.Data.Common;

namespace Torleren.Vellelia.Plant2Business.Common
{
    /// <summary>The database servers that the database activities talk to.</summary>
    public enum DatabaseType
    {
        MsSql,
        Oracle
    }

    /// <summary>
    /// Creates connections, commands, adapters and parameters for a database type, through the ADO.NET
    /// provider of that type: System.Data.SqlClient, System.Data.OracleClient, or the provider that the
    /// appSettings value "Torleren.Vellelia.Plant2Business.DatabaseProvider.&lt;type&gt;" names.
    /// </summary>
    public class DatabaseFactory
    {
        private readonly DbProviderFactory factory;

        public DatabaseFactory(DatabaseType databaseType)
        {
            DatabaseType = databaseType;
            factory = DbProviderFactories.GetFactory(GetProviderName(databaseType));
        }

        public DatabaseType DatabaseType { get; private set; }

        public static string GetProviderName(DatabaseType databaseType)
        {
            string configured = ConfigurationManager.AppSettings["Torleren.Vellelia.Plant2Business.DatabaseProvider." + databaseType];
            if (!string.IsNullOrEmpty(configured)) return configured;
            switch (databaseType)
            {
                case DatabaseType.MsSql:
                    return "System.Data.SqlClient";
                case DatabaseType.Oracle:
                    return "System.Data.OracleClient";
                default:
                    throw new ArgumentOutOfRangeException("databaseType", databaseType, "Unknown database type.");
            }
        }

        public DbConnection CreateConnection()
        {
            return factory.CreateConnection();
        }

        public DbCommand CreateCommand()
        {
            return factory.CreateCommand();
        }

        public DbDataAdapter CreateDataAdapter()
        {
            return factory.CreateDataAdapter();
        }

        public DbParameter CreateParameter(string name, object value)
        {
            DbParameter parameter = factory.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            return parameter;
        }

        /// <summary>A parameter with the value that the command holds for it.</summary>
        public DbParameter CreateParameter(DatabaseParameter parameter)
        {
            return CreateParameter(parameter.Name, parameter.Value);
        }
    }
}
