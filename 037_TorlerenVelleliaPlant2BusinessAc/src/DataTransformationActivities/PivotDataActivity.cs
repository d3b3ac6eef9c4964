/*
 * Turns the rows of an input table into a pivoted output table. Input rows with the same
 * grouping-column values merge into one output row, and each distinct value in the pivot column
 * becomes its own output column holding the value column's data. ExecuteDataIntegration validates
 * and logs the settings, resolves inputTable from InputDataSet or InputDataView, builds
 * outputTable with grouping and passed-through columns taken from the source adapter's fields, and
 * then walks the input rows. The fields inputTable, outputTable and emptyPivotedColumn are reset
 * on each execution. initialiseInputTable must run before initialiseOutput, which copies
 * inputTable.Locale, and both must run before the pivot loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Vellelia.Workflow.Diagnostics;
using Torleren.Common;
using ActivityDesigner = System.Workflow.ComponentModel.Design.ActivityDesigner;
using ActivityExecutionContext = System.Workflow.ComponentModel.ActivityExecutionContext;
using ActivityExecutionStatus = System.Workflow.ComponentModel.ActivityExecutionStatus;
using DependencyProperty = System.Workflow.ComponentModel.DependencyProperty;

namespace Torleren.Vellelia.Plant2Business.Activities.DataTransformationActivities
{
    [ActivityValidator(typeof(PivotDataValidator))]
    [Designer(typeof(PivotDataDesigner), typeof(IDesigner))]
    [ToolboxItem(typeof(VelleliaActivityToolboxItem))]
    [ToolboxBitmap(typeof(PivotDataActivity), "Resources.PivotDataActivity.png")]
    [DesignerCategory("Code")]
    [DesignTimeVisible(true)]
    public class PivotDataActivity : SourceAdapterActivity
    {
        /// <summary>
        /// Holds the name of another activity in the workflow; GetSourceAdapter resolves it, and
        /// that adapter's AdapterFields supply the definitions of the grouping and passed-through
        /// output columns.
        /// </summary>
        public static DependencyProperty SourceProperty = DependencyProperty.Register("Source", typeof(string), typeof(PivotDataActivity),
                                                                                      new PropertyMetadata(string.Empty));

        /// <summary>
        /// Chooses whether execution reads InputDataSet with InputTableName or reads InputDataView;
        /// any value other than DataSet takes the DataView path.
        /// </summary>
        public static DependencyProperty InputTypeProperty = DependencyProperty.Register("InputType", typeof(IOType), typeof(PivotDataActivity),
                                                                                      new PropertyMetadata(IOType.DataSet));

        public static DependencyProperty InputDataSetProperty = DependencyProperty.Register("InputDataSet", typeof(DataSet), typeof(PivotDataActivity));

        /// <summary>
        /// Names the table inside InputDataSet to pivot; it is only read when InputType is DataSet.
        /// </summary>
        public static DependencyProperty InputTableNameProperty = DependencyProperty.Register("InputTableName", typeof(string), typeof(PivotDataActivity),
                                                                                      new PropertyMetadata("Data"));

        public static DependencyProperty InputDataViewProperty = DependencyProperty.Register("InputDataView", typeof(DataView), typeof(PivotDataActivity));

        /// <summary>
        /// Chooses whether the result goes into a table of OutputDataSet or into a new table
        /// exposed as OutputDataView.
        /// </summary>
        public static DependencyProperty OutputTypeProperty = DependencyProperty.Register("OutputType", typeof(IOType), typeof(PivotDataActivity),
                                                                                      new PropertyMetadata(IOType.DataSet));

        /// <summary>
        /// When this is null at execution a new DataSet is created and assigned back; otherwise the
        /// table named by OutputTableName is reused or added to it.
        /// </summary>
        public static DependencyProperty OutputDataSetProperty = DependencyProperty.Register("OutputDataSet", typeof(DataSet), typeof(PivotDataActivity));

        public static DependencyProperty OutputTableNameProperty = DependencyProperty.Register("OutputTableName", typeof(string), typeof(PivotDataActivity),
                                                                                      new PropertyMetadata("Data"));

        public static DependencyProperty OutputDataViewProperty = DependencyProperty.Register("OutputDataView", typeof(DataView), typeof(PivotDataActivity));

        /// <summary>
        /// These names become the output table's primary key in list order, and
        /// extractPrimaryKeyValues builds Find keys in the same order, so the two must stay
        /// aligned.
        /// </summary>
        public static DependencyProperty GroupingColumnsProperty = DependencyProperty.Register("GroupingColumns", typeof(List<string>), typeof(PivotDataActivity));

        /// <summary>
        /// Each input row's value in this column, converted to text, names the output column that
        /// receives the row's value.
        /// </summary>
        public static DependencyProperty PivotColumnProperty = DependencyProperty.Register("PivotColumn", typeof(string), typeof(PivotDataActivity));
        /// <summary>
        /// Supplies both the cell value written into a pivoted column and, when that column is
        /// first created, its data type.
        /// </summary>
        public static DependencyProperty PivotedValueColumnProperty = DependencyProperty.Register("PivotedValueColumn", typeof(string), typeof(PivotDataActivity));
        /// <summary>
        /// Copied from every input row into its output row, so when several input rows share a
        /// group the last one's values remain.
        /// </summary>
        public static DependencyProperty PassedThroughColumnsProperty = DependencyProperty.Register("PassedThroughColumns", typeof(List<string>), typeof(PivotDataActivity));

        private DataTable outputTable;
        private DataTable inputTable;
        /// <summary>
        /// Caches the column created for an empty pivot value, because a column added with an empty
        /// name gets a default name and so cannot be found again by looking up an empty name.
        /// </summary>
        private DataColumn emptyPivotedColumn;

        public PivotDataActivity()
		{
			this.InitializeComponent();
		}

        [RefreshProperties(RefreshProperties.All)]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string Source
        {
            get
            {
                return (string)GetValue(SourceProperty);
            }
            set
            {
                SetValue(SourceProperty, value);
            }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(IOType.DataSet)]
        [IOTypesSupported(IOType.DataSet, IOType.DataView)]
        public IOType InputType
        {
            get { return (IOType)GetValue(InputTypeProperty); }
            set { SetValue(InputTypeProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSet InputDataSet
        {
            get { return (DataSet)GetValue(InputDataSetProperty); }
            set { SetValue(InputDataSetProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("Data")]
        public string InputTableName
        {
            get { return (string)GetValue(InputTableNameProperty); }
            set { SetValue(InputTableNameProperty, value); }

        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataView InputDataView
        {
            get { return (DataView)GetValue(InputDataViewProperty); }
            set { SetValue(InputDataViewProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(IOType.DataSet)]
        [IOTypesSupported(IOType.DataSet, IOType.DataView)]
        public IOType OutputType
        {
            get { return (IOType)GetValue(OutputTypeProperty); }
            set { SetValue(OutputTypeProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSet OutputDataSet
        {
            get { return (DataSet)GetValue(OutputDataSetProperty); }
            set { SetValue(OutputDataSetProperty, value); }

        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("Data")]
        public string OutputTableName
        {
            get { return (string)GetValue(OutputTableNameProperty); }
            set { SetValue(OutputTableNameProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataView OutputDataView
        {
            get { return (DataView)GetValue(OutputDataViewProperty); }
            set { SetValue(OutputDataViewProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public List<string> GroupingColumns
        {
            get { return (List<string>)GetValue(GroupingColumnsProperty); }
            set { SetValue(GroupingColumnsProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string PivotColumn
        {
            get { return (string)GetValue(PivotColumnProperty); }
            set { SetValue(PivotColumnProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string PivotedValueColumn
        {
            get { return (string)GetValue(PivotedValueColumnProperty); }
            set { SetValue(PivotedValueColumnProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public List<string> PassedThroughColumns
        {
            get { return (List<string>)GetValue(PassedThroughColumnsProperty); }
            set { SetValue(PassedThroughColumnsProperty, value); }
        }

        /// <summary>
        /// Returns null when Source is empty or the named activity is not an IAdapter;
        /// initialiseOutput reads AdapterFields from the result without a check, so Source must
        /// name an adapter before execution.
        /// </summary>
        public IAdapter GetSourceAdapter()
        {
            string sourceActivityName = this.Source;
            if (!string.IsNullOrEmpty(sourceActivityName))
            {
                return GetActivityByName(sourceActivityName, false) as IAdapter;
            }

            return null;
        }

        /// <summary>
        /// Gives both column lists empty instances so that logging and pivoting can enumerate them
        /// without a null check.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "PivotDataActivity";

            this.GroupingColumns = new List<string>();
            this.PassedThroughColumns = new List<string>();
        }

        /// <summary>
        /// Replaces both lists with new empty ones, so any grouping or passed-through columns set
        /// before this call are cleared.
        /// </summary>
        public override void InitialiseActivity()
        {
            base.InitialiseActivity();

            GroupingColumns = new List<string>();
            PassedThroughColumns = new List<string>();
        }

        /// <summary>
        /// The order matters: the input table must be resolved before the output is built from its
        /// locale, and the output columns must exist before createPrimaryKey looks them up. The
        /// work finishes synchronously, so the activity always reports Closed.
        /// </summary>
        protected override ActivityExecutionStatus ExecuteDataIntegration(ActivityExecutionContext context)
        {
            RuntimeValidation(context);
            logPivot();
            initialiseInputTable();
            initialiseOutput();
            if ((InputType == IOType.DataSet))
            {
                pivotInputDataSet();
            }
            else
            {
                pivotInputDataView();
            }

            return ActivityExecutionStatus.Closed;
        }

        /// <summary>
        /// With grouping [Site], pivot Month and value Qty, the rows (A,Jan,5), (A,Feb,7),
        /// (B,Jan,3) give columns Site, Jan, Feb. The row A has Jan=5 and Feb=7. The row B has
        /// Jan=3 and a DBNull Feb, because Feb was added after B's column values existed.
        /// </summary>
        private void pivotInputDataSet()
        {
            // Setting the primary key here is what lets Rows.Find locate an existing output row
            // for a group.
            List<DataColumn> primaryKey = createPrimaryKey();
            string pivotedValueColumn = this.PivotedValueColumn;
            List<string> passedThroughColumns = this.PassedThroughColumns;
            for (int currentRowIndex = 0; currentRowIndex < inputTable.Rows.Count; currentRowIndex++)
            {
                DataRow inputRow = inputTable.Rows[currentRowIndex];

                object[] primaryKeyValues = extractPrimaryKeyValues(inputRow);
                
                // The pivoted column is added before the row is looked up, so it already exists
                // when the value is written; earlier output rows get DBNull in it.
                DataColumn pivotedColumn = addPivotedColumn(inputRow, pivotedValueColumn);

                // Find also matches rows already in a reused output table, so an existing table's
                // rows with the same key are updated instead of duplicated.
                DataRow pivotedRow = outputTable.Rows.Find(primaryKeyValues);

                if (pivotedRow == null)
                {
                    pivotedRow = outputTable.NewRow();
                    // Key values are copied only into a newly created row; a row returned by Find
                    // already carries them.
                    foreach (DataColumn column in primaryKey)
                    {
                        pivotedRow[column] = inputRow[column.ColumnName];
                    }
                }

                foreach (string passedThroughColumn in passedThroughColumns)
                {
                    pivotedRow[passedThroughColumn] = inputRow[passedThroughColumn];
                }

                // If two input rows share both the group and the pivot value, the later row's
                // value overwrites the earlier one.
                pivotedRow[pivotedColumn] = inputRow[pivotedValueColumn];

                // Only a row from NewRow is still Detached; it is added after its key and values
                // are filled, so the primary-key constraint checks the final key.
                if (pivotedRow.RowState == DataRowState.Detached) outputTable.Rows.Add(pivotedRow);
            }

            Log.Information("Pivot Data - {0} rows pivoted into {1} rows",
                            new object[] { inputTable.Rows.Count, outputTable.Rows.Count });
        }

        /// <summary>
        /// Works like pivotInputDataSet but walks the view, so only rows visible through the view's
        /// filter are pivoted, in the view's sort order, and values are read through DataRowView.
        /// It writes no summary log line.
        /// </summary>
        private void pivotInputDataView()
        {
            List<DataColumn> primaryKey = createPrimaryKey();
            for (int currentRowViewIndex = 0; currentRowViewIndex < InputDataView.Count; currentRowViewIndex++)
            {
                DataRowView inputRowView = InputDataView[currentRowViewIndex];

                object[] primaryKeyValues = extractPrimaryKeyValues(inputRowView.Row);

                // The new column's type comes from inputTable, which for this input type is the
                // view's underlying table.
                DataColumn pivotedColumn = addPivotedColumn(inputRowView.Row, PivotedValueColumn);

                DataRow pivotedRow = outputTable.Rows.Find(primaryKeyValues);
                
                if (pivotedRow == null)
                {
                    pivotedRow = outputTable.NewRow();
                    foreach (DataColumn column in primaryKey)
                    {
                        pivotedRow[column] = inputRowView[column.ColumnName];
                    }   
                }

                foreach (string passedThroughColumn in PassedThroughColumns)
                {
                    pivotedRow[passedThroughColumn] = inputRowView[passedThroughColumn];
                }

                pivotedRow[pivotedColumn] = inputRowView[PivotedValueColumn];
                
                if (pivotedRow.RowState == DataRowState.Detached) outputTable.Rows.Add(pivotedRow);
            }
        }

        /// <summary>
        /// Returns the row's grouping values in GroupingColumns order, matching the key column
        /// order set by createPrimaryKey; Rows.Find pairs values with key columns by position.
        /// </summary>
        private object[] extractPrimaryKeyValues(DataRow inputRow)
        {
            List<string> groupingColumns = this.GroupingColumns;
            ArrayList primaryKeyValues = new ArrayList(groupingColumns.Count);
            foreach (string groupingColumn in groupingColumns)
            {
                primaryKeyValues.Add(inputRow[groupingColumn]);
            }

            return primaryKeyValues.ToArray();
        }

        /// <summary>
        /// Returns the output column for this row's pivot value, creating it on first sight. A
        /// pivot value equal to an existing grouping or passed-through column name returns that
        /// column.
        /// </summary>
        private DataColumn addPivotedColumn(DataRow inputRow, string pivotedValueColumn)
        {
            // A DBNull pivot value converts to an empty string here, so null and empty pivot
            // values share one column.
            string pivotedColumnName = inputRow[PivotColumn].ToString();

            DataColumn pivotedColumn = pivotedColumnName.Length == 0 ? emptyPivotedColumn : outputTable.Columns[pivotedColumnName];
            if (pivotedColumn == null)
            {
                // The type is fixed from the input value column when the column is first created;
                // later rows only fill it.
                pivotedColumn = outputTable.Columns.Add(pivotedColumnName,
                                                        inputTable.Columns[pivotedValueColumn].DataType);
                if (pivotedColumnName.Length == 0) emptyPivotedColumn = pivotedColumn;
            }

            return pivotedColumn;
        }

        /// <summary>
        /// Names with no matching adapter field are skipped, and the Contains check avoids adding a
        /// second column with the same name when an existing output table is reused.
        /// </summary>
        private void addPassedThroughColumns(AdapterFieldCollection sourceAdapterFields)
        {
            List<string> passedThroughColumnNames = this.PassedThroughColumns;
            AdapterField field;
            foreach (string passedThroughColumnName in passedThroughColumnNames)
            {
                field = sourceAdapterFields[passedThroughColumnName];
                if (field != null && !outputTable.Columns.Contains(passedThroughColumnName))
                {
                    outputTable.Columns.Add(field.GetDataColumn());
                }
            }
        }

        /// <summary>
        /// Runs before addPassedThroughColumns, so grouping columns lead the output column order;
        /// unknown names and columns already present are skipped as for passed-through columns.
        /// </summary>
        private void addGroupingColumns(AdapterFieldCollection sourceAdapterFields)
        {
            List<string> groupingColumnNames = this.GroupingColumns;
            AdapterField field;
            foreach (string groupingColumnName in groupingColumnNames)
            {
                field = sourceAdapterFields[groupingColumnName];
                if (field != null && !outputTable.Columns.Contains(groupingColumnName))
                {
                    outputTable.Columns.Add(field.GetDataColumn());
                }
            }
        }

        private void initialiseOutput()
        {
            string outputTableName = OutputTableName;
            // Cleared on every run because a cached empty-name column from a previous run belongs
            // to that run's table.
            emptyPivotedColumn = null;
            AdapterFieldCollection sourceAdapterFields = GetSourceAdapter().AdapterFields;
            switch (OutputType)
            {
                case IOType.DataSet:
                    DataSet outputDataSet = OutputDataSet;
                    // A new DataSet takes the input table's locale, so culture-dependent
                    // comparisons in the output match those of the input.
                    if (outputDataSet == null)
                    {
                        outputDataSet = new DataSet();
                        outputDataSet.Locale = inputTable.Locale;
                        outputTable = outputDataSet.Tables.Add(outputTableName);
                        OutputDataSet = outputDataSet;
                    }
                    else
                    {
                        // An existing table keeps its current columns and rows; only missing
                        // columns are added below.
                        outputTable = outputDataSet.Tables[outputTableName];
                        if (outputTable == null)
                        {
                            outputTable = outputDataSet.Tables.Add(outputTableName);
                            outputTable.Locale = inputTable.Locale;
                        }
                    }
                    break;
                // A new table is built on every run and exposed through its DefaultView.
                case IOType.DataView:
                    outputTable = new DataTable(outputTableName);
                    outputTable.Locale = inputTable.Locale;
                    OutputDataView = outputTable.DefaultView;
                    break;
            }

            addGroupingColumns(sourceAdapterFields);
            addPassedThroughColumns(sourceAdapterFields);
        }

        /// <summary>
        /// Any other InputType leaves inputTable as it was from an earlier run.
        /// </summary>
        private void initialiseInputTable()
        {
            switch (InputType)
            {
                case IOType.DataSet:
                    // If InputDataSet has no table with this name, inputTable is null.
                    inputTable = InputDataSet.Tables[InputTableName];
                    break;
                case IOType.DataView:
                    inputTable = InputDataView.Table;
                    break;
                default:
                    break;
            }
            
        }

        /// <summary>
        /// Collects the output columns named by GroupingColumns, sets them as the table's primary
        /// key for Rows.Find, and returns them so new output rows can receive their key values.
        /// </summary>
        private List<DataColumn> createPrimaryKey()
        {
            List<string> groupingColumns = this.GroupingColumns;
            List<DataColumn> primaryKey = new List<DataColumn>(groupingColumns.Count);
            foreach (string groupingColumn in groupingColumns)
            {
                primaryKey.Add(outputTable.Columns[groupingColumn]);
            }

            outputTable.PrimaryKey = primaryKey.ToArray();
            return primaryKey;
        }

       
        /// <summary>
        /// Writes one line describing the grouping, pivot, value and passed-through settings before
        /// any data is read.
        /// </summary>
        private void logPivot()
        {
            var logMessage = new System.Text.StringBuilder();
            logMessage.Append("Pivot Data - ");
            logMessage.AppendFormat(" Group by '{0}'", string.Join("', '", GroupingColumns.ToArray()));
            logMessage.AppendFormat(" Pivot by '{0}' with value from '{1}'", PivotColumn, PivotedValueColumn);
            logMessage.AppendFormat(" Pass through '{0}'", string.Join("','", PassedThroughColumns.ToArray()));
            Log.Information(logMessage.ToString());
        }
    }
}
