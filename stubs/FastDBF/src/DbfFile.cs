// Stand-in for the FastDBF library (SocialExplorer.IO.FastDBF), which the package registry does not serve.
// Written from its callers in this tree: opens, reads and writes dBASE III (.DBF) files.
using System;
using System.IO;
using System.Text;

namespace SocialExplorer.IO.FastDBF
{
	public class DbfFile
	{
		private readonly Encoding mEncoding;
		private FileStream mStream;
		private DbfHeader mHeader;
		private bool mHeaderWritten;
		private int mReadIndex;
		private bool mChanged;

		public DbfFile(Encoding anEncoding)
		{
			mEncoding = anEncoding;
		}

		/// <summary>Header of the open file; a new file gets an empty one to add fields to.</summary>
		public DbfHeader Header { get { return mHeader; } }

		/// <summary>
		/// Opens an existing table (FileMode.Open) or starts a new, empty one (FileMode.Create or
		/// CreateNew); the header of a new table is written with the first record or on Close.
		/// </summary>
		public void Open(string aPath, FileMode aMode)
		{
			mStream = new FileStream(aPath, aMode, FileAccess.ReadWrite, FileShare.Read);
			mReadIndex = 0;
			if (mStream.Length > 0)
			{
				mHeader = DbfHeader.Read(new BinaryReader(mStream, mEncoding), mEncoding);
				mHeaderWritten = true;
			}
			else
			{
				mHeader = new DbfHeader(mEncoding);
				mHeaderWritten = false;
			}
		}

		/// <summary>
		/// Reads the record at anIndex into aRecord; false past the last record.
		/// </summary>
		private bool Read(int anIndex, DbfRecord aRecord)
		{
			if (anIndex < 0 || anIndex >= mHeader.RecordCount)
			{
				return false;
			}
			mStream.Seek(mHeader.HeaderLength + (long)anIndex * mHeader.RecordLength, SeekOrigin.Begin);
			byte[] data = aRecord.Data;
			int read = 0;
			while (read < data.Length)
			{
				int n = mStream.Read(data, read, data.Length - read);
				if (n <= 0)
				{
					throw new EndOfStreamException("The table ends inside record " + anIndex);
				}
				read += n;
			}
			aRecord.RecordIndex = anIndex;
			mReadIndex = anIndex + 1;
			return true;
		}

		/// <summary>Reads the record after the last one read.</summary>
		public bool ReadNext(DbfRecord aRecord)
		{
			return Read(mReadIndex, aRecord);
		}

		/// <summary>
		/// Writes aRecord back at its index if it came from this file, else appends it.
		/// </summary>
		public void Write(DbfRecord aRecord)
		{
			WriteHeader();
			mChanged = true;
			int index = (aRecord.RecordIndex >= 0 && aRecord.RecordIndex < mHeader.RecordCount) ? aRecord.RecordIndex : mHeader.RecordCount;
			mStream.Seek(mHeader.HeaderLength + (long)index * mHeader.RecordLength, SeekOrigin.Begin);
			mStream.Write(aRecord.Data, 0, aRecord.Data.Length);
			if (index == mHeader.RecordCount)
			{
				mHeader.RecordCount++;
				mStream.WriteByte(0x1A);
			}
			aRecord.RecordIndex = index;
		}

		/// <summary>Writes the header (record count, field list) at the start of the file.</summary>
		private void WriteHeader()
		{
			mStream.Seek(0, SeekOrigin.Begin);
			BinaryWriter writer = new BinaryWriter(mStream, mEncoding);
			mHeader.Write(writer);
			writer.Flush();
			if (!mHeaderWritten && mStream.Length == mHeader.HeaderLength)
			{
				mStream.WriteByte(0x1A);
			}
			mHeaderWritten = true;
		}

		public void Close()
		{
			if (mStream != null)
			{
				// A table that was only read is left as it was.
				if (mChanged || !mHeaderWritten)
				{
					WriteHeader();
					mStream.SetLength(mHeader.HeaderLength + (long)mHeader.RecordCount * mHeader.RecordLength + 1);
				}
				mStream.Close();
				mChanged = false;
				mStream = null;
			}
		}
	}
}
