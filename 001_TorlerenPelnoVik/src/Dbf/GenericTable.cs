using System;
using System.Data;

namespace Torleren.PelnoVik.Dbf
{
    /// <summary>
    /// The accessor class to provide a generalized Dbf table access.  This is a thin
    /// veneer above the ADO.NET layer using the names of the primary keys to access
    /// the underlying DataRows in the DbfRow.
    /// </summary>
    public class GenericTable : DbfTable<GenericRow>
    {
        public GenericTable(DbfConnection _connection, string tableName,
                            string[] primaryKeys, string reindexColumn)
            : base(_connection, tableName)
        {
            _reindexColumn = reindexColumn;
            _primaryKeyNames = primaryKeys;
            // The key names must exist as columns; an unknown name leaves a null entry.
            PrimaryKeyColumns = new DataColumn[ _primaryKeyNames.Length ];
            int i = 0;
            foreach (string key in _primaryKeyNames)
            {
                PrimaryKeyColumns[i++] = _table.Columns[key];
            }
        }

        protected override GenericRow SubClassRow(DataRow row)
        {
            return new GenericRow(this, row, _primaryKeyNames);
        }

        public string GetTableName()
        {
            return TableName;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Reindexing runs only when something was added or removed before Update, and only if
            // a reindex column was given.
            if (Updated && !String.IsNullOrEmpty(_reindexColumn))
            {
                Reindex(_reindexColumn);
            }
        }

        string _reindexColumn;
        string[] _primaryKeyNames;
    }
}
