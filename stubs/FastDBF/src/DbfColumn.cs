// Stand-in for the FastDBF library (SocialExplorer.IO.FastDBF), which the package registry does not serve.
// Written from its callers in this tree: a dBASE III column description.
using System;

namespace SocialExplorer.IO.FastDBF
{
	/// <summary>
	/// One field of a dBASE table: name (at most 10 characters), type, width and decimals.
	/// </summary>
	public class DbfColumn
	{
		public enum DbfColumnType { Character, Number, Boolean, Date, Float }

		public DbfColumn(string aName, DbfColumnType aType, int aLength, int aDecimalCount)
		{
			if (string.IsNullOrEmpty(aName) || aName.Length > 10)
			{
				throw new ArgumentException("A dBASE field name has 1 to 10 characters: " + aName, "aName");
			}
			if (aLength < 1 || aLength > 254)
			{
				throw new ArgumentOutOfRangeException("aLength", aLength, "A dBASE field is 1 to 254 bytes wide.");
			}
			Name = aName;
			ColumnType = aType;
			Length = aType == DbfColumnType.Boolean ? 1 : aType == DbfColumnType.Date ? 8 : aLength;
			DecimalCount = aDecimalCount;
		}

		public string Name { get; private set; }
		public DbfColumnType ColumnType { get; private set; }
		public int Length { get; private set; }
		public int DecimalCount { get; private set; }

		/// <summary>Offset of the field inside a record, after the deletion flag byte.</summary>
		public int DataAddress { get; internal set; }

		/// <summary>The type letter stored in the file.</summary>
		public char ColumnTypeChar
		{
			get
			{
				switch (ColumnType)
				{
					case DbfColumnType.Number: return 'N';
					case DbfColumnType.Boolean: return 'L';
					case DbfColumnType.Date: return 'D';
					case DbfColumnType.Float: return 'F';
					default: return 'C';
				}
			}
		}

		internal static DbfColumnType TypeOf(char aTypeChar)
		{
			switch (char.ToUpperInvariant(aTypeChar))
			{
				case 'N': return DbfColumnType.Number;
				case 'L': return DbfColumnType.Boolean;
				case 'D': return DbfColumnType.Date;
				case 'F': return DbfColumnType.Float;
				default: return DbfColumnType.Character;
			}
		}
	}
}
