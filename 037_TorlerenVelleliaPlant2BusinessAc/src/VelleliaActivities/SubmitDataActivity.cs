/*
 * Submits rows of tabular input to the DataV200806 data web service as records for one module and
 * location, either inserting new records or merging changes into existing ones, as a workflow
 * activity configured through dependency properties. ExecuteDataIntegration validates, opens one
 * client and hands it to processRecords, which picks the input source from InputType and calls
 * processDataRow and then raiseEvent once per row. For every row, processDataRow first calls
 * getViewDetails, which stores the view name and read-only field names in instance fields. The
 * later lookups getRecordSetId and getRecordSet and the field loop read those fields, so that call
 * must come first. When CheckForRecordUpdate is set, the row's SetId comes from a SetId column or
 * a filtered GetData query, and only changed, writable fields are sent. Credentials are rebuilt
 * for each request from SessionId, or from Username and Password.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.ComponentModel;
using System.Data;
using System.ComponentModel.Design;
using System.Linq;
using System.Text;
using System.Xml;
using Torleren.Vellelia.General.Common.Helper;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.WebServiceClients.DataV200806;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.WebServiceClients;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Vellelia.Workflow.Common.Exceptions;
using System.Globalization;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
    /// <summary>
    /// The attributes set design-time behaviour: SubmitDataDesigner draws the activity,
    /// SubmitDataValidator checks its configuration, and Location is the default property in the
    /// property grid.
    /// </summary>
    [Designer(typeof(SubmitDataDesigner), typeof(IDesigner))]
    [DesignTimeVisible(true)]
    [ToolboxBitmap(typeof(SubmitDataActivity), "Resources.SubmitDataActivity.png")]
    [ToolboxItem(typeof(VelleliaActivityToolboxItem))]
    [DesignerCategory("Code")]
    [ActivityValidator(typeof(SubmitDataValidator))]
    [DefaultProperty("Location")]
    public class SubmitDataActivity : DestinationAdapterActivity
    {
        #region Dependency Properties

        #region Web Service

        // Define dependency properties that will be used for storing all the required authentication for Torleren.Vellelia.WebService web service
        #region UsernameProperty

        /// <summary>
        /// Username property
        /// </summary>
        public static DependencyProperty UsernameProperty = DependencyProperty.Register("Username", typeof(System.String), typeof(SubmitDataActivity));

        /// <summary>
        /// Sent together with Password only when SessionId is empty, since getCredentials prefers a
        /// session.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.Username.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.WebService.Category")]
        public string Username
        {
            get
            {
                return ((string)(base.GetValue(SubmitDataActivity.UsernameProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.UsernameProperty, value);
            }
        }
        #endregion

        #region PasswordProperty

        /// <summary>
        /// Password property
        /// </summary>
        public static DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(System.String), typeof(SubmitDataActivity));

        /// <summary>
        /// Sent with Username in each request's credentials when no SessionId is set.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.Password.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.WebService.Category")]
        public String Password
        {
            get
            {
                return ((string)(base.GetValue(SubmitDataActivity.PasswordProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.PasswordProperty, value);
            }
        }

        #endregion

        #region SessionIdProperty

        /// <summary>
        /// Session Id property
        /// </summary>
        public static DependencyProperty SessionIdProperty = DependencyProperty.Register("SessionId", typeof(String), typeof(SubmitDataActivity));

        /// <summary>
        /// When not empty, getCredentials sends only this session and leaves Username and Password
        /// out of every request.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.SessionId.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.WebService.Category")]
        public String SessionId
        {
            get
            {
                return ((string)(base.GetValue(SubmitDataActivity.SessionIdProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.SessionIdProperty, value);
            }
        }

        #endregion

        #endregion

        #region Record Submission Properties

        /// <summary>
        /// Write Data Record Location property
        /// </summary>
        public static DependencyProperty LocationProperty = DependencyProperty.Register("Location", typeof(System.String), typeof(SubmitDataActivity));

        /// <summary>
        /// Used as the ViewPoint when looking up the view, as the Location of each submitted
        /// record, and as the starting location filter of record lookups, which a filter column
        /// named location can replace.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.Location.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Input.Category")]
        public String Location
        {
            get
            {
                return ((string)(base.GetValue(SubmitDataActivity.LocationProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.LocationProperty, value);
            }
        }

        /// <summary>
        /// Write Data Record CheckForRecordUpdate property
        /// </summary>
        public static DependencyProperty CheckForRecordUpdateProperty = DependencyProperty.Register("CheckForRecordUpdate", typeof(System.Boolean), typeof(SubmitDataActivity), new PropertyMetadata(false));

        /// <summary>
        /// When true, each row is matched to an existing record through a SetId column or the
        /// FilterColumns lookup, and only changed fields are sent. When false, no lookup is made
        /// and every row is submitted without merge criteria.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.CheckForRecordUpdate.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Input.Category")]
        [DefaultValue(false)]
        public bool CheckForRecordUpdate
        {
            get
            {
                return ((bool)(base.GetValue(SubmitDataActivity.CheckForRecordUpdateProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.CheckForRecordUpdateProperty, value);
            }
        }

        /// <summary>
        /// Write Data Record Module property
        /// </summary>
        public static DependencyProperty ModuleProperty = DependencyProperty.Register("Module", typeof(System.String), typeof(SubmitDataActivity));

        /// <summary>
        /// Parsed into VelleliaModules separately for the submit, GetViews and both GetData
        /// requests of each row.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.Module.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Input.Category")]
        public String Module
        {
            get
            {
                return ((string)(base.GetValue(SubmitDataActivity.ModuleProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.ModuleProperty, value);
            }
        }

        /// <summary>
        /// Write Data Record View property
        /// </summary>
        public static DependencyProperty ViewProperty = DependencyProperty.Register("View", typeof(System.String), typeof(SubmitDataActivity));

        [SRDescription("VelleliaActivities.SubmitDataActivity.View.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Input.Category")]
        public String View
        {
            get
            {
                return ((string)(base.GetValue(SubmitDataActivity.ViewProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.ViewProperty, value);
            }
        }

        /// <summary>
        /// FilterColumns property
        /// </summary>
        public static DependencyProperty FilterColumnsProperty = DependencyProperty.Register("FilterColumns", typeof(System.Collections.Generic.List<string>), typeof(SubmitDataActivity));

        /// <summary>
        /// Names of input columns whose values identify the existing record when the input has no
        /// SetId column. applyFilterColumns throws if a name is missing from the table, and an
        /// empty list leaves the location as the only filter. Content serialization makes the
        /// designer persist the list items themselves.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.FilterColumns.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Input.Category")]
        public List<string> FilterColumns
        {
            get
            {
                return ((List<string>)(base.GetValue(SubmitDataActivity.FilterColumnsProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.FilterColumnsProperty, value);
            }
        }

        #endregion

        #region Data Input Properties

        /// <summary>
        /// Input Data Type
        /// </summary>
        public static DependencyProperty InputTypeProperty = DependencyProperty.Register("InputType", typeof(IOType), typeof(SubmitDataActivity), new PropertyMetadata(IOType.DataSet));

        /// <summary>
        /// Chooses which one of the four input properties processRecords reads; the other three are
        /// ignored. The IOTypesSupported attribute limits the choice to these four kinds.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.InputType.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Input.Category")]
        [IOTypesSupported(IOType.DataSet, IOType.DataView, IOType.DataRow, IOType.DataRowView)]
        [DefaultValue(IOType.DataSet)]
        public IOType InputType
        {
            get
            {
                return ((IOType)(base.GetValue(SubmitDataActivity.InputTypeProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.InputTypeProperty, value);
            }
        }

        /// <summary>
        /// Input DataSet property
        /// </summary>
        public static DependencyProperty InputDataSetProperty = DependencyProperty.Register("InputDataSet", typeof(DataSet), typeof(SubmitDataActivity));

        /// <summary>
        /// Read only when InputType is DataSet; only the table named by InputTableName is
        /// processed.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.InputDataSet.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Input.Category")]
        public DataSet InputDataSet
        {
            get
            {
                return ((DataSet)(base.GetValue(SubmitDataActivity.InputDataSetProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.InputDataSetProperty, value);
            }
        }

        /// <summary>
        /// Input Table Name property
        /// </summary>
        public static DependencyProperty InputTableNameProperty = DependencyProperty.Register("InputTableName", typeof(System.String), typeof(SubmitDataActivity), new PropertyMetadata("Data"));

        /// <summary>
        /// Name of the table taken from InputDataSet; it defaults to Data.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.InputTableName.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Input.Category")]
        [DefaultValue("Data")]
        public string InputTableName
        {
            get
            {
                return ((string)(base.GetValue(SubmitDataActivity.InputTableNameProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.InputTableNameProperty, value);
            }
        }

        /// <summary>
        /// Input DataView property
        /// </summary>
        public static DependencyProperty InputDataViewProperty = DependencyProperty.Register("InputDataView", typeof(DataView), typeof(SubmitDataActivity));

        /// <summary>
        /// Read only when InputType is DataView.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.InputDataView.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Input.Category")]
        public DataView InputDataView
        {
            get
            {
                return ((DataView)(base.GetValue(SubmitDataActivity.InputDataViewProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.InputDataViewProperty, value);
            }
        }

        /// <summary>
        /// Input DataRowView property
        /// </summary>
        public static DependencyProperty InputDataRowViewProperty = DependencyProperty.Register("InputDataRowView", typeof(DataRowView), typeof(SubmitDataActivity));

        /// <summary>
        /// Read only when InputType is DataRowView. The row behind the view is processed, and its
        /// Table supplies the columns and the SetId column check.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.InputDataRowView.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Input.Category")]
        public DataRowView InputDataRowView
        {
            get
            {
                return ((DataRowView)(base.GetValue(SubmitDataActivity.InputDataRowViewProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.InputDataRowViewProperty, value);
            }
        }

        /// <summary>
        /// InputDataRow property
        /// </summary>
        public static DependencyProperty InputDataRowProperty = DependencyProperty.Register("InputDataRow", typeof(DataRow), typeof(SubmitDataActivity));

        /// <summary>
        /// Read only when InputType is DataRow, in which case exactly one submit is attempted.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.InputDataRow.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Input.Category")]
        public DataRow InputDataRow
        {
            get
            {
                return ((DataRow)(base.GetValue(SubmitDataActivity.InputDataRowProperty)));
            }
            set
            {
                base.SetValue(SubmitDataActivity.InputDataRowProperty, value);
            }
        }

        #endregion

        #region Data Submission Events

        /// <summary>
        /// Inserted Data Event property
        /// </summary>
        public static DependencyProperty InsertedDataEvent = DependencyProperty.Register("InsertedData", typeof(System.EventHandler), typeof(SubmitDataActivity));

        /// <summary>
        /// Raised by raiseEvent after each row whose processDataRow result is null or empty.
        /// Handlers get EventArgs.Empty, so they learn nothing about which row it was.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.InsertedData.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Events.Category")]
        public event EventHandler InsertedData
        {
          add
          {
            base.AddHandler(InsertedDataEvent, value);
          }
          remove
          {
            base.RemoveHandler(InsertedDataEvent, value);
          }
        }

        /// <summary>
        /// Updated Data Event property
        /// </summary>
        public static DependencyProperty UpdatedDataEvent = DependencyProperty.Register("UpdatedData", typeof(System.EventHandler), typeof(SubmitDataActivity));

        /// <summary>
        /// Raised after each row whose processDataRow result holds a SetId. The id is only written
        /// to the log and is not passed to handlers.
        /// </summary>
        [SRDescription("VelleliaActivities.SubmitDataActivity.UpdatedData.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("VelleliaActivities.SubmitDataActivity.Events.Category")]
        public event EventHandler UpdatedData
        {
          add
          {
            base.AddHandler(UpdatedDataEvent, value);
          }
          remove
          {
            base.RemoveHandler(UpdatedDataEvent, value);
          }
        }

        #endregion
        #endregion

        #region Class Variables
        /// <summary>
        /// Column name of an existing record's id in the input table. DataTable column lookup and
        /// isSetIdColumn both match it ignoring case.
        /// </summary>
        private const string xmlSetID = "SetId";
        /// <summary>
        /// Set by getViewDetails and sent as the view name in both kinds of GetData request.
        /// </summary>
        private string viewName;
        /// <summary>
        /// Display names of the view's read-only fields, replaced by getViewDetails for each row.
        /// processDataRow skips these fields when updating.
        /// </summary>
        private List<string> readOnlyFields = new List<string>();
        #endregion

        /// <summary>
        /// Custom Activity Constructor
        /// </summary>
        public SubmitDataActivity()
            : base()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Starts each instance with an empty FilterColumns list, which applyFilterColumns treats
        /// as no filter.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "SubmitDataActivity";
            this.FilterColumns = new List<string>();
        }

        /// <summary>
        /// Always executed when an Activity is instantiated in the Visual Studio Designer (with Drag and Drop)
        /// </summary>
        public override void InitialiseActivity()
        {
            // Resets CheckForRecordUpdate and FilterColumns after the base initialisation, so a
            // newly dropped activity starts with the update check off and no filter columns.
            base.InitialiseActivity();
            this.CheckForRecordUpdate = false;
            this.FilterColumns = new List<string>();
        }

        #region Execute, Cancel and HandleFault

        // <summary>
        // Called when the Activity is told to execute.
        // </summary>
        // <param name="executionContext">Activity execution context</param>
        // <returns>Execution Status</returns>
        protected override ActivityExecutionStatus ExecuteDataIntegration(ActivityExecutionContext executionContext)
        {
            // Runs before the client is created, so a validation exception stops the activity
            // without any web service call.
            RuntimeValidation(executionContext);
            // One client serves every row and is disposed when the using block ends, including
            // when a row throws. An exception from any row ends processing of the rows after it.
            using (DataV200806Client proxy = WebServiceClientFactory.GetDataClient("localhost"))            
            {
                this.processRecords(proxy);
            }

            // returning closed will mean the activity will return control to the runtime
            return ActivityExecutionStatus.Closed;
        }


        /// <summary>
        /// Sends each input row through processDataRow and raises one event per row, in row order.
        /// </summary>
        private void processRecords(DataV200806Client proxy)
        {
            switch (this.InputType)
            {
                case IOType.DataRow:
                    {
                        string log;
                        string id = processDataRow(InputDataRow, proxy, out log);
                        raiseEvent(id, log);
                        break;
                    }
                case IOType.DataRowView:
                    {
                        string log;
                        string id = processDataRow(InputDataRowView.Row, proxy, out log);
                        raiseEvent(id, log);
                        break;
                    }
                case IOType.DataSet:
                case IOType.DataView:
                    {
                        // DataSet input needs a table named InputTableName, which defaults to
                        // "Data". DataView input uses a copy of the rows the view shows, so only
                        // the rows that pass the view's filter are processed.
                        DataTable table = this.InputType == IOType.DataSet ? this.InputDataSet.Tables[this.InputTableName] : this.InputDataView.ToTable();
                        // Each row is its own request, so rows submitted before a failing row stay
                        // submitted.
                        foreach (DataRow dataRow in table.Rows)
                        {
                            string log;
                            string id = processDataRow(dataRow, proxy, out log);
                            raiseEvent(id, log);
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Builds and sends one submit request for a row and returns the SetId to report, or null
        /// or empty for an insert; log receives the list of sent fields. Example: with
        /// CheckForRecordUpdate on and a SetId column holding 42, the record merges into set 42.
        /// Only the fields whose values differ from the stored record are sent, and the SetId from
        /// the response is returned.
        /// </summary>
        private string processDataRow(DataRow dataRow, DataV200806Client client, out string log)
        {
            StringBuilder logBuilder = new StringBuilder();
            // The request always carries exactly one record, which the steps below fill.
            SubmitDataRequest request = DataV200806Client.CreateSubmitDataRequest();
            request.Credentials = getCredentials();
            request.SubmitDataRecords = new SubmitDataRecord[1];
            // Module must be the exact name of an VelleliaModules member. Enum.Parse throws
            // otherwise.
            request.SubmitDataRecords[0] = new SubmitDataRecord() { Module = (VelleliaModules)System.Enum.Parse(typeof(VelleliaModules), this.Module), Location = this.Location };
            // Must run before getSetId and getRecordSet, because they read viewName and the field
            // loop reads readOnlyFields. Each call costs one GetViews round trip per row.
            getViewDetails(client);
            // Without the update check the SetId is null and the row goes out as an insert.
            // getSetId returns an empty string when no existing record is found, which also leaves
            // MergeCriteria unset.
            string setId = this.CheckForRecordUpdate ? getSetId(client, dataRow.Table, dataRow) : null;
            if (!string.IsNullOrEmpty(setId))
            {
                // The string id is converted to a 64-bit number for the merge criteria.
                request.SubmitDataRecords[0].MergeCriteria = new MergeCriteria() { SetId = Convert.ToInt64(setId) };
            }
            var mergeCriteria = request.SubmitDataRecords[0].MergeCriteria;
            // Update mode requires merge criteria with a SetId above zero; any other case is
            // handled as an insert.
            bool updateExistingRecord = mergeCriteria != null && mergeCriteria.SetId > 0;
            List<Field> dataFields = new List<Field>();
            // The existing record is fetched with the Location and FilterColumns filter, not with
            // the SetId, and is used only to compare values.
            var record = updateExistingRecord ? getRecordSet(client, dataRow.Table, dataRow) : null;
            // Only configured adapter fields can be sent. Other input columns matter only as
            // filter or SetId columns.
            foreach (AdapterField adapterField in AdapterFields)
            {
                // Read-only fields are matched by display name against the adapter field name.
                // They are skipped on updates but sent on inserts.
                if (updateExistingRecord && readOnlyFields.Contains(adapterField.Name))
                {
                    this.Log.Information(AssemblyResources.GetString("SubmitDataActivity.ProcessDataRow.DestinationField.ReadOnly", adapterField.Name, mergeCriteria.SetId));
                    continue;
                }
                // A field with no matching column keeps DBNull and so goes straight to the
                // default-value check below.
                DataColumn column = dataRow.Table.Columns[adapterField.Name];
                object value = DBNull.Value;
                if (column != null)
                {
                    value = dataRow[column];
                    // A SetId column is never sent as a field; its value travels only in
                    // MergeCriteria.
                    if (value != DBNull.Value && !isSetIdColumn(column))
                    {
                        // On an insert every non-null value is sent. On an update only values that
                        // isDataValueChanged reports as different are sent: a stored 20.0 against
                        // an input 20 is skipped, but 21 is sent.
                        if (!updateExistingRecord || (isDataValueChanged(record, dataRow, column)))
                        {
                            Field dataField = setDataField(adapterField, value);
                            dataFields.Add(dataField);
                            logBuilder.AppendFormat(" [{0}]='{1}'", dataField.Name, dataField.Value);
                        }
                    }
                }

                // Null or missing values of non-nullable fields are replaced by the field's
                // default, on updates as well as inserts. A DBNull default makes the whole row
                // fail with a configuration error.
                if (value == DBNull.Value && !adapterField.AllowNulls)
                {
                    if (adapterField.DefaultValue == DBNull.Value)
                        throw new ActivityConfigurationException(string.Format("The non nullable field {0} contains a null value or, is missing from the input data table and has a default value of DBNull.", adapterField.Name));
                    var defaultField = setDataField(adapterField, adapterField.DefaultValue);
                    dataFields.Add(defaultField);
                    logBuilder.AppendFormat(" [{0}]='{1}'", defaultField.Name, defaultField.Value);
                }
            }

            // Holds one entry per sent field, for example  [Temp]='21' [Flow]='3.5'.
            log = logBuilder.ToString();
            // When no field is left to send, no request is made and the looked-up setId is
            // returned. An unchanged existing record is therefore still reported as updated.
            if (dataFields.Count > 0)
            {
                request.SubmitDataRecords[0].Fields = dataFields.ToArray();
                SubmitDataResponse response = client.Proxy.SubmitData(request);
                // Only one record is submitted per request, so only the first result is read. An
                // insert returns null, so that raiseEvent reports it as an insert.
                return updateExistingRecord ? response.DataSubmissionResults[0].SetId.ToString() : null;
            }
            return setId;
        }

        /// <summary>
        /// Converts a value to the service's string form: DateTime fields become ISO 8601 text and
        /// all other values use the invariant culture, so 3.5 is always sent as 3.5 and never as
        /// 3,5. The adapter field's DataType decides the branch, so a DateTime field holding a
        /// non-DateTime value makes the cast throw.
        /// </summary>
        private static Field setDataField(AdapterField adapterField, object dataValue)
        {
            Field field = new Field()
            {
                Name = adapterField.Name,
                Value = TypeHelper.GetType(adapterField.DataType) == typeof(DateTime) ? ((DateTime)dataValue).ToIso8601String() : Convert.ToString(dataValue, CultureInfo.InvariantCulture)
            };
            return field;
        }


        /// <summary>
        /// An empty SetId means the service was asked to insert. Any other SetId is reported as an
        /// update.
        /// </summary>
        private void raiseEvent(string setId, string logMessage)
        {
            if (string.IsNullOrEmpty(setId))
            {
                Log.Information("Inserted record {0}", logMessage);
                base.RaiseEvent(InsertedDataEvent, this, EventArgs.Empty);
            }
            else
            {
                Log.Information("Updated record SetId={0} {1}", setId, logMessage);
                base.RaiseEvent(UpdatedDataEvent, this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Case-insensitive match, so a column named setid or SETID also counts as the SetId
        /// column.
        /// </summary>
        private static bool isSetIdColumn(DataColumn column)
        {
            return string.Compare(column.ColumnName, xmlSetID, true) == 0;
        }

        /// <summary>
        /// A SetId column holding 42 gives "42", while one holding 0 or DBNull gives an empty
        /// string, so the row is inserted. Only inputs without a SetId column fall back to a
        /// GetData lookup by filter.
        /// </summary>
        private string getSetId(DataV200806Client proxy, DataTable dataTable, DataRow dataRow)
        {
            string setId = string.Empty;
            // Once the column exists, no lookup is made, even for rows where it is empty or zero.
            if (dataTable.Columns.Contains(xmlSetID))
            {
                DataColumn column = dataTable.Columns[xmlSetID];
                // DBNull is checked first because Convert.ToInt64 cannot convert DBNull.
                if (dataRow[column] != DBNull.Value && Convert.ToInt64(dataRow[column], CultureInfo.InvariantCulture) != 0)
                {
                    setId = Convert.ToString(dataRow[column]);
                }
            }
            else
            {
                setId = CheckForRecordUpdate ? getRecordSetId(proxy, dataTable, dataRow) : string.Empty;
            }
            return setId;
        }

        /// <summary>
        /// Uses DataV200806 web service to find the appropriate view to use for the location and module and
        /// stores its name and read only fields. An ActivityConfigurationException is raised
        /// if the supplied location does not return exactly one view.
        /// </summary>
        private void getViewDetails(DataV200806Client client)
        {
            // The view is requested in application context and default mode, for this module, with
            // Location as the view point.
            GetViewsRequest request = DataV200806Client.CreateGetViewsRequest();
            request.Credentials = getCredentials();
            request.Context = NavigationContext.Application;
            request.Mode = NavigationMode.Default;
            request.Module = (VelleliaModules)System.Enum.Parse(typeof(VelleliaModules), this.Module);
            request.ViewPoint = Location;
            GetViewsResponse response = client.Proxy.GetViews(request);
            // Both zero views and several views at the location raise the same configuration
            // error.
            if (response.Views.Length != 1)
            {
                throw new ActivityConfigurationException(AssemblyResources.GetString("SubmitDataActivity.GetViewDetails.InvalidView", Location));
            }
            this.viewName = response.Views[0].name;
            // Only display names are kept, and processDataRow compares them directly with adapter
            // field names.
            this.readOnlyFields = response.Views[0].Fields.Where(field => field.readOnly).Select(field => field.displayName).ToList();
        }

        /// <summary>
        /// Uses DataV200806 web service to find the appropriate set id for
        /// a particular record, based on the supplied filter criteria. A MergeDataException is raised
        /// if the supplied view and criteria returns more than one uniquelly identified record.
        /// </summary>
        private string getRecordSetId(DataV200806Client client, DataTable dataTable, DataRow dataRow)
        {
            // Sends the same query as getRecordSet but uses only the number of matching rows and
            // the first row's id.
            GetDataRequest request = DataV200806Client.CreateGetDataRequest();
            request.Credentials = getCredentials();
            request.View.Context = NavigationContext.Application;
            request.View.Mode = NavigationMode.Default;
            request.View.Module = (VelleliaModules)System.Enum.Parse(typeof(VelleliaModules), this.Module);
            request.View.Name = viewName;
            request.Filter.Location = Location;
            applyFilterColumns(dataRow, dataTable, request);
          
            GetDataResponse response = client.Proxy.GetData(request);
            // Only the first row set of the response is read.
            RowSet set = response.RowSets[0];
            // Null Rows means nothing matched, which counts as no existing record.
            if (set.Rows != null && set.Rows.Length > 1)
            {
                throw new MergeDataException(string.Format("The filter '{0}' used to identify unique records, returned {1} records. Please check the FilterColumns property to ensure only a single record is returned", getFilterCriteria(request), set.Rows.Length));
            }
            // One match with id 42 returns "42". Zero matches return an empty string, so the
            // caller inserts.
            if (set.Rows != null && set.Rows.Length == 1)
            {
                return set.Rows[0].id;
            }
            return string.Empty;
        }
        /// <summary>
        /// Uses DataV200806 web service to return the appropriate record, based on the supplied filter criteria.
        /// </summary>
        private IEnumerable<XmlElement> getRecordSet(DataV200806Client client, DataTable dataTable, DataRow dataRow)
        {
            // Returns the child elements of the first matching row, one per stored field. A null
            // result makes isDataValueChanged treat every field as changed.
            GetDataRequest request = DataV200806Client.CreateGetDataRequest();
            request.Credentials = getCredentials();
            request.View.Context = NavigationContext.Application;
            request.View.Mode = NavigationMode.Default;
            request.View.Module = (VelleliaModules)System.Enum.Parse(typeof(VelleliaModules), this.Module);
            request.View.Name = viewName;
            request.Filter.Location = Location;
            applyFilterColumns(dataRow, dataTable, request);
            GetDataResponse response = client.Proxy.GetData(request);
            RowSet set = response.RowSets[0];
            // Unlike getRecordSetId, several matches are not an error here; the first row is used.
            if (set.Rows != null && set.Rows.Length > 0)
            {
                return set.Rows[0].Any;
            }
            return null;
        }

        /// <summary>
        /// Returns true, meaning the field is sent, whenever it cannot show that the input value
        /// equals the stored one.
        /// </summary>
        private static bool isDataValueChanged(IEnumerable<XmlElement> xmlElements, DataRow dataRow, DataColumn column)
        {
            if (xmlElements == null || dataRow == null || column == null)
                return true;
            // Stored elements carry XML-encoded names, so DecodeName turns Sample_x0020_Period
            // into Sample Period before the exact, case-sensitive match with the column name.
            string recordValue = xmlElements.Select(field => new { field, fieldName = XmlConvert.DecodeName(field.Name) }).Where(e => e.fieldName == column.ColumnName).Select(e => e.field.InnerText).FirstOrDefault();
            
            object dataValue = dataRow[column];
            // A missing or empty stored value, or a null input, counts as changed.
            if (string.IsNullOrEmpty(recordValue) || dataValue == DBNull.Value)
                return true;
            try
            {
                // Both dates are compared after passing through the same ISO 8601 string form.
                if (column.DataType == typeof(DateTime))
                {
                    string dataValueString = Convert.ToDateTime(dataValue).ToIso8601String();
                    DateTime dataValueFromString = DateTimeHelper.FromIso8601String(dataValueString);
                    DateTime recordValueFromString = DateTimeHelper.FromIso8601String(recordValue);
                    return !(recordValueFromString.CompareTo(dataValueFromString) == 0);
                }
                
                // The stored text is parsed into the column's type with the invariant display
                // format before comparison.
                object Value = recordValue.ChangeType(column.DataType, DisplayFormatInfo.InvariantDisplayFormat);
                // Booleans, strings and ints compare exactly. Every other type is converted to
                // double and compared with areClose.
                if (column.DataType == typeof(bool) || column.DataType == typeof(String) || column.DataType == typeof(int))
                    return !Value.Equals(dataValue);
                // For example, a stored 0.30000000000000004 and an input 0.3 give a tolerance of
                // about 2.35E-15 against a difference of about 5.6E-17, so they count as equal.
                return !areClose(Convert.ToDouble(Value), Convert.ToDouble(dataValue));
            }
            catch (Exception)
            {
            }
            // Parse or conversion failures end up here as well, so the field is sent.
            return true;
        }

        /// <summary>
        /// Scales the tolerance that areClose allows.
        /// </summary>
        private const double doubleEpsilon = 2.220446049250313E-16;

        /// <summary>
        /// The tolerance grows with the size of the values, and the +10 term gives it a floor near
        /// zero. For 1E6 and 1E6+1E-9 it is about 4.4E-10, which is smaller than the 1E-9
        /// difference, so they are not close.
        /// </summary>
        private static bool areClose(double value1, double value2)
        {
            //in case they are Infinities (then epsilon check does not work)
            if (value1 == value2) return true;

            // This computes (|value1-value2| / (|value1| + |value2| + 10.0)) < DBL_EPSILON
            double eps = (Math.Abs(value1) + Math.Abs(value2) + 10.0) * doubleEpsilon;
            double delta = value1 - value2;
            return (-eps < delta) && (eps > delta);
        }

        /// <summary>
        /// Formats the lookup filter for the MergeDataException message. For example, location A1
        /// and criterion Tag=5 first build "Location = A1, Tag = 5, ", which becomes "Location =
        /// A1, Tag = 5".
        /// </summary>
        private static string getFilterCriteria(GetDataRequest request)
        {
            StringBuilder criteria = new StringBuilder();
            if (!string.IsNullOrEmpty(request.Filter.Location))
            {
                criteria.AppendFormat("Location = {0}, ", request.Filter.Location);
            }
            if (!string.IsNullOrEmpty(request.Filter.SamplePeriod))
            {
                criteria.AppendFormat("Sample Period = {0}, ", request.Filter.SamplePeriod);
            }
            foreach (FilterEntry entry in request.Filter.Criteria)
            {
                criteria.AppendFormat("{0} = {1}, ", entry.Name, entry.Value);
            }
            // The first Trim drops the trailing space, and Trim(',') then drops the trailing
            // comma.
            return criteria.ToString().Trim().Trim(new char[] { ',' });
        }

        /// <summary>
        /// Fills the GetData filter from the row: each listed column becomes an exact-match
        /// criterion on its invariant string value, except sample date columns and location, which
        /// set the request's own filter fields.
        /// </summary>
        private void applyFilterColumns(DataRow dataRow, DataTable dataTable, GetDataRequest request)
        {
            List<string> columns = FilterColumns;
            // With no filter columns, Criteria is left as the request factory built it, and only
            // the location narrows the lookup.
            if (columns == null || columns.Count <= 0)
                return;
            List<FilterEntry> _criteria = new List<FilterEntry>();
            for (int i = 0; i < columns.Count; i++)
            {
                string columnName = columns[i];
                // Every listed name must exist in the input table, or the lookup fails with a
                // configuration error.
                DataColumn column = dataTable.Columns[columnName];
                if (column == null)
                    throw new ActivityConfigurationException(string.Format("Could not locate filter column {0} in input data table", columnName));

                //ignore some standard columns
                switch (column.ColumnName.ToLower())
                {
                    // The name is lowercased before matching, so SampleDateTime and Sample Period
                    // both land here. The value must be a DateTime, because the cast throws for
                    // DBNull or any other type.
                    case "sampledatetime":
                    case "sample period":
                            request.Filter.SamplePeriod = ((DateTime)dataRow[column]).ToIso8601String();
                        continue;
                    // A location column replaces the activity's Location only in this filter;
                    // submitted records keep the Location property.
                    case "location":
                        request.Filter.Location = Convert.ToString(dataRow[column], CultureInfo.InvariantCulture);
                        continue;
                }

                _criteria.Add(new FilterEntry() { Name = column.ColumnName, Value = Convert.ToString(dataRow[column], CultureInfo.InvariantCulture) });

            }
            // Replaces any criteria the request already held with those built here.
            request.Filter.Criteria = _criteria.ToArray();
        }
        /// <summary>
        /// A non-empty SessionId takes precedence. Otherwise Username and Password are sent as they
        /// are, even if either is null.
        /// </summary>
        private Credentials getCredentials()
        {
            Credentials credentials = new Credentials();

            if (string.IsNullOrEmpty(SessionId))
            {
                credentials.Username = Username;
                credentials.Password = Password;
            }
            else credentials.Session = SessionId;
            return credentials;
        }
        #endregion
    }
}
