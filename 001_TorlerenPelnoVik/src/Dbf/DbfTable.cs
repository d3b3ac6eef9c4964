/*
 * DbfRow wraps a DataRow and gives string access to its columns, where null and DBNull read as "".
 * DbfTable<R> loads a whole table into a DataSet when it is constructed and hands out rows as R
 * through SubClassRow. It writes changes back in three separate ways: setting a column runs an
 * immediate UPDATE keyed by the primary key columns, Add attaches new rows for the adapter, and
 * Remove queues key values that Update deletes before the adapter runs. Init moves any .inf file
 * for the table aside before loading and Dispose moves it back, so Dispose has to be called.
 * Subclasses must set PrimaryKeyColumns before any update, remove or delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using Torleren.PelnoVik.Migration;
using Torleren.PelnoVik.Migration.Properties;

namespace Torleren.PelnoVik.Dbf
{
    /// <summary>
    /// A Row retrieved from a DbfTable
    /// </summary>
    public class DbfRow
    {
        /// <summary>
        /// The table is kept so that column setters can send their changes through
        /// IDbfTable.UpdateColumn.
        /// </summary>
        protected DbfRow(DataRow row, IDbfTable table)
        {
            _row = row;
            _table = table;
        }

        /// <summary>
        /// Indexers used to get/set columns on the row
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public string this[DataColumn column]
        {
            get
            {
                // Values pass through StringValue, so the column must hold strings or DBNull for
                // the cast to succeed.
                return StringValue(_row[column]);
            }
            set
            {
                // Setting a column writes to the file at once rather than waiting for
                // DbfTable.Update.
                Update(column.ColumnName, value);
            }
        }

        /// <summary>
        /// Indexers used to get/set columns on the row
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        public string this[string columnName]
        {
            get
            {
                return StringValue(_row[columnName]);
            }
            set
            {
                Update(columnName, value);
            }
        }

        public void Clear()
        {
            // Every column is set to "" so that a new row never reads as DBNull before its values
            // are assigned.
            foreach (DataColumn col in _row.Table.Columns)
            {
                _row[col] = "";
            }
        }

        public void AddInto(DataTable table)
        {
            // A row from DataTable.NewRow is detached until this point; once added its state is
            // Added, so the adapter inserts it on the next DbfTable.Update.
            table.Rows.Add(_row);
        }

        protected void Update(string columnName, string value)
        {
            // The file is updated first and the cached DataRow changes only after exactly one
            // record has matched. The WHERE clause therefore uses the old in-memory key values,
            // which lets a key column itself be changed.
            if (_table.UpdateColumn(this, columnName, value))
            {
                // Cache the value for the row in the DataSet in case we need it again,
                // but skip marking the row to be commited since there is no need for
                // potentially time consuming update to the Jet tables
                _row[columnName] = value;
                _row.AcceptChanges();
            }
            else
            {
                // A false result means zero or several records matched. The message is formatted
                // with the table display name, the column and the value.
                throw new Exception(
                        String.Format(
                            Resources.UpdateFailedExceptionMessage,
                            _table.TableDisplayName,
                            columnName, value));
            }
        }

        public override bool Equals(Object obj)
        {
            DbfRow dbfRow = obj as DbfRow;
            if (dbfRow == null)
                return false;

            // Rows are equal when their tables have the same column count and every column's
            // string value matches; null, DBNull and "" all compare as equal.
            if (_row.Table.Columns.Count != dbfRow._row.Table.Columns.Count)
                return false;

            foreach (DataColumn col in _row.Table.Columns)
            {
                // The other row is looked up by column name, so column order may differ between
                // the two tables, but every name must exist in both.
                if (this[col] != dbfRow[col.ColumnName])
                    return false;
            }

            return true;
        }

        public static string StringValue(object obj)
        {
            if (obj == null ||obj is System.DBNull)
                return "";
            return (string)obj;
        }

        protected DataRow _row;
        protected IDbfTable _table;
    }

    /// <summary>
    /// The GenericRow type used by the GenericTable to return DataRows
    /// from a supplied list of primary keys
    /// </summary>
    public class GenericRow : DbfRow
    {
        /// <summary>
        /// The key names are kept only so that ToString can list the row's key values.
        /// </summary>
        public GenericRow(GenericTable _table, DataRow _row,
                          string[] _primaryKeys)
            : base(_row, _table)
        {
            table = _table;
            primaryKeys = _primaryKeys;
        }

        public override string ToString()
        {
            Torleren.PelnoVik.Migration.Logger.CSV values = new Torleren.PelnoVik.Migration.Logger.CSV();

            // Key names are added in the order they were given, each paired with this row's
            // current value.
            foreach (string key in primaryKeys)
            {
                values.Add(key, this[key]);
            }

            return values.ToString();
        }

        private GenericTable table;
        private string[] primaryKeys;
    }


    /// <summary>
    /// An Abstract base class for accessor classes to read Dbf tables
    /// </summary>
    public abstract class DbfTable<R> : ICollection<R>, IDisposable, IDbfTable where R : DbfRow
    {
        /// <summary>
        /// The Enumerator class to enumerate over the contents of a DbfTable
        /// </summary>
        private class Enumerator : IEnumerator<R>
        {
            /// <summary>
            /// Each read of Current wraps the underlying DataRow in a new R through SubClassRow, so
            /// two reads give equal but separate objects.
            /// </summary>
            public Enumerator(IEnumerator _enumerator, DbfTable<R> _dbfTable)
            {
                enumerator = _enumerator;
                dbfTable = _dbfTable;
            }
            public R Current
            {
                get
                {
                    return dbfTable.SubClassRow((DataRow)enumerator.Current);
                }
            }

            object IEnumerator.Current
            {
                get
                {
                    return Current;
                }
            }

            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            public void Reset()
            {
                enumerator.Reset();
            }

            public void Dispose()
            {
                enumerator = null;
            }

            private IEnumerator enumerator;
            private DbfTable<R> dbfTable;
        }

        /// <summary>
        /// Method to return the R type on supplied primary keys
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        protected abstract R SubClassRow(DataRow row);

        /// <summary>
        /// The (default) name of the table represented by this class
        /// </summary>
        protected virtual string TableName
        {
            get
            {
                // This is null when the one-argument constructor was used; subclasses that use
                // that constructor override TableName, as IncludeTable does with "INCLUDE".
                return _dbfTableName;
            }
        }

        public virtual string TableDisplayName
        {
            get
            {
                // Used in log entries and exception messages; by default it is the same as the
                // table name.
                return TableName;
            }
        }

        public R NewRow()
        {
            // The DataRow has the table's schema but is detached; it becomes part of the table
            // only when passed to Add.
            R r = SubClassRow(_table.NewRow());
            r.Clear();
            return r;
        }

        #region ICollection<R> Members

        public int Count
        {
            // Rows queued by Remove stay in the DataTable until Update runs, so they are still
            // counted here.
            get { return _table.Rows.Count; }
        }

        public bool IsReadOnly
        {
            get { return _table.Rows.IsReadOnly; }
        }

        public void Add(R r)
        {
            Logger.Log(TableDisplayName, Resources.LogFunctionAdd, r);
            r.AddInto(_table);
            // Setting _changed makes the next Update set Updated, which GenericTable checks in
            // Dispose to decide on a reindex.
            _changed = true;
        }

        public void Clear()
        {
            // Rows are removed from the DataTable rather than marked Deleted, so a later Update
            // sends no deletes for them.
            _table.Rows.Clear();
        }

        public bool Contains(R r)
        {
            // Uses the DataTable's own PrimaryKey, not PrimaryKeyColumns; Rows.Find throws when
            // the DataTable has no primary key set.
            string[] keys = new string[_table.PrimaryKey.Length];
            int i = 0;
            foreach (DataColumn col in _table.PrimaryKey)
            {
                keys[i++] = r[col];
            }
            return (_table.Rows.Find(keys) != null);
        }

        public void CopyTo(R[] array, int arrayIndex)
        {
            throw new Exception("Method not Implemented: DbfTable<R>.CopyTo(R[],int)");
        }

        protected DataColumn[] PrimaryKeyColumns
        {
            get
            {
                return _primaryKeyColumns;
            }
            set
            {
                _primaryKeyColumns = value;
            }
        }

        public Boolean Remove(R r)
        {
            // Remove leaves the DataTable untouched and only records the key values for
            // DeleteRecords. Because of this, calling it while enumerating the table does not
            // disturb the enumeration.
            if (_deleteKeyValues == null)
            {
                _deleteKeyValues = new List<string[]>();
                // On the first removal the list is sized to the current row count.
                _deleteKeyValues.Capacity = Count;
            }

            string[] keys = new string[_primaryKeyColumns.Length];
            int i = 0;
            foreach (DataColumn col in _primaryKeyColumns)
            {
                // Values come through the DbfRow indexer, so they are never null; Delete relies on
                // that when it reads their Length.
                keys[i++] = r[col];
            }

            _deleteKeyValues.Add(keys);

            _changed = true;

            return true;
        }

        #endregion

        #region IEnumerable<R> Members

        public IEnumerator<R> GetEnumerator()
        {
            return new Enumerator(_table.Rows.GetEnumerator(), this);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Find a row by primary key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public R Find(string key)
        {
            // Takes one key value, so it suits tables whose DataTable primary key has a single
            // column.
            return SubClassRow(_table.Rows.Find(key));
        }

        public void RemoveByKey(string key)
        {
            Remove(Find(key));
        }

        protected bool Updated
        {
            get { return _updated; }
        }

        protected void Reindex(string columnName)
        {
            try
            {
                // The arguments are the quoted ini path, the quoted table path made from Path and
                // TableName, and the column name. The call waits for the process to end and logs
                // its exit code without acting on it.
                Process reIndex = Process.Start(TorlerenIni.BinPath + @"ReIndex.exe",
                    "\"" + TorlerenIni.GetINIPath() + "\" \"" + _connection.Path + TableName + "\" " + columnName);
                reIndex.WaitForExit();

                Logger.Log(TableDisplayName, Resources.LogFunctionReindex,
                    new Logger.CSV(Resources.LogLabelResult, reIndex.ExitCode.ToString()));
            }
            catch (Exception exception)
            {
                // Failure to start the process, or any other exception, is wrapped with the table
                // display name.
                throw new Exception(string.Format(Resources.ExceptionReindex, TableDisplayName, exception.Message));
            }
        }

        protected DbfTable(DbfConnection connection)
        {
            _connection = connection;
            Init();
        }

        /// <summary>
        /// To allow construction using the String TableName version of the constructor
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tableName"></param>
        protected DbfTable(DbfConnection connection, string tableName)
        {
            _connection = connection;
            _dbfTableName = tableName;
            Init();
        }

        private void Init()
        {
            try
            {
                // Path is joined to the file name directly, so it must end with a directory
                // separator; for example "data\" plus "INCLUDE" gives "data\INCLUDE.inf".
                _infFilename = _connection.Path + TableName + ".inf";
                if (File.Exists(_infFilename))
                {
                    // The backup name is chosen as the first free one in the order "X.inf~",
                    // "X.inf~0", "X.inf~1" and so on. The file is moved aside before the provider
                    // opens the table, so the provider reads the table without it.
                    _infRenamed = _infFilename + "~";
                    int count = 0;   // if we need more than one there is something rather strange
                    while (File.Exists(_infRenamed))
                    {
                        _infRenamed = _infFilename + "~" + count.ToString();
                        ++count;
                    }

                    File.Move(_infFilename, _infRenamed);
                }

                // The whole table is read into memory here. Any failure, including the rename
                // above, is reported through the ExceptionOpen message.
                _dataset = _connection.GetTable(TableName);
                _table = _dataset.Tables[0];
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(Resources.ExceptionOpen, TableDisplayName, ex.Message));
            }
        }

        public virtual void Dispose()
        {
            // _infRenamed is non-null only while the file is moved aside, and it is cleared
            // afterwards, so a second Dispose does nothing.
            if (_infRenamed != null)
            {
                File.Move(_infRenamed, _infFilename);
                _infRenamed = null;
            }
        }

        public bool UpdateColumn(DbfRow row, string columnName, string value)
        {
            // With NAME as the only key this builds "update INCLUDE set [COMMENT] = ? where [NAME]
            // = ?". The values list starts with the new value and then adds the key values,
            // matching the order of the markers.
            string sql = "update " + TableName + @" set [" + columnName + "] = ? where ";
            List<string> values = new List<string>();
            values.Add(value);
            for (int i = 0; i < _primaryKeyColumns.Length; ++i)
            {
                DataColumn key = _primaryKeyColumns[i];

                if (i > 0)
                    sql += " and ";

                sql += "[" + key.ColumnName + "] = ?";
                values.Add(row[key]);
            }

            // True only when exactly one record changed; DbfRow.Update throws on false.
            return (_connection.Execute(sql, values.ToArray()) == 1);
        }

        /// <summary>
        /// Write any changes made to the table to the backing store
        /// </summary>
        public void Update()
        {
            // _changed is never reset, so once any Add or Remove has happened, every later Update
            // keeps Updated true.
            if (_changed)
            {
                _updated = true;
            }

            // Queued deletes run as separate commands before the adapter update. If one of them
            // throws, the adapter update does not run.
            DeleteRecords();

            try
            {
                _connection.UpdateTable(TableName, _dataset);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(Resources.ExceptionUpdate, TableDisplayName, ex.Message));
            }
            // Logged only after the adapter update has succeeded.
            Logger.Log(TableDisplayName, Resources.LogFunctionCommited);
        }

        protected void DeleteRecords()
        {
            if (_deleteKeyValues != null)
            {
                try
                {
                    foreach (string[] keyValues in _deleteKeyValues)
                    {
                        Delete(keyValues);
                    }
                }
                finally
                {
                    // The queue is emptied even when a delete throws, so any keys that were not
                    // reached are dropped rather than retried.
                    _deleteKeyValues.Clear();
                }
            }
        }

        public void Delete(string[] keyValues)
        {
            // build the sql value from the key names and values
            string sql = "delete from " + TableName + " where ";
            List<string> values = new List<string>();
            for (int i = 0; i < keyValues.Length; ++i)
            {
                // Empty key values are left out of the WHERE clause. For example, keys {"A", ""}
                // on columns X and Y give "delete from T where [X] = ?" with the single value "A".
                if (keyValues[i].Length != 0)
                {
                    if (values.Count > 0)
                        sql += " and ";

                    // Each key is compared for equality.
                    sql += "[" + _primaryKeyColumns[i].ColumnName + "] = ?";
                    values.Add(keyValues[i]);
                }
            }

            int rows = _connection.Execute(sql, values.ToArray());
            // Any count other than one throws. The message lists all the key values separated by
            // ", ", so {"A", ""} shows as "A, ".
            if (rows != 1)
            {
                string keyString = "";
                foreach (string key in keyValues)
                {
                    if (keyString.Length != 0)
                        keyString += ", ";

                    keyString += key;
                }
                throw new Exception(String.Format(Resources.DeleteFailedExceptionMessage,
                    TableDisplayName, keyString));
            }
        }

        private string _dbfTableName;
        private string _infFilename;
        private string _infRenamed;
        protected DbfConnection _connection;
        protected DataSet _dataset;
        protected DataTable _table;
        bool _changed = false;
        bool _updated = false;
        private DataColumn[] _primaryKeyColumns;
        /// <summary>
        /// Null until the first Remove; DeleteRecords skips the delete step while it is null.
        /// </summary>
        private List<string[]> _deleteKeyValues;
    }
}
