using System;
using System.Data;
using Logger = Torleren.PelnoVik.Migration.Logger;
using Torleren.PelnoVik.Migration.Properties;
using Torleren.PelnoVik.Migration;

namespace Torleren.PelnoVik.Dbf
{
    /// <summary>
    /// Class helpful during _table merge
    /// </summary>
    class Unit
    {
        /// <summary>
        /// Unit Fields are public
        /// </summary>
        public string Name;
        /// <summary>
        /// These are plain copies of the row's values taken at construction, so changes to the row
        /// afterwards do not reach this object.
        /// </summary>
        public string Server;
        public string Number;
        public string Address;
        public string Protocol;
        public string Port;
        public string Memory;
        public string Persist;
        public string Comment;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="row">DBF _row</param>
        public Unit( UnitRow row )
        {
            Name = row.Name;
            Server = row.Server;
            Number = row.Number;
            Address = row.Address;
            Protocol = row.Protocol;
            Port = row.Port;
            Memory = row.Memory;
            Persist = row.Persist;
            Comment = row.Comment;
        }

        /// <summary>
        /// Test if a MEMORY protocol unit
        /// </summary>
        public bool IsMemPlc
        {
            // Port is compared case-insensitively with "memory" and "mem_plc"; any other value,
            // null included, gives false.
            get
            {
                return string.Compare( Port, "memory", true ) == 0
                    || string.Compare( Port, "mem_plc", true ) == 0;
            }
        }
    }

    /// <summary>
    /// This class encapsulates one row of a COMMDB/UNIT dBaseIV table.
    /// </summary>
    class UnitRow : DbfRow
    {
        /// <summary>
        /// The typed parent table is kept so the field accessors can reach its cached columns.
        /// </summary>
        private UnitTable table;  // associated parent table

        /// <summary>
        /// Simple constructor. Maintains a reference to the associated _table.
        /// </summary>
        /// <param name="_table">Parent Table.</param>
        /// <param name="_row">DataRow object</param>
        public UnitRow( UnitTable _table, DataRow _row )
            : base( _row, _table )
        {
            // Must be set before any property is read, because each accessor goes through this
            // table.
            table = _table;
        }


        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Name
        {
            get { return StringValue( _row[table.NameColumn] ); }
            set { _row[table.NameColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Server
        {
            get { return StringValue( _row[table.ServerColumn] ); }
            set { _row[table.ServerColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Number
        {
            get { return StringValue( _row[table.NumberColumn] ); }
            set { _row[table.NumberColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Address
        {
            get { return StringValue( _row[table.AddressColumn] ); }
            set { _row[table.AddressColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Protocol
        {
            get { return StringValue( _row[table.ProtocolColumn] ); }
            set { _row[table.ProtocolColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Port
        {
            get { return StringValue( _row[table.PortColumn] ); }
            set { _row[table.PortColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Memory
        {
            get { return StringValue( _row[table.MemoryColumn] ); }
            set { _row[table.MemoryColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Persist
        {
            get { return StringValue( _row[table.PersistColumn] ); }
            set { _row[table.PersistColumn] = value; }
        }

        /// <summary>
        /// Gets field value.
        /// </summary>
        public String Comment
        {
            get { return StringValue( _row[table.CommentColumn] ); }
            set { _row[table.CommentColumn] = value; }
        }

        /// <summary>
        /// Test if a MEMORY protocol unit
        /// </summary>
        public bool IsMemPlc
        {
            get
            {
                // Read once so the row is accessed a single time for both comparisons; the test
                // matches Unit.IsMemPlc.
                string port = this.Port;
                return string.Compare( port, "memory", true ) == 0
                    || string.Compare( port, "mem_plc", true ) == 0;
            }
        }

        /// <summary>
        /// Test if an ALARM protocol unit
        /// </summary>
        public bool IsAlarm
        {
            get
            {
                // Uses PROTOCOL, not PORT, and matches "alarm" regardless of case.
                return string.Compare( Protocol, "alarm", true ) == 0;
            }
        }

        /// <summary>
        /// Override ToString. Returns entry for log file.
        /// </summary>
        /// <returns>Log File Entry.</returns>
        public override string ToString()
        {
            // Logs name, server, protocol and port, which is enough to identify a unit under the
            // composite key.
            Logger.CSV row = new Logger.CSV();
            row.Add( Resources.LogLabelName, this.Name );
            row.Add( Resources.LogLabelServer, this.Server );
            row.Add( Resources.LogLabelProtocol, this.Protocol );
            row.Add( Resources.LogLabelPort, this.Port );

            return row.ToString();
        }
    }

    /// <summary>
    /// Represents a connection to the COMMDB/UNIT _table.  You need to use ACE to check this _table.
    /// Ensure RECDEL is set to 0.
    /// </summary>
    class UnitTable : DbfTable<UnitRow>
    {
        /// <summary>
        /// These columns are cached once in the constructor so lookups by name happen only at
        /// construction.
        /// </summary>
        private DataColumn _nameColumn;         // reference to column object 
        private DataColumn _serverColumn;       // reference to column object  
        private DataColumn _numberColumn;       // reference to column object  
        private DataColumn _addressColumn;      // reference to column object  
        private DataColumn _protocolColumn;     // reference to column object  
        private DataColumn _portColumn;         // reference to column object  
        private DataColumn _memoryColumn;       // reference to column object  
        private DataColumn _persistColumn;      // reference to column object  
        private DataColumn _commentColumn;      // reference to column object  

        /// <summary>
        /// Simple constructor. Caches column objects for performance.
        /// </summary>
        public UnitTable( DbfConnection _connection )
            : base( _connection )
        {
            // cache columns
            _nameColumn = _table.Columns[ "NAME" ];
            _serverColumn = _table.Columns[ "SERVER" ];
            _numberColumn = _table.Columns[ "NUMBER" ];
            // The Address property is stored in the column named ADDR, not ADDRESS.
            _addressColumn = _table.Columns[ "ADDR" ];
            _protocolColumn = _table.Columns[ "PROTOCOL" ];
            _portColumn = _table.Columns[ "PORT" ];
            _memoryColumn = _table.Columns[ "MEMORY" ];
            _persistColumn = _table.Columns[ "PERSIST" ];
            _commentColumn = _table.Columns[ "COMMENT" ];

            // set indexed fields.
            this.PrimaryKeyColumns = new DataColumn[] { _nameColumn, _serverColumn };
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
        public DataColumn ServerColumn
        {
            get { return _serverColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn NumberColumn
        {
            get { return _numberColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn AddressColumn
        {
            get { return _addressColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn ProtocolColumn
        {
            get { return _protocolColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn PortColumn
        {
            get { return _portColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn MemoryColumn
        {
            get { return _memoryColumn; }
        }

        /// <summary>
        /// Gets reference to column object.
        /// </summary>
        public DataColumn PersistColumn
        {
            get { return _persistColumn; }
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
        /// <returns>UnitRow object.</returns>
        protected override UnitRow SubClassRow( DataRow row )
        {
            return new UnitRow( this, row );
        }

        /// <summary>
        /// Gets DBF table file name
        /// </summary>
        protected override string TableName
        {
            // The file name is UNITS while the class and log labels say UNIT.
            get { return "UNITS"; }
        }

        /// <summary>
        /// Get display name for tab or log
        /// </summary>
        public override string TableDisplayName
        {
            get { return Resources.LogTableUnit; }
        }

        /// <summary>
        /// Class must be disposed before file system sees it.
        /// </summary>
        public override void Dispose()
        {
            // Clean up
            base.Dispose();

            // Reindex
            if ( Updated )
            {
                // Here reindexing runs after base.Dispose, the reverse of the order used in
                // LocVarTable, and it only runs when rows were changed.
                Reindex( "SERVER" );
            }
        }
    }
}
