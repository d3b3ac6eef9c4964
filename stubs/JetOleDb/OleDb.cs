// Stand-in for the classes of System.Data.OleDb that the Migration tool (part 001) calls, with the Jet OLE DB
// provider for dBASE III behind them (Mono implements no OleDb). Compiled into the 001 assembly, where these
// types win over the framework's (warning CS0436). The connection's Data Source is a folder; each .DBF file in
// it is one table, read and written through the dBASE stand-in in JetDbf.cs.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;

namespace System.Data.OleDb
{
    public sealed class OleDbConnection : IDisposable
    {
        public OleDbConnection(string connectionString)
        {
            ConnectionString = connectionString;
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            DataSource = builder.ContainsKey("Data Source") ? (string)builder["Data Source"] : "";
        }

        public string ConnectionString { get; private set; }

        /// <summary>The folder that holds the tables.</summary>
        public string DataSource { get; private set; }

        public ConnectionState State { get; private set; }

        public void Open()
        {
            if (!Directory.Exists(JetDbf.Folder(DataSource)))
            {
                throw new InvalidOperationException("'" + DataSource + "' is not a valid path of a dBASE folder.");
            }
            State = ConnectionState.Open;
        }

        public void Close()
        {
            State = ConnectionState.Closed;
        }

        public void Dispose()
        {
            Close();
        }
    }

    public sealed class OleDbParameter
    {
        public string ParameterName { get; set; }
        public object Value { get; set; }
    }

    /// <summary>Parameters bind to the '?' markers of the command text in the order they were added.</summary>
    public sealed class OleDbParameterCollection
    {
        private readonly List<OleDbParameter> _parameters = new List<OleDbParameter>();

        public int Count { get { return _parameters.Count; } }

        public OleDbParameter AddWithValue(string parameterName, object value)
        {
            OleDbParameter parameter = new OleDbParameter { ParameterName = parameterName, Value = value };
            _parameters.Add(parameter);
            return parameter;
        }

        internal List<object> Values()
        {
            return _parameters.ConvertAll(p => p.Value);
        }
    }

    public sealed class OleDbCommand : IDisposable
    {
        private readonly OleDbParameterCollection _parameters = new OleDbParameterCollection();

        public OleDbCommand(string cmdText, OleDbConnection connection)
        {
            CommandText = cmdText;
            Connection = connection;
        }

        public string CommandText { get; set; }
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get { return _parameters; } }

        /// <summary>Runs an insert, update or delete statement; returns the number of records it touched.</summary>
        public int ExecuteNonQuery()
        {
            return JetDbf.Execute(OpenFolder(), CommandText, _parameters.Values());
        }

        internal DataTable ExecuteTable()
        {
            return JetDbf.Select(OpenFolder(), CommandText);
        }

        private string OpenFolder()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
            {
                throw new InvalidOperationException("The command needs an open connection.");
            }
            return JetDbf.Folder(Connection.DataSource);
        }

        public void Dispose()
        {
        }
    }

    public sealed class OleDbDataAdapter : IDisposable
    {
        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            SelectCommand = new OleDbCommand(selectCommandText, selectConnection);
        }

        public OleDbCommand SelectCommand { get; set; }

        internal OleDbCommandBuilder Builder { get; set; }

        /// <summary>Adds the records that the select command returns to dataSet as the table "Table".</summary>
        public int Fill(DataSet dataSet)
        {
            DataTable table = SelectCommand.ExecuteTable();
            table.TableName = "Table";
            dataSet.Tables.Add(table);
            return table.Rows.Count;
        }

        /// <summary>
        /// Writes the changed rows of the table "Table" through the commands of the command builder. A dBASE
        /// table has no key column, so only added rows can be written.
        /// </summary>
        public int Update(DataSet dataSet)
        {
            int count = 0;
            DataTable table = dataSet.Tables["Table"];
            foreach (DataRow row in table.Select(null, null, DataViewRowState.Added | DataViewRowState.ModifiedCurrent | DataViewRowState.Deleted))
            {
                if (Builder == null || row.RowState != DataRowState.Added)
                {
                    throw new InvalidOperationException("No command can be made to write a " + row.RowState.ToString().ToLowerInvariant()
                        + " row: the select command returns no key column.");
                }
                count += Builder.GetInsertCommand(row).ExecuteNonQuery();
                row.AcceptChanges();
            }
            return count;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Makes the insert commands of its data adapter from the adapter's select command.</summary>
    public sealed class OleDbCommandBuilder
    {
        private readonly OleDbDataAdapter _adapter;

        public OleDbCommandBuilder(OleDbDataAdapter adapter)
        {
            _adapter = adapter;
            adapter.Builder = this;
            QuotePrefix = "";
            QuoteSuffix = "";
        }

        public string QuotePrefix { get; set; }
        public string QuoteSuffix { get; set; }

        internal OleDbCommand GetInsertCommand(DataRow row)
        {
            List<string> names = new List<string>();
            List<string> markers = new List<string>();
            OleDbCommand command = new OleDbCommand("", _adapter.SelectCommand.Connection);
            foreach (DataColumn column in row.Table.Columns)
            {
                names.Add(QuotePrefix + column.ColumnName + QuoteSuffix);
                markers.Add("?");
                command.Parameters.AddWithValue("?", row[column]);
            }
            command.CommandText = "insert into " + JetDbf.TableOf(_adapter.SelectCommand.CommandText)
                + " (" + string.Join(", ", names) + ") values (" + string.Join(", ", markers) + ")";
            return command;
        }
    }
}
