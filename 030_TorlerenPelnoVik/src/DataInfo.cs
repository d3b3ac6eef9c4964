using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// A table that a template section reads or writes: its accessor, and for an output the
		/// rows generated for it, its key fields and the key pattern of the records that belong to
		/// the template (its group).
		/// </summary>
		internal class DataInfo
		{
			public IDataAccessor mDataAccessor;
			public DataTable mGeneratedData;
			public string[] mKeyColumns = new string[0];
			public string mGroupKey;

			/// <summary>
			/// A field value as the table will hold it: trimmed and cut to the field width.
			/// </summary>
			public string ValueOf(DataRow aRow, DataColumn aField)
			{
				string value = aRow.Table.Columns.Contains(aField.ColumnName) ? aRow[aField.ColumnName].ToString().Trim() : string.Empty;
				return (0 < aField.MaxLength && value.Length > aField.MaxLength) ? value.Substring(0, aField.MaxLength).TrimEnd() : value;
			}

			/// <summary>The key fields of a row joined by tabs, as DbfDataAccessor.KeyOf.</summary>
			public string KeyOf(DataRow aRow)
			{
				DataColumnCollection fields = mDataAccessor.RelevantFields;
				return string.Join("\t", mKeyColumns.Select(k => ValueOf(aRow, fields[k])));
			}

			/// <summary>True when a relevant field of the generated row differs from the record.</summary>
			public bool Differs(DataRow aGenerated, DataRow aRecord)
			{
				return mDataAccessor.RelevantFields.Cast<DataColumn>().Any(f => ValueOf(aGenerated, f) != ValueOf(aRecord, f));
			}
		}

		/// <summary>
		/// The input table and the tables that the template reads.
		/// </summary>
		internal class InputDataInfo
		{
			public DataInfo mInputDataInfo;
			public List<DataInfo> mTableDataInfos = new List<DataInfo>();

			public void Open()
			{
				mInputDataInfo.mDataAccessor.Open();
				mTableDataInfos.ForEach(t => t.mDataAccessor.Open());
			}

			public void Close()
			{
				foreach (DataInfo info in mTableDataInfos.Concat(new[] { mInputDataInfo }))
				{
					if (info.mDataAccessor.IsOpen())
					{
						info.mDataAccessor.Close();
					}
				}
			}
		}

		/// <summary>
		/// The output tables by output section name.
		/// </summary>
		internal class OutputDataInfo
		{
			public Dictionary<string, DataInfo> mOutputDataInfos = new Dictionary<string, DataInfo>();

			/// <summary>Closes what is still open, writing what changed.</summary>
			public void Release()
			{
				foreach (DataInfo info in mOutputDataInfos.Values)
				{
					if (info.mDataAccessor.IsOpen())
					{
						info.mDataAccessor.Close();
					}
				}
			}
		}
	}
}
