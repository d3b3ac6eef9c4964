using System;
using System.Data;

namespace Torleren.Vellelia.Data
{
	/// <summary>
	/// One changed row of a <see cref="ProjectDataSet"/>, sent to the server to be applied there.
	/// </summary>
	[Serializable]
	public sealed class RowChange
	{
		readonly string tableName;
		readonly DataRowState rowState;
		readonly object[] values;

		/// <summary>
		/// Takes the table, the state and the values of a changed row; a deleted row gives its
		/// original values, so that the server can find it by key.
		/// </summary>
		public RowChange(DataRow row)
		{
			if (row == null)
				throw new ArgumentNullException("row");

			tableName = row.Table.TableName;
			rowState = row.RowState;
			values = new object[row.Table.Columns.Count];
			DataRowVersion version = rowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
			for (int i = 0; i < values.Length; i++)
				values[i] = row[i, version];
		}

		/// <summary>
		/// Gets the name of the table of the row.
		/// </summary>
		public string TableName
		{
			get { return tableName; }
		}

		/// <summary>
		/// Gets whether the row was added, modified or deleted.
		/// </summary>
		public DataRowState RowState
		{
			get { return rowState; }
		}

		/// <summary>
		/// Gets the column values of the row, in column order.
		/// </summary>
		public object[] Values
		{
			get { return values; }
		}
	}
}
