/*
 * Wraps one DataRow of the USERS table so the migration code can read and write each user field by
 * property. Every property looks up its DataColumn through the owning UsersTable. It reads the
 * value through the inherited StringValue helper and writes the new value straight back into the
 * row. ToString builds the short label-and-value text that Logger writes into the record column of
 * a log line.
 */
using System;
using System.Data;
using System.Resources;

using Torleren.PelnoVik.Migration;
using Torleren.PelnoVik.Migration.Properties;

namespace Torleren.PelnoVik.Dbf
{
	public class UsersRow : DbfRow
	{
		/// <summary>
		/// Kept as the typed UsersTable so the properties can reach its named Column accessors; the
		/// same object is also passed to the base constructor.
		/// </summary>
		private UsersTable table;

		public UsersRow(UsersTable _table, DataRow _row) : base(_row, _table)
		{
			table = _table;
		}

		/// <summary>
		/// NAME is the only key column UsersTable hands to its base, so changing Name changes which
		/// user this row stands for.
		/// </summary>
		public string Name
		{
			get { return StringValue(this._row[table.NameColumn]); }
			set { this._row[table.NameColumn] = value; }
		}

		public string Full_Name
		{
			get { return StringValue(this._row[table.Full_NameColumn]); }
			set { this._row[table.Full_NameColumn] = value; }
		}

		public string Password
		{
			get { return StringValue(this._row[table.PasswordColumn]); }
			set { this._row[table.PasswordColumn] = value; }
		}

		public string Access
		{
			get { return StringValue(this._row[table.AccessColumn]); }
			set { this._row[table.AccessColumn] = value; }
		}

		/// <summary>
		/// The PRIV_G through EXIT_FUNC columns may be absent from the file, leaving the matching
		/// table column null, so callers should check UsersTable.HasUserSecurityInformation before
		/// touching these properties.
		/// </summary>
		public string Priv_g
		{
			get { return StringValue(this._row[table.Priv_gColumn]); }
			set { this._row[table.Priv_gColumn] = value; }
		}

		public string Priv_1
		{
			get { return StringValue(this._row[table.Priv_1Column]); }
			set { this._row[table.Priv_1Column] = value; }
		}

		public string Priv_2
		{
			get { return StringValue(this._row[table.Priv_2Column]); }
			set { this._row[table.Priv_2Column] = value; }
		}

		public string Priv_3
		{
			get { return StringValue(this._row[table.Priv_3Column]); }
			set { this._row[table.Priv_3Column] = value; }
		}

		public string Priv_4
		{
			get { return StringValue(this._row[table.Priv_4Column]); }
			set { this._row[table.Priv_4Column] = value; }
		}

		public string Priv_5
		{
			get { return StringValue(this._row[table.Priv_5Column]); }
			set { this._row[table.Priv_5Column] = value; }
		}

		public string Priv_6
		{
			get { return StringValue(this._row[table.Priv_6Column]); }
			set { this._row[table.Priv_6Column] = value; }
		}

		public string Priv_7
		{
			get { return StringValue(this._row[table.Priv_7Column]); }
			set { this._row[table.Priv_7Column] = value; }
		}

		public string Priv_8
		{
			get { return StringValue(this._row[table.Priv_8Column]); }
			set { this._row[table.Priv_8Column] = value; }
		}

		public string Entry_Func
		{
			get { return StringValue(this._row[table.Entry_FuncColumn]); }
			set { this._row[table.Entry_FuncColumn] = value; }
		}

		public string Exit_Func
		{
			get { return StringValue(this._row[table.Exit_FuncColumn]); }
			set { this._row[table.Exit_FuncColumn] = value; }
		}

		public string Comment
		{
			get { return StringValue(this._row[table.CommentColumn]); }
			set { this._row[table.CommentColumn] = value; }
		}

		/// <summary>
		/// Type and Roles are not part of HasUserSecurityInformation, so their presence is not
		/// checked anywhere in this class pair.
		/// </summary>
		public string Type
		{
			get{ return StringValue(_row[table.TypeColumn]); }
			set{ _row[table.TypeColumn] = value; }
		}

		public string Roles
		{
			get{ return StringValue(_row[table.RolesColumn]); }
			set{ _row[table.RolesColumn] = value; }
		}

		/// <summary>
		/// Only name, full name and roles go into the log text; the password and privilege fields
		/// never reach the log. For Name "jo", Full_Name "Jo Ray" and an empty Roles, the result is
		/// three label/value pairs joined by the resource comma, the last with an empty value.
		/// </summary>
		public override string ToString()
		{
			Logger.CSV csv = new Logger.CSV();
			csv.Add(Resources.LogLabelName, Name);
			csv.Add(Resources.LogLabelFullName, Full_Name);
			csv.Add(Resources.LogLabelRoles, Roles);
			return csv.ToString();
		}
	}
}
