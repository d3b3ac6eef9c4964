using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// Reads and writes one dBASE table for a template section. The table is read when the
		/// accessor is made; Open selects all its records, Select narrows them to the group of a
		/// key pattern, and Close writes the table back if anything changed.
		/// </summary>
		internal class DbfDataAccessor : IDataAccessor
		{
			private IDataSource mSource;
			private string mPath;
			private DataTable mRelevant = new DataTable();
			private string[] mKeyColumns;
			private List<DataRow> mSelection = new List<DataRow>();
			private int mPosition = -1;
			private bool mOpen;
			private bool mModified;

			/// <summary>
			/// aFieldNames are the fields of the template section; those that the table has are
			/// the relevant fields. aKeyColumns are the fields that make a record's key.
			/// </summary>
			public DbfDataAccessor(string aPath, IEnumerable<string> aFieldNames, IEnumerable<string> aKeyColumns)
			{
				mPath = aPath;
				mSource = new DbfDataSource(aPath);
				try
				{
					mSource.Load();
				}
				catch (Exception e)
				{
					throw new DataAccessorException(string.Format(Localised.ErrorDAInitialise, aPath, e.Message), e);
				}

				DataColumnCollection columns = mSource.Storage.Columns;
				foreach (string name in aFieldNames)
				{
					if (columns.Contains(name) && !mRelevant.Columns.Contains(name))
					{
						DataColumn column = columns[name];
						mRelevant.Columns.Add(column.ColumnName, typeof(string)).MaxLength = column.MaxLength;
					}
				}
				mKeyColumns = aKeyColumns.Select(k => columns.Contains(k) ? columns[k].ColumnName : k).ToArray();
			}

			public int NrRecords
			{
				get { return mSelection.Count; }
			}

			public DataColumnCollection RelevantFields
			{
				get { return mRelevant.Columns; }
			}

			public string DataSource
			{
				get { return mPath; }
			}

			public void Open()
			{
				if (mOpen)
				{
					throw new DataAccessorException(string.Format(Localised.ErrorDAConnectionAlreadyOpen, mPath));
				}
				mOpen = true;
				Select(null);
			}

			public void Close()
			{
				if (mModified)
				{
					try
					{
						mSource.Store();
					}
					catch (Exception e)
					{
						throw new DataAccessorException(string.Format(Localised.TagWriteFailure, mPath, e.Message), e);
					}
					mModified = false;
				}
				mOpen = false;
				mSelection.Clear();
				mPosition = -1;
			}

			public bool IsOpen()
			{
				return mOpen;
			}

			/// <summary>
			/// Selects the records whose key matches the wildcard pattern (all records for none)
			/// and goes before the first of them.
			/// </summary>
			public bool Select(string groupKey)
			{
				Regex pattern = null;
				if (!string.IsNullOrEmpty(groupKey))
				{
					string expression;
					if (!Tokenizer.TransformPatternToRegularExpression(groupKey, out expression))
					{
						throw new InformationException(string.Format(Localised.ErrorTransformPattern, groupKey));
					}
					pattern = new Regex(expression, RegexOptions.IgnoreCase);
				}
				mSelection = mSource.Storage.Rows.Cast<DataRow>()
					.Where(r => DataRowState.Deleted != r.RowState && (null == pattern || pattern.IsMatch(KeyOf(r))))
					.ToList();
				mPosition = -1;
				return 0 != mSelection.Count;
			}

			/// <summary>Moves to the next selected record; false at the end or when closed.</summary>
			public bool Read()
			{
				if (!mOpen)
				{
					return false;
				}
				do
				{
					++mPosition;
				}
				while (mPosition < mSelection.Count && DataRowState.Deleted == mSelection[mPosition].RowState);
				return mPosition < mSelection.Count;
			}

			public DataRow GetCurrentRecord()
			{
				if (mPosition < 0 || mPosition >= mSelection.Count)
				{
					throw new DataAccessorException(string.Format(Localised.ErrorDANoCurrentRecord, mPath));
				}
				return mSelection[mPosition];
			}

			public void Insert(DataRow dataRow)
			{
				try
				{
					DataRow row = mSource.Storage.NewRow();
					foreach (DataColumn column in mSource.Storage.Columns)
					{
						row[column] = string.Empty;
					}
					CopyRelevant(dataRow, row);
					mSource.Storage.Rows.Add(row);
					mModified = true;
				}
				catch (Exception e)
				{
					throw new DataAccessorException(string.Format(Localised.ErrorDAInsert, mPath, e.Message), e);
				}
			}

			/// <summary>
			/// Writes the relevant fields of dataRow into the record with the same key.
			/// </summary>
			public void Update(DataRow dataRow)
			{
				string key = KeyOf(dataRow);
				DataRow row = mSource.Storage.Rows.Cast<DataRow>()
					.FirstOrDefault(r => DataRowState.Deleted != r.RowState && string.Equals(KeyOf(r), key, StringComparison.OrdinalIgnoreCase));
				if (null == row)
				{
					throw new DataAccessorException(string.Format(Localised.ErrorDAUpdate, mPath, key));
				}
				CopyRelevant(dataRow, row);
				mModified = true;
			}

			/// <summary>
			/// Sets the given fields of every selected record to the value each field carries in
			/// its ColumnProperty.Value property; returns the number of records.
			/// </summary>
			public int UpdateAll(DataColumnCollection fields)
			{
				int count = 0;
				try
				{
					foreach (DataRow row in mSelection.Where(r => DataRowState.Deleted != r.RowState))
					{
						foreach (DataColumn field in fields)
						{
							row[field.ColumnName] = Fit(field.ColumnName, field.ExtendedProperties[ColumnProperty.Value] as string);
						}
						++count;
					}
				}
				catch (Exception e)
				{
					throw new DataAccessorException(string.Format(Localised.ErrorDAUpdateAll, mPath, e.Message), e);
				}
				mModified |= 0 != count;
				return count;
			}

			public void Delete()
			{
				try
				{
					GetCurrentRecord().Delete();
					mModified = true;
				}
				catch (Exception e)
				{
					throw new DataAccessorException(string.Format(Localised.ErrorDADelete, mPath, e.Message), e);
				}
			}

			public int DeleteAll()
			{
				List<DataRow> rows = mSelection.Where(r => DataRowState.Deleted != r.RowState).ToList();
				try
				{
					rows.ForEach(r => r.Delete());
				}
				catch (Exception e)
				{
					throw new DataAccessorException(string.Format(Localised.ErrorDADeleteAll, mPath, e.Message), e);
				}
				mModified |= 0 != rows.Count;
				return rows.Count;
			}

			/// <summary>
			/// The key of a record or generated row: its key fields, trimmed and cut to the field
			/// widths, joined by tabs.
			/// </summary>
			public string KeyOf(DataRow aRow)
			{
				return string.Join("\t", mKeyColumns.Select(k => Fit(k, aRow.Table.Columns.Contains(k) ? aRow[k].ToString() : string.Empty)));
			}

			/// <summary>
			/// The text that the field will hold for aValue: trimmed and cut to the field width.
			/// </summary>
			public string Fit(string aColumn, string aValue)
			{
				string value = (aValue ?? string.Empty).Trim();
				int width = mSource.Storage.Columns.Contains(aColumn) ? mSource.Storage.Columns[aColumn].MaxLength : -1;
				return (0 < width && value.Length > width) ? value.Substring(0, width).TrimEnd() : value;
			}

			private void CopyRelevant(DataRow aSource, DataRow aTarget)
			{
				foreach (DataColumn column in mRelevant.Columns)
				{
					if (aSource.Table.Columns.Contains(column.ColumnName))
					{
						aTarget[column.ColumnName] = Fit(column.ColumnName, aSource[column.ColumnName].ToString());
					}
				}
			}
		}
	}
}
