/*
 * Typed view of one row of the VARIABLE table. Each property maps to one DataColumn cached by
 * VariableTable, reading through StringValue and writing the string straight back into the
 * DataRow. All values, including the zero and full-scale fields, are handled as plain strings.
 * ToString produces the label/value text logged for the row.
 */
using System;
using System.Data;
using System.Resources;

using Torleren.PelnoVik.Migration;
using Torleren.PelnoVik.Migration.Properties;

namespace Torleren.PelnoVik.Dbf
{
	class VariableRow : DbfRow 
	{
		private VariableTable table;

		public VariableRow(VariableTable _table, DataRow _row) : base(_row, _table)
		{
			table = _table;
		}

		/// <summary>
		/// Name and Cluster are the two key columns VariableTable hands to its base, so a name only
		/// identifies a row within its cluster.
		/// </summary>
		public string Name
		{
			get {return StringValue(this._row[table.NameColumn]); }
			set {this._row[table.NameColumn] = value; }
		}

		public string Cluster
		{
			get { return StringValue(this._row[table.ClusterColumn]); }
			set { this._row[table.ClusterColumn] = value; }
		}

		public string Type
		{
			get { return StringValue(this._row[table.TypeColumn]); }
			set { this._row[table.TypeColumn] = value; }
		}

		public string Unit
		{
			get { return StringValue(this._row[table.UnitColumn]); }
			set { this._row[table.UnitColumn] = value; }
		}

		/// <summary>
		/// Backed by the dbf column ADDR, as mapped in VariableTable.
		/// </summary>
		public string Address
		{
			get { return StringValue(this._row[table.AddressColumn]); }
			set { this._row[table.AddressColumn] = value; }
		}

		/// <summary>
		/// RawZero, RawFull, EngZero and EngFull are passed through as text; no parsing, conversion
		/// or range check happens here.
		/// </summary>
		public string RawZero
		{
			get { return StringValue(this._row[table.RawZeroColumn]); }
			set { this._row[table.RawZeroColumn] = value; }
		}

		public string RawFull
		{
			get { return StringValue(this._row[table.RawFullColumn]); }
			set { this._row[table.RawFullColumn] = value; }
		}

		public string EngZero
		{
			get { return StringValue(this._row[table.EngZeroColumn]); }
			set { this._row[table.EngZeroColumn] = value; }
		}

		public string EngFull
		{
			get { return StringValue(this._row[table.EngFullColumn]); }
			set { this._row[table.EngFullColumn] = value; }
		}

		public string EngUnits
		{
			get { return StringValue(this._row[table.EngUnitsColumn]); }
			set { this._row[table.EngUnitsColumn] = value; }
		}

		public string Format
		{
			get { return StringValue(this._row[table.FormatColumn]); }
			set { this._row[table.FormatColumn] = value; }
		}

		public string Comment
		{
			get { return StringValue(this._row[table.CommentColumn]); }
			set { this._row[table.CommentColumn] = value; }
		}

		/// <summary>
		/// The logged pairs are name, cluster and unit, enough to tell apart two variables sharing
		/// a name in different clusters; unit is also the column VariableTable.RemoveUnit deletes
		/// by.
		/// </summary>
		public override string ToString()
		{
			Logger.CSV csv = new Logger.CSV();
			csv.Add(Resources.LogLabelName, Name);
			csv.Add(Resources.LogLabelCluster, Cluster);
			csv.Add(Resources.LogLabelUnit, this.Unit);
			return csv.ToString();
		}
	}

}
