/*
 * Holds a dBASE table in memory as string columns, reading and writing it through FastDBF with
 * code page 1252. Load reads the file without its deleted records, sorts it by the key column and
 * only then keeps it as storage. Store sorts again and rewrites the file through a temporary copy.
 * The key column is mKeyColumn when set and otherwise the first column. Sort, Locate and
 * CompareData all use it, and Locate and CompareData switch to column 0 while local comparison is
 * on. The hash methods run MD5 over tab-joined row text.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

using SocialExplorer.IO.FastDBF;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// A dBASE (.DBF) table held in memory as a DataTable of text columns, one per field, each
		/// as wide as its field (MaxLength). Deleted records are not loaded and are dropped when
		/// the table is saved.
		/// </summary>
		internal class DbfDataSource : IDataSource
		{
			/// <summary>Extended property of a column: the dBASE type letter of its field.</summary>
			private const string FieldType = "DbfType";
			/// <summary>
			/// The decimal count is kept so SaveData can recreate numeric fields as they were.
			/// </summary>
			private const string FieldDecimals = "DbfDecimals";

			private static readonly Encoding theEncoding = Encoding.GetEncoding(1252);

			private string mPath;
			private DataTable mStorage;
			/// <summary>
			/// When this is null, GetKeyColumn falls back to the first column.
			/// </summary>
			private string mKeyColumn;
			private bool mLocalCompare;
			/// <summary>
			/// Each entry is a value and a note, filled by CompareData.
			/// </summary>
			private List<string[]> mDifferences = new List<string[]>();

			public DbfDataSource(string aPath)
			{
				mPath = aPath;
			}

			public string Name
			{
				get { return Path.GetFileName(mPath); }
			}

			public int Rows
			{
				get { return (null != mStorage) ? mStorage.Rows.Count : 0; }
			}

			public DataTable Storage
			{
				get { return mStorage; }
			}

			public void Load()
			{
				DataTable data = null;
				// LoadData builds into a local table, so if it throws, the previous storage stays
				// in place.
				LoadData(ref data);
				Sort(data);
				mStorage = data;
			}

			public void Store()
			{
				Sort(mStorage);
				SaveData(mStorage);
			}

			public void LoadData(ref DataTable rData)
			{
				DbfFile file = new DbfFile(theEncoding);
				file.Open(mPath, FileMode.Open);
				try
				{
					rData = new DataTable(Name);
					DbfHeader header = file.Header;
					for (int i = 0; i < header.ColumnCount; i++)
					{
						// Every field becomes a string column whatever its dBASE type, and
						// MaxLength records the field width that DbfDataAccessor.Fit cuts values
						// to.
						DataColumn column = rData.Columns.Add(header[i].Name, typeof(string));
						column.MaxLength = header[i].Length;
						column.ExtendedProperties[FieldType] = header[i].ColumnTypeChar;
						column.ExtendedProperties[FieldDecimals] = header[i].DecimalCount;
					}

					DbfRecord record = new DbfRecord(header);
					// The values array is reused for each record, and Rows.Add copies it into a
					// new row.
					object[] values = new object[header.ColumnCount];
					while (file.ReadNext(record))
					{
						if (record.IsDeleted)
						{
							continue;
						}
						for (int i = 0; i < values.Length; i++)
						{
							values[i] = record[i];
						}
						rData.Rows.Add(values);
					}
					// AcceptChanges marks the loaded rows Unchanged.
					rData.AcceptChanges();
				}
				finally
				{
					file.Close();
				}
			}

			/// <summary>
			/// Orders the rows by the key column.
			/// </summary>
			public void Sort(DataTable aData)
			{
				string key = GetKeyColumn(aData);
				if (null == key)
				{
					return;
				}
				// Select with the default row state returns only current rows, so rows marked
				// Deleted are lost when the rows are cleared. Sorting is by text, so "10" comes
				// before "9".
				DataRow[] sorted = aData.Select(string.Empty, string.Format("[{0}] ASC", key));
				List<object[]> values = sorted.Select(r => r.ItemArray).ToList();
				// The rows are added back in the Added state, which replaces the Unchanged state
				// set by LoadData.
				aData.Rows.Clear();
				foreach (object[] row in values)
				{
					aData.Rows.Add(row);
				}
			}

			/// <summary>
			/// Writes the rows to a new file beside the table, with the table's fields, then puts
			/// it in the table's place.
			/// </summary>
			public void SaveData(DataTable aData)
			{
				string temporary = mPath + ".tmp";
				DbfFile file = new DbfFile(theEncoding);
				file.Open(temporary, FileMode.Create);
				try
				{
					foreach (DataColumn column in aData.Columns)
					{
						// A column without the stored properties is written as a character field
						// with no decimals, and as 254 wide when its MaxLength is not positive.
						// The letters N, F, L and D map to number, float, boolean and date.
						char type = (column.ExtendedProperties[FieldType] as char?) ?? 'C';
						int decimals = (column.ExtendedProperties[FieldDecimals] as int?) ?? 0;
						DbfColumn.DbfColumnType dbfType =
							  ('N' == type) ? DbfColumn.DbfColumnType.Number
							: ('F' == type) ? DbfColumn.DbfColumnType.Float
							: ('L' == type) ? DbfColumn.DbfColumnType.Boolean
							: ('D' == type) ? DbfColumn.DbfColumnType.Date
							: DbfColumn.DbfColumnType.Character;
						file.Header.AddColumn(new DbfColumn(column.ColumnName, dbfType, 0 < column.MaxLength ? column.MaxLength : 254, decimals));
					}
					foreach (DataRow row in aData.Rows)
					{
						// Rows marked Deleted are not written, so they disappear from the file.
						if (DataRowState.Deleted == row.RowState)
						{
							continue;
						}
						DbfRecord record = new DbfRecord(file.Header);
						for (int i = 0; i < aData.Columns.Count; i++)
						{
							record[i] = row[i].ToString();
						}
						file.Write(record);
					}
				}
				finally
				{
					file.Close();
				}
				// The original file is overwritten only once the temporary file has been written
				// and closed, and an exception during writing leaves it as it was.
				File.Copy(temporary, mPath, true);
				File.Delete(temporary);
				// This removes the rows marked Deleted from memory and marks the rest Unchanged.
				aData.AcceptChanges();
			}

			public void Dump(StreamWriter aStream)
			{
				aStream.WriteLine(string.Join("\t", mStorage.Columns.Cast<DataColumn>().Select(c => c.ColumnName)));
				foreach (DataRow row in mStorage.Rows)
				{
					if (DataRowState.Deleted != row.RowState)
					{
						aStream.WriteLine(string.Join("\t", row.ItemArray));
					}
				}
			}

			public DataTable GetReadOnlyDataCopy()
			{
				// The columns of the copy are made read-only, and the storage itself stays
				// editable.
				DataTable copy = mStorage.Copy();
				foreach (DataColumn column in copy.Columns)
				{
					column.ReadOnly = true;
				}
				return copy;
			}

			public DataTable GetEditableDataCopy()
			{
				return mStorage.Copy();
			}

			public void MergeEditableDataCopy(DataTable aData, bool anAcceptChanges)
			{
				// Storage becomes a copy, so later edits to aData do not reach it.
				mStorage = aData.Copy();
				if (anAcceptChanges)
				{
					mStorage.AcceptChanges();
				}
			}

			public string CalculateHashSignatureForData(DataTable aData)
			{
				try
				{
					// Each row becomes one line of tab-joined values, and the MD5 runs over all
					// the lines together.
					StringBuilder text = new StringBuilder();
					foreach (DataRow row in aData.Rows)
					{
						text.AppendLine(RowText(row));
					}
					return Md5(text.ToString());
				}
				catch (Exception)
				{
					// Any failure gives an empty signature instead of an exception.
					return string.Empty;
				}
			}

			public string[] CalculateHashSignaturesForRows(DataTable aData)
			{
				try
				{
					return aData.Rows.Cast<DataRow>().Select(r => Md5(RowText(r))).ToArray();
				}
				catch (Exception)
				{
					return new string[0];
				}
			}

			public void SetKeyColumn(string aKeyColumn)
			{
				mKeyColumn = aKeyColumn;
			}

			public string GetKeyColumn()
			{
				return GetKeyColumn(mStorage);
			}

			public void SetLocalCompareProperty(bool aProperty)
			{
				mLocalCompare = aProperty;
			}

			public bool GetLocalCompareProperty()
			{
				return mLocalCompare;
			}

			/// <summary>
			/// Rows whose key column (column 0 when comparing locally) equals, or with
			/// anExactMatchFlag false contains, the value.
			/// </summary>
			public DataRow[] Locate(string aTemplateValue, bool anIgnoreCaseFlag, bool anExactMatchFlag, bool aMatchAllOccurrancesFlag)
			{
				// When not comparing locally, the column is the key column found by name.
				int column = mLocalCompare ? 0 : mStorage.Columns.IndexOf(GetKeyColumn());
				StringComparison comparison = anIgnoreCaseFlag ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
				IEnumerable<DataRow> found = mStorage.Rows.Cast<DataRow>().Where(r => DataRowState.Deleted != r.RowState).Where(r =>
					anExactMatchFlag ? string.Equals(r[column].ToString(), aTemplateValue, comparison)
					                 : 0 <= r[column].ToString().IndexOf(aTemplateValue, comparison));
				// Without aMatchAllOccurrancesFlag, only the first match in storage order is
				// returned, and after Load or Store that order is key order.
				return (aMatchAllOccurrancesFlag ? found : found.Take(1)).ToArray();
			}

			public string GetPrintableContentOf(string aFilePath)
			{
				return File.ReadAllText(aFilePath, Encoding.UTF8);
			}

			public int NumberOfDifferences
			{
				get { return mDifferences.Count; }
			}

			public string SummaryOfDifferences
			{
				get { return string.Join(Environment.NewLine, mDifferences.Select(d => string.Format("{0}: {1}", d[0], d[1]))); }
			}

			public string[,] GetArrayOfDifferences()
			{
				string[,] result = new string[mDifferences.Count, 2];
				for (int i = 0; i < mDifferences.Count; i++)
				{
					result[i, 0] = mDifferences[i][0];
					result[i, 1] = mDifferences[i][1];
				}
				return result;
			}

			/// <summary>
			/// Compares the iterated values with the key values of the rows: a value with no row
			/// and a row with no value are each a difference.
			/// </summary>
			public bool CompareData(IIterator<Result> anIterator)
			{
				mDifferences.Clear();
				// Duplicate keys in the rows count once. With rows A and B and iterated values A
				// and C, the result is "C: not in …" and "B: only in …".
				HashSet<string> rows = new HashSet<string>(Locate(string.Empty, false, false, true)
					.Select(r => r[mLocalCompare ? 0 : mStorage.Columns.IndexOf(GetKeyColumn())].ToString()));
				HashSet<string> seen = new HashSet<string>();
				anIterator.Reset();
				while (anIterator.MoveNext())
				{
					string value = anIterator.Current;
					seen.Add(value);
					// A missing value that the iterator yields twice is recorded twice.
					if (!rows.Contains(value))
					{
						mDifferences.Add(new[] { value, "not in " + Name });
					}
				}
				foreach (string value in rows.Where(v => !seen.Contains(v)))
				{
					mDifferences.Add(new[] { value, "only in " + Name });
				}
				return 0 != mDifferences.Count;
			}

			private string GetKeyColumn(DataTable aData)
			{
				if (null != mKeyColumn)
				{
					return mKeyColumn;
				}
				// With no table or no columns there is no key, so Sort leaves the rows as they
				// are.
				return (null != aData && 0 < aData.Columns.Count) ? aData.Columns[0].ColumnName : null;
			}

			private static string RowText(DataRow aRow)
			{
				// Values are converted with the current culture; loaded columns are strings, so
				// their text does not change.
				return string.Join("\t", aRow.ItemArray.Select(v => Convert.ToString(v, CultureInfo.CurrentCulture)));
			}

			private static string Md5(string aText)
			{
				using (MD5 md5 = MD5.Create())
				{
					// The hash is two lowercase hex digits per byte, 32 characters for MD5.
					return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(aText)).Select(b => b.ToString("x2")));
				}
			}
		}
	}
}
