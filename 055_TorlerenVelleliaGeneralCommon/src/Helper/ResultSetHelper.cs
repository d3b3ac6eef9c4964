using System;
using System.Collections.Specialized;
using System.Data;
using Torleren.Vellelia.General.Common.Data;

namespace Torleren.Vellelia.General.Common.Helper
{
	/// <summary>
	/// Reads and fills result sets of queries: the set table holds one row a record.
	/// </summary>
	public static class ResultSetHelper
	{
		/// <summary>
		/// Gets the set table: the data table, else the first one.
		/// </summary>
		public static DataTable FindSetTable(DataSet dataSet)
		{
			return dataSet.Tables[TableName.Data] ?? (dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null);
		}

		/// <summary>
		/// Sets the default value of a column in the set table's first row, adding the column.
		/// </summary>
		public static void AddDefaultValue(DataSet dataSet, string name, QueryFlags queryFlags, TableType tableType, object value, Type dataType)
		{
			DataTable table = FindSetTable(dataSet);
			if (!table.Columns.Contains(name))
			{
				table.Columns.Add(name, dataType);
			}
			if (table.Rows.Count == 0)
			{
				table.Rows.Add(table.NewRow());
			}
			table.Rows[0][name] = value ?? DBNull.Value;
		}
	}

	/// <summary>
	/// Builds data tables.
	/// </summary>
	public static class DataSetHelper
	{
		/// <summary>
		/// Makes a one-column table of the strings.
		/// </summary>
		public static DataTable ConvertToDataTable(StringCollection values)
		{
			DataTable table = new DataTable("Values");
			table.Columns.Add("Value", typeof(string));
			foreach (string value in values)
			{
				table.Rows.Add(value);
			}
			return table;
		}
	}
}
