using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

using Torleren.Common.Globalization;

namespace Torleren.Common.DatabaseManagement
{
    /// <summary>
    /// Helper for SQL Server databases; implements a wrapper for database operations.
    /// </summary>
    public static class SqlDatabaseHelper
    {
        /// <summary>
        /// Reads the extended database property.
        /// </summary>
        /// <returns>The property value or null.</returns>
        public static object ReadExtendedDatabaseProperty(SqlConnection connection, string propertyName)
        {
            ArgumentCheck.IsNotNull(connection, "connection");
            ArgumentCheck.IsNotNullOrEmpty(propertyName, "propertyName");

            // A command that lists the database extended properties
            string commandText = "SELECT [value] FROM ::fn_listextendedproperty(default, default, default, default, default, default, default) WHERE [name] = @propertyName";

            // With every argument left at default, fn_listextendedproperty lists the
            // database-level properties. ExecuteScalar returns null when no name matches;
            // otherwise it returns the first row's value.
            using(SqlCommand command = new SqlCommand(commandText, connection))
            {
                command.Parameters.AddWithValue("@propertyName", propertyName);
                return command.ExecuteScalar();
            }
        }

        /// <summary>
        /// Creates or update the database extended property.
        /// </summary>
        public static void CreateOrUpdateExtendedDatabaseProperty(SqlConnection connection, string propertyName, string propertyValue)
        {
            ArgumentCheck.IsNotNull(connection, "connection");
            ArgumentCheck.IsNotNullOrEmpty(propertyName, "propertyName");
            // Empty values are rejected, so a property cannot be set to an empty string through
            // this method.
            ArgumentCheck.IsNotNullOrEmpty(propertyValue, "propertyValue");

            // A command that creates or updates a database extended property 
            string commandText =
				@"IF EXISTS (SELECT [value] FROM ::fn_listextendedproperty(default, default, default, default, default, default, default) WHERE [name] = @propertyName)  
							      EXEC sp_updateextendedproperty @name = @propertyName, @value = @propertyValue
								ELSE
								  EXEC sp_addextendedproperty @name = @propertyName, @value = @propertyValue
								";

            // The existence check and the update or add run as one batch with the same parameters,
            // so a single round trip covers both cases.
            using(SqlCommand command = new SqlCommand(commandText, connection))
            {
                command.Parameters.AddWithValue("@propertyName", propertyName);
                command.Parameters.AddWithValue("@propertyValue", propertyValue);
                command.ExecuteNonQuery();
            }
        }

        public static void ExecuteScript(string commandText, SqlConnection connection)
        {
            ArgumentCheck.IsNotNullOrEmpty(commandText, "commandText");
            ArgumentCheck.IsNotNull(connection, "connection");

            /* Note:
             * 1. Only sections that are delimited by 'GO' on a new line will be executed. 
             *    i.e. "SELECT 'GOOGLE'" and lines starting with other words beginning with GO will work.
             */

            // Split against lines that hold only 'GO', perhaps followed by a comment
            Regex goRegEx = new Regex(@"^[ \t]*GO(?=[ \t]*(?:--|\r?$))", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            // When the text holds no GO line, Split yields a single element and the whole script
            // runs as one batch.
            string[] statements = goRegEx.Split(commandText);

            if (statements.Length > 0)
            {
                // Create a command on the connection
                using(SqlCommand command = connection.CreateCommand())
                {
                    // Run through all the statements
                    foreach (string chunk in statements)
                    {
                        // Empty chunks arise when the script starts with GO or has consecutive GO
                        // lines. Whitespace-only chunks are not skipped and are still sent.
                        if (chunk.Length > 0)
                        {
                            // Set the command text to the matched value
                            command.CommandText = chunk;
                            command.CommandType = CommandType.Text;

                            // Execute the command
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Logs the command at the requested <see cref="System.Diagnostics.TraceLevel"/>.
        /// </summary>
        /// <param name="command">The <see cref="IDbCommand"/> to log.</param>
        /// <param name="traceLevel">A <see cref="System.Diagnostics.TraceLevel"/> value.</param>
        public static void LogCommand(IDbCommand command, System.Diagnostics.TraceLevel traceLevel)
        {
            ArgumentCheck.IsNotNull(command, "command");

            Diagnostics.Write(traceLevel, FormatCommandMessage(command));
        }

        /// <summary>
        /// Formats the a command message for logging
        /// </summary>
        /// <param name="command">The <see cref="IDbCommand"/> to log.</param>
        /// <returns>A <see cref="string"/> containing the formatted command.</returns>
        public static string FormatCommandMessage(IDbCommand command)
        {
            ArgumentCheck.IsNotNull(command, "command");

            StringBuilder message = new StringBuilder();
            // Invariant formatting keeps logged numbers and dates the same whatever the server
            // culture.
            message.AppendFormat(DisplayFormatInfo.InvariantDisplayFormat, "Executing {0} Command{1}", command.GetType().Name, Environment.NewLine);
            message.AppendFormat(DisplayFormatInfo.InvariantDisplayFormat, "Command Type: {0}{1}", command.CommandType, Environment.NewLine);
            foreach (IDbDataParameter p in command.Parameters)
            {
                // Output and return-value parameters hold no meaningful value before execution, so
                // they are left out.
                if (p.Direction == ParameterDirection.Input || p.Direction == ParameterDirection.InputOutput)
                {
                    // Parameter values are written as given, so everything passed to the command
                    // appears in the log.
                    message.AppendFormat(DisplayFormatInfo.InvariantDisplayFormat, "Parameter [{0}]: {1}{2}", p.ParameterName, p.Value, Environment.NewLine);
                }
            }
            message.AppendFormat(DisplayFormatInfo.InvariantDisplayFormat, "Command Text: {0}{1}", command.CommandText, Environment.NewLine);
            return Convert.ToString(message, DisplayFormatInfo.InvariantDisplayFormat);
        }
    }
}
