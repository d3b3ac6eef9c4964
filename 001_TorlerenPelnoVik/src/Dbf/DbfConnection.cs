/*
 * Reads and writes dBASE III tables kept as files in one directory, through a single
 * OleDbConnection on the Jet OLE DB provider. Every method opens the connection, runs one adapter
 * or command, and closes it in a finally block, so the connection never stays open between calls,
 * even when a call fails. GetTable and UpdateTable build "select * from name" for GetQuery and
 * UpdateQuery. The Execute overloads run non-query SQL and return the count of affected rows,
 * which DbfTable checks against one.
 */
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;

namespace Torleren.PelnoVik.Dbf
{
    /// <summary>
    /// Encapsulates the Jet Provider level connection to the directory that stores
    /// the Dbf database files.
    /// 
    /// Since .NET doesn't have a Jet Table API, this uses dynamic sql calls to read
    /// Dbf tables via ADO.NET.
    /// </summary>
    public class DbfConnection
    {
        OleDbConnection    oleDbConnection;

        private string _path;
        /// <summary>
        /// The connection string is built once in the constructor, so setting Path later changes
        /// only the path that callers such as DbfTable join with table names, not the directory the
        /// connection reads.
        /// </summary>
        public string Path { get { return _path; } set { _path = value; } }

        public DbfConnection(string path)
        {
            _path = path;

            oleDbConnection = new OleDbConnection(
                "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=\"" + _path +
                "\";Extended Properties=\"dBASE III\"");
        }

        public DataSet GetTable(string name)
        {
            return GetQuery("select * from " + name);
        }

        public DataSet GetQuery(string sql)
        {
            DataSet data = new DataSet();
            using (OleDbDataAdapter adapter = new OleDbDataAdapter(sql, oleDbConnection))
            {
                oleDbConnection.Open();
                try
                {
                    // Fill into an empty DataSet creates a single table at index 0, which
                    // DbfTable.Init reads as Tables[0].
                    adapter.Fill(data);
                }
                finally
                {
                    oleDbConnection.Close();
                }
            }
            return data;
        }

        public void UpdateTable(string name, DataSet dataset)
        {
            UpdateQuery("select * from " + name, dataset);
        }

        public void UpdateQuery(string sql, DataSet dataset)
        {
            OleDbDataAdapter adapter = new OleDbDataAdapter(sql, oleDbConnection);
            OleDbCommandBuilder builder = new OleDbCommandBuilder(adapter);
            // The brackets quote the column names in the commands the builder generates, so names
            // with spaces or reserved words still work.
            builder.QuotePrefix = "[";
            builder.QuoteSuffix = "]";
            oleDbConnection.Open();
            try
            {
                adapter.Update(dataset);
            }
            finally
            {
                oleDbConnection.Close();
            }
        }

        public int Execute(string sql)
        {
            OleDbCommand command = new OleDbCommand(sql, oleDbConnection);

            oleDbConnection.Open();
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                oleDbConnection.Close();
            }
        }

        public int Execute(string sql, params string[] values)
        {
            OleDbCommand command = new OleDbCommand(sql, oleDbConnection);
            foreach (string value in values)
            {
                // OLE DB binds parameters by position, so values must come in the order of the ?
                // markers; a null value is sent as an empty string.
                command.Parameters.AddWithValue("?", value ?? "");
            }

            oleDbConnection.Open();
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                oleDbConnection.Close();
            }
        }
    }
}
