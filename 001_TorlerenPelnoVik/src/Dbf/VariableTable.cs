/*
 * Binds the VARIABLE dbf table to VariableRow objects by caching its twelve columns once at
 * construction; the rows then use the public Column accessors. NAME and CLUSTER together are
 * handed to the base as the key. Besides row access, it offers a bulk delete by unit that runs SQL
 * through the shared connection. On disposal it asks for the NAME index to be rebuilt when the
 * base reports changes.
 */
using System;

using Torleren.PelnoVik.Dbf;
using System.Data;
using Torleren.PelnoVik.Migration.Properties;

namespace Torleren.PelnoVik.Dbf
{
	class VariableTable : DbfTable< VariableRow >
	{
		private DataColumn _nameColumn;
		private DataColumn _clusterColumn;
		private DataColumn _typeColumn;
		private DataColumn _unitColumn;
		private DataColumn _addressColumn;
		private DataColumn _rawZeroColumn;
		private DataColumn _rawFullColumn;
		private DataColumn _engZeroColumn;
		private DataColumn _engFullColumn;
		private DataColumn _engUnitsColumn;
		private DataColumn _formatColumn;
		private DataColumn _commentColumn;

		public VariableTable(DbfConnection _connection) : base(_connection)
		{
			_nameColumn         = _table.Columns["NAME"];
			_clusterColumn      = _table.Columns["CLUSTER"];
			_typeColumn					= _table.Columns["TYPE"];
			_unitColumn					= _table.Columns["UNIT"];
			// The address property maps to the dbf field ADDR, not ADDRESS, so this lookup must
			// follow the file's own field name.
			_addressColumn			= _table.Columns["ADDR"];
			_rawZeroColumn			= _table.Columns["RAW_ZERO"];
			_rawFullColumn			= _table.Columns["RAW_FULL"];
			_engZeroColumn			= _table.Columns["ENG_ZERO"];
			_engFullColumn			= _table.Columns["ENG_FULL"];
			_engUnitsColumn			= _table.Columns["ENG_UNITS"];
			_formatColumn				= _table.Columns["FORMAT"];
			_commentColumn			= _table.Columns["COMMENT"];
			// Two columns form the key here, unlike UsersTable, so NAME on its own may repeat
			// across clusters.
			this.PrimaryKeyColumns = new DataColumn[] { _nameColumn, _clusterColumn };
		}

		public DataColumn NameColumn { get { return _nameColumn; } }
		public DataColumn ClusterColumn { get { return _clusterColumn; } }
		public DataColumn TypeColumn { get { return _typeColumn; } }
		public DataColumn UnitColumn { get { return _unitColumn; } }
		public DataColumn AddressColumn { get { return _addressColumn; } }
		public DataColumn RawZeroColumn { get { return _rawZeroColumn; } }
		public DataColumn RawFullColumn { get { return _rawFullColumn; } }
		public DataColumn EngZeroColumn { get { return _engZeroColumn; } }
		public DataColumn EngFullColumn { get { return _engFullColumn; } }
		public DataColumn EngUnitsColumn { get { return _engUnitsColumn; } }
		public DataColumn FormatColumn { get { return _formatColumn; } }
		public DataColumn CommentColumn { get { return _commentColumn; } }

		protected override VariableRow SubClassRow(DataRow row)
		{
			return new VariableRow(this, row);
		}

		/// <summary>
		/// Raw table name used in the SQL built by RemoveUnit; TableDisplayName is the localized
		/// text for logs.
		/// </summary>
		protected override string TableName
		{
			get { return "VARIABLE"; }
		}

		public override string TableDisplayName
		{
			get { return Resources.LogTableVariable; }
		}

		/// <summary>
		/// base.Dispose runs first, and Reindex follows only when Updated is set, so an untouched
		/// table is not reindexed.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();

			if (this.Updated)
				Reindex("NAME");
		}

		/// <summary>
		/// Deletes every row whose UNIT equals the given name in one statement sent through the
		/// connection rather than through this table's rows. For unit IO the text is: delete from
		/// VARIABLE where [unit] = 'IO'.
		/// </summary>
		public void RemoveUnit(String unitName)
		{
			// Doubling single quotes keeps a name such as O'Brien inside the SQL literal; null is
			// treated as an empty name. An exact comparison is used, so % and _ are ordinary characters.
			string safeUnitName = (unitName ?? "").Replace("'", "''");
			base._connection.Execute("delete from " + this.TableName + " where [unit] = '" + safeUnitName + "'");
		}

	}
}
