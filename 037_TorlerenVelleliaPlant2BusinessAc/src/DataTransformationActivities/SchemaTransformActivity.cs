/*
 * Copies records from one of four ADO.NET input shapes (a named table in a DataSet, a DataView, a
 * DataRow or a DataRowView) into an output DataTable. It uses the inherited FieldMapping list to
 * pick source columns and convert each value to its target field's data type. Execute validates,
 * then dispatches on InputType. Each of the three transform paths first calls
 * initialiseOutputTable, which sets the shared dtOutput field and adds the target columns, and
 * then fills rows. OutputType decides whether rows land in a table inside OutputDataSet or in a
 * fresh standalone table exposed as a view, row or row view. OutputCulture, defaulted in
 * InitialiseActivity, sets the Locale of any DataSet or table this activity creates.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Plant2Business.Activities.Mapping;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Exceptions;
using Torleren.Vellelia.Workflow.Common.Resources;

#endregion

namespace Torleren.Vellelia.Plant2Business.Activities.DataTransformationActivities
{
    /// <summary>
    /// A mapping activity which applies a mapping definition to a DataSet, DataView or DataRow
    /// 
    /// </summary>
    [ActivityValidator(typeof (SchemaTransformValidator))]
    [ToolboxItem(typeof (VelleliaActivityToolboxItem))]
    [DesignTimeVisible(true)]
    [Designer(typeof (SchemaTransformDesigner), typeof (IDesigner))]
    [DefaultProperty("InputType")]
    [DesignerCategory("Code")]
    [ToolboxBitmap(typeof (SchemaTransformActivity), "Resources.SchemaTransformActivity.png")]
    
    public class SchemaTransformActivity : MappingActivity
    {

        #region Public properties

        /// <summary>
        /// The input type the activity excepts for the input data
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Input.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.InputType.Description")]
        [DefaultValue(IOType.DataSet)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [IOTypesSupported(new[] {IOType.DataSet, IOType.DataView, IOType.DataRow, IOType.DataRowView})]
        public IOType InputType {
            // Execute switches on this value. A value outside the four handled cases runs only the
            // validation and returns Closed without producing output.
            get { return (IOType) GetValue(InputTypeProperty); }
            set { SetValue(InputTypeProperty, value); }
        }

        /// <summary>
        /// The input dataset
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Input.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.InputDataSet.Description")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSet InputDataSet {
            // Read only when InputType is DataSet. The table named InputTableName must exist in
            // it, because applyDataSetTransform indexes Tables by that name and reads its Rows
            // directly.
            get { return (DataSet) GetValue(InputDataSetProperty); }
            set { SetValue(InputDataSetProperty, value); }
        }

        /// <summary>
        /// The name of the input DataTable 
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Input.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.InputTableName.Description")]
        [DefaultValue("Data")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string InputTableName {
            // Used only by the DataSet input path to choose which table's rows are transformed. It
            // defaults to "Data" through the registered metadata.
            get { return (string) GetValue(InputTableNameProperty); }
            set { SetValue(InputTableNameProperty, value); }
        }

        /// <summary>
        /// The input dataview
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Input.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.InputDataView.Description")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataView InputDataView {
            // Enumerated as DataRowView items, so the view's filter and sort decide which source
            // rows are copied and in what order.
            get { return (DataView) GetValue(InputDataViewProperty); }
            set { SetValue(InputDataViewProperty, value); }
        }

        /// <summary>
        /// The input datarow
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Input.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.InputDataRow.Description")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataRow InputDataRow {
            // Read by applySingleRecordTransform only when InputType is DataRow.
            get { return (DataRow) GetValue(InputDataRowProperty); }
            set { SetValue(InputDataRowProperty, value); }
        }

        /// <summary>
        /// The input dataroe view
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Input.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.InputDataRowView.Description")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataRowView InputDataRowView {
            // Read by applySingleRecordTransform only when InputType is DataRowView. Values are
            // read through the view's indexer.
            get { return (DataRowView) GetValue(InputDataRowViewProperty); }
            set { SetValue(InputDataRowViewProperty, value); }
        }

        /// <summary>
        /// The culture information for the output
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Output.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.OutputCulture.Description")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string OutputCulture
        {
            // initialiseOutputTable reads Length on this value. An empty string means the culture
            // current at run time; any other value goes to CultureInfo.GetCultureInfo, which
            // throws for an unknown culture name.
            get => (string) GetValue(OutputCultureProperty);
            set => SetValue(OutputCultureProperty, value);
        }

        /// <summary>
        /// The dataset type of the output. Only valid if the SchemaUsage 
        /// of the mapped adapter field is set to Table or Element
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Output.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.OutputType.Description")]
        [DefaultValue(IOType.DataSet)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [IOTypesSupported(new[] {IOType.DataSet, IOType.DataView, IOType.DataRow, IOType.DataRowView})]
        public IOType OutputType {
            // Decides where dtOutput lives. DataSet makes it a table inside OutputDataSet that can
            // be reused across runs. Every other value makes a new standalone table named "Data"
            // on each run.
            get { return (IOType) GetValue(OutputTypeProperty); }
            set { SetValue(OutputTypeProperty, value); }
        }

        /// <summary>
        /// The output datset
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Output.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.OutputDataSet.Description")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSet OutputDataSet {
            // Uses "as" rather than a cast, so an unset value reads as null. In that case the
            // DataSet output path creates a DataSet and stores it back here.
            get { return GetValue(OutputDataSetProperty) as DataSet; }
            set { SetValue(OutputDataSetProperty, value); }
        }

        /// <summary>
        /// The name of the output data table. Valid only if SchemaUsage
        /// of the mapped adapter field is set to Table or Element
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Output.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.OutputTableName.Description")]
        [DefaultValue("Data")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string OutputTableName {
            // Only used when OutputType is DataSet. If a table of this name already exists, it is
            // reused, so a second run appends its rows after those of the first.
            get { return (string) GetValue(OutputTableNameProperty); }
            set { SetValue(OutputTableNameProperty, value); }
        }

        /// <summary>
        /// The output dataview
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Output.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.OutputDataView.Description")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataView OutputDataView {
            // Set to the output table's DefaultView, a live view over dtOutput rather than a
            // separate set of rows.
            get { return (DataView) GetValue(OutputDataViewProperty); }
            set { SetValue(OutputDataViewProperty, value); }
        }

        /// <summary>
        /// The output data row
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Output.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.OutputDataRow.Description")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataRow OutputDataRow {
            // Set-based inputs give the first output row, or null when the input produced no rows.
            // The single-record path gives the row it just built.
            get { return (DataRow) GetValue(OutputDataRowProperty); }
            set { SetValue(OutputDataRowProperty, value); }
        }

        /// <summary>
        /// The output datarow view
        /// 
        /// </summary>
        [Browsable(true)]
        [SRCategory("DataTransformationActivities.SchemaTransformActivity.Output.Category")]
        [SRDescription("DataTransformationActivities.SchemaTransformActivity.OutputDataRowView.Description")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataRowView OutputDataRowView {
            // Set-based inputs give the first entry of DefaultView, or null when it is empty. The
            // single-record path gives the view entry of the row it just built.
            get { return (DataRowView) GetValue(OutputDataRowViewProperty); }
            set { SetValue(OutputDataRowViewProperty, value); }
        }

        #endregion

        #region DependencyProperties

        /// <summary>
        /// The input type the activity excepts for the input data
        /// 
        /// </summary>
        public static DependencyProperty InputTypeProperty =
            DependencyProperty.Register("InputType", typeof (IOType), typeof (SchemaTransformActivity),
                                        new PropertyMetadata(IOType.DataSet));

        /// <summary>
        /// The input dataset
        /// 
        /// </summary>
        public static DependencyProperty InputDataSetProperty =
            DependencyProperty.Register("InputDataSet", typeof (DataSet), typeof (SchemaTransformActivity));

        /// <summary>
        /// The name of the input DataTable
        /// 
        /// </summary>
        public static DependencyProperty InputTableNameProperty =
            DependencyProperty.Register("InputTableName", typeof (string), typeof (SchemaTransformActivity),
                                        new PropertyMetadata("Data"));

        /// <summary>
        /// The input dataview
        /// 
        /// </summary>
        public static DependencyProperty InputDataViewProperty =
            DependencyProperty.Register("InputDataView", typeof (DataView), typeof (SchemaTransformActivity));

        /// <summary>
        /// The input datarow
        /// 
        /// </summary>
        public static DependencyProperty InputDataRowProperty =
            DependencyProperty.Register("InputDataRow", typeof (DataRow), typeof (SchemaTransformActivity));

        /// <summary>
        /// The input datarow view
        /// 
        /// </summary>
        
        public static DependencyProperty InputDataRowViewProperty =
            DependencyProperty.Register("InputDataRowView", typeof (DataRowView), typeof (SchemaTransformActivity));

        /// <summary>
        /// The culture information for the output
        /// 
        /// </summary>
        
        public static DependencyProperty OutputCultureProperty =
            DependencyProperty.Register("OutputCulture", typeof(string), typeof(SchemaTransformActivity));

        /// <summary>
        /// The dataset type of the output. Only valid if the SchemaUsage 
        /// of the mapped adapter field is set to Table
        /// 
        /// </summary>
        public static DependencyProperty OutputTypeProperty =
            DependencyProperty.Register("OutputType", typeof (IOType), typeof (SchemaTransformActivity),
                                        new PropertyMetadata(IOType.DataSet));

        /// <summary>
        /// The output datset
        /// 
        /// </summary>
        public static DependencyProperty OutputDataSetProperty =
            DependencyProperty.Register("OutputDataSet", typeof (DataSet), typeof (SchemaTransformActivity));

        /// <summary>
        /// The name of the output data table. Valid only if SchemaUsage
        /// of the mapped adapter field is set to Table
        /// 
        /// </summary>
        public static DependencyProperty OutputTableNameProperty =
            DependencyProperty.Register("OutputTableName", typeof (string), typeof (SchemaTransformActivity),
                                        new PropertyMetadata("Data"));

        /// <summary>
        /// The output dataview
        /// 
        /// </summary>
        public static DependencyProperty OutputDataViewProperty =
            DependencyProperty.Register("OutputDataView", typeof (DataView), typeof (SchemaTransformActivity));

        /// <summary>
        /// The output datarow
        /// 
        /// </summary>
        public static DependencyProperty OutputDataRowProperty =
            DependencyProperty.Register("OutputDataRow", typeof (DataRow), typeof (SchemaTransformActivity));

        /// <summary>
        /// The output datarow view
        /// 
        /// </summary>
        public static DependencyProperty OutputDataRowViewProperty =
            DependencyProperty.Register("OutputDataRowView", typeof (DataRowView), typeof (SchemaTransformActivity));

        #endregion

        /// <summary>
        /// Shared between methods. initialiseOutputTable must assign it before applyTransform, the
        /// set-based loops or setOutputProperty read it. Each transform path calls it first for
        /// that reason.
        /// </summary>
        private DataTable dtOutput;

        public SchemaTransformActivity()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the base initialisation and then seeds OutputCulture, so a designer-placed activity
        /// starts with a concrete culture name.
        /// </summary>
        public override void InitialiseActivity()
        {
            base.InitialiseActivity();
            // When the current culture is the invariant culture its Name is empty, and
            // initialiseOutputTable then falls back to the current culture at run time.
            OutputCulture = System.Globalization.CultureInfo.CurrentCulture.Name;
        }

        /// <summary>
        /// Run the mapping
        /// 
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Runs before any output table is created or any output property is written.
            RuntimeValidation(executionContext);
            // There is no default case. Input types other than these four leave all outputs
            // untouched.
            switch (InputType) {
                case IOType.DataRow:
                case IOType.DataRowView:
                    applySingleRecordTransform();
                    break;
                case IOType.DataSet:
                    applyDataSetTransform();
                    break;
                case IOType.DataView:
                    applyDataViewTransform();
                    break;
            }
            // The work is synchronous, so the activity closes here unless an exception from
            // validation, configuration or conversion has already propagated.
            return ActivityExecutionStatus.Closed;
        }

        /// <summary>
        /// Handles one input record. Execute routes here only for DataRow and DataRowView input.
        /// </summary>
        private void applySingleRecordTransform()
        {
            // Must run before applyTransform, which calls NewRow on dtOutput.
            initialiseOutputTable();
            object odr;
            if (InputType == IOType.DataRow) {
                odr = InputDataRow;
            }
            else {
                odr = InputDataRowView;
            }
            // This path sets its own output property instead of calling setOutputProperty, because
            // it already holds the row it created.
            switch (OutputType) {
                case IOType.DataRow:
                    OutputDataRow = applyTransform(odr);
                    break;
                case IOType.DataRowView:
                    // applyTransform has already added the row, so IndexOf finds it. With
                    // DataRowView output the table is new on each call, so the row is the only
                    // one: i is 0 and DefaultView[0] is that row.
                    var i = dtOutput.Rows.IndexOf(applyTransform(odr));
                    OutputDataRowView = dtOutput.DefaultView[i];
                    break;
                case IOType.DataSet:
                    // The row now sits in the table inside OutputDataSet, which
                    // initialiseOutputTable already set, so no further property is needed.
                    applyTransform(odr);
                    break;
                case IOType.DataView:
                    applyTransform(odr);
                    OutputDataView = dtOutput.DefaultView;
                    break;
            }
        }

        /// <summary>
        /// Builds one output row from a DataRow or a DataRowView and adds it to dtOutput. Any other
        /// object, including null, matches neither branch, so a row holding only the columns'
        /// default values is still added.
        /// </summary>
        private DataRow applyTransform(object sourceRow)
        {
            var odr = dtOutput.NewRow();
            if (sourceRow is DataRow) {
                var sdr = sourceRow as DataRow;
                foreach (FieldMapping map in FieldMapping) {
                    // Starting from DBNull means an optional source field with no matching column
                    // yields DBNull in the target.
                    object val = DBNull.Value;
                    if (!sdr.Table.Columns.Contains(map.SourceField.Name)) {
                        // Only fields marked Optional may be absent from the source table. Any
                        // other SchemaUsage throws before the row is added.
                        if (map.SourceField.SchemaUsage != AdapterField.FieldSchemaUsage.Optional) {
                            throw new ActivityConfigurationException(String.Format(
                                "Input table does not contain column {0}, and the adapter field is not marked as optional",
                                map.SourceField.Name));
                        }
                    }
                    else {
                        val = sdr[map.SourceField.Name];
                    }
                    try {
                        // DBNull passes through unchanged. Other values are converted, for example
                        // "42" to Int32 gives 42 and "abc" throws FormatException. Other
                        // conversion errors are not caught here: "300" to Byte throws
                        // OverflowException, which propagates.
                        odr[map.TargetField.Name] = val is DBNull
                                                        ? val
                                                        : Convert.ChangeType(val, map.TargetField.DataType);
                    } catch (FormatException) {
                        // A value that cannot be parsed becomes DBNull, and in this branch nothing
                        // records the failure.
                        odr[map.TargetField.Name] = DBNull.Value;
                    }
                }
            }
            else if (sourceRow is DataRowView) {
                var sdv = sourceRow as DataRowView;
                foreach (FieldMapping map in FieldMapping) {
                    object val = DBNull.Value;
                    // The column check uses the underlying row's table, while the value is read
                    // through the DataRowView indexer.
                    if (!sdv.Row.Table.Columns.Contains(map.SourceField.Name)) {
                        if (map.SourceField.SchemaUsage != AdapterField.FieldSchemaUsage.Optional) {
                            throw new ActivityConfigurationException(String.Format(
                                "Input table does not contain column {0}, and the adapter field is not marked as optional",
                                map.SourceField.Name));
                        }
                    }
                    else {
                        val = sdv[map.SourceField.Name];
                    }
                    try {
                        odr[map.TargetField.Name] = val is DBNull
                                                        ? val
                                                        : Convert.ChangeType(val, map.TargetField.DataType);
                    } catch (FormatException fex){
                            // This branch alone also stores the FormatException in UserData under
                            // the target field name before nulling the value.
                            UserData.Add(map.TargetField.Name, fex);
                            odr[map.TargetField.Name] = System.DBNull.Value;
                    }
                }
            }
            // The row is added before it is returned, so callers such as the DataRowView output
            // case can look up its index in dtOutput.Rows.
            dtOutput.Rows.Add(odr);
            return odr;
        }

        /// <summary>
        /// Transforms every row of the named input table into dtOutput, one output row per source
        /// row in table order. It then publishes the result through setOutputProperty.
        /// </summary>
        private void applyDataSetTransform()
        {
            initialiseOutputTable();
            dtOutput.BeginInit();
            // An empty table adds no rows. setOutputProperty still runs and, for DataRow or
            // DataRowView output, publishes null.
            foreach (DataRow sdr in InputDataSet.Tables[InputTableName].Rows) {
                var odr = dtOutput.NewRow();
                foreach (FieldMapping map in FieldMapping) {
                    object val = DBNull.Value;
                    if (!sdr.Table.Columns.Contains(map.SourceField.Name)) {
                        if (map.SourceField.SchemaUsage != AdapterField.FieldSchemaUsage.Optional) {
                            // Throwing here stops the loop, and output rows added for earlier
                            // source rows remain in dtOutput.
                            throw new ActivityConfigurationException(String.Format(
                                "Input table does not contain column {0}, and the adapter field is not marked as optional",
                                map.SourceField.Name));
                        }
                    }
                    else {
                        val = sdr[map.SourceField.Name];
                    }
                    try {
                        odr[map.TargetField.Name] = val is DBNull
                                                        ? val
                                                        : Convert.ChangeType(val, map.TargetField.DataType);
                    } catch (FormatException) {
                        odr[map.TargetField.Name] = DBNull.Value;
                    }
                }
                dtOutput.Rows.Add(odr);
            }
            dtOutput.EndInit();
            // Called only after all rows are added, so the DataRow and DataRowView outputs refer
            // to the first row of the complete result.
            setOutputProperty();
        }

        /// <summary>
        /// Same per-field logic as the DataSet path, but iterates the rows the view exposes, in the
        /// view's order.
        /// </summary>
        private void applyDataViewTransform()
        {
            initialiseOutputTable();
            dtOutput.BeginInit();
            // Enumerating a DataView yields DataRowView items, so the loop variable is typed as
            // DataRowView.
            foreach (DataRowView sdv in InputDataView) {
                var odr = dtOutput.NewRow();
                foreach (FieldMapping map in FieldMapping) {
                    object val = DBNull.Value;
                    if (!sdv.Row.Table.Columns.Contains(map.SourceField.Name)) {
                        if (map.SourceField.SchemaUsage != AdapterField.FieldSchemaUsage.Optional) {
                            throw new ActivityConfigurationException(String.Format(
                                "Input table does not contain column {0}, and the adapter field is not marked as optional",
                                map.SourceField.Name));
                        }
                    }
                    else {
                        val = sdv[map.SourceField.Name];
                    }
                    try {
                        odr[map.TargetField.Name] = val is DBNull
                                                        ? val
                                                        : Convert.ChangeType(val, map.TargetField.DataType);
                    } catch (FormatException) {
                        odr[map.TargetField.Name] = DBNull.Value;
                    }
                }
                dtOutput.Rows.Add(odr);
            }
            dtOutput.EndInit();
            setOutputProperty();
        }

        /// <summary>
        /// Chooses or creates dtOutput according to OutputType, then makes sure each mapping's
        /// target field has a column. It throws if any mapping has no resolved target field.
        /// </summary>
        private void initialiseOutputTable()
        {
            if (OutputType == IOType.DataSet) {
                var ds = OutputDataSet;
                if (ds == null) {
                    ds = new DataSet();
                    // The locale is set only when the DataSet is created here. A DataSet supplied
                    // through OutputDataSet keeps its own Locale.
                    ds.Locale = OutputCulture.Length == 0
                                    ? System.Globalization.CultureInfo.CurrentCulture
                                    : System.Globalization.CultureInfo.GetCultureInfo(OutputCulture);
                    OutputDataSet = ds;
                }
                var name = OutputTableName;
                // The columns are added below only where the table does not already have a column
                // of the same name, so a reused table keeps its existing columns.
                dtOutput = ds.Tables.Contains(name) ? ds.Tables[name] : ds.Tables.Add(name);
            } else {
                // This table is named "Data" whatever OutputTableName holds. Because it is new on
                // each call, results from earlier runs are never appended to it.
                dtOutput = new DataTable("Data");
                dtOutput.Locale = OutputCulture.Length == 0
                    ? System.Globalization.CultureInfo.CurrentCulture
                    : System.Globalization.CultureInfo.GetCultureInfo(OutputCulture);
            }
            // All unresolved targets are collected before throwing, so one exception names every
            // one. For example, targets A and B give "…target fields: A, B".
            var errtargets = new List<string>();
            foreach (FieldMapping map in FieldMapping) {
                var af = map.TargetField;
                if (af != null) {
                    var dc = af.GetDataColumn();
                    // When several mappings share a target name, only one column is added. Each
                    // row then keeps the value from the last such mapping in FieldMapping order.
                    if (!dtOutput.Columns.Contains(dc.ColumnName)) {
                        dtOutput.Columns.Add(dc);
                    }
                } else {
                    errtargets.Add(map.Target);
                    // In the format string {1} is the target and {0} is the source.
                    Log.Error("No adapter field found for Target {1} ({0} -> {1})", map.Source, map.Target);
                }
            }
            // The throw comes after the loop. In DataSet mode the table and the columns for
            // resolved targets have already been added to OutputDataSet by then.
            if (errtargets.Count > 0) {
                throw new ActivityConfigurationException("Unable to resolved the following target fields: " + String.Join(", ", errtargets.ToArray()));
            } 
        }

        /// <summary>
        /// Publishes dtOutput after a set-based transform. DataSet output needs no case, since its
        /// rows were written straight into the table inside OutputDataSet.
        /// </summary>
        private void setOutputProperty()
        {
            switch (OutputType) {
                case IOType.DataRow:
                    // With several input rows only the first output row is exposed here. The rest
                    // remain in dtOutput.
                    OutputDataRow = dtOutput.Rows.Count > 0 ? dtOutput.Rows[0] : null;
                    break;
                case IOType.DataRowView:
                    OutputDataRowView = dtOutput.DefaultView.Count > 0 ? dtOutput.DefaultView[0] : null;
                    break;
                case IOType.DataView:
                    // Exposes all transformed rows through the table's default view.
                    OutputDataView = dtOutput.DefaultView;
                    break;
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Sets the activity's default Name and is called from the constructor.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            Name = "SchemaTransformActivity";
        }

        #endregion
    }
}
