using System;
using System.Data;

namespace Torleren.PelnoVik.Dbf
{
    /// <summary>
    /// 'Data class' that holds temporary values of a IncludeRow
    /// </summary>
    class Include
    {
        /// <summary>
        /// Copies values out of a row so they remain after the table is disposed.
        /// </summary>
        public Include(IncludeRow row)
        {
            Name = row.Name;
            Comment = row.Comment;
        }

        public String Name;
        public String Comment;
    }

    /// <summary>
    /// Row of the IncludeTable used for database operations
    /// </summary>
    class IncludeRow : DbfRow
    {
        private IncludeTable table;

        public IncludeRow(IncludeTable _table, DataRow row) : base(row, _table)
        {
            table = _table;
        }

        public string Name
        {
            get
            {
                return StringValue(_row[table.NameColumn]);
            }
            set
            {
                // These setters change only the DataRow and are written on Update, unlike the base
                // indexer, which writes at once.
                _row[table.NameColumn] = value;
            }
        }

        public string Comment
        {
            get
            {
                return StringValue(_row[table.CommentColumn]);
            }
            set
            {
                _row[table.CommentColumn] = value;
            }
        }
    }

    /// <summary>
    /// Reads and writes an Dbf table containing entries of used includefiles
    /// </summary>
    class IncludeTable : DbfTable<IncludeRow>
    {
        public IncludeTable(DbfConnection _connection)
            : base(_connection)
        {
            _nameColumn = _table.Columns["NAME"];
            _commentColumn = _table.Columns["COMMENT"];
            // Name alone is the key used for updates and deletes.
            PrimaryKeyColumns = new DataColumn[] { _nameColumn };
        }

        protected override string TableName
        {
            get { return "INCLUDE"; }
        }

        /// <summary>
        /// The name Column of the include table
        /// </summary>
        public DataColumn NameColumn
        {
            get
            {
                return _nameColumn;
            }
        }

        /// <summary>
        /// The comment column of the include table
        /// </summary>
        public DataColumn CommentColumn
        {
            get
            {
                return _commentColumn;
            }
        }

        protected override IncludeRow SubClassRow(DataRow row)
        {
            return new IncludeRow(this, row);
        }

        private DataColumn _nameColumn;
        private DataColumn _commentColumn;
    }
}
