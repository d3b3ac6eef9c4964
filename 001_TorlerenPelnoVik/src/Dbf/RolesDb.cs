using System;
using System.Data;
using System.Data.OleDb;
using Torleren.PelnoVik.Migration.Properties;
using Logger = Torleren.PelnoVik.Migration.Logger;

namespace Torleren.PelnoVik.Dbf
{
    /// <summary>
    /// This class encapsulates one row of a ROLES dBaseIV table.
    /// </summary>
    public class RolesRow : DbfRow
    {
        /// <summary>
        /// The typed parent table is held here so the properties can reach its cached column
        /// objects.
        /// </summary>
        private RolesTable table;  // associated parent table

        /// <summary>
        /// Simple constructor. Maintains a reference to the associated table.
        /// </summary>
        /// <param name="_table">Parent Table.</param>
        /// <param name="_row">DataRow object</param>
        public RolesRow(RolesTable _table,
                             DataRow _row)
            : base(_row, _table)
        {
            // Set before any property use, because every accessor reads its column through this
            // table.
            table = _table;
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Name
        {
            // Name is the primary key column of ROLES, so changing it changes the row's key.
            get { return StringValue(_row[table.NameColumn]); }
            set { _row[table.NameColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Group_Name
        {
            get { return StringValue(_row[table.Group_NameColumn]); }
            set { _row[table.Group_NameColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Access
        {
            get { return StringValue(_row[table.AccessColumn]); }
            set { _row[table.AccessColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Priv_g
        {
            // PRIV_G and PRIV_1 to PRIV_8 are separate columns, each with its own accessor; there
            // is no indexed access to them.
            get { return StringValue(_row[table.Priv_gColumn]); }
            set { _row[table.Priv_gColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Priv_1
        {
            get { return StringValue(_row[table.Priv_1Column]); }
            set { _row[table.Priv_1Column] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Priv_2
        {
            get { return StringValue(_row[table.Priv_2Column]); }
            set { _row[table.Priv_2Column] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Priv_3
        {
            get { return StringValue(_row[table.Priv_3Column]); }
            set { _row[table.Priv_3Column] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Priv_4
        {
            get { return StringValue(_row[table.Priv_4Column]); }
            set { _row[table.Priv_4Column] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Priv_5
        {
            get { return StringValue(_row[table.Priv_5Column]); }
            set { _row[table.Priv_5Column] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Priv_6
        {
            get { return StringValue(_row[table.Priv_6Column]); }
            set { _row[table.Priv_6Column] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Priv_7
        {
            get { return StringValue(_row[table.Priv_7Column]); }
            set { _row[table.Priv_7Column] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Priv_8
        {
            get { return StringValue(_row[table.Priv_8Column]); }
            set { _row[table.Priv_8Column] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Entry_Func
        {
            get { return StringValue(_row[table.Entry_FuncColumn]); }
            set { _row[table.Entry_FuncColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Exit_Func
        {
            get { return StringValue(_row[table.Exit_FuncColumn]); }
            set { _row[table.Exit_FuncColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Comment
        {
            get { return StringValue(_row[table.CommentColumn]); }
            set { _row[table.CommentColumn] = value; }
        }

        /// <summary>
        /// Override ToString. Returns entry for log file.
        /// </summary>
        /// <returns>Log File Entry.</returns>
        public override string ToString()
        {
            // Only the role name is logged, unlike the local variable and unit rows, which log
            // further fields.
            Logger.CSV row = new Logger.CSV();
            row.Add(Resources.LogLabelName, this.Name);

            // Returns the CSV text as the whole log entry, with no tab-separated second part.
            return row.ToString();
        }
    }

    /// <summary>
    /// Represents a connection to the Roles table, which is used to 
    /// configure users and groups privileges in the system.
    /// The class is an accessor object that allows SQL statements to be executed 
    /// against the database.  It also provides a method to retrieve records 
    /// from the database.  Infact is provides more of the same, since its parent 
    /// class <code>DbfTable&lt;T&gt;</code> provides all the necessary 
    /// database access methods.  
    /// </summary>
    public class RolesTable : DbfTable<RolesRow>
    {
        /// <summary>
        /// Cached once in the constructor, so row accessors avoid a name lookup on every access.
        /// </summary>
        private DataColumn _nameColumn;             // reference to column object 
        private DataColumn _group_nameColumn;             // reference to column object 
        private DataColumn _accessColumn;             // reference to column object 
        private DataColumn _priv_gColumn;             // reference to column object 
        private DataColumn _priv_1Column;             // reference to column object 
        private DataColumn _priv_2Column;             // reference to column object 
        private DataColumn _priv_3Column;             // reference to column object 
        private DataColumn _priv_4Column;             // reference to column object 
        private DataColumn _priv_5Column;             // reference to column object 
        private DataColumn _priv_6Column;             // reference to column object 
        private DataColumn _priv_7Column;             // reference to column object 
        private DataColumn _priv_8Column;             // reference to column object 
        private DataColumn _entry_funcColumn;             // reference to column object 
        private DataColumn _exit_funcColumn;             // reference to column object 
        private DataColumn _commentColumn;             // reference to column object 

        /// <summary>
        /// Simple constructor. Caches column objects for performance.
        /// </summary>
        public RolesTable(DbfConnection _connection)
            : base(_connection)
        {
            // cache columns
            _nameColumn = _table.Columns["NAME"];
            // The column names must match the ROLES schema exactly; a missing one leaves its field
            // null and access through it fails.
            _group_nameColumn = _table.Columns["GROUP_NAME"];
            _accessColumn = _table.Columns["ACCESS"];
            _priv_gColumn = _table.Columns["PRIV_G"];
            _priv_1Column = _table.Columns["PRIV_1"];
            _priv_2Column = _table.Columns["PRIV_2"];
            _priv_3Column = _table.Columns["PRIV_3"];
            _priv_4Column = _table.Columns["PRIV_4"];
            _priv_5Column = _table.Columns["PRIV_5"];
            _priv_6Column = _table.Columns["PRIV_6"];
            _priv_7Column = _table.Columns["PRIV_7"];
            _priv_8Column = _table.Columns["PRIV_8"];
            _entry_funcColumn = _table.Columns["ENTRY_FUNC"];
            _exit_funcColumn = _table.Columns["EXIT_FUNC"];
            _commentColumn = _table.Columns["COMMENT"];

			// set indexed field.
            this.PrimaryKeyColumns = new DataColumn[] { _nameColumn };
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn NameColumn
        {
            // Rows use this column both for reading the name and as the table's single primary
            // key.
            get { return _nameColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Group_NameColumn
        {
            get { return _group_nameColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn AccessColumn
        {
            get { return _accessColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Priv_gColumn
        {
            get { return _priv_gColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Priv_1Column
        {
            get { return _priv_1Column; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Priv_2Column
        {
            get { return _priv_2Column; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Priv_3Column
        {
            get { return _priv_3Column; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Priv_4Column
        {
            get { return _priv_4Column; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Priv_5Column
        {
            get { return _priv_5Column; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Priv_6Column
        {
            get { return _priv_6Column; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Priv_7Column
        {
            get { return _priv_7Column; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Priv_8Column
        {
            get { return _priv_8Column; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Entry_FuncColumn
        {
            get { return _entry_funcColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn Exit_FuncColumn
        {
            get { return _exit_funcColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn CommentColumn
        {
            get { return _commentColumn; }
        }

        /// <summary>
        /// Creates and returns row object.
        /// </summary>
        /// <param name="row">DataRow object</param>
        /// <returns>RolesRow object.</returns>
        protected override RolesRow SubClassRow(DataRow row)
        {
            // Every row enumerated from this table is wrapped through this method, so all of them
            // share this table's cached columns.
            return new RolesRow(this, row);
        }

        /// <summary>
        /// Get display name for tab or log
        /// </summary>
        public override string TableDisplayName
        {
            // Text comes from the resources, so the display name shown in the log depends on the
            // resource file.
            get { return Resources.LogTableRoles; }
        }

        /// <summary>
        /// Get tables name
        /// </summary>
        protected override string TableName
        {
            // Base name of the DBF file the base class opens through the connection.
            get { return "ROLES"; }
        }

        /// <summary>
        /// Class must be disposed before file system sees it.
        /// </summary>
        public override void Dispose()
        {
            // Clean up
            base.Dispose();
        }
    }
}
