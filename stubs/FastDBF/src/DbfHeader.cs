// Stand-in for the FastDBF library (SocialExplorer.IO.FastDBF), which the package registry does not serve.
// Written from its callers in this tree: the dBASE III file header (version, date, counts, field list).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SocialExplorer.IO.FastDBF
{
	public class DbfHeader
	{
		private readonly List<DbfColumn> mColumns = new List<DbfColumn>();
		private readonly Encoding mEncoding;

		public DbfHeader(Encoding anEncoding)
		{
			mEncoding = anEncoding;
		}

		public int ColumnCount { get { return mColumns.Count; } }

		/// <summary>Number of records in the file, deleted ones included.</summary>
		public int RecordCount { get; internal set; }

		/// <summary>Header bytes: 32, 32 per field, and the 0x0D terminator.</summary>
		internal int HeaderLength { get { return 32 + 32 * mColumns.Count + 1; } }

		/// <summary>Record bytes: the deletion flag and every field.</summary>
		internal int RecordLength
		{
			get
			{
				int length = 1;
				foreach (DbfColumn column in mColumns)
				{
					length += column.Length;
				}
				return length;
			}
		}

		public DbfColumn this[int anIndex] { get { return mColumns[anIndex]; } }

		internal Encoding Encoding { get { return mEncoding; } }

		/// <summary>Adds a field; only allowed before the first record is written.</summary>
		public void AddColumn(DbfColumn aColumn)
		{
			if (RecordCount > 0)
			{
				throw new InvalidOperationException("Fields cannot be added to a table that holds records.");
			}
			aColumn.DataAddress = RecordLength;
			mColumns.Add(aColumn);
		}

		/// <summary>Index of the field with that name (case ignored), or -1.</summary>
		public int FindColumn(string aName)
		{
			return mColumns.FindIndex(c => string.Equals(c.Name, aName, StringComparison.OrdinalIgnoreCase));
		}

		internal void Write(BinaryWriter aWriter)
		{
			DateTime now = DateTime.Now;
			aWriter.Write((byte)0x03);
			aWriter.Write((byte)(now.Year - 1900));
			aWriter.Write((byte)now.Month);
			aWriter.Write((byte)now.Day);
			aWriter.Write(RecordCount);
			aWriter.Write((short)HeaderLength);
			aWriter.Write((short)RecordLength);
			aWriter.Write(new byte[20]);
			foreach (DbfColumn column in mColumns)
			{
				byte[] name = new byte[11];
				Encoding.ASCII.GetBytes(column.Name.ToUpperInvariant(), 0, column.Name.Length, name, 0);
				aWriter.Write(name);
				aWriter.Write((byte)column.ColumnTypeChar);
				aWriter.Write(0);
				aWriter.Write((byte)column.Length);
				aWriter.Write((byte)column.DecimalCount);
				aWriter.Write(new byte[14]);
			}
			aWriter.Write((byte)0x0D);
		}

		internal static DbfHeader Read(BinaryReader aReader, Encoding anEncoding)
		{
			DbfHeader header = new DbfHeader(anEncoding);
			byte version = aReader.ReadByte();
			if ((version & 0x07) != 0x03)
			{
				throw new InvalidDataException(string.Format("Not a dBASE III table (version byte 0x{0:X2}).", version));
			}
			aReader.ReadBytes(3);
			int recordCount = aReader.ReadInt32();
			int headerLength = aReader.ReadInt16();
			aReader.ReadInt16();
			aReader.ReadBytes(20);
			int fieldCount = (headerLength - 33) / 32;
			for (int i = 0; i < fieldCount; i++)
			{
				byte[] descriptor = aReader.ReadBytes(32);
				if (descriptor[0] == 0x0D)
				{
					break;
				}
				int nameLength = Array.IndexOf(descriptor, (byte)0, 0, 11);
				string name = Encoding.ASCII.GetString(descriptor, 0, nameLength < 0 ? 11 : nameLength);
				DbfColumn.DbfColumnType type = DbfColumn.TypeOf((char)descriptor[11]);
				header.AddColumn(new DbfColumn(name, type, descriptor[16], descriptor[17]));
			}
			header.RecordCount = recordCount;
			aReader.BaseStream.Seek(headerLength, SeekOrigin.Begin);
			return header;
		}
	}
}
