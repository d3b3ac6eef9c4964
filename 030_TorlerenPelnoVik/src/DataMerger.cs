using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Torleren.PelnoVik.TagGen.Resources;

namespace Torleren.PelnoVik
{
	namespace TagGen
	{
		/// <summary>
		/// Brings the generated rows of one output into its table. Rows and records are matched
		/// by key; the records of the template (its group) are those whose key matches the
		/// output's key pattern.
		/// Add inserts rows whose key is new. Merge also updates records that differ and deletes
		/// the group's records that were not generated. Delete deletes the group; Unlink blanks
		/// the group's link fields. MergeXor writes nothing and returns what Merge would change.
		/// </summary>
		internal static class DataMerger
		{
			public static ProgressCallBackWrapper ProgressCallBack { get; set; }

			public static void Add(DataInfo aDataInfo, UpdateStatistics aStatistics, DataRowFormatter aFormatter)
			{
				update(aDataInfo, aStatistics, aFormatter, false, null);
			}

			public static void Merge(DataInfo aDataInfo, UpdateStatistics aStatistics, DataRowFormatter aFormatter)
			{
				update(aDataInfo, aStatistics, aFormatter, true, null);
			}

			public static void MergeXor(DataInfo aDataInfo, ref DataTable rData, UpdateStatistics aStatistics, DataRowFormatter aFormatter)
			{
				update(aDataInfo, aStatistics, aFormatter, true, rData);
			}

			public static void Delete(DataInfo aDataInfo, UpdateStatistics aStatistics, DataRowFormatter aFormatter)
			{
				IDataAccessor accessor = aDataInfo.mDataAccessor;
				accessor.Open();
				accessor.Select(aDataInfo.mGroupKey);
				while (accessor.Read())
				{
					Logger.Log(LogLevel.Verbose, aFormatter.GetDataRowString(Localised.RecordDeleted, accessor.GetCurrentRecord()));
				}
				accessor.Select(aDataInfo.mGroupKey);
				aStatistics.mNrDeletes += accessor.DeleteAll();
				accessor.Close();
				Logger.Log(LogLevel.Verbose, string.Format(Localised.AllRowsHaveBeenDeleted, accessor.DataSource));
			}

			public static void Unlink(DataInfo aDataInfo, UpdateStatistics aStatistics, DataRowFormatter aFormatter)
			{
				DataTable links = new DataTable();
				foreach (DataColumn column in aDataInfo.mGeneratedData.Columns)
				{
					if (column.ExtendedProperties.ContainsKey(ColumnProperty.Value) && aDataInfo.mDataAccessor.RelevantFields.Contains(column.ColumnName))
					{
						links.Columns.Add(column.ColumnName).ExtendedProperties[ColumnProperty.Value] = column.ExtendedProperties[ColumnProperty.Value];
					}
				}

				IDataAccessor accessor = aDataInfo.mDataAccessor;
				accessor.Open();
				accessor.Select(aDataInfo.mGroupKey);
				aStatistics.mNrUpdates += accessor.UpdateAll(links.Columns);
				accessor.Close();
				Logger.Log(LogLevel.Verbose, string.Format(Localised.AllRowsHaveBeenUnlinked, accessor.DataSource));
			}

			/// <summary>
			/// Inserts the new rows and, when merging, updates the changed ones and deletes the
			/// group's records that were not generated; with a result table, records the rows
			/// there instead of changing the data source.
			/// </summary>
			private static void update(DataInfo aDataInfo, UpdateStatistics aStatistics, DataRowFormatter aFormatter, bool aMerge, DataTable aResult)
			{
				IDataAccessor accessor = aDataInfo.mDataAccessor;
				string progressText = string.Format(Localised.UpdatingDataTable, accessor.DataSource);
				accessor.Open();
				try
				{
					Dictionary<string, DataRow> records = new Dictionary<string, DataRow>(StringComparer.OrdinalIgnoreCase);
					while (accessor.Read())
					{
						records[aDataInfo.KeyOf(accessor.GetCurrentRecord())] = accessor.GetCurrentRecord();
					}

					HashSet<string> generatedKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					DataRowCollection rows = aDataInfo.mGeneratedData.Rows;
					int position = 0;
					foreach (DataRow row in rows)
					{
						string key = aDataInfo.KeyOf(row);
						generatedKeys.Add(key);
						DataRow record;
						if (!records.TryGetValue(key, out record))
						{
							Logger.Log(LogLevel.Verbose, aFormatter.GetDataRowString(Localised.RecordAdded, row));
							if (null != aResult) aResult.ImportRow(row); else accessor.Insert(row);
							aStatistics.mNrInserts++;
						}
						else if (aMerge && aDataInfo.Differs(row, record))
						{
							Logger.Log(LogLevel.Verbose, aFormatter.GetDataRowString(Localised.RecordUpdated, row));
							if (null != aResult) aResult.ImportRow(row); else accessor.Update(row);
							aStatistics.mNrUpdates++;
						}
						updateProgress(++position, rows.Count, progressText);
					}

					if (aMerge)
					{
						accessor.Select(aDataInfo.mGroupKey);
						while (accessor.Read())
						{
							DataRow record = accessor.GetCurrentRecord();
							if (generatedKeys.Contains(aDataInfo.KeyOf(record)))
							{
								continue;
							}
							Logger.Log(LogLevel.Verbose, aFormatter.GetDataRowString(Localised.RecordDeleted, record));
							if (null != aResult)
							{
								DataRow gone = aResult.NewRow();
								foreach (DataColumn field in accessor.RelevantFields)
								{
									gone[field.ColumnName] = record[field.ColumnName];
								}
								aResult.Rows.Add(gone);
							}
							else
							{
								accessor.Delete();
							}
							aStatistics.mNrDeletes++;
						}
					}
				}
				catch (DataAccessorException)
				{
					throw;
				}
				catch (Exception e)
				{
					throw new DataAccessorException(string.Format(Localised.TagMergeFailure, accessor.DataSource, e.Message), e);
				}
				accessor.Close();
			}

			private static void updateProgress(int aPos, int aTotal, string aText)
			{
				if (null != ProgressCallBack)
				{
					ProgressCallBack.SetProgress(aPos, aTotal, aText);
				}
			}
		}
	}
}
