using System;
using System.Collections.Generic;
using Torleren.PelnoVik.Dbf;
using Torleren.PelnoVik.Migration;
using System.Data;

namespace Torleren.PelnoVik.Dbf
{
    #region MasterConnection
    /// <summary>
    /// Opens the DBF files in the user path, where the MASTER table is read from.
    /// </summary>
    class MasterConnection : DbfConnection
	{
        /// <summary>
        /// Default constructor
        /// </summary>
        public MasterConnection()
            : base( Torleren.PelnoVik.Migration.TorlerenIni.UserPath )
		{
        }
	}
    #endregion

    #region MasterDictionary
    /// <summary>
    /// Dictionary for Master table
    /// </summary>
    class MasterDictionary : Dictionary<String, string>
    {
        /// <summary>
        /// Init dictionary
        /// </summary>
        public MasterDictionary()
            : base( StringComparer.CurrentCultureIgnoreCase )
        {
            // Read master
            MasterTable masters = new MasterTable();
            // Reading happens entirely inside the constructor, so a dictionary built once does not
            // follow later edits to MASTER.
            foreach ( MasterRow row in masters )
            {
                // Add throws on a repeated key, and the comparer ignores case, so two masters
                // whose names differ only in case stop construction.
                Add( row.Name, row.Path );
            }
        }
    }
    #endregion

    #region MasterRow
    /// <summary>
    /// Represents a row in the MASTER database table
    /// </summary>
    class MasterRow : DbfRow
    {
        private MasterTable table;  // associated parent table

        public MasterRow( MasterTable _table, DataRow _row )
            : base( _row, _table )
        {
            table = _table;
        }

        /// <summary>
        /// Gets or sets the Name field.
        /// </summary>
        public String Name
        {
            get { return StringValue( _row[table.NameColumn] ); }
            set { _row[table.NameColumn] = value; }
        }

        /// <summary>
        /// Gets or sets the Title field.
        /// </summary>
        public String Title
        {
            get { return StringValue( _row[table.TitleColumn] ); }
            set { _row[table.TitleColumn] = value; }
        }

        /// <summary>
        /// Gets or sets the Path field.
        /// </summary>
        public String Path
        {
            get { return StringValue( _row[table.PathColumn] ); }
            set { _row[table.PathColumn] = value; }
        }

        /// <summary>
        /// Gets or sets the Major_Ver field.
        /// </summary>
        public String MajorVer
        {
            get { return StringValue( _row[table.MajorVerColumn] ); }
            set { _row[table.MajorVerColumn] = value; }
        }

        /// <summary>
        /// Gets or sets the Minor_Ver field.
        /// </summary>
        public String MinorVer
        {
            get { return StringValue( _row[table.MinorVerColumn] ); }
            set { _row[table.MinorVerColumn] = value; }
        }

        /// <summary>
        /// Gets or sets the Date field.
        /// </summary>
        public String Date
        {
            get { return StringValue( _row[table.DateColumn] ); }
            set { _row[table.DateColumn] = value; }
        }

        /// <summary>
        /// Gets or sets the Time field.
        /// </summary>
        public String Time
        {
            get { return StringValue( _row[table.TimeColumn] ); }
            set { _row[table.TimeColumn] = value; }
        }

        /// <summary>
        /// Gets or sets the Priviledge field.
        /// </summary>
        public String Priviledge
        {
            get { return StringValue( _row[table.PriviledgeColumn] ); }
            set { _row[table.PriviledgeColumn] = value; }
        }

        /// <summary>
        /// Gets or sets the Status field.
        /// </summary>
        public String Status
        {
            get { return StringValue( _row[table.StatusColumn] ); }
            set { _row[table.StatusColumn] = value; }
        }

        /// <summary>
        /// Test for include or system master
        /// </summary>
        /// <returns>True if system or include master</returns>
        public bool IsSystemOrInclude()
        {
            // Read once, so the row is accessed a single time for all four comparisons.
            string name = this.Name;

            // Case-insensitive match against the four reserved master names; any other name, empty
            // included, returns false.
            return string.Compare( name, "Include", true ) == 0
                || string.Compare( name, "System", true ) == 0
                || string.Compare( name, "IncV2", true) == 0
                || string.Compare(name, "CSV_Include", true) == 0;
        }
    }
    #endregion

    #region MasterTable
    /// <summary>
    /// Keyed on NAME, matching the dictionary that maps master name to path.
    /// </summary>
    class MasterTable : DbfTable<MasterRow>
    {
        private DataColumn _nameColumn;             // reference to column object 
        private DataColumn _titleColumn;            // reference to column object 
        private DataColumn _pathColumn;             // reference to column object 
        private DataColumn _majorVerColumn;         // reference to column object 
        private DataColumn _minorVerColumn;         // reference to column object 
        private DataColumn _dateColumn;             // reference to column object 
        private DataColumn _timeColumn;             // reference to column object 
        private DataColumn _priviledgeColumn;       // reference to column object 
        private DataColumn _statusColumn;           // reference to column object 

        /// <summary>
        /// Simple constructor. Caches column objects for performance.
        /// </summary>
        public MasterTable(DbfConnection _connection)
            : base( _connection )
        {
            // cache columns
            _nameColumn = _table.Columns["NAME"];
            // Column names must match the MASTER schema exactly, including the PRIVILEDGE
            // spelling.
            _titleColumn = _table.Columns["TITLE"];
            _pathColumn = _table.Columns["PATH"];
            _majorVerColumn = _table.Columns["MAJOR_VER"];
            _minorVerColumn = _table.Columns["MINOR_VER"];
            _dateColumn = _table.Columns["DATE"];
            _timeColumn = _table.Columns["TIME"];
            _priviledgeColumn = _table.Columns["PRIVILEDGE"];
            _statusColumn = _table.Columns["STATUS"];

            // set indexed field.
            this.PrimaryKeyColumns = new DataColumn[] { _nameColumn };
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn NameColumn
        {
            get { return _nameColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn TitleColumn
        {
            get { return _titleColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn PathColumn
        {
            get { return _pathColumn; }
        }


        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn MajorVerColumn
        {
            get { return _majorVerColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn MinorVerColumn
        {
            get { return _minorVerColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn DateColumn
        {
            get { return _dateColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn TimeColumn
        {
            get { return _timeColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn PriviledgeColumn
        {
            get { return _priviledgeColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn StatusColumn
        {
            get { return _statusColumn; }
        }

        /// <summary>
        /// Creates and returns row object.
        /// </summary>
        /// <param name="row">DataRow object</param>
        /// <returns>Row object.</returns>
        protected override MasterRow SubClassRow( DataRow row )
        {
            return new MasterRow( this, row );
        }

        /// <summary>
        /// Get tables name
        /// </summary>
        protected override string TableName
        {
            // The parameterless constructor below opens this table through a new MasterConnection
            // on the user path.
            get { return "MASTER"; }
        }

        /// <summary>
        /// Init standard connection
        /// </summary>
        public MasterTable()
            : this( new MasterConnection() )
        {
        }
    }
    #endregion // Master
}
