using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Resources;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Globalization;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.FileSystemActivities
{
    #region CSVImportActivity

    /// <summary>
    /// Activity that provides an import of a CSV file.
    /// </summary>
    [ToolboxItem(typeof(VelleliaActivityToolboxItem))]
    [Designer(typeof(CSVImportDesigner), typeof(IDesigner))]
    [ToolboxBitmap(typeof(CSVImportActivity), "Resources.CSVImportActivity.png")]
    [DesignerCategory("Code")]
    [DesignTimeVisible(true)]
    [ActivityValidator(typeof(CSVImportValidator))]
    [DefaultEvent("ReadEnd")]
    [DefaultProperty("FilePath")]
    public class CSVImportActivity : SourceAdapterActivity
    {
        #region Dependency property definitions

        /// <summary>
        /// Defines the ReadStart event
        /// </summary>
        public static DependencyProperty ReadStartEvent =
            DependencyProperty.Register("ReadStart", typeof(EventHandler), typeof(CSVImportActivity));

        /// <summary>
        /// Defines the ReadEnd event
        /// </summary>
        public static DependencyProperty ReadEndEvent =
            DependencyProperty.Register("ReadEnd", typeof(EventHandler), typeof(CSVImportActivity));

        /// <summary>
        /// Defines the FilePath dependency property.
        /// </summary>
        public static DependencyProperty FilePathProperty =
            DependencyProperty.Register(
                "FilePath",
                typeof(string),
                typeof(CSVImportActivity));

        /// <summary>
        /// Defines the HeaderRow dependency property.
        /// </summary>
        public static DependencyProperty HeaderRowProperty =
            DependencyProperty.Register(
                "HeaderRow",
                typeof(bool),
                typeof(CSVImportActivity),
                new PropertyMetadata(true));

        /// <summary>
        /// Defines the SeparationCharacter dependency property.
        /// </summary>
        public static DependencyProperty SeparationCharacterProperty =
            DependencyProperty.Register(
                "SeparationCharacter",
                typeof(char),
                typeof(CSVImportActivity),
                new PropertyMetadata(','));

        /// <summary>
        /// Defines the FileCulture dependency property.
        /// </summary>
        public static DependencyProperty FileCultureProperty =
            DependencyProperty.Register(
                "FileCulture",
                typeof(string),
                typeof(CSVImportActivity));

        /// <summary>
        /// Defines the OutputType dependency property.
        /// </summary>
        public static DependencyProperty OutputTypeProperty =
            DependencyProperty.Register(
                "OutputType",
                typeof(IOType),
                typeof(CSVImportActivity),
                new PropertyMetadata(IOType.DataSet));

        /// <summary>
        /// Defines the OutputDataSet dependency property.
        /// </summary>
        public static DependencyProperty OutputDataSetProperty =
            DependencyProperty.Register(
                "OutputDataSet",
                typeof(DataSet),
                typeof(CSVImportActivity));

        /// <summary>
        /// Defines the OutputTableName dependency property.
        /// </summary>
        public static DependencyProperty OutputTableNameProperty =
            DependencyProperty.Register(
                "OutputTableName",
                typeof(string),
                typeof(CSVImportActivity),
                new PropertyMetadata("Data"));

        /// <summary>
        /// Defines the OutputDataView dependency property.
        /// </summary>
        public static DependencyProperty OutputDataViewProperty =
            DependencyProperty.Register(
                "OutputDataView",
                typeof(DataView),
                typeof(CSVImportActivity));

        #endregion

        // The output table.
        private DataTable outputTable;

        /// <summary>
        /// Initializes a new instance of the <see cref="CSVImportActivity"/> class.
        /// </summary>
        public CSVImportActivity()
        {
            // Only the activity's Name is set here; dependency property defaults come from the
            // registrations above.
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets the name and path with extension of the file to be imported.
        /// </summary>
        /// <value>The name and path with extension of the file to be imported.</value>
        [SRDescription("FileSystemActivities.CSVImportActivity.FilePath.Description")]
        [Browsable(true)]
        [SRCategory("FileSystemActivities.CSVImportActivity.Input.Category")]
        [ValidationOption(ValidationOption.Required)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("")]
        public string FilePath
        {
            get
            {
                return (string)GetValue(FilePathProperty);
            }
            set
            {
                SetValue(FilePathProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a header line is part of the file.
        /// </summary>
        /// <value><c>true</c> if a header line is part of the file; otherwise, <c>false</c>.</value>
        [ValidationOption(ValidationOption.Optional)]
        [DefaultValue(true)]
        [SRDescription("FileSystemActivities.CSVImportActivity.HeaderRow.Description")]
        [SRCategory("FileSystemActivities.CSVImportActivity.Input.Category")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public bool HeaderRow
        {
            get
            {
                return (bool)GetValue(HeaderRowProperty);
            }
            set
            {
                SetValue(HeaderRowProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the character that is used to delimit the columns.
        /// </summary>
        /// <value>The character that is used to delimit the columns.</value>
        [Browsable(true)]
        [SRDescription("FileSystemActivities.CSVImportActivity.SeparationCharacter.Description")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(',')]
        [SRCategory("FileSystemActivities.CSVImportActivity.Input.Category")]
        public char SeparationCharacter
        {
            get
            {
                return (char)GetValue(SeparationCharacterProperty);
            }
            set
            {
                SetValue(SeparationCharacterProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the culture of the imported text file.
        /// </summary>
        /// <value>The culture of the imported text file.</value>
        [SRCategory("FileSystemActivities.CSVImportActivity.Input.Category")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRDescription("FileSystemActivities.CSVImportActivity.FileCulture.Description")]
        public string FileCulture
        {
            get
            {
                return (string)GetValue(FileCultureProperty);
            }
            set
            {
                SetValue(FileCultureProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of the output.
        /// </summary>
        /// <value>The type of the output.</value>
        [IOTypesSupported(IOType.DataSet, IOType.DataView)]
        [SRCategory("FileSystemActivities.CSVImportActivity.Output.Category")]
        [SRDescription("FileSystemActivities.CSVImportActivity.OutputType.Description")]
        [Browsable(true)]
        [DefaultValue(IOType.DataSet)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public IOType OutputType
        {
            get
            {
                return (IOType)GetValue(OutputTypeProperty);
            }
            set
            {
                SetValue(OutputTypeProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the output dataset.
        /// </summary>
        /// <value>The output dataset.</value>
        [SRCategory("FileSystemActivities.CSVImportActivity.Output.Category")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRDescription("FileSystemActivities.CSVImportActivity.OutputDataSet.Description")]
        public DataSet OutputDataSet
        {
            get
            {
                return GetValue(OutputDataSetProperty) as DataSet;
            }
            set
            {
                SetValue(OutputDataSetProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the name of the output table.
        /// </summary>
        /// <value>The name of the output table.</value>
        [DefaultValue("Data")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRDescription("FileSystemActivities.CSVImportActivity.OutputTableName.Description")]
        [SRCategory("FileSystemActivities.CSVImportActivity.Output.Category")]
        [Browsable(true)]
        public string OutputTableName
        {
            get
            {
                return (string)GetValue(OutputTableNameProperty);
            }
            set
            {
                SetValue(OutputTableNameProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the output data view.
        /// </summary>
        /// <value>The output data view.</value>
        [SRDescription("FileSystemActivities.CSVImportActivity.OutputDataView.Description")]
        [SRCategory("FileSystemActivities.CSVImportActivity.Output.Category")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataView OutputDataView
        {
            get
            {
                return (DataView)GetValue(OutputDataViewProperty);
            }
            set
            {
                SetValue(OutputDataViewProperty, value);
            }
        }

        #region SourceAdapterActivity members

        /// <summary>
        /// Initialises the activity.
        /// </summary>
        public override void InitialiseActivity()
        {
            base.InitialiseActivity();
            // Defaults the file culture to the culture of the thread that initialises the
            // activity, so files written on a machine with another culture need FileCulture set
            // explicitly.
            FileCulture = CultureInfo.CurrentCulture.Name;
        }

        #endregion

        #region Execute activity

        /// <summary>
        /// Executes the activity in transactional mode.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <returns></returns>
        protected override ActivityExecutionStatus ExecuteDataIntegration(ActivityExecutionContext executionContext)
        {
            // Runs before ReadStart is raised, so a handler never sees an activity that failed
            // runtime validation.
            RuntimeValidation(executionContext);

            RaiseEvent(ReadStartEvent, this, EventArgs.Empty);

            // A missing file is logged and not treated as an error: ReadEnd is still raised and
            // the activity closes, leaving the outputs as they were and recording no record count.
            if (!File.Exists(FilePath))
            {
                Log.Information(
                    "The file '{0}' does not exist. No processing has been performed.",
                    FilePath);
            }
            else
            {
                // Initialise the output target table.
                initialiseOutputTable();

                // Open the text file for reading.
                using (StreamReader streamReader = new StreamReader(FilePath, Encoding.Default, true))
                {
                    // Check whether the first line contains a header line.
                    if (HeaderRow)
                    {
                        // Read the first line.
                        String headerLine = streamReader.ReadLine();

                        // Split the line into the items.
                        String[] headerItems = headerLine == null ? new String[0] : headerLine.Split(SeparationCharacter);

                        // Check whether there are any output columns.
                        if (outputTable.Columns.Count == 0)
                        {
                            // Add the columns.
                            foreach (String headerItem in headerItems)
                            {
                                // Header names are trimmed, so " Name " and "Name" give the same
                                // column; a duplicate or empty-after-trim name makes Columns.Add
                                // throw. Headers are ignored when mapped columns already exist,
                                // and the header line is then skipped rather than read as data.
                                outputTable.Columns.Add(headerItem.Trim());
                            }
                        }
                    }

                    // BeginInit and EndInit pair up across the finally block, so the table leaves
                    // init mode even when a row fails to convert.
                    try
                    {
                        // Set the output table BeginInit  
                        outputTable.BeginInit();
                        // Iterate through all lines in the file.
                        String addInputLine = streamReader.ReadLine();
                        // With no header and no mapped fields, the column count comes from the
                        // first data line only; for example "a,b,c" gives three default-named
                        // columns, and later lines with more items have their extra items dropped.
                        if (outputTable.Columns.Count == 0 && addInputLine != null)
                        {
                            // Add a column for the number of lines in the file to output dataset
                            for (int i = 0; i < addInputLine.Split(SeparationCharacter).Length; i++)
                            {
                                // The resource string is formatted with i + 1, so default column
                                // numbering starts at 1, not 0.
                                outputTable.Columns.Add(
                                    String.Format(AssemblyResources.GetString("FileSystemActivities.CSVImportActivity.DefaultColumnName"), i + 1));
                            }
                        }

                        // Every remaining line, blank ones included, goes through createNewRow; a
                        // blank line splits into one empty item, so it still adds a row of
                        // defaults or nulls.
                        while (addInputLine != null)
                        {
                            // Create a new row with the data in the file line.
                            createNewRow(addInputLine);
                            // Read the next line.
                            addInputLine = streamReader.ReadLine();
                        }
                    }
                    finally
                    {

                        // Complete the output table
                        outputTable.EndInit();
                        // AcceptChanges marks all imported rows Unchanged, so later consumers that
                        // look for Added rows will not see them as new.
                        outputTable.AcceptChanges();
                    }
                }

                // Track the number of records.
                TrackData(TraceLevel.Info, "RecordCount", outputTable.Rows.Count);
            }


            // Raised on both the missing-file path and the success path, but not when reading or
            // converting throws.
            RaiseEvent(ReadEndEvent, this, EventArgs.Empty);

            // The activity always completes synchronously.
            return ActivityExecutionStatus.Closed;
        }

        /// <summary>
        /// Creates a new row with the data in the file line.
        /// </summary>
        /// <param name="input">The text file input line.</param>
        private void createNewRow(string input)
        {
            // Split the line into the items.
            String[] columnTexts = input.Split(SeparationCharacter);
            // Calculate the number of columns actually in the file
            int fileColumns = columnTexts.GetLength(0);
            // String.Split always returns at least one element, so this test is always true.
            if (fileColumns > 0)
            {
                // Create the row
                DataRow row = outputTable.NewRow();

                // Get the culture of the file.
                CultureInfo culture = CultureInfo.GetCultureInfo(FileCulture);

                // Loop through the output columns
                // Note: there may be more columns in the defintion than the file content
                for (int column = 0; column < outputTable.Columns.Count; column++)
                {
                    // Get the column.
                    DataColumn col = outputTable.Columns[column];

                    // Get the value from the file
                    string fileValue = column < fileColumns ? columnTexts[column] : string.Empty;

                    // Check whether there is any data.
                    if (fileValue.Length == 0 || fileValue.Trim().Length == 0)
                    {
                        // Check whether there is a default value for the column.
                        if (col.DefaultValue != DBNull.Value)
                        {
                            // Set the columns value to the default.
                            row[col] = col.DefaultValue;
                        }
                        else
                        {
                            // Check whether null values are allowed in the column.
                            if (col.AllowDBNull)
                            {
                                // Set the column to null.
                                row[col] = DBNull.Value;
                            }
                            else
                            {
                                // Convert the value to the type of the column.
                                row[col] = Convert.ChangeType(fileValue, col.DataType, culture);
                            }
                        }
                    }
                    else
                    {

                        // Convert the value to the type of the column.
                        row[col] = Convert.ChangeType(fileValue, col.DataType, culture);
                    }
                }

                // Add the row to the table.
                outputTable.Rows.Add(row);
            }
        }

        /// <summary>
        /// Initialises the output table.
        /// </summary>
        private void initialiseOutputTable()
        {
            // Check whether the output must be a dataset, otherwise a dataview.
            if (OutputType == IOType.DataSet)
            {
                // Check whether the dataset has already been allocated.
                if (OutputDataSet == null)
                {
                    // Create the empty dataset.
                    OutputDataSet = new DataSet();
                    // The locale is set only when this activity creates the DataSet; a DataSet
                    // that was supplied keeps its own locale, and FileCulture then affects value
                    // conversion only.
                    OutputDataSet.Locale = CultureInfo.GetCultureInfo(FileCulture);
                }

                // Check whether the output tables is already part of the dataset, otherwise add table.
                outputTable = OutputDataSet.Tables.Contains(OutputTableName) ? OutputDataSet.Tables[OutputTableName] :
                        OutputDataSet.Tables.Add(OutputTableName);
            }
            else
            {
                // Assign the input dataview to the output dataview.
                outputTable = new DataTable("Data");
                // A fresh table is built on every run in DataView mode, so no rows carry over
                // between runs, whereas DataSet mode appends to an existing table with the same
                // name.
                outputTable.Locale =  CultureInfo.GetCultureInfo(FileCulture);
                // Consumers get the table only through its DefaultView.
                OutputDataView = outputTable.DefaultView;
            }

            // Check whether there are fields to be mapped.
            if (AdapterFields != null && AdapterFields.Count > 0)
            {
                // Iterate through the fields.
                foreach (AdapterField field in AdapterFields)
                {
                    // Add the field as a new data column to the output table, unless it is already there.
                    DataColumn dataColumn = field.GetDataColumn();
                    if (!outputTable.Columns.Contains(dataColumn.ColumnName))
                    {
                        outputTable.Columns.Add(dataColumn);
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Initialises the component.
        /// </summary>
        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            Name = "CSVImportActivity";
        }
    }
    #endregion
}
