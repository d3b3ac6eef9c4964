// Stand-in for the FastDBF library (SocialExplorer.IO.FastDBF), which the package registry does not serve.
// Written from its callers in this tree: one fixed-width record of a dBASE table.
using System;

namespace SocialExplorer.IO.FastDBF
{
	public class DbfRecord
	{
		private readonly DbfHeader mHeader;
		private readonly byte[] mData;

		public DbfRecord(DbfHeader aHeader)
		{
			mHeader = aHeader;
			mData = new byte[aHeader.RecordLength];
			Clear();
		}

		/// <summary>Zero-based position in the file; -1 for a record not read from or written to it.</summary>
		public int RecordIndex { get; internal set; } = -1;

		public bool IsDeleted
		{
			get { return mData[0] == (byte)'*'; }
			set { mData[0] = value ? (byte)'*' : (byte)' '; }
		}

		/// <summary>
		/// Field text without its padding. Setting pads it to the width (numbers to the right) and
		/// cuts what does not fit.
		/// </summary>
		public string this[int aColumn]
		{
			get
			{
				DbfColumn column = mHeader[aColumn];
				string text = mHeader.Encoding.GetString(mData, column.DataAddress, column.Length);
				return column.ColumnType == DbfColumn.DbfColumnType.Character ? text.TrimEnd(' ', '\0') : text.Trim(' ', '\0');
			}
			set
			{
				DbfColumn column = mHeader[aColumn];
				string text = value ?? string.Empty;
				byte[] bytes = mHeader.Encoding.GetBytes(text);
				int count = Math.Min(bytes.Length, column.Length);
				bool rightAligned = column.ColumnType == DbfColumn.DbfColumnType.Number || column.ColumnType == DbfColumn.DbfColumnType.Float;
				for (int i = 0; i < column.Length; i++)
				{
					mData[column.DataAddress + i] = (byte)' ';
				}
				Buffer.BlockCopy(bytes, 0, mData, column.DataAddress + (rightAligned ? column.Length - count : 0), count);
			}
		}

		public string this[string aColumnName]
		{
			get { return this[IndexOf(aColumnName)]; }
			set { this[IndexOf(aColumnName)] = value; }
		}

		/// <summary>Blanks every field and clears the deletion flag.</summary>
		public void Clear()
		{
			for (int i = 0; i < mData.Length; i++)
			{
				mData[i] = (byte)' ';
			}
		}

		internal byte[] Data { get { return mData; } }

		private int IndexOf(string aColumnName)
		{
			int index = mHeader.FindColumn(aColumnName);
			if (index < 0)
			{
				throw new ArgumentException("No field named " + aColumnName, "aColumnName");
			}
			return index;
		}
	}
}
