using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;

namespace Torleren.Common.DatabaseManagement
{
    /// <summary>
    /// Summary description for SqlDatabaseManager.
    /// </summary>
    public class SqlDatabaseManager : IDisposable
    {
        #region private members

	    /// <summary>
	    /// Parameter cache to use within this application instance
	    /// </summary>
	    private static readonly ParameterCache parameterCache = new ParameterCache();

        /// <summary>
        /// Table name prefix when one is not supplied.
        /// </summary>
        private const string DefaultTableNamePrefix = "Table";

        /// <summary>
        /// Set by openConnection in every constructor and cleared by Dispose. Every command this
        /// class creates runs on this one connection, so calls made after Dispose have no
        /// connection to use.
        /// </summary>
        private readonly TraceLevel traceLevel;
        private readonly string connectionString;
        private SqlConnection connection;

        #endregion

        #region Constructors

	    /// <summary>
        /// Constructor - connects to sql server using the specified connection string
        /// </summary>
        /// <param name="connectionString"></param>
        public SqlDatabaseManager(string connectionString) : this(connectionString, TraceLevel.Error)
        { }

        /// <summary>
        /// Constructor - connects to sql server using the specified connection string
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="traceLevel"></param>
        public SqlDatabaseManager(string connectionString, TraceLevel traceLevel)
        {
            ArgumentCheck.IsNotNullOrEmpty(connectionString, "connectionString");
            this.connectionString = connectionString;
            this.traceLevel = traceLevel;
            // The connection is opened during construction, so an unreachable server makes the
            // constructor throw. The connection then stays open until Dispose.
            openConnection();
	    }

	    /// <summary>
	    /// Constructor - connects to sql server using windows authentication
	    /// </summary>
	    /// <param name="server"></param>
	    /// <param name="database"></param>
	    public SqlDatabaseManager(string server, string database) : this(server, database, TraceLevel.Error)
        {
        }

        /// <summary>
        /// Constructor - connects to sql server using windows authentication
        /// </summary>
        /// <param name="server"></param>
        /// <param name="database"></param>
        /// <param name="traceLevel"></param>
        public SqlDatabaseManager(string server, string database, TraceLevel traceLevel)
        {
            // Only null is rejected for server, while database must also be non-empty.
            ArgumentCheck.IsNotNull(server, "server");
            ArgumentCheck.IsNotNullOrEmpty(database, "database");

            connectionString = MSSqlHelper.CreateConnectionString(server, database);
            this.traceLevel = traceLevel;
            openConnection();
	    }

	    /// <summary>
	    /// This exposes the shared connection itself. Closing or disposing it through this property
	    /// affects every later call on this instance.
	    /// </summary>
	    public SqlConnection Connection
	    {
		    get { return connection; }
	    }

        /// <summary>
        /// Executes the specified command text.
        /// </summary>
        /// <param name="commandText">Command text.</param>
        public void ExecuteScript(string commandText)
        {
            ArgumentCheck.IsNotNullOrEmpty(commandText, "commandText");
            try
            {
                SqlDatabaseHelper.ExecuteScript(commandText, connection);
            }
            catch(Exception ex)
            {
                Diagnostics.Write(new ExceptionDiagnosticMessage(ex, "An exception was thrown whilst executing '{0}'", commandText));
                throw;
            }
	    }

        /// <summary>
        /// Create a command with the specified parameters
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="parameterValues"></param>
        /// <returns>Command with the specified parameters</returns>
        public DbCommand GetStoredProcedureCommand(string storedProcedureName, params object[] parameterValues)
        {
            ArgumentCheck.IsNotNullOrEmpty(storedProcedureName, "storedProcedureName");

            // For stored procedures the parameter list is filled in by the parameter cache, with
            // SqlCommandBuilder.DeriveParameters as the way to obtain it from the server.
            DbCommand command = createCommandByCommandType(CommandType.StoredProcedure, storedProcedureName);

		    // Only input parameters are counted against the values. Return value, output and
		    // input/output parameters are excluded. Example: @RETURN_VALUE, @a and @b OUTPUT give
		    // 3 parameters, of which 1 is counted, so exactly one value must be passed.
		    if (!validateCommandParametersAndValues(command, parameterValues))
		    {
                string msg = string.Format("The number of parameters on the command does not match the number of parameter values provided." + Environment.NewLine + " {0}", SqlDatabaseHelper.FormatCommandMessage(command));
                throw new InvalidOperationException(msg);
            }

            // Set the parameters values from the array.  Skip the first index as that is reserved for the return value, which
            // cannot be changed.
            assignParameterValues(command, parameterValues);

            return command;
	    }

	    /// <summary>
	    /// Close the connection
	    /// </summary>
	    public void Dispose()
	    {
            closeConnection();
	    }

        /// <summary>
        /// Execute a command
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="parameterValues">coordinated array of values</param> 
        public DataSet ExecuteDataSet(string storedProcedureName, params object[] parameterValues)
        {
            // The command is disposed once the DataSet has been filled. The DataSet holds its own
            // copy of the rows, so nothing depends on the command afterwards.
            using (DbCommand command = GetStoredProcedureCommand(storedProcedureName, parameterValues))
            {
                return ExecuteDataSet(command);
            }
        }

        /// <summary>
        /// Execute a command
        /// </summary>
        /// <param name="commandType">CommandType</param>
        /// <param name="commandText">command text</param>
        public DataSet ExecuteDataSet(CommandType commandType, string commandText)
        {
            ArgumentCheck.IsNotNullOrEmpty(commandText, "commandText");
            using (DbCommand command = createCommandByCommandType(commandType, commandText))
            {
                return ExecuteDataSet(command);
            }
        }

        /// <summary>
        /// Execute a command
        /// </summary>
        /// <param name="command"></param>
        public DataSet ExecuteDataSet(DbCommand command)
        {
            // Invariant locale keeps sorting, filtering and case rules in the DataSet independent
            // of the thread's culture.
            DataSet ds = new DataSet { Locale = CultureInfo.InvariantCulture };
			LoadDataSet(command, ds, DefaultTableNamePrefix);

            return ds;
        }

		/// <summary>
		/// Loads a DataSet from a command and table mappings
		/// </summary>
		/// <param name="commandType"></param>
		/// <param name="commandText"></param>
		/// <param name="dataSet"></param>
		/// <param name="tableNames">collection of table names</param>
		public void LoadDataSet(CommandType commandType, string commandText, DataSet dataSet, string[] tableNames)
        {
            ArgumentCheck.IsNotNullOrEmpty(commandText, "commandText");

            using (DbCommand command = createCommandByCommandType(commandType, commandText))
            {
				LoadDataSet(command, dataSet, tableNames);
			}
        }

		/// <summary>
		/// Loads a DataSet from a stored procedure and parameters
		/// </summary>
		/// <param name="storedProcedureName"></param> 
		/// <param name="dataSet"></param>
		/// <param name="tableNames">collection of table names</param>
		/// <param name="parameterValues">collection of parameterValues</param>
		public void LoadDataSet(string storedProcedureName, DataSet dataSet, string[] tableNames, params object[] parameterValues)
        {
            ArgumentCheck.IsNotNullOrEmpty(storedProcedureName, "storedProcedureName");

			using (DbCommand command = GetStoredProcedureCommand(storedProcedureName, parameterValues))
			{
				LoadDataSet(command, dataSet, tableNames);
			}
        }

		/// <summary>
		/// Loads a <see cref="DataSet"/> from a <see cref="DbCommand"/> and table mappings.
		/// </summary>
		/// <param name="command"></param>
		/// <param name="dataSet"></param>
		/// <param name="tableName">the name of a new DataTable</param>
		public void LoadDataSet(DbCommand command, DataSet dataSet, string tableName)
		{
			LoadDataSet(command, dataSet, new string[] { tableName });
		}

		/// <summary>
		/// Loads a DataSet from a command and table mappings
		/// </summary>
		/// <param name="command"></param>
		/// <param name="dataSet"></param>
		/// <param name="tableNames">collection of table names</param>
		public void LoadDataSet(DbCommand command, DataSet dataSet, string[] tableNames)
        {
            ArgumentCheck.IsNotNull(command, "command");
            ArgumentCheck.IsNotNullOrEmpty(tableNames, "tableNames");
            // At least one table name is required, and every entry must be non-empty. Any null or
            // empty entry rejects the whole call before anything is executed.
            for (int i = 0; i < tableNames.Length; i++)
            {
                ArgumentCheck.IsNotNullOrEmpty(tableNames[i], "tableNames");
            }

            // The command text is logged only at Verbose. Failures are logged at every trace level
            // through logComandError.
            if (traceLevel == TraceLevel.Verbose)
            {
                SqlDatabaseHelper.LogCommand(command, TraceLevel.Verbose);
            }

            using (SqlDataAdapter dataAdapter = new SqlDataAdapter())
            {
                // The adapter needs a SqlCommand, so a DbCommand from another provider fails here
                // with an InvalidCastException.
                dataAdapter.SelectCommand = (SqlCommand) command;
                try
                {
                    for (int i = 0; i < tableNames.Length; i++)
                    {
                        // The adapter names result sets "Table", "Table1", "Table2" and so on.
                        // Example: {"Orders", "Lines"} maps Table to Orders and Table1 to Lines.
                        // Result sets beyond the supplied names keep their default names.
                        string defaultTableName = (i == 0) ? (DefaultTableNamePrefix) : (DefaultTableNamePrefix + i);
                        dataAdapter.TableMappings.Add(defaultTableName, tableNames[i]);
                    }

                    // Rows are added to any existing table in dataSet that has the mapped name,
                    // rather than replacing it.
                    dataAdapter.Fill(dataSet);
                }
                catch (Exception ex)
                {
                    // The command text and parameters are logged before rethrowing, so callers
                    // still receive the original exception.
                    logComandError(command, ex);
                    throw;
                }

            }
        }

        /// <summary>
        /// Execute a command - return a single value
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="parameterValues">coordinated array of values</param>
        /// <returns></returns>
        public object ExecuteScalar(string storedProcedureName, params object[] parameterValues)
        {
            ArgumentCheck.IsNotNullOrEmpty(storedProcedureName, "storedProcedureName");
            using (DbCommand command = GetStoredProcedureCommand(storedProcedureName, parameterValues))
            {
                return ExecuteScalar(command);
            }
        }

        /// <summary>
        /// Execute a command - return a single value
        /// </summary>
        /// <param name="commandType">CommandType</param>
        /// <param name="commandText">command text</param>
        /// <returns></returns>
        public object ExecuteScalar(CommandType commandType, string commandText)
        {
            ArgumentCheck.IsNotNullOrEmpty(commandText, "commandText");
            using (DbCommand command = createCommandByCommandType(commandType, commandText))
            {
                return ExecuteScalar(command);
            }
        }

        /// <summary>
        /// Execute a command - return a single value
        /// </summary>
        /// <param name="command">command</param> 
        public object ExecuteScalar(DbCommand command)
        {
            ArgumentCheck.IsNotNull(command, "command");

            if (traceLevel == TraceLevel.Verbose)
            {
                SqlDatabaseHelper.LogCommand(command, TraceLevel.Verbose);
            }

            try
            {
                // Returns the first column of the first row. It is null when there are no rows and
                // DBNull when that column holds NULL.
                return command.ExecuteScalar();
            }
            catch (Exception ex)
            {
                logComandError(command, ex);
                throw;
            }
        }

        /// <summary>
        /// Execute a command that returns a reader
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="parameterValues">coordinated array of values</param>
        /// <returns></returns>
        public IDataReader ExecuteReader(string storedProcedureName, params object[] parameterValues)
        {
            ArgumentCheck.IsNotNullOrEmpty(storedProcedureName, "storedProcedureName");
            // The reader is returned after the command's using block ends, and it keeps the shared
            // connection busy until the caller closes it. Without MARS in the connection string,
            // other commands on this instance fail until then.
            using (DbCommand command = GetStoredProcedureCommand(storedProcedureName, parameterValues))
            {
                return ExecuteReader(command);
            }
        }

        /// <summary>
        /// Execute a command that returns a reader
        /// </summary>
        /// <param name="commandType">CommandType</param>
        /// <param name="commandText">command text</param>
        public IDataReader ExecuteReader(CommandType commandType, string commandText)
        {
            ArgumentCheck.IsNotNullOrEmpty(commandText, "commandText");
            using (DbCommand command = createCommandByCommandType(commandType, commandText))
            {
                return ExecuteReader(command);
            }
        }

        /// <summary>
        /// Execute a command that returns a reader
        /// </summary>
        /// <param name="command"></param>
        public IDataReader ExecuteReader(DbCommand command)
        {
            ArgumentCheck.IsNotNull(command, "command");

            if (traceLevel == TraceLevel.Verbose)
            {
                SqlDatabaseHelper.LogCommand(command, TraceLevel.Verbose);
            }

            try
            {
                // The returned reader belongs to the caller, who must close or dispose it.
                return command.ExecuteReader();
            }
            catch (Exception ex)
            {
                logComandError(command, ex);
                throw;
            }
        }

        /// <summary>
        /// Execute a command that doesn't return a result
        /// </summary>
        /// <param name="commandType">CommandType</param>
        /// <param name="commandText">command text</param>
        public int ExecuteNonQuery(CommandType commandType, string commandText)
        {
            ArgumentCheck.IsNotNullOrEmpty(commandText, "commandText");
            using (DbCommand command = createCommandByCommandType(commandType, commandText))
            {
                return ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Execute a command
        /// </summary>
        /// <param name="storedProcedureName"></param>
        /// <param name="parameterValues">coordinated array of values</param>
        /// <returns></returns>
        public int ExecuteNonQuery(string storedProcedureName, params object[] parameterValues)
        {
            ArgumentCheck.IsNotNullOrEmpty(storedProcedureName, "storedProcedureName");
            using (DbCommand command = GetStoredProcedureCommand(storedProcedureName, parameterValues))
            {
                return ExecuteNonQuery(command);
            }
        }

        /// <summary>
        /// Execute a command and return the number of rows affected
        /// </summary>
        /// <param name="command"></param>
        public int ExecuteNonQuery(DbCommand command)
        {
            ArgumentCheck.IsNotNull(command, "command");

            if (traceLevel == TraceLevel.Verbose)
            {
                SqlDatabaseHelper.LogCommand(command, TraceLevel.Verbose);
            }

            try
            {
                return command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                logComandError(command, ex);
                throw;
            }
        }

        /// <summary>
        /// Assigns the values to the provided DbCommand.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="values"></param>
        private static void assignParameterValues(DbCommand command, object[] values)
        {
            // Values are positional. values[i] goes to Parameters[i + 1], because index 0 holds
            // the return value. A null value is sent as DBNull.
            for (int i = 0; i < values.Length; i++)
            {
                IDataParameter parameter = command.Parameters[i + SqlUserParametersStartOffset];
                command.Parameters[parameter.ParameterName].Value = values[i] ?? DBNull.Value;
            }

            // Initialise output parameters to DBNull
            foreach (DbParameter p in command.Parameters)
            {
                if (p.Value == null)
                {
                    if (p.Direction == ParameterDirection.InputOutput ||
                        p.Direction == ParameterDirection.Output)
                    {
                        p.Value = DBNull.Value;
                    }
                }
            }

        }

	    /// <summary>
	    /// Index 0 of a derived parameter list is the return value, so user values start at index
	    /// 1.
	    /// </summary>
	    private const int SqlUserParametersStartOffset = 1;

	    /// <summary>
        /// Validates the count of parameters with the supplied values
        /// </summary>
        /// <param name="command">the command for which to validate the parameter values</param>
        /// <param name="values">the parameter values to validate</param>
        private static bool validateCommandParametersAndValues(DbCommand command, ICollection<object> values)
        {
            int commandParameterCount = command.Parameters.Count;
            // A null values array counts as zero, so a procedure with no input parameters accepts
            // either null or an empty array.
            int valuesCount = (values == null ? 0 : values.Count);

            if (commandParameterCount > 0)
            {
                foreach (DbParameter p in command.Parameters)
                {
                    if (p.Direction == ParameterDirection.ReturnValue ||
                        p.Direction == ParameterDirection.InputOutput ||
                        p.Direction == ParameterDirection.Output)
                    {
                        commandParameterCount--;
                    }
                }
            }

            return commandParameterCount == valuesCount;
        }
        
        /// <summary>
        /// Logs an error when executing a SQL command.
        /// </summary>
        /// <param name="command">The command which was executed.</param>
        /// <param name="ex">The exception which occurred.</param>
        private static void logComandError(IDbCommand command, Exception ex)
        {
            Diagnostics.Write(ex, SqlDatabaseHelper.FormatCommandMessage(command));
        }

	    #endregion

        #region private utility methods & constructors

        private DbCommand createCommandByCommandType(CommandType commandType, string commandText)
        {
            // Commands are bound to the shared connection and are given no transaction.
            SqlCommand cmd = Connection.CreateCommand();
            cmd.CommandType = commandType;
            cmd.CommandText = commandText;

            if (commandType == CommandType.StoredProcedure)
            {
				// don't set the transaction
				parameterCache.SetParameters(connectionString, cmd, dbCommand => SqlCommandBuilder.DeriveParameters((SqlCommand)dbCommand));
			}

            return cmd;
        }

        private void openConnection()
        {
            connection = new SqlConnection(connectionString);
            connection.Open();
        }

        private void closeConnection()
        {
            // Dispose can be called more than once. After the first call, connection is null and
            // later calls do nothing.
            if (connection != null)
            {
                connection.Dispose();
                connection = null;
            }
        }
		#endregion
	}
}
