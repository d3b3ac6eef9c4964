using System;
using System.Data;
using System.Collections;
using System.Collections.Specialized;
using System.Text;

using Torleren.Vellelia;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Planning.Server.DataDelivery;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.Helper;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Data;
using Torleren.Vellelia.General.Server.DataDelivery;
using Torleren.Vellelia.General.Server.Exceptions;
using Torleren.Common;
using Torleren.Vellelia.Server;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Planning.Server.Helper
{
    /// <summary>
    /// The Planning Data Manager class provides methods to access the database for Planning information. 
    /// </summary>
    public class PlanningDataManager : DataManager, ITestPlanningDataManager
    {

        #region Planning Overrides

        /// <summary>
        /// Provides an existing data manager instance.
        /// </summary>
        /// <param name="dataRepository">Database connection.</param>
        /// <remarks>
        /// This method is intended for use when re-running previously submitted data.
        /// </remarks>
        public PlanningDataManager(DataRepository dataRepository)
            : base(dataRepository)
        {

        }

        /// <summary>
        /// Convert a data delivery submission into an Vellelia Record.
        /// </summary>
        /// <param name="reportingPoint">The data submission reporting point.</param>
        /// <param name="dataSubmission">The data submission values to validate.</param>
        public override VelleliaRecord ConvertToVelleliaRecord(ReportingPoint reportingPoint, ReportingPointDataSubmission dataSubmission)
        {
            VelleliaRecord velleliaRecord = base.ConvertToVelleliaRecord(reportingPoint, dataSubmission);

            // This is a type check rather than a cast, so any other kind of submission keeps only
            // the values the base conversion set.
            if (dataSubmission is PlanningDataSubmission)
            {
                PlanningDataSubmission planningDataSubmission = dataSubmission as PlanningDataSubmission;
                velleliaRecord["PlannedStartDateTime"].Actual.RawValue = planningDataSubmission.PlannedStartDateTime;
                velleliaRecord["PlannedEndDateTime"].Actual.RawValue = planningDataSubmission.PlannedEndDateTime;
                velleliaRecord["ActivityId"].Actual.RawValue = planningDataSubmission.ActivityId;
                velleliaRecord["IsDeleted"].Actual.RawValue = planningDataSubmission.IsDeleted;
                velleliaRecord["IsManual"].Actual.RawValue = planningDataSubmission.IsManual;

                // DateTime.MinValue and null mean "not supplied", so these fields are left at
                // whatever the base record holds.
                if (planningDataSubmission.ActualStartDateTime != DateTime.MinValue)
                {
                    velleliaRecord["ActualStartDateTime"].Actual.RawValue = planningDataSubmission.ActualStartDateTime;
                }

                if (planningDataSubmission.ActualEndDateTime != DateTime.MinValue)
                {
                    velleliaRecord["ActualEndDateTime"].Actual.RawValue = planningDataSubmission.ActualEndDateTime;
                }

                if (planningDataSubmission.State != null)
                {
                    velleliaRecord["State"].Actual.RawValue = planningDataSubmission.State;
                }

                if (planningDataSubmission.StateChangedBy != null)
                {
                    velleliaRecord["StateChangedBy"].Actual.RawValue = planningDataSubmission.StateChangedBy;
                }

                if (planningDataSubmission.StateChangedDateTime != DateTime.MinValue)
                {
                    velleliaRecord["StateChangedDateTime"].Actual.RawValue = planningDataSubmission.StateChangedDateTime;
                }
            }

            return velleliaRecord;
        }

        /// <summary>
        /// Convert an edited data collection into an Vellelia Record.
        /// </summary>
        /// <param name="reportingPoint">The edited data reporting point.</param>
        /// <param name="editedData">The edited data values to validate.</param>
        /// <param name="setId">The set id of the edited data sample. Override/ignore the set id stored in the <see cref="EditedDataDescriptorCollection"/>.</param>
        public override VelleliaRecord ConvertToVelleliaRecord(ReportingPoint reportingPoint, EditedDataDescriptorCollection editedData, int setId)
        {
            #region Check SetId

            // When no set id is given (zero or below), the set id of the first edited descriptor
            // is used. If the collection is empty, setId stays as given.
            if (setId <= 0)
            {
                // Retrieve the set id stored in the EditedDataDescriptorCollection.
                foreach (EditedDataDescriptor editedDataDescriptor in editedData.Values)
                {
                    setId = editedDataDescriptor.SetId;
                    break;
                }
            }

            #endregion

            #region Build VelleliaRecord object

            // Retrieve field information.
            FieldDescriptorCollection fieldDescriptors = getPointFieldDescriptors(reportingPoint);
            // The mask pairs this point's full name with each of its field names, so the record
            // set covers every field of the point.
            NameValueCollection maskSet = getPointFieldMaskSet(reportingPoint, fieldDescriptors);

            // Create the VelleliaRecordSet object.
            VelleliaRecordSet velleliaRecordSet = new VelleliaRecordSet(fieldDescriptors, maskSet);
            VelleliaRecord velleliaRecord = velleliaRecordSet.CreateSample(setId, reportingPoint.FullName);

            velleliaRecord["ObjectId"].Actual.RawValue = editedData.Location;

            // Populate the VelleliaRecord object field values with the corresponding edited data value.
            foreach (VelleliaField velleliaField in velleliaRecord.GetFields())
            {
                // Only interested in viewable field values.
                if (velleliaField.Viewable)
                {
                    // A field can hold several values, for example actual and target. Each value
                    // is matched to the edit whose key equals that value's dataset column name.
                    foreach (VelleliaValue velleliaValue in velleliaField.Values)
                    {
                        // Find the edited data value with the same field value...
                        EditedDataDescriptor editedDataDescriptor = editedData[velleliaValue.ValueDefinition.DataSetColumnName];
                        if (editedDataDescriptor != null)
                        {
                            // Set the value for the field value (Actual, Target, Level and Definition).
                            velleliaValue.RawValue = editedDataDescriptor.EditedValue;
                        }
                    }
                }
            }

            #endregion

            return velleliaRecord;
        }

        #endregion

        #region Planning Methods Access

        /// <summary>
        /// Inserts a new set of planning values based upon a valid <see cref="PlanningDataSubmission"/>.
        /// </summary>
        /// <param name="data">Details of array, sample, point and field values to insert.</param>
        /// <returns>The inserted set identifier.</returns>
        public int InsertPlanningSet(PlanningDataSubmission data)
        {
            ArgumentCheck.IsNotNull(data, "data");

            // Setup the callback.
            DataSubmissionHandler handler = new DataSubmissionHandler(insertPlanningDataSubmissionHandler);

            // Process the data submission within a transaction.
            ProcessDataSubmissionWithRetry(handler, data);

            // The insert callback writes SetId back onto the submission, so it can only be read
            // after processing has finished.
            return data.SetId;
        }

        /// <summary>
        /// Inserts a new set of planning values based upon a valid <see cref="EditedDataDescriptor"/>.
        /// </summary>
        /// <param name="data">The collection containing the edited value.</param>
        /// <returns>The inserted set identifier.</returns>
        public int InsertPlanningSet(EditedDataDescriptorCollection data)
        {
            ArgumentCheck.IsNotNull(data, "data");

            // Setup the callback.
            DataSubmissionHandler handler = new DataSubmissionHandler(insertPlanningEditedDataCollectionHandler);

            // Process the data submission within a transaction.
            ProcessDataSubmissionWithRetry(handler, data);

            return data.SetId;
        }

        /// <summary>
        /// Updates planning values based upon a valid <see cref="EditedDataDescriptor"/>.
        /// </summary>
        /// <param name="data">The collection containing the edited value.</param>
        /// <returns>The updated set identifier.</returns>
        public int UpdatePlanningData(EditedDataDescriptorCollection data)
        {
            ArgumentCheck.IsNotNull(data, "data");

            // Setup the callback.
            DataSubmissionHandler handler = new DataSubmissionHandler(updatePlanningEditedDataCollectionHandler);

            // Process the data submission within a transaction.
            ProcessDataSubmissionWithRetry(handler, data);

            return data.SetId;
        }

        /// <summary>
        /// Updates planning values based 
        /// </summary>
        /// <param name="data">The data to update.</param>
        /// <returns>The updated set identifier or <see cref="DataManager.NoSetId"/>.</returns>
        public int UpdatePlanningData(UpdateReportingPointDataSubmission data)
        {
            ArgumentCheck.IsNotNull(data, "data");

            // Setup the callback.
            DataSubmissionHandler handler = new DataSubmissionHandler(updatePlanningDataSubmissionHandler);

            // Process the data submission within a transaction.
            ProcessDataSubmissionWithRetry(handler, data);

            // Updates may touch several sets, found by point and planned start, so no single set
            // id is returned.
            return DataManager.NoSetId;
        }

        /// <summary>
        /// Returns the <see cref="PlanningDataManager"/> for specified vellelia <paramref name="project"/>. Returns a 
        /// <see langword="null"/> reference (<see langword="Nothing"/> in Visual Basic) if couldn't retrieve or none found.
        /// </summary>
        /// <param name="project">The vellelia <see cref="Project"/> to get <see cref="PlanningDataManager" /> from.</param>
        /// <returns>A new <see cref="PlanningDataManager"/> instance or a 
        /// <see langword="null"/> reference (<see langword="Nothing"/> in Visual Basic).</returns>
        public static PlanningDataManager GetPlanningDataManager(Project project)
        {
            IServiceProvider provider = DataRepository.GetDataRepository(project);
            return provider == null ? null : provider.GetService(typeof(PlanningDataManager)) as PlanningDataManager;
        }
        #endregion

        #region Method Patterns

        protected override QueryEngine GetQueryEngine(ModuleDescriptor module)
        {
            return new PlanningQueryEngine(module);
        }

        /// <summary>
        /// Helper method that allows the Data Processing classes to add Module specific data to the dataset that is returned to a client.
        /// </summary>
        /// <param name="dataset">The dataset that will be transfered to the client.</param>
        /// <param name="descriptors"><see cref="FieldDescriptor"/>'s that apply to this dataset.</param>
        protected override void AddModuleData(System.Data.DataSet dataset, FieldDescriptorCollection descriptors)
        {
            pivotTargetValues(dataset);

            pivotIDFields(dataset, descriptors);
        }

        /// <summary>
        /// Processes a data submission.
        /// </summary>
        /// <param name="data">Contains the point, array, sample and field values to process.</param>
        protected override void OnProcessDataSubmission(DataSubmission data)
        {
            // If the data submission object is null...
            if (data == null)
            {
                throw new DataDeliveryInvalidSubmissionException("Null DataSubmission");
            }

            // Exact type comparison is used, so a subclass of either submission type ends up at
            // the "can't process" exception.
            if (data.GetType() == typeof(PlanningDataSubmission))
            {
                InsertPlanningSet(data as PlanningDataSubmission);
            }
            else if (data.GetType() == typeof(UpdateReportingPointDataSubmission))
            {
                UpdatePlanningData(data as UpdateReportingPointDataSubmission);
            }
            else
            {
                throw new DataDeliveryInvalidSubmissionException(String.Format(DisplayFormatInfo.InvariantDisplayFormat, "{0} can't process {1}", ProcessorName, data.GetType().Name));
            }
        }
        #endregion

        #region Planning Methods

        /// <summary>
        /// Inserts another Field.
        /// </summary>
        /// <param name="idbTrans">Transaction</param>
        /// <param name="setID">The id of the set being submitted.</param>
        /// <param name="dsv">The Data to be inserted into the database.</param>
        private void insertPlanningField(IDbTransaction idbTrans, int setID, DataSubmissionValue dsv)
        {
            if (dsv == null)
            {
                throw new ArgumentNullException("dsv");
            }

            if (dsv.Name == null || dsv.Name.Length == 0)
            {
                throw new ArgumentException("Invalid DataSubmissionValue " + dsv.ToString(DisplayFormatInfo.InvariantDisplayFormat), "dsv");
            }

            insertPlanningField(idbTrans, setID, dsv.Name, dsv.Value, dsv.Comment, dsv.Status);
        }

        /// <summary>
        /// Inserts a new Field from an edited data descriptor collection.
        /// </summary>
        /// <param name="idbTrans">Transaction</param>
        /// <param name="setID">The id of the set being submitted.</param>
        /// <param name="data">The Data to be inserted into the database.</param>
        private void insertPlanningField(IDbTransaction idbTrans, int setID, EditedDataDescriptor data)
        {
            ArgumentCheck.IsNotNull(data, "data");
            ArgumentCheck.IsNotNullOrEmpty(data.Name, "data.Name");

            insertPlanningField(idbTrans, setID, data.Name, data.EditedValue, data.Comment, data.DataStatus);
        }

        /// <summary>
        /// Inserts a new Field. This helper method is used as the PlanningData and EditedData insert field methods.
        /// </summary>
        /// <param name="idbTrans">Transaction</param>
        /// <param name="setID">The id of the set being submitted.</param>
        /// <param name="fieldName">The name of the field.</param>
        /// <param name="value">The value of the field.</param>
        /// <param name="comment">The comment associated with the field.</param>
        /// <param name="status">The status of the field.</param>
        private void insertPlanningField(IDbTransaction idbTrans, int setID, string fieldName, object value, string comment, int status)
        {
            ArgumentCheck.IsNotNullOrEmpty(fieldName, "fieldName.Name");
            // Minus one is the "no set yet" marker used elsewhere in this class, so a field can
            // never be attached to a set that was never inserted.
            ArgumentCheck.AreNotEqual(setID, -1, "setID");

            // An empty comment takes the plain insert procedure, so no empty-string comment is
            // ever stored; only a non-empty comment takes the WithComment variant.
            if (comment == null || comment.Length == 0)
            {
                DataRepository.ExecuteNonQuery(idbTrans, GetCodeName(ProcedureCall.InsertDataField),
                                               setID,
                                               fieldName,
                                               DataManager.FormatValueForStorage(value),
                                               status
                    );
            }
            else
            {
                DataRepository.ExecuteNonQuery(idbTrans, GetCodeName(ProcedureCall.InsertDataFieldWithComment),
                      setID,
                      fieldName,
                      DataManager.FormatValueForStorage(value),
                      status,
                      comment
                      );
            }

        }

        /// <summary>
        /// Inserts an Entire Planning Sample.
        /// </summary>
        /// <param name="idbTrans">Transaction</param>
        /// <param name="data">The Data, in the form of a PlanningDataSubmission.</param>
        private int insertPlanningSample(IDbTransaction idbTrans, PlanningDataSubmission data)
        {
            ArgumentCheck.IsNotNullOrEmpty(data.ObjectID, "data.ObjectID");

            // Every optional DateTime equal to DateTime.MinValue goes to the procedure as null, so
            // "not set" is stored as a database null rather than as the minimum date. The
            // procedure's result is read as the new set id.
            object objSetId = DataRepository.ExecuteNonQuery(idbTrans,
                                                             GetCodeName(ProcedureCall.InsertSample),
                                                             data.ObjectID,
                                                             data.ActivityId,
                                                             data.PlannedStartDateTime,
                                                             (data.PlannedEndDateTime == DateTime.MinValue ? null : data.PlannedEndDateTime as object),
                                                             (data.ActualStartDateTime == DateTime.MinValue ? null : data.ActualStartDateTime as object),
                                                             (data.ActualEndDateTime == DateTime.MinValue ? null : data.ActualEndDateTime as object),
                                                             data.State,
                                                             data.StateChangedBy,
                                                             (data.StateChangedDateTime == DateTime.MinValue ? null : data.StateChangedDateTime as object),
                                                             data.IsManual,
                                                             data.IsDeleted,
                                                             data.CreatedBy,
                                                             (data.CreatedDateTime == DateTime.MinValue ? null : data.CreatedDateTime as object)
                                                            );

            // Parsing uses the invariant format, so the set id does not depend on the server
            // culture.
            return Convert.ToInt32(objSetId, DisplayFormatInfo.InvariantDisplayFormat);
        }

        /// <summary>
        /// Inserts an Entire Planning Sample. This helper method is used when inserting an Edited Data Descriptor Collection, as opposed to a Planning Data Submission.
        /// </summary>
        /// <param name="idbTrans">Transaction</param>
        /// <param name="data">The Data, in the form of an edited data collection.</param>
        private int insertPlanningSample(IDbTransaction idbTrans, EditedDataDescriptorCollection data)
        {
            PlanningDataSubmission dataSubmission;

            try
            {
                // ObjectId and PlannedStartDateTime are the only values a set cannot be created
                // without; if either is missing or will not convert, the insert stops with an
                // ArgumentException.
                dataSubmission = new PlanningDataSubmission(data.GetEditedString("ObjectId"),
                                                            data.GetEditedDateTime("PlannedStartDateTime"));
            }
            catch
            {
                throw new ArgumentException("The Edited Data does not contain enough information to create a set record.");
            }

            // Each optional value that follows is read on its own, and a value that is absent or
            // will not convert is skipped. The submission then keeps its default for it, and
            // DateTime.MinValue later becomes null in the insert.
            try
            {
                dataSubmission.ActivityId = data.GetEditedString("ActivityId");
            }
            catch
            {

            }

            try
            {
                dataSubmission.PlannedEndDateTime = data.GetEditedDateTime("PlannedEndDateTime");
            }
            catch
            {

            }

            try
            {
                dataSubmission.ActualStartDateTime = data.GetEditedDateTime("ActualStartDateTime");
            }
            catch
            {

            }

            try
            {
                dataSubmission.ActualEndDateTime = data.GetEditedDateTime("ActualEndDateTime");
            }
            catch
            {

            }

            try
            {
                dataSubmission.State = data.GetEditedString("State");
            }
            catch
            {

            }

            try
            {
                dataSubmission.StateChangedBy = data.GetEditedString("StateChangedBy");
            }
            catch
            {

            }

            try
            {
                dataSubmission.StateChangedDateTime = data.GetEditedDateTime("StateChangedDateTime");
            }
            catch
            {

            }

            try
            {
                // IsManual defaults to true when the edit does not carry it, because a set created
                // from user edits counts as manual.
                dataSubmission.IsManual = data.GetEditedBoolean("IsManual", true);
            }
            catch
            {

            }

            try
            {
                // IsDeleted defaults to false, so a new set is not hidden unless the edit says
                // otherwise.
                dataSubmission.IsDeleted = data.GetEditedBoolean("IsDeleted", false);
            }
            catch
            {

            }

            try
            {
                dataSubmission.CreatedBy = data.GetEditedString("CreatedBy", null);
            }
            catch
            {

            }

            try
            {
                dataSubmission.CreatedDateTime = data.GetEditedDateTime("CreatedDateTime");
            }
            catch
            {

            }

            return insertPlanningSample(idbTrans, dataSubmission);
        }

        /// <summary>
        /// Inserts an Entire Planning Sample. This helper method is used when inserting a field for a sample that already exists.
        /// </summary>
        /// <param name="idbTrans">Transaction</param>
        /// <param name="objectId">The id of the Reporting Point.</param>
        /// <param name="plannedStartDateTime">The planned start time of the sample.</param>
        private int insertPlanningSample(IDbTransaction idbTrans, string objectId, DateTime plannedStartDateTime)
        {
            // This creates a bare set holding only the point and planned start, so a field update
            // can still be stored when no matching set exists. All other columns stay at their
            // defaults and are stored as null.
            PlanningDataSubmission dataSubmission = new PlanningDataSubmission(objectId, plannedStartDateTime);

            return insertPlanningSample(idbTrans, dataSubmission);
        }

        /// <summary>
        /// Translate ID Data into readable data.
        /// </summary>
        /// <param name="dataset">The dataset.</param>
        /// <param name="descriptors">The descriptors for the point being queried.</param>
        private static void pivotIDFields(System.Data.DataSet dataset, IDictionary descriptors)
        {
            // Each ID-type field becomes a string column named after the field, filled per set
            // from that set's row for the field. A set with no such row keeps null in that column.
            foreach (FieldDescriptor fieldDescriptor in descriptors.Values)
            {
                if (fieldDescriptor.FieldType == "ID")
                {
                    DataTable dataTable = dataset.Tables[TableName.Field];
                                        
                    if (dataTable != null)
                    {
                        // The view is sorted by SetId then Field, so FindRows can look up a row by
                        // the key pair (set id, field name).
                        DataView fieldView = new DataView(dataTable, null, "SetId, Field", System.Data.DataViewRowState.CurrentRows);
                        // Adding a column that already exists throws, so this runs once per field
                        // descriptor and the descriptor names must be unique.
                        dataTable.Columns.Add(fieldDescriptor.Name, typeof(System.String));
                        foreach (DataRow row in dataTable.Rows)
                        {
                            DataRowView[] rowView = fieldView.FindRows(new object[] { row["SetId"], fieldDescriptor.Name });
                            if (rowView.Length > 0)
                            {
                                row[fieldDescriptor.Name] = rowView[0]["DataValue"];
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Translate Target Data into readable data.
        /// </summary>
        /// <param name="dataset">The dataset.</param>
        private static void pivotTargetValues(System.Data.DataSet dataset)
        {
            DataTable dataTable = dataset.Tables[TableName.Field];

            if (dataTable != null)
            {
                ArrayList removeRows = new ArrayList();
                // The view must be built before rows are removed, so the ".Target" rows can still
                // be found while their values are copied.
                DataView fieldView = new DataView(dataTable, null, "SetId, Field", System.Data.DataViewRowState.CurrentRows);
                dataTable.Columns.Add("TargetValue", typeof(System.String));

                // Each row takes the value of its matching "<Field>.Target" row in the same set.
                // For example, the row for "Rate" in set 5 gets its TargetValue from the row for
                // "Rate.Target" in set 5.
                foreach (DataRow row in dataTable.Rows)
                {
                    // Get the matching target row.
                    DataRowView[] rowView = fieldView.FindRows(new object[] { row["SetId"], row["Field"] + ".Target" });
                    if (rowView != null && rowView.Length > 0)
                    {
                        row["TargetValue"] = rowView[0]["DataValue"];
                    }

                    // Remove target rows.
                    if (Convert.ToString(row["Field"], DisplayFormatInfo.InvariantDisplayFormat).EndsWith(".Target"))
                    {
                        removeRows.Add(row);
                    }
                }

                foreach (DataRow row in removeRows)
                {
                    dataTable.Rows.Remove(row);
                }

                // AcceptChanges commits the new column values and removals, so the client sees
                // them as unchanged rows and not as pending edits.
                dataTable.AcceptChanges();
            }
        }

        /// <summary>
        /// Updates a planning row.
        /// </summary>
        /// <param name="idbTrans">Transaction</param>
        /// <param name="data">The Data, in the form of an edited data collection.</param>
        /// <param name="auditLogHandle">
        /// When <paramref name="auditLogHandle"/> is <c>null</c> or <see cref="DBNull"/>, an audit record is created 
        /// that is reufucusable by other field changes in the same transaction; otherwise the <paramref name="auditLogHandle"/> is 
        /// the id of an existing audit record.
        /// </param>
        /// <returns><see langword="true"/> when the value was updated skipped optimistic concurrency checked otherwise <see langword="false"/>)</returns>
        private bool updatePlanningSample(IDbTransaction idbTrans, EditedDataDescriptor data, object auditLogHandle)
        {
            return base.UpdateSample(idbTrans, data, auditLogHandle);
        }

        /// <summary>
        /// Updates a planning row.
        /// </summary>
        /// <param name="idbTrans">Transaction</param>
        /// <param name="data">The Data, in the form of an edited data descriptor.</param>
        /// <param name="auditLogHandle">
        /// May be null if the audit record id is unknown, <see cref="DBNull"/> or the audit log record id
        /// </param>
        /// <returns>A count of rows updated for the field.</returns>
        private int updatePlanningField(IDbTransaction idbTrans, EditedDataDescriptor data, object auditLogHandle)
        {
            ArgumentCheck.IsNotNull(data, "data");
            ArgumentCheck.IsNotNullOrEmpty(data.Name, "data.Name");
            // A field update needs an existing set, so a set id of zero or below is rejected
            // before the procedure runs.
            ArgumentCheck.Greater(data.SetId, 0, "data.SetId");

            object rowsUpdated = DataRepository.ExecuteNonQuery(idbTrans, GetCodeName(ProcedureCall.UpdateDataFieldByName),
                                                                data.SetId,
                                                                data.Name,
                                                                DataManager.FormatValueForStorage(data.EditedValue),
                                                                data.DataStatus,
                                                                (data.Comment == null || data.Comment.Length == 0) ? null : data.Comment,
                                                                auditLogHandle
                                        );

            return Convert.ToInt32(rowsUpdated, DisplayFormatInfo.InvariantDisplayFormat);
        }

        /// <summary>
        /// Inserts or updates a planning row.
        /// </summary>
        /// <param name="dbTrans">The database transaction.</param>
        /// <param name="objectId">The object id.</param>
        /// <param name="plannedStartDateTime">The planned start date time.</param>
        /// <param name="dsv">A <see cref="DataSubmissionValue"/> being inserted or updated.</param>
        /// <param name="auditLogHandle">
        /// May be null if the audit record id is unknown, <see cref="DBNull"/> or the audit log record id
        /// </param>
        private void updatePlanningField(IDbTransaction dbTrans, string objectId, DateTime plannedStartDateTime, DataSubmissionValue dsv, object auditLogHandle)
        {
            ArgumentCheck.IsNotNull(dsv, "dsv");
            ArgumentCheck.IsNotNullOrEmpty(objectId, "objectId");
            ArgumentCheck.IsNotNullOrEmpty(dsv.Name, "dsv.Name");

            // One lookup by point, planned start and field name gives both the set id and the
            // field's data id. No rows means there is no set. A null DataId means the set exists
            // but this field does not.
            DataSet dataset = DataRepository.ExecuteDataSet(dbTrans, GetCodeName(ProcedureCall.GetDataFieldId),
                                                            objectId,
                                                            plannedStartDateTime,
                                                            dsv.Name
                                                           );

            // When the result is not exactly one table, nothing is written and nothing is
            // reported.
            if (dataset != null && dataset.Tables.Count == 1)
            {
                // Minus one means no data id was found, so the field is inserted instead of
                // updated.
                int dataId = -1;
                int setId;

                // Check if a planning sample exists.
                if (dataset.Tables[0].Rows.Count == 0)
                {
                    // A matching planning sample was not found, insert one.
                    Log.Info(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.1"), objectId, plannedStartDateTime);
                    setId = insertPlanningSample(dbTrans, objectId, plannedStartDateTime);
                }
                else
                {
                    // A matching planning sample was found.
                    DataRow dataRow = dataset.Tables[0].Rows[0];

                    // Retrieve the set id.
                    setId = Convert.ToInt32(dataRow["SetId"], DisplayFormatInfo.InvariantDisplayFormat);

                    // Retrieve the data id, if present.
                    if (dataRow["DataId"] != DBNull.Value)
                    {
                        dataId = Convert.ToInt32(dataRow["DataId"], DisplayFormatInfo.InvariantDisplayFormat);
                    }
                }

                // Check for a valid data id.
                if (dataId == -1)
                {
                    // No data id, insert a new field.
                    insertPlanningField(dbTrans, setId, dsv);
                }
                else
                {
                    // Update the existing field.
                    EditedDataDescriptor editedDescriptor = new EditedDataDescriptor(setId, dataId,
                                                                dsv.Name, dsv.Value,
                                                                TableType.Data, false);
                    editedDescriptor.DataStatus = dsv.Status;
                    editedDescriptor.Comment = dsv.Comment;

                    updatePlanningField(dbTrans, editedDescriptor, auditLogHandle);
                }
            }
        }
        #endregion

        private static FieldDescriptorCollection getPointFieldDescriptors(ReportingPoint reportingPoint)
        {
            return reportingPoint.GetFieldDescriptors();

        }

        private static NameValueCollection getPointFieldMaskSet(ReportingPoint reportingPoint, FieldDescriptorCollection fieldDescriptors)
        {
            NameValueCollection maskSet = new NameValueCollection(); //will hold the collection of point, field pairs.

            //build the mask set.
            foreach (FieldDescriptor fieldDescriptor in fieldDescriptors.Values)
            {
                maskSet.Add(reportingPoint.FullName, fieldDescriptor.Name);
            }

            return maskSet;
        }



        #region Callbacks

        /// <summary>
        /// Inserts a planning data submission into the data repository.
        /// </summary>
        /// <param name="transaction">An active transaction.</param>
        /// <param name="dataSubmission">The data submission to process.</param>
        private void insertPlanningDataSubmissionHandler(IDbTransaction transaction, IDataSubmission dataSubmission)
        {
            // All of these handlers run inside the transaction given to
            // ProcessDataSubmissionWithRetry, so any failure rolls back the set together with its
            // fields.
            PlanningDataSubmission planningDataSubmission = (PlanningDataSubmission)dataSubmission;

            // Store the top level submission data.
            planningDataSubmission.SetId = insertPlanningSample(transaction, planningDataSubmission);

            // Store the field level submission data.
            foreach (DictionaryEntry entry in planningDataSubmission.Values)
            {
                DataSubmissionValue value = (DataSubmissionValue)entry.Value;
                insertPlanningField(transaction, planningDataSubmission.SetId, value);
            }
        }

        /// <summary>
        /// Inserts an edited data collection into the data repository.
        /// </summary>
        /// <param name="transaction">An active transaction.</param>
        /// <param name="dataSubmission">The data submission to process.</param>
        private void insertPlanningEditedDataCollectionHandler(IDbTransaction transaction, IDataSubmission dataSubmission)
        {
            EditedDataDescriptorCollection collectionSubmission = (EditedDataDescriptorCollection)dataSubmission;

            // Store the top level submission data.
            collectionSubmission.SetId = insertPlanningSample(transaction, collectionSubmission);

            // Store the field level submission data.
            foreach (DictionaryEntry entry in collectionSubmission)
            {
                EditedDataDescriptor value = (EditedDataDescriptor)entry.Value;

                // Sample and event columns are already written as part of the set row, so only
                // Data entries become field rows.
                switch (value.BaseTable)
                {
                    case TableType.Data:
                        insertPlanningField(transaction, collectionSubmission.SetId, value);
                        break;

                    case TableType.Sample:
                        // skip
                        break;

                    case TableType.Event:
                        // skip
                        break;

                    default:
                        throw new NotSupportedException(String.Format(DisplayFormatInfo.InvariantDisplayFormat, "Update of [{0}] TableType is not supported", value.BaseTable));
                }
            }
        }

        /// <summary>
        /// Update the planning data in the data repository based on the provided data submission.
        /// </summary>
        /// <param name="transaction">An active transaction.</param>
        /// <param name="dataSubmission">The data submission to process.</param>
        private void updatePlanningEditedDataCollectionHandler(IDbTransaction transaction, IDataSubmission dataSubmission)
        {
            EditedDataDescriptorCollection collectionSubmission = (EditedDataDescriptorCollection)dataSubmission;

            // Create an audit set to track this update against.
            int auditSetId = CreateAuditSet(transaction, collectionSubmission.UserName, collectionSubmission.Comment);

            foreach (DictionaryEntry entry in collectionSubmission)
            {
                EditedDataDescriptor value = (EditedDataDescriptor)entry.Value;

                switch (value.BaseTable)
                {
                    case TableType.Sample:
                        updatePlanningSample(transaction, value, auditSetId);
                        break;

                    case TableType.Data:
                        // A new data value has no row to update, so it is inserted instead and
                        // gets no audit link.
                        if (value.IsNewData)
                        {
                            // Data value does not exist, a new record is required.
                            // i.e. Update existing empty record is always False.
                            insertPlanningField(transaction, value.SetId, value);
                        }
                        else
                        {
                            // Data value exists, update it.
                            updatePlanningField(transaction, value, auditSetId);
                        }
                        break;

                    default:
                        throw new NotSupportedException(String.Format(DisplayFormatInfo.InvariantDisplayFormat, "Update of [{0}] TableType is not supported", value.BaseTable));
                }
            }
        }

        /// <summary>
        /// Updates a planning data submission in the data repository based on the specified data submission.
        /// </summary>
        /// <param name="transaction">An active transaction.</param>
        /// <param name="dataSubmission">The data submission to process.</param>
        private void updatePlanningDataSubmissionHandler(IDbTransaction transaction, IDataSubmission dataSubmission)
        {
            UpdateReportingPointDataSubmission updateSubmission = (UpdateReportingPointDataSubmission)dataSubmission;

            // Process each field update.
            foreach (DictionaryEntry entry in updateSubmission.Values)
            {
                DataSubmissionValue value = (DataSubmissionValue)entry.Value;
                // A null audit handle leaves it to the update procedure to decide how the change
                // is audited.
                updatePlanningField(transaction, updateSubmission.ObjectID, updateSubmission.Sample, value, null);
            }
        }

        #endregion

        /// <summary>
        /// These explicit members expose the private helpers through ITestPlanningDataManager only.
        /// </summary>
        int ITestPlanningDataManager.InsertPlanningSample(IDbTransaction idbTrans, string objectId, DateTime plannedStartDateTime)
        {
            return insertPlanningSample(idbTrans, objectId, plannedStartDateTime);
        }

        bool ITestPlanningDataManager.UpdatePlanningSample(IDbTransaction idbTrans, EditedDataDescriptor data, object auditLogHandle)
        {
            return updatePlanningSample(idbTrans, data, auditLogHandle);
        }

        int ITestPlanningDataManager.UpdatePlanningField(IDbTransaction idbTrans, EditedDataDescriptor data, object auditLogHandle)
        {
            return updatePlanningField(idbTrans, data, auditLogHandle);
        }
    }
}
