using System;
using System.Data;
using System.Data.OleDb;
using Torleren.PelnoVik.Dbf;
using Torleren.PelnoVik.Migration.Properties;
using Logger = Torleren.PelnoVik.Migration.Logger;

namespace Torleren.PelnoVik.Dbf
{
    /// <summary>
    /// This class encapsulates one row of a LOCVAR dBaseIV table.
    /// </summary>
    class LocVarRow : DbfRow
    {
        /// <summary>
        /// Kept alongside the base class reference because the base stores it only as its own type,
        /// and the typed column accessors below are reached through it.
        /// </summary>
        private LocVarTable table;  // associated parent table

        // Flags to determine if default value for ZERO and FULL field has been used
        // since values will be used in log file. Empty ZERO and FULL fields in LOCVAR.DBF
        // are otherwise not logged.
        private Boolean _bZeroDefaulted;
        /// <summary>
        /// Both flags start false and are set only by DefaultZero and DefaultFull, so ToString adds
        /// the ZERO and FULL values only for rows the migration filled in.
        /// </summary>
        private Boolean _bFullDefaulted;

        /// <summary>
        /// Simple constructor. Maintains a reference to the associated table.
        /// </summary>
        /// <param name="_table">Parent Table.</param>
        /// <param name="_row">DataRow object</param>
        public LocVarRow( LocVarTable _table, DataRow _row )
            : base( _row, _table )
        {
            // Must be assigned before any property is read, since every getter and setter
            // dereferences the table to find its column.
            table = _table;
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Name
        {
            get { return StringValue(_row[table.NameColumn]); }
            set { _row[table.NameColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Type
        {
            get { return StringValue(_row[table.TypeColumn]); }
            set { _row[table.TypeColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String ArraySize
        {
            get { return StringValue(_row[table.ArraySizeColumn]); }
            set { _row[table.ArraySizeColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Zero
        {
            get { return StringValue(_row[table.ZeroColumn]); }
            set { _row[table.ZeroColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Full
        {
            get { return StringValue(_row[table.FullColumn]); }
            set { _row[table.FullColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String EngUnits
        {
            get { return StringValue(_row[table.EngUnitsColumn]); }
            set { _row[table.EngUnitsColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Format
        {
            get { return StringValue(_row[table.FormatColumn]); }
            set { _row[table.FormatColumn] = value; }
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
        /// Default ZERO value since empty.
        /// </summary>
        public void DefaultZero()
        {
            // Overwrites whatever is in ZERO; callers are expected to call this only when the
            // field is empty, because the flag makes the value appear in the log as a default.
            this.Zero = "0";
            _bZeroDefaulted = true;
        }

        /// <summary>
        /// Default FULL value since empty.
        /// </summary>
        public void DefaultFull()
        {
            // The default full-scale value is the string "32000", so with ZERO defaulted too the
            // range becomes 0 to 32000.
            this.Full = "32000";
            _bFullDefaulted = true;
        }

        /// <summary>
        /// Override ToString. Returns entry for log file.
        /// </summary>
        /// <returns>Log File Entry.</returns>
        public override string ToString()
        {
            // The log line has two tab-separated parts: the name part, then a derived part that is
            // empty unless a default was applied.
            Logger.CSV row = new Logger.CSV();
            row.Add( Resources.LogLabelName, this.Name );

            Logger.CSV derived = new Logger.CSV();
            if ( _bZeroDefaulted )
            {
                // Since default value used, log the value.
                derived.Add( Resources.LogLabelZero, this.Zero );
            }
            if ( _bFullDefaulted )
            {
                // Since default value used, log the value
                derived.Add( Resources.LogLabelFull, this.Full );
            }
            // For a row named "TANK1" whose ZERO and FULL were both defaulted, the second part
            // holds 0 and 32000; when neither was defaulted the line ends in a lone tab.
            return row.ToString() + "\t" + derived.ToString();
        }
    }

    /// <summary>
    /// Represents a connection to the local variable table, which is used to set the 
    /// low and high range for local variables. The class is an accessor object that 
    /// allows SQL statements to be executed against the database.  It also provides 
    /// a method to retreive records from the database.  Infact is provides more of the
    /// same, since its parent class <code>DbfTable</code> provides all the necessary 
    /// database access methods.  
    /// </summary>
    class LocVarTable : DbfTable<LocVarRow>
    {
        /// <summary>
        /// Columns are looked up by name once in the constructor; a name missing from the DBF
        /// leaves the field null and later row access fails.
        /// </summary>
        private DataColumn _nameColumn;         // reference to column object 
        private DataColumn _typeColumn;         // reference to column object 
        private DataColumn _arraySizeColumn;    // reference to column object  
        private DataColumn _zeroColumn;         // reference to column object  
        private DataColumn _fullColumn;         // reference to column object  
        private DataColumn _engUnitsColumn;     // reference to column object  
        private DataColumn _formatColumn;       // reference to column object 
        private DataColumn _commentColumn;      // reference to column object  

        /// <summary>
        /// Simple constructor. Caches column objects for performance.
        /// </summary>
        public LocVarTable(DbfConnection _connection)
            : base(_connection)
        {
            // cache columns
            _nameColumn = _table.Columns[ "NAME" ];
            // Column names must match the LOCVAR schema exactly, including ASIZE and ENG_UNITS.
            _typeColumn = _table.Columns[ "TYPE" ];
            _arraySizeColumn = _table.Columns[ "ASIZE" ];
            _zeroColumn = _table.Columns[ "ZERO" ];
            _fullColumn = _table.Columns[ "FULL" ];
            _engUnitsColumn = _table.Columns[ "ENG_UNITS" ];
            _formatColumn = _table.Columns[ "FORMAT" ];
            _commentColumn = _table.Columns[ "COMMENT" ];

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
        public DataColumn TypeColumn
        {
            get { return _typeColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn ArraySizeColumn
        {
            get { return _arraySizeColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn ZeroColumn
        {
            get { return _zeroColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn FullColumn
        {
            get { return _fullColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn EngUnitsColumn
        {
            get { return _engUnitsColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn FormatColumn
        {
            get { return _formatColumn; }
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
        /// <returns>LocVarRow object.</returns>
        protected override LocVarRow SubClassRow( DataRow row )
        {
            return new LocVarRow( this, row );
        }

        /// <summary>
        /// Get tables name
        /// </summary>
        protected override string TableName
        {
            get { return "LOCVAR"; }
        }

        /// <summary>
        /// Get display name for tab or log
        /// </summary>
        public override string TableDisplayName
        {
            get { return Resources.LogTableLocVar; }
        }

        /// <summary>
        /// Class must be disposed before file system sees it.
        /// </summary>
        public override void Dispose()
        {
            // Reindex if needed
            if ( Updated )
            {
                // Reindexing happens before base.Dispose, while the base table is still open, and
                // only when rows were changed, so an untouched file keeps its index as it was.
                Reindex( "NAME" );
            }
            // Clean up
            base.Dispose();
        }
    }
}
