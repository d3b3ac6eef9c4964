using System;
using System.Data;
using System.Globalization;
using Torleren.Common;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common.Constants;
using Torleren.Vellelia.General.Common.Data;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.FilterParser;
using Torleren.Vellelia.General.Server.DataDelivery;

namespace Torleren.Vellelia.General.Server
{
	/// <summary>
	/// Stores and reads a module's records through the repository's stored procedures; each
	/// module derives its own, named after the module ("KnowledgeDataManager").
	/// </summary>
	public abstract class DataManager
	{
		/// <summary>
		/// The stored procedures of a module's data tables; <see cref="GetCodeName"/> gives the
		/// module's name of each.
		/// </summary>
		protected internal enum ProcedureCall
		{
			InsertSample,
			InsertDataField,
			InsertDataFieldWithComment,
			UpdateDataFieldByName,
			GetDataFieldId,
			UpdateSample,
			CreateAuditSet,
			GetData
		}

		/// <summary>
		/// The set id of a call that creates no set.
		/// </summary>
		public const int NoSetId = -1;

		/// <summary>
		/// How often a submission is tried when the store reports a conflict.
		/// </summary>
		const int tries = 3;

		protected DataManager(DataRepository dataRepository)
		{
			ArgumentCheck.IsNotNull(dataRepository, "dataRepository");
			DataRepository = dataRepository;
		}

		public DataRepository DataRepository { get; private set; }

		/// <summary>
		/// Gets the name of the manager in messages.
		/// </summary>
		public string ProcessorName { get { return GetType().Name; } }

		/// <summary>
		/// Gets the module name that prefixes the module's stored procedures.
		/// </summary>
		protected string ModuleName
		{
			get
			{
				string name = GetType().Name;
				return name.EndsWith("DataManager", StringComparison.Ordinal) ? name.Substring(0, name.Length - "DataManager".Length) : name;
			}
		}

		/// <summary>
		/// Stores a submission.
		/// </summary>
		public void ProcessDataSubmission(DataSubmission data)
		{
			OnProcessDataSubmission(data);
		}

		/// <summary>
		/// Reads the module's records: the sample and field tables, with the module's data added.
		/// </summary>
		public DataSet GetData(FieldDescriptorCollection descriptors)
		{
			DataSet dataSet = DataRepository.ExecuteDataSet(null, GetCodeName(ProcedureCall.GetData));
			AddModuleData(dataSet, descriptors);
			return dataSet;
		}

		/// <summary>
		/// Reads the records of the module that match the filter: a "Data" table with a row a
		/// record, its sample's columns (the set id also as "Id") and a column a field. Deleted
		/// records are left out unless the flags include them.
		/// </summary>
		public DataSet GetSamplesByFilter(ModuleDescriptor module, FilterValues filterValues, QueryFlags queryFlags)
		{
			DataSet stored = DataRepository.ExecuteDataSet(null, GetCodeName(ProcedureCall.GetData));
			DataTable samples = stored.Tables[TableName.Sample];
			DataTable fields = stored.Tables[TableName.Field];
			DataTable result = samples.Clone();
			result.TableName = TableName.Data;
			result.PrimaryKey = null;
			result.Columns["SetId"].AutoIncrement = false;
			result.Columns.Add(FieldConstants.Name.Id, typeof(int));
			foreach (DataRow field in fields.Rows)
			{
				string name = (string)field["Field"];
				if (!result.Columns.Contains(name))
				{
					result.Columns.Add(name, typeof(string));
				}
			}
			foreach (DataRow sample in samples.Rows)
			{
				DataRow row = result.NewRow();
				foreach (DataColumn column in samples.Columns)
				{
					row[column.ColumnName] = sample[column];
				}
				row[FieldConstants.Name.Id] = sample["SetId"];
				foreach (DataRow field in fields.Rows)
				{
					if (Equals(field["SetId"], sample["SetId"]))
					{
						row[(string)field["Field"]] = field["DataValue"];
					}
				}
				if (matches(row, filterValues, queryFlags))
				{
					result.Rows.Add(row);
				}
			}
			DataSet dataSet = new DataSet();
			dataSet.Tables.Add(result);
			return dataSet;
		}

		static bool matches(DataRow row, FilterValues filterValues, QueryFlags queryFlags)
		{
			DataColumnCollection columns = row.Table.Columns;
			bool isDeleted = columns.Contains("IsDeleted") && Equals(row["IsDeleted"], true);
			if ((queryFlags & QueryFlags.IncludeDeletedSets) == 0 && isDeleted)
			{
				return false;
			}
			foreach (string name in filterValues.Names)
			{
				if (name == FieldConstants.InvariantDisplayName.Deleted)
				{
					if (bool.Parse(filterValues[name]) != isDeleted)
					{
						return false;
					}
					continue;
				}
				// A location filter names one location or several; a row matches any of them.
				bool isLocation = name == FieldConstants.InvariantDisplayName.Location;
				string column = isLocation ? "ObjectId" : name;
				string value = columns.Contains(column) && row[column] != DBNull.Value ? Convert.ToString(row[column], CultureInfo.InvariantCulture) : null;
				if (value == null || (isLocation
					? !Array.Exists(LocationFilterParser.Parse(filterValues[name], RegionalSettings.InvariantRegionalSettings), filter => filter.Location == value)
					: value != filterValues[name]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Gets the query engine of the module's views.
		/// </summary>
		public QueryEngine GetModuleQueryEngine(ModuleDescriptor module)
		{
			return GetQueryEngine(module);
		}

		protected virtual QueryEngine GetQueryEngine(ModuleDescriptor module)
		{
			return new StandardQueryEngine(module);
		}

		/// <summary>
		/// Makes a record of a captured submission.
		/// </summary>
		public virtual VelleliaRecord ConvertToVelleliaRecord(ReportingPoint reportingPoint, ReportingPointDataSubmission dataSubmission)
		{
			VelleliaRecord record = new VelleliaRecord();
			foreach (DataSubmissionValue value in dataSubmission.Values.Values)
			{
				record[value.Name].Actual.RawValue = value.Value;
			}
			return record;
		}

		/// <summary>
		/// Makes a record of edited data.
		/// </summary>
		public virtual VelleliaRecord ConvertToVelleliaRecord(ReportingPoint reportingPoint, EditedDataDescriptorCollection editedData, int setId)
		{
			VelleliaRecord record = new VelleliaRecord();
			foreach (System.Collections.DictionaryEntry entry in editedData)
			{
				EditedDataDescriptor descriptor = (EditedDataDescriptor)entry.Value;
				record[descriptor.Name].Actual.RawValue = descriptor.EditedValue;
			}
			return record;
		}

		/// <summary>
		/// Stores a submission of a type the module knows.
		/// </summary>
		protected abstract void OnProcessDataSubmission(DataSubmission data);

		/// <summary>
		/// Adds the module's own columns or tables to data that was read.
		/// </summary>
		protected virtual void AddModuleData(DataSet dataset, FieldDescriptorCollection descriptors)
		{
		}

		/// <summary>
		/// Runs the handler in a transaction, committed when it returns and rolled back when it
		/// throws; a conflict in the store is tried again.
		/// </summary>
		protected void ProcessDataSubmissionWithRetry(DataSubmissionHandler handler, IDataSubmission data)
		{
			for (int attempt = 1; ; attempt++)
			{
				IDbTransaction transaction = DataRepository.BeginTransaction();
				try
				{
					handler(transaction, data);
					transaction.Commit();
					return;
				}
				catch (DBConcurrencyException)
				{
					transaction.Rollback();
					if (attempt == tries)
					{
						throw;
					}
				}
				catch
				{
					transaction.Rollback();
					throw;
				}
				finally
				{
					transaction.Dispose();
				}
			}
		}

		/// <summary>
		/// Gets the module's name of a stored procedure.
		/// </summary>
		protected string GetCodeName(ProcedureCall procedureCall)
		{
			return ModuleName + "_" + procedureCall;
		}

		/// <summary>
		/// Creates the audit set of an edit; returns its handle.
		/// </summary>
		protected int CreateAuditSet(IDbTransaction transaction, string userName, string comment)
		{
			return Convert.ToInt32(DataRepository.ExecuteNonQuery(transaction, GetCodeName(ProcedureCall.CreateAuditSet), userName, comment),
				CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Updates a value of a sample, or its field of that name when the sample has no such
		/// column; false when there is no such sample or the name is its id.
		/// </summary>
		protected bool UpdateSample(IDbTransaction transaction, EditedDataDescriptor data, object auditLogHandle)
		{
			return Convert.ToInt32(DataRepository.ExecuteNonQuery(transaction, GetCodeName(ProcedureCall.UpdateSample),
				data.SetId, data.Name, data.EditedValue, auditLogHandle), CultureInfo.InvariantCulture) != 0;
		}

		/// <summary>
		/// Gives the text a value is stored as: invariant, dates in ISO 8601 form.
		/// </summary>
		protected internal static object FormatValueForStorage(object value)
		{
			if (value == null || value == DBNull.Value)
			{
				return null;
			}
			if (value is DateTime)
			{
				return ((DateTime)value).ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture);
			}
			return Convert.ToString(value, DisplayFormatInfo.InvariantDisplayFormat);
		}
	}
}
