using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Constants;

namespace Torleren.Vellelia.General.Server.Views
{
	/// <summary>
	/// How a view field's values are summarised.
	/// </summary>
	public enum RecordAction
	{
		None,
		Average,
		Sum,
		Count
	}

	/// <summary>
	/// Where a view field's value comes from: the record itself, or the joined records.
	/// </summary>
	public enum RecordSource
	{
		Set,
		Action
	}

	/// <summary>
	/// A table of a view: the records of reporting points, joined to the primary table on
	/// fields.
	/// </summary>
	[TypeConverter(typeof(ExpandableObjectConverter))]
	public class ViewTable
	{
		/// <summary>
		/// Joins a field of this table to a field of the primary table.
		/// </summary>
		public class Join
		{
			public Join(string primaryField, string field)
			{
				PrimaryField = primaryField;
				Field = field;
			}

			public string PrimaryField { get; private set; }
			public string Field { get; private set; }
		}

		public string Name { get; set; }
		public ModuleDescriptor ModuleDescriptor { get; set; }
		public string ViewName { get; set; }
		public Item[] SourceData { get; set; }
		public Join[] Joins { get; set; }

		/// <summary>
		/// Reads the records of the table's reporting points.
		/// </summary>
		internal DataTable Read(QueryFlags flags)
		{
			DataTable table = null;
			foreach (Item item in SourceData)
			{
				FilterValues filter = new FilterValues();
				filter[FieldConstants.InvariantDisplayName.Location] = item.FullName;
				DataTable records = DataRepository.GetDataRepository(item.Project).GetDataManager(item.GetType().Assembly)
					.GetSamplesByFilter(ModuleDescriptor, filter, flags).Tables[0];
				if (table == null)
				{
					table = records;
				}
				else
				{
					table.Merge(records, false, MissingSchemaAction.Add);
				}
			}
			return table;
		}
	}

	/// <summary>
	/// A column of a view.
	/// </summary>
	public class ViewField
	{
		public RecordAction Action { get; set; }
		public bool CanPaste { get; set; }
		public bool CanShow { get; set; }
		public bool CanEdit { get; set; }
		public RecordSource DataSource { get; set; }
		public string DisplayFormat { get; set; }
		public StringSet DisplayName { get; set; }
		public string Name { get; set; }
		public string SourceField { get; set; }
		public string SummaryMethod { get; set; }
		public string SystemDataType { get; set; }
		public string Table { get; set; }
		public string Units { get; set; }
	}

	/// <summary>
	/// A view of records: the primary table's records, with values taken from the records of
	/// the secondary tables that join them.
	/// </summary>
	public class View
	{
		public ViewTable PrimaryTable { get; set; }
		public ViewTable[] SecondaryTables { get; set; }
		public ViewField[] Fields { get; set; }

		/// <summary>
		/// Gets the descriptors of the view's fields.
		/// </summary>
		public FieldDescriptorCollection FieldDescriptors
		{
			get
			{
				FieldDescriptorCollection descriptors = new FieldDescriptorCollection();
				foreach (ViewField viewField in Fields ?? new ViewField[0])
				{
					if (viewField != null)
					{
						descriptors.Add(new FieldDescriptor(viewField.Name, viewField.SystemDataType == null ? typeof(string) : Type.GetType(viewField.SystemDataType))
						{
							DisplayNames = viewField.DisplayName,
							CanShow = viewField.CanShow,
							DisplayFormat = viewField.DisplayFormat,
							SummaryMethod = viewField.SummaryMethod,
							Units = viewField.Units
						});
					}
				}
				return descriptors;
			}
		}

		/// <summary>
		/// Reads the view: a "Data" table with the record's id, location and a column a field.
		/// </summary>
		public DataSet Query(QueryFlags flags, FilterValues filterValues)
		{
			DataTable primary = PrimaryTable.Read(flags);
			DataTable result = new DataTable("Data");
			result.Columns.Add(FieldConstants.Name.Id, typeof(int));
			result.Columns.Add("ObjectId", typeof(string));
			ViewField[] fields = (Fields ?? new ViewField[0]).Where(f => f != null).ToArray();
			foreach (ViewField field in fields)
			{
				if (!result.Columns.Contains(field.Name))
				{
					result.Columns.Add(field.Name, typeof(object));
				}
			}
			DataTable[] secondaries = (SecondaryTables ?? new ViewTable[0]).Select(t => t.Read(flags)).ToArray();
			foreach (DataRow record in primary.Rows)
			{
				if (!matches(record, filterValues))
				{
					continue;
				}
				DataRow row = result.NewRow();
				row[FieldConstants.Name.Id] = record[FieldConstants.Name.Id];
				row["ObjectId"] = record["ObjectId"];
				foreach (ViewField field in fields)
				{
					object value = DBNull.Value;
					if (field.DataSource == RecordSource.Set)
					{
						value = primary.Columns.Contains(field.SourceField) ? record[field.SourceField] : DBNull.Value;
					}
					else
					{
						int index = Array.FindIndex(SecondaryTables, t => t.Name == field.Table);
						DataRow joined = index < 0 ? null : join(record, SecondaryTables[index], secondaries[index]);
						if (joined != null && joined.Table.Columns.Contains(field.SourceField))
						{
							value = joined[field.SourceField];
						}
					}
					row[field.Name] = value;
				}
				result.Rows.Add(row);
			}
			DataSet dataSet = new DataSet();
			dataSet.Tables.Add(result);
			return dataSet;
		}

		static DataRow join(DataRow record, ViewTable table, DataTable rows)
		{
			foreach (DataRow candidate in rows.Rows)
			{
				bool all = table.Joins != null && table.Joins.Length > 0;
				foreach (ViewTable.Join join in table.Joins ?? new ViewTable.Join[0])
				{
					all &= record.Table.Columns.Contains(join.PrimaryField) && rows.Columns.Contains(join.Field)
						&& Equals(Convert.ToString(record[join.PrimaryField]), Convert.ToString(candidate[join.Field]));
				}
				if (all)
				{
					return candidate;
				}
			}
			return null;
		}

		static bool matches(DataRow record, FilterValues filterValues)
		{
			foreach (string name in filterValues.Names)
			{
				if (name == FieldConstants.InvariantDisplayName.Location || name == FieldConstants.InvariantDisplayName.Deleted)
				{
					continue;
				}
				if (!record.Table.Columns.Contains(name) || Convert.ToString(record[name], System.Globalization.CultureInfo.InvariantCulture) != filterValues[name])
				{
					return false;
				}
			}
			return true;
		}
	}
}
