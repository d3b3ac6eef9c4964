/*
 * Binds the USERS dbf table to typed UsersRow objects. The constructor looks up each expected
 * column by name once and caches it. UsersRow then reads and writes through the public Column
 * accessors. SubClassRow is the hook the base DbfTable uses to wrap each DataRow.
 * HasUserSecurityInformation tells callers whether the optional privilege and entry/exit columns
 * exist in this particular file.
 */
using System.Data;

using Torleren.PelnoVik.Dbf;
using Torleren.PelnoVik.Migration.Properties;

namespace Torleren.PelnoVik.Dbf
{
	public class UsersTable : DbfTable< UsersRow >
	{
		/// <summary>
		/// Each cached column is null when the file has no column of that name, because the string
		/// indexer of DataColumnCollection returns null rather than throwing.
		/// </summary>
		private DataColumn _nameColumn;
		private DataColumn _full_nameColumn;
		private DataColumn _passwordColumn;
		private DataColumn _accessColumn;
		private DataColumn _priv_gColumn;
		private DataColumn _priv_1Column;
		private DataColumn _priv_2Column;
		private DataColumn _priv_3Column;
		private DataColumn _priv_4Column;
		private DataColumn _priv_5Column;
		private DataColumn _priv_6Column;
		private DataColumn _priv_7Column;
		private DataColumn _priv_8Column;
		private DataColumn _entry_funcColumn;
		private DataColumn _exit_funcColumn;
		private DataColumn _commentColumn;
		private DataColumn _typeColumn;
		private DataColumn _rolesColumn;

		public UsersTable(DbfConnection _connection) : base(_connection)
		{
			_nameColumn = _table.Columns["NAME"];
			_full_nameColumn = _table.Columns["FULL_NAME"];
			_passwordColumn = _table.Columns["PASSWORD"];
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
			_typeColumn = _table.Columns["TYPE"];
			_rolesColumn = _table.Columns["ROLES"];
			// NAME alone is handed to the base as the key, unlike VariableTable, which uses name
			// and cluster together.
			this.PrimaryKeyColumns = new DataColumn[] { _nameColumn };
		}

		public DataColumn NameColumn { get { return _nameColumn; } }
		public DataColumn Full_NameColumn { get { return _full_nameColumn; } }
		public DataColumn PasswordColumn { get { return _passwordColumn; } }
		public DataColumn AccessColumn { get { return _accessColumn; } }
		public DataColumn Priv_gColumn { get { return _priv_gColumn; } }
		public DataColumn Priv_1Column { get { return _priv_1Column; } }
		public DataColumn Priv_2Column { get { return _priv_2Column; } }
		public DataColumn Priv_3Column { get { return _priv_3Column; } }
		public DataColumn Priv_4Column { get { return _priv_4Column; } }
		public DataColumn Priv_5Column { get { return _priv_5Column; } }
		public DataColumn Priv_6Column { get { return _priv_6Column; } }
		public DataColumn Priv_7Column { get { return _priv_7Column; } }
		public DataColumn Priv_8Column { get { return _priv_8Column; } }
		public DataColumn Entry_FuncColumn { get { return _entry_funcColumn; } }
		public DataColumn Exit_FuncColumn { get { return _exit_funcColumn; } }
		public DataColumn CommentColumn { get { return _commentColumn; } }
		public DataColumn TypeColumn { get { return _typeColumn; } }
		public DataColumn RolesColumn { get { return _rolesColumn; } }

		/// <summary>
		/// Called by the base table to wrap a raw DataRow; passing this gives the new row access to
		/// the cached columns above.
		/// </summary>
		protected override UsersRow SubClassRow(DataRow row)
		{
			return new UsersRow(this, row);
		}

		/// <summary>
		/// The localized display name is for log output, while TableName is the raw dbf table name.
		/// </summary>
		public override string TableDisplayName { get { return Resources.LogTableUsers; } }
		protected override string TableName { get { return "USERS"; } }

		/// <summary>
		/// Adds nothing to the base cleanup, unlike VariableTable, which may reindex after it.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}

		/// <summary>
		/// True only when all eleven columns PRIV_G, PRIV_1 to PRIV_8, ENTRY_FUNC and EXIT_FUNC
		/// were found. NAME, TYPE, ROLES and the other columns are not checked, so a file missing
		/// only ROLES still reports true.
		/// </summary>
		public bool HasUserSecurityInformation
		{
			get {
				return null != _priv_gColumn && null != _priv_1Column && null != _priv_2Column && null != _priv_3Column && null != _priv_4Column
					&& null != _priv_5Column && null != _priv_6Column && null != _priv_7Column && null != _priv_8Column && null != _entry_funcColumn
					&& null != _exit_funcColumn;
			}
		}
	}
}
