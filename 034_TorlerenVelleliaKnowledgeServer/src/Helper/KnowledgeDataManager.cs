using System;
using System.Collections;
using System.Data;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Constants;
using Torleren.Vellelia.General.Common.Data;
using Torleren.Vellelia.General.Common.Enums;
using Torleren.Vellelia.General.Common.Helper;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.DataDelivery;
using Torleren.Vellelia.General.Server.Exceptions;
using Torleren.Vellelia.General.Server.Helper;
using Torleren.Vellelia.Knowledge.Server.DataDelivery;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Knowledge.Server.Helper
{
	/// <summary>
	/// Data Manager for the Vellelia.Knowledge.Server assembly
	/// </summary>
	public class KnowledgeDataManager : DataManager, IKnowledgeDataManagerTest
	{
		#region Constructors

		/// <summary>
		/// Initialises a new instance of the KnowledgeDataManager class.
		/// </summary>
		/// <param name="dataRepository">Repository containing integration module data</param>
		public KnowledgeDataManager(DataRepository dataRepository) : base(dataRepository) { }

		#endregion

		#region Override Methods

		/// <summary>
		/// Used by AggregationServer and ReportingPointServer methods to convert the passed
		/// NamedValues into an VelleliaRecord for the PreProcessing and PostProcessing operation.
		/// </summary>
		/// <param name="reportingPoint">The ReportingPoint which defines the VelleliaRecord</param>
		/// <param name="dataSubmission">The parameters string</param>
		/// <returns>VelleliaRecord representing the ReportingPoint</returns>
		public override VelleliaRecord ConvertToVelleliaRecord(ReportingPoint reportingPoint, ReportingPointDataSubmission dataSubmission)
		{
			// Add basic values
			VelleliaRecord data = base.ConvertToVelleliaRecord(reportingPoint, dataSubmission);

			if (dataSubmission is KnowledgeDataSubmission)
			{
				// A KnowledgeDataSubmission supplies both sample time and duration, unlike the
				// update submission handled below, which carries no duration.
				KnowledgeDataSubmission dataSub = (dataSubmission as KnowledgeDataSubmission);
				// Add Knowledge set required values
				data[FieldConstants.Name.SampleDateTime].Actual.RawValue = dataSub.Created;
				// Duration is stored as whole seconds, so 90.6 s becomes 91 and anything under 0.5
				// s becomes 0; spans beyond Int32 seconds overflow on conversion.
				data[FieldConstants.Name.Duration].Actual.RawValue = Convert.ToInt32(dataSub.Duration.TotalSeconds, DisplayFormatInfo.InvariantDisplayFormat);
			}
			else if (dataSubmission is UpdateReportingPointDataSubmission)
			{
				UpdateReportingPointDataSubmission dataSub = (dataSubmission as UpdateReportingPointDataSubmission);
				// Add Knowledge set required values
				data[FieldConstants.Name.SampleDateTime].Actual.RawValue = dataSub.Sample;
			}

			return data;
		}

		/// <summary>
		/// Used by PreProcessing and PostProcessing methods to convert the passed
		/// EditedDataDescriptorCollection into an VelleliaRecord.
		/// </summary>
		/// <param name="reportingPoint">The ReportingPoint which defines the VelleliaRecord</param>
		/// <param name="editedData">EditedDataDescriptorCollection</param>
		/// <param name="setId">Set id of edited data. -1 for a new set.</param>
		/// <returns>VelleliaRecord representing the ReportingPoint</returns>
		public override VelleliaRecord ConvertToVelleliaRecord(ReportingPoint reportingPoint, EditedDataDescriptorCollection editedData, int setId)
		{
			// Add basic values
			VelleliaRecord data = base.ConvertToVelleliaRecord(reportingPoint, editedData, setId);

			// Only fill the sample time when the edited data did not already supply one, so an
			// explicit SampleDateTime edit wins over the collection's UTC time.
			if (data[FieldConstants.Name.SampleDateTime].Actual.RawValue == null)
			{
				// Add Knowledge set required values
				data[FieldConstants.Name.SampleDateTime].Actual.RawValue = editedData.SampleTimeUTC;
			}

			return data;
		}

		#endregion

		#region Insert Methods

		/// <summary>
		/// Inserts the specified KnowledgeDataSubmission into the Vellelia database.
		/// </summary>
		/// <param name="data">KnowledgeDataSubmission for this Knowledge ReportingPoint</param>
		/// <returns>SetID of Knowledge Set</returns>
		public int InsertKnowledgeSet(KnowledgeDataSubmission data)
		{
			// Check for null
			ArgumentCheck.IsNotNull(data, "data");

			// Process in a transaction
			var handler = new DataSubmissionHandler(insertKnowledgeDataSubmissionHandler);
			// SetId is assigned by the handler inside the transaction, so it is only meaningful
			// after this call returns.
			ProcessDataSubmissionWithRetry(handler, data);

			return data.SetId;
		}

		/// <summary>
		/// Inserts the specified EditedDataDescriptorCollection into the Vellelia database.
		/// </summary>
		/// <param name="data">EditedDataDescriptorCollection for this Reporting Point Folder</param>
		/// <returns>SetId of the Edited Data</returns>
		public int InsertKnowledgeSet(EditedDataDescriptorCollection data)
		{
			// Check for null
			ArgumentCheck.IsNotNull(data, "data");

			// Process in a transaction
			var handler = new DataSubmissionHandler(insertKnowledgeEditedDataCollectionHandler);
			// The handler writes the new SetId back onto the collection, which is why it is read
			// from data afterwards.
			ProcessDataSubmissionWithRetry(handler, data);

			return data.SetId;
		}

		#endregion

		#region Update Methods

		/// <summary>
		/// Updates a sample and fields in the Vellelia database according to EditedDataDescriptorCollection.  If the sample and/or fields do
		/// not exist they are created.  The SetId of the EditedDataDescriptorCollection must have been set.
		/// </summary>
		/// <param name="data">EditedDataDescriptorCollection</param>
		/// <returns>SetId of updated record</returns>
		public int UpdateKnowledgeData(EditedDataDescriptorCollection data)
		{
			// Check for null
			ArgumentCheck.IsNotNull(data, "data");

			// Process in a transaction
			var handler = new DataSubmissionHandler(updateKnowledgeEditedDataCollectionHandler);
			// Fields flagged as new are inserted and the rest are updated, all under one audit set
			// created by the handler.
			ProcessDataSubmissionWithRetry(handler, data);

			return data.SetId;
		}

		/// <summary>
		/// Updates data in the Vellelia database according to UpdateReportingPointDataSubmission.  No new samples or fields are created
		/// regardless whether the sample/field exists or not.  The SetId of the EditedDataDescriptorCollection must have been set.
		/// </summary>
		/// <param name="data">UpdateReportingPointDataSubmission</param>
		/// <returns>NoSetId. This method never returns a set id since no new sets/samples are created in this method.</returns>
		public int UpdateKnowledgeData(UpdateReportingPointDataSubmission data)
		{
			// Check for null
			ArgumentCheck.IsNotNull(data, "data");

			// Process in a transaction
			var handler = new DataSubmissionHandler(updateKnowledgeDataSubmissionHandler);
			// This path only updates existing fields or creates missing samples and fields
			// internally, so there is no single set id to hand back.
			ProcessDataSubmissionWithRetry(handler, data);

			// Always returns -1 since no setId can be returned from this method
			return NoSetId;
		}

		#endregion

		#region Protected Instance Methods

		/// <summary>
		/// Adds Vellelia module specific data to a DataSet
		/// </summary>
		/// <param name="dataset">DataSet</param>
		/// <param name="descriptors">Field descriptors</param>
		protected override void AddModuleData(DataSet dataset, FieldDescriptorCollection descriptors)
		{
			// Target pivot runs first: it removes the *.Target rows, so the ID pivot that follows
			// never sees them.
			pivotTargetValues(dataset);

			pivotIDFields(dataset, descriptors);
		}

		/// <summary>
		/// Process the specified data submission.
		/// </summary>
		/// <param name="data">Data to be processed</param>
		protected override void OnProcessDataSubmission(DataSubmission data)
		{
			// Null is rejected here rather than falling to the type checks, where GetType() would
			// throw NullReferenceException.
			if (data == null)
			{
				throw new DataDeliveryInvalidSubmissionException("Null DataSubmission");
			}
			// Exact type match is used, so a subclass of either submission type is rejected by the
			// else branch.
			if (data.GetType() == typeof(KnowledgeDataSubmission))
			{
				InsertKnowledgeSet(data as KnowledgeDataSubmission);
			}
			else if (data.GetType() == typeof(UpdateReportingPointDataSubmission))
			{
				UpdateKnowledgeData(data as UpdateReportingPointDataSubmission);
			}
			else
			{
				throw new DataDeliveryInvalidSubmissionException(ProcessorName + " can't process " + data.GetType().Name);
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The sample is created first because every field row needs its SetId; both run in the
		/// caller's transaction so a failed field undoes the sample.
		/// </summary>
		private void insertKnowledgeDataSubmissionHandler(IDbTransaction transaction, IDataSubmission dataSubmission)
		{
			var dataSub = (KnowledgeDataSubmission)dataSubmission;

			// Create set and associate id with data submission
			dataSub.SetId = insertKnowledgeSample(transaction,
			                                      dataSub.ObjectID,
			                                      dataSub.Created,
			                                      false,
			                                      null,
			                                      dataSub.Duration);

			// Process all field collection values
			foreach (DictionaryEntry dict in dataSub.Values)
			{
				// Add a field data element and associate the identity with the Data Submission
				var fieldData = (DataSubmissionValue)dict.Value;
				insertKnowledgeField(transaction, dataSub.SetId, fieldData);
			}
		}

		private void insertKnowledgeEditedDataCollectionHandler(IDbTransaction transaction, IDataSubmission dataSubmission)
		{
			var dataSub = (EditedDataDescriptorCollection)dataSubmission;

			// Get values out of collection that are about the sample
			string location = dataSub.GetEditedString(FieldConstants.Name.Location);
			DateTime sampleTime = dataSub.GetEditedDateTime(FieldConstants.Name.SampleDateTime);
			// Sample values missing from the edit collection default to manual, zero duration and
			// the submitting user as creator.
			bool isManual = dataSub.GetEditedBoolean(FieldConstants.Name.Manual, true);
			TimeSpan duration = dataSub.GetEditedTimeSpan(FieldConstants.Name.Duration, TimeSpan.Zero);
			string createdBy = dataSub.GetEditedString(FieldConstants.Name.CreatedBy, dataSub.UserName);

			// Create set and associate id with data submission
			dataSub.SetId = insertKnowledgeSample(transaction, location, sampleTime, isManual, createdBy, duration);

			// Process all the editable fields in the collection
			foreach (DictionaryEntry dict in dataSub)
			{
				// Determine the type of table to insert the data into
				var descriptorData = (EditedDataDescriptor)dict.Value;
				switch (descriptorData.BaseTable)
				{
					// Sample-level values were consumed above when the sample row was created, so
					// inserting them again would duplicate data.
					case TableType.Sample:
						// Ignore, it has already been created in insertKnowledgeSample()
						break;
					case TableType.Field:
						insertKnowledgeField(transaction, dataSub.SetId, descriptorData);
						break;
					case TableType.ConversionFactor:
						// Ignore
						break;
					// Any other table type aborts the whole transaction rather than silently
					// dropping the value.
					default:
						throw new NotSupportedException(string.Format(DisplayFormatInfo.InvariantDisplayFormat,
						                                              "Update of [{0}] TableType is not supported",
						                                              descriptorData.BaseTable));
				}
			}
		}

		private void updateKnowledgeEditedDataCollectionHandler(IDbTransaction transaction, IDataSubmission dataSubmission)
		{
			var dataSub = (EditedDataDescriptorCollection)dataSubmission;

			// Audit
			int auditLogHandle = CreateAuditSet(transaction, dataSub.UserName, dataSub.Comment);

			// Process all the editable fields in the collection
			foreach (DictionaryEntry dict in dataSub)
			{
				// Determine the type of table the data is being updated from
				var descriptorData = (EditedDataDescriptor)dict.Value;
				switch (descriptorData.BaseTable)
				{
					case TableType.Sample:
						updateKnowledgeSample(transaction, descriptorData, auditLogHandle);
						break;
					case TableType.Field:
						if (descriptorData.IsNewData)
						{
							// Insert the field
							insertKnowledgeField(transaction, descriptorData.SetId, descriptorData);
						}
						else
						{
							// Updating the field
							updateKnowledgeField(transaction, descriptorData, auditLogHandle);
						}
						break;
					case TableType.ConversionFactor:
						// Ignore
						break;
					default:
						throw new NotSupportedException(string.Format(DisplayFormatInfo.InvariantDisplayFormat,
						                                              "Update of [{0}] TableType is not supported",
						                                              descriptorData.BaseTable));
				}
			}
		}

		private void updateKnowledgeDataSubmissionHandler(IDbTransaction transaction, IDataSubmission dataSubmission)
		{
			var dataSub = (UpdateReportingPointDataSubmission)dataSubmission;

			// Process all field collection values
			foreach (DictionaryEntry dict in dataSub.Values)
			{
				var fieldData = (DataSubmissionValue)dict.Value;
				// Null audit handle: this path records field changes without an audit set.
				updateKnowledgeField(transaction, dataSub.ObjectID, dataSub.Sample, fieldData, null);
			}
		}

		/// <summary>
		/// Pivot the Target values from the Field table & into the Actual fields
		/// </summary>
		/// <param name="dataset">DataSet containing the Field table</param>
		private static void pivotTargetValues(DataSet dataset)
		{
			// Add a computed column which contains the 'ActualField.Target' sort of value
			DataTable fieldTable = dataset.Tables[TableName.Field];
			if (fieldTable != null)
			{
				// Temporary list of rows to be removed after processing
				var rowsToRemove = new ArrayList();

				// Create a fast lookup data view
				var view = new DataView(fieldTable, null, "SetId, Field", DataViewRowState.CurrentRows);

				// Add a column for Target values
				fieldTable.Columns.Add("TargetValue", typeof (string));
				foreach (DataRow row in fieldTable.Rows)
				{
					// Add target value from Actual.Target
					DataRowView[] foundRows = view.FindRows(new[] {row["SetId"], row["Field"] + ".Target"});
					if (foundRows != null && foundRows.Length > 0)
					{
						row["TargetValue"] = foundRows[0]["DataValue"];
					}

					// Remember to remove *.Target rows
					if (Convert.ToString(row["Field"], DisplayFormatInfo.InvariantDisplayFormat).EndsWith(".Target"))
					{
						// Rows cannot be removed while enumerating Rows, so they are collected
						// first and removed after the loop.
						rowsToRemove.Add(row);
					}
				}

				// Remove rows marked with .Target after pivot operation
				foreach (DataRow row in rowsToRemove)
				{
					fieldTable.Rows.Remove(row);
				}

				// Accept the removal of .Target fields
				fieldTable.AcceptChanges();
			}
		}

		/// <summary>
		/// Pivot the ID fields from the Field table & into a proper column
		/// </summary>
		/// <param name="dataset">DataSet containing the Field table</param>
		/// <param name="descriptors">Field descriptors</param>
		private static void pivotIDFields(DataSet dataset, FieldDescriptorCollection descriptors)
		{
			// Look for ID fields
			foreach (FieldDescriptor field in descriptors.Values)
			{
				// Each ID field adds a column named after the field and copies, per row, the
				// DataValue of the row with that field name in the same set.
				if (field.FieldType == "ID")
				{
					DataTable fieldTable = dataset.Tables[TableName.Field];
					if (fieldTable != null)
					{
						// Create a fast lookup data view
						var view = new DataView(fieldTable, null, "SetId, Field", DataViewRowState.CurrentRows);

						// Add a column for the ID values
						fieldTable.Columns.Add(field.Name, typeof (string));

						// Pivot the IDs
						foreach (DataRow row in fieldTable.Rows)
						{
							DataRowView[] foundRows = view.FindRows(new[] {row["SetId"], field.Name});
							// Unlike the target pivot, no null check is made here; rows without a
							// matching ID field keep a DBNull in the new column.
							if (foundRows.Length > 0)
							{
								row[field.Name] = foundRows[0]["DataValue"];
							}
						}
					}
				}
			}
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Helper method to create a new Knowledge set and sample with a duration.
		/// 
		/// This call always occurs within an VelleliaData Transaction.
		/// </summary>
		/// <param name="idbTrans">Transaction to use</param>
		/// <param name="objectId">ObjectID</param>
		/// <param name="sampleTime">Sample time</param>
		/// <param name="isManual">Whether the sample is manual or automatic</param>
		/// <param name="createdBy">CreatedBy or null</param>
		/// <param name="duration">Duration of the sample</param>
		/// <returns>SetID of Sample</returns>
		private int insertKnowledgeSample(IDbTransaction idbTrans,
		                                  string objectId,
		                                  DateTime sampleTime,
		                                  bool isManual,
		                                  object createdBy,
		                                  TimeSpan duration)
		{
			ArgumentCheck.IsNotNullOrEmpty(objectId, "objectId");

			// CreatedBy and its timestamp are either both supplied or both null, so an automatic
			// sample never records a creator time.
			object result = DataRepository.ExecuteNonQuery(idbTrans, GetCodeName(ProcedureCall.InsertSample),
			                                               objectId, sampleTime, isManual,
			                                               createdBy == null
			                                               	? null
			                                               	: Convert.ToString(createdBy, DisplayFormatInfo.InvariantDisplayFormat),
			                                               createdBy == null ? null : (object)DateTime.UtcNow,
			                                               Convert.ToInt32(duration.TotalSeconds, DisplayFormatInfo.InvariantDisplayFormat));

			return Convert.ToInt32(result, DisplayFormatInfo.InvariantDisplayFormat);
		}

		/// <summary>
		/// Helper method to create a new Field. This call always occurs within an VelleliaData Transaction.
		/// </summary>
		/// <param name="idbTrans">Transaction to use</param>
		/// <param name="setID">SetID</param>
		/// <param name="dsv">DataSubmissionValue</param>
		private void insertKnowledgeField(IDbTransaction idbTrans, int setID, DataSubmissionValue dsv)
		{
			// Check that data isn't null
			ArgumentCheck.IsNotNull(dsv, "dsv");

			// Check that DataSubmissionValue.Name isn't null
			ArgumentCheck.IsNotNullOrEmpty(dsv.Name, "Invalid DataSubmission dsv.Name");

			insertKnowledgeField(idbTrans, setID, dsv.Name, dsv.Value, dsv.Comment, dsv.Status, dsv.StringType);
		}

		/// <summary>
		/// Helper method to create a new Field. This call always occurs within an VelleliaData Transaction.
		/// </summary>
		/// <param name="idbTrans">Transaction to use</param>
		/// <param name="setID">SetID</param>
		/// <param name="data">EditedDataDescriptor</param>
		private void insertKnowledgeField(IDbTransaction idbTrans, int setID, EditedDataDescriptor data)
		{
			// Check for null
			ArgumentCheck.IsNotNull(data, "data");

			// Check that EditedDataDescriptor.Name isn't null
			ArgumentCheck.IsNotNullOrEmpty(data.Name, "Invalid EditedDataDescriptor data.Name");

			insertKnowledgeField(idbTrans, setID, data.Name, data.EditedValue, data.Comment, data.DataStatus, data.StringType);
		}

		/// <summary>
		/// Helper method to create a new Field. This call always occurs within an VelleliaData Transaction.
		/// </summary>
		/// <param name="idbTrans">Transaction to use</param>
		/// <param name="setID">The set containing the Field</param>
		/// <param name="fieldName">The Field name to update</param>
		/// <param name="value">The value of the Field</param>
		/// <param name="comment">Comment associated with the value</param>
		/// <param name="status">Status of the value</param>
		/// <param name="stringType">Type of string (text or html)</param>
		private void insertKnowledgeField(IDbTransaction idbTrans, int setID, string fieldName, object value, string comment, int status,
		                                  StringType stringType)
		{
			// Check inputs
			ArgumentCheck.IsNotNullOrEmpty(fieldName, "fieldName");
			// -1 is the "no set" marker used for new sets, so a field must never be written before
			// its sample exists.
			ArgumentCheck.AreNotEqual(setID, -1, "setID");

			// Update field
			object result;
			// Without a comment the plain insert is used; with one, the comment procedure stores
			// the formatted value unchanged, with no HTML-to-text or sketch handling.
			if (comment == null || comment.Length == 0)
			{
				// Decide whether to use InsertDataField or InsertDataFieldWithComment
				// Only provide a description if it is non-empty to save disk space (normally empty)
				bool isHTML = stringType == StringType.Html;
				// Sketch values are kept out of the description column entirely and stored only in
				// the raw value parameter.
				bool isSketch = fieldName == FieldConstants.Name.Sketch;
				object descriptionValue = string.Empty;
				if (!isSketch)
				{
					// HTML is stored twice: plain text in the description for display and search,
					// the original markup in the last parameter.
					descriptionValue = FormatValueForStorage(isHTML ? HtmlFormatterHelper.HtmlToPlainText((string)value) : value);
				}
				// For performance we pass the value as a parameter even though it is already included
				// in descriptionValue. This allow SQL Server to treat T-SQL code with appropriate
				// Execution Plan cache level
				result = DataRepository.ExecuteNonQuery(idbTrans,
				                                        GetCodeName(ProcedureCall.InsertDataField),
				                                        setID,            // Note: If this were a Non-conforming string then we would need to convert string to data type here
				                                        fieldName,        // but since it is not, then the conversion has already been done in the SQL!
				                                        descriptionValue,
				                                        status,
				                                        (value != null && (isHTML || isSketch)) ? value : null);
			}
			else
			{
				result = DataRepository.ExecuteNonQuery(idbTrans,
				                                        GetCodeName(ProcedureCall.InsertDataFieldWithComment),
				                                        setID,
				                                        fieldName,
				                                        FormatValueForStorage(value),
				                                        status,
				                                        comment);
			}
			Convert.ToInt32(result, DisplayFormatInfo.InvariantDisplayFormat);
		}

		/// <summary>
		/// Helper method to update a sample. This call always occurs within an VelleliaData Transaction.
		/// </summary>
		/// <param name="idbTrans">Transaction to use</param>
		/// <param name="data">EditedDataDescriptor containing information to update with</param>
		/// <param name="auditLogHandle">Used by trigger to determine the AuditLogHandle. DBNull.Value if not used</param>
		/// <returns>True if sample was inserted or no data was actually updated.  False if sample was not inserted due 
		/// to having non-origination name.</returns>
		private bool updateKnowledgeSample(IDbTransaction idbTrans, EditedDataDescriptor data, object auditLogHandle)
		{
			return base.UpdateSample(idbTrans, data, auditLogHandle);
		}

		/// <summary>
		/// Helper method to update a field. This call always occurs within an VelleliaData Transaction.
		/// </summary>
		/// <param name="idbTrans">Transaction to use</param>
		/// <param name="data">EditedDataDescriptor containing information to update with</param>
		/// <param name="auditLogHandle">Used by trigger to determine the AuditLogHandle.  DBNull.Value if not used</param>
		private void updateKnowledgeField(IDbTransaction idbTrans, EditedDataDescriptor data, object auditLogHandle)
		{
			ArgumentCheck.IsNotNull(data, "data");
			ArgumentCheck.IsNotNullOrEmpty(data.Name, "data.Name");
			ArgumentCheck.AreNotEqual(data.SetId, -1, "data.SetId");

			bool isHTML = data.StringType == StringType.Html;
			bool isSketch = data.Name == FieldConstants.Name.Sketch;
			object descriptionValue = string.Empty;
			if (!isSketch)
			{
				// The cast assumes an HTML field's edited value is a string; any other type throws
				// InvalidCastException.
				descriptionValue = FormatValueForStorage(isHTML ? HtmlFormatterHelper.HtmlToPlainText((string)data.EditedValue) : data.EditedValue);
			}
			// For performance we pass the value as a parameter even though it is already included
			// in descriptionValue. This allow SQL Server to treat T-SQL code with appropriate
			// Execution Plan cache level
			DataRepository.ExecuteNonQuery(idbTrans,
			                               GetCodeName(ProcedureCall.UpdateDataFieldByName),
			                               data.SetId,      // Note: If this were a Non-conforming string then we would need to convert string to data type here
			                               data.Name,       // but since it is not, then the conversion has already been done in the SQL!
			                               descriptionValue,
			                               data.DataStatus,
			                               string.IsNullOrEmpty(data.Comment) ? null : data.Comment,
			                               (data.EditedValue != null && (isHTML || isSketch)) ? data.EditedValue : null,
			                               auditLogHandle);
		}

		/// <summary>
		/// Helper method to update a field. If the sample or field does not already exist in the database then it 
		/// is created.  This call always occurs within an VelleliaData Transaction.
		/// </summary>
		/// <param name="dbTrans">Transaction to use</param>
		/// <param name="objectId">Object ID</param>
		/// <param name="sample">Time of sample</param>
		/// <param name="dsv">DataSubmissionValue to update</param>
		/// <param name="auditLogHandle">Used by trigger to determine the auditlog handle. If not used, then pass null as value.</param>
		private void updateKnowledgeField(IDbTransaction dbTrans, string objectId, DateTime sample, DataSubmissionValue dsv,
		                                  object auditLogHandle)
		{
			ArgumentCheck.IsNotNull(dsv, "dsv");
			ArgumentCheck.IsNotNullOrEmpty(objectId, "objectId");
			ArgumentCheck.IsNotNullOrEmpty(dsv.Name, "dsv.Name");

			DataSet dataSet = DataRepository.ExecuteDataSet(dbTrans,
			                                                GetCodeName(ProcedureCall.GetDataFieldId),
			                                                objectId,
			                                                sample,
			                                                dsv.Name);

			int dataId = -1;
			// Anything other than exactly one result table is ignored, so no field is written in
			// that case.
			if (dataSet != null && dataSet.Tables.Count == 1)
			{
				// Sample was not found
				int setId;
				// No row means no sample at this object and time, so a zero-duration automatic
				// sample is created before the field is added.
				if (dataSet.Tables[0].Rows.Count == 0)
				{
					Log.Info(AssemblyResources.GetString("Torleren.Vellelia.Knowledge.Server.MultiLangString.1"),
					         objectId, sample);
					setId = insertKnowledgeSample(dbTrans, objectId, sample, false, null, TimeSpan.Zero);
				}
				else
				{
					DataRow row = dataSet.Tables[0].Rows[0];
					setId = Convert.ToInt32(row["SetId"], DisplayFormatInfo.InvariantDisplayFormat);
					// A sample row with null DataId means the sample exists but this field does
					// not, so it is inserted rather than updated.
					if (row["DataId"] != DBNull.Value)
					{
						dataId = Convert.ToInt32(row["DataId"], DisplayFormatInfo.InvariantDisplayFormat);
					}
				}

				// Sample was found but data was not found
				if (dataId == -1)
				{
					insertKnowledgeField(dbTrans, setId, dsv);
				}
				else
				{
					// Update already existing data
					// NOTE: Field is different than VelleliaTest since we don't have Field Descriptors
					var data = new EditedDataDescriptor(setId, dataId, dsv.Name, dsv.Value, TableType.Field, false);
					data.DataStatus = dsv.Status;
					data.Comment = dsv.Comment;
					data.StringType = dsv.StringType;
					updateKnowledgeField(dbTrans, data, auditLogHandle);
				}
			}
		}

		#endregion

		#region IKnowledgeDataManagerTest Members

		/// <summary>
		/// Explicit interface members expose the private helpers to tests without widening the
		/// class's public surface.
		/// </summary>
		int IKnowledgeDataManagerTest.insertKnowledgeSample(IDbTransaction idbTrans, string objectId, DateTime sampleTime, bool isManual,
		                                                    object createdBy, TimeSpan duration)
		{
			return insertKnowledgeSample(idbTrans, objectId, sampleTime, isManual, createdBy, duration);
		}

		bool IKnowledgeDataManagerTest.updateKnowledgeSample(IDbTransaction idbTrans, EditedDataDescriptor data, object auditLogHandle)
		{
			return updateKnowledgeSample(idbTrans, data, auditLogHandle);
		}

		#endregion
	}
}
