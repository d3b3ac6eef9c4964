/*
 * Moves a processed source file into an archive directory, or, when the data read from it carries
 * row errors, splits those rows into separate CSV files instead. Execute first runs runtime
 * validation, then takes its DataTable from InputDataSet by InputTableName or from the table
 * behind InputDataView, depending on InputType. If any row has errors, appendArchiveFileExtension
 * builds the two target names and outputPartialDetails writes the failed rows. If some rows are
 * error free, it also writes those, and then the source file is deleted. Otherwise the file is
 * moved whole into ArchiveDirectory, replacing any file of the same name. Chosen paths are
 * reported through TrackData.
 */
using System;
using System.IO;
using Torleren.Vellelia.Workflow.Common.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Diagnostics;
using System.ComponentModel;
using System.ComponentModel.Design;
using Torleren.Vellelia.Workflow.Diagnostics;
using Torleren.Vellelia.Workflow.Common.Exceptions;
using System.Data;
using System.Drawing;
using System.Text;
using System.Collections.Generic;
using Torleren.Vellelia.Plant2Business.Common.UserInterface;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Vellelia.Common;
using System.Windows.Forms.Design;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Plant2Business.Common;
using System.Data.Common;
using Torleren.Vellelia.Workflow.Common;
using System.Drawing.Design;

namespace Torleren.Vellelia.Plant2Business.Activities.FileSystemActivities
{
    /// <summary>
    /// ArchiveCSVValidator checks the activity, ArchiveCSVDesigner draws it, and ArchiveDirectory
    /// is the property selected first in the property grid.
    /// </summary>
    [ToolboxBitmap(typeof(ArchiveCSVActivity), "Resources.ArchiveCSVActivity.png")]
    [DesignTimeVisible(true)]
    [Designer(typeof(ArchiveCSVDesigner), typeof(IDesigner))]
    [ToolboxItem(typeof(VelleliaActivityToolboxItem))]
    [ActivityValidator(typeof(ArchiveCSVValidator))]
    [DesignerCategory("Code")]
    [DefaultProperty("ArchiveDirectory")]
    public class ArchiveCSVActivity : VelleliaActivity
    {
        #region Dependency properties
        public static DependencyProperty SourceFilePathProperty = DependencyProperty.Register("SourceFilePath", typeof(String),
            typeof(ArchiveCSVActivity));

        /// <summary>
        /// The registered defaults for headers, extensions and separator match the DefaultValue
        /// attributes on their properties and the values set again in InitialiseActivity.
        /// </summary>
        public static DependencyProperty IncludeColumnHeadersProperty = DependencyProperty.Register("IncludeColumnHeaders", typeof(bool),
            typeof(ArchiveCSVActivity), new PropertyMetadata(true));

        public static DependencyProperty ArchiveDirectoryProperty = DependencyProperty.Register("ArchiveDirectory", typeof(string),
            typeof(ArchiveCSVActivity));

        public static DependencyProperty PartialSuccessExtensionProperty = DependencyProperty.Register("PartialSuccessExtension", typeof(string),
            typeof(ArchiveCSVActivity), new PropertyMetadata(".succeeded"));

        public static DependencyProperty PartialFailureExtensionProperty = DependencyProperty.Register("PartialFailureExtension", typeof(string),
            typeof(ArchiveCSVActivity), new PropertyMetadata(".failed"));

        public static DependencyProperty SeparationCharacterProperty = DependencyProperty.Register("SeparationCharacter", typeof(char),
            typeof(ArchiveCSVActivity), new PropertyMetadata(','));

        /// <summary>
        /// InputType decides whether Execute reads InputDataSet with InputTableName or reads
        /// InputDataView; the other input is ignored.
        /// </summary>
        public static DependencyProperty InputTypeProperty = DependencyProperty.Register("InputType",
           typeof(IOType), typeof(ArchiveCSVActivity), new PropertyMetadata(IOType.DataSet));

        public static DependencyProperty InputDataSetProperty = DependencyProperty.Register("InputDataSet",
           typeof(DataSet), typeof(ArchiveCSVActivity));

        /// <summary>
        /// The default "Data" matches the table name DatabaseSourceActivity fills when its
        /// OutputTableName is empty, so the two line up with no table name configured.
        /// </summary>
        public static DependencyProperty InputTableNameProperty = DependencyProperty.Register("InputTableName",
            typeof(String), typeof(ArchiveCSVActivity), new PropertyMetadata("Data"));

        public static DependencyProperty InputDataViewProperty = DependencyProperty.Register("InputDataView",
            typeof(DataView), typeof(ArchiveCSVActivity));

        #endregion
        #region Public properties
        #region Input
        /// <summary>
        /// The full path to the source file to archive.
        /// </summary>
        [SRCategory("FileSystemActivities.ArchiveCSVActivity.Input.Category")]
        [SRDescription("FileSystemActivities.ArchiveCSVActivity.SourceFilePath.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("")]
        public string SourceFilePath
        {
            get
            {
                return ((string)(base.GetValue(SourceFilePathProperty)));
            }
            set
            {
                base.SetValue(SourceFilePathProperty, value);
            }
        }

        /// <summary>
        /// Only DataSet and DataView are listed as supported, and Execute branches on just these
        /// two values.
        /// </summary>
        [SRCategory("FileSystemActivities.ArchiveCSVActivity.Input.Category")]
        [SRDescription("FileSystemActivities.ArchiveCSVActivity.InputType.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(IOType.DataSet)]
        [IOTypesSupported(IOType.DataSet, IOType.DataView)]
        public IOType InputType
        {
            get
            {
                return ((IOType)(base.GetValue(InputTypeProperty)));
            }
            set
            {
                base.SetValue(InputTypeProperty, value);
            }
        }

        [SRCategory("FileSystemActivities.ArchiveCSVActivity.Input.Category")]
        [SRDescription("FileSystemActivities.ArchiveCSVActivity.InputDataSet.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public System.Data.DataSet InputDataSet
        {
            get { return ((DataSet)(base.GetValue(InputDataSetProperty))); }
            set { base.SetValue(InputDataSetProperty, value); }
        }


        [SRCategory("FileSystemActivities.ArchiveCSVActivity.Input.Category")]
        [SRDescription("FileSystemActivities.ArchiveCSVActivity.InputTableName.Description")]
        [Browsable(true)]
        [DefaultValue("Data")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string InputTableName
        {
            get { return ((string)(base.GetValue(InputTableNameProperty))); }
            set { base.SetValue(InputTableNameProperty, value); }
        }

        [SRCategory("FileSystemActivities.ArchiveCSVActivity.Input.Category")]
        [SRDescription("FileSystemActivities.ArchiveCSVActivity.InputDataView.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public System.Data.DataView InputDataView
        {
            get { return ((DataView)(base.GetValue(InputDataViewProperty))); }
            set { base.SetValue(InputDataViewProperty, value); }
        }
        #endregion
        #region Output

        [SRCategory("FileSystemActivities.ArchiveCSVActivity.Output.Category")]
        [SRDescription("FileSystemActivities.ArchiveCSVActivity.IncludeColumnHeaders.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(true)]
        public bool IncludeColumnHeaders
        {
            get
            {
                return ((bool)(base.GetValue(IncludeColumnHeadersProperty)));
            }
            set
            {
                base.SetValue(IncludeColumnHeadersProperty, value);
            }
        }

        /// <summary>
        /// The character to use to separate values in the CSV file.
        /// </summary>
        [SRCategory("FileSystemActivities.ArchiveCSVActivity.Output.Category")]
        [SRDescription("FileSystemActivities.ArchiveCSVActivity.PartialFailureExtension.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(',')]
        public char SeparationCharacter
        {
            // Used only when writing the partial CSV files; the whole-file move path does not read
            // it.
            get
            {
                return ((char)(base.GetValue(SeparationCharacterProperty)));
            }
            set
            {
                base.SetValue(SeparationCharacterProperty, value);
            }
        }

        [Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
        [SRCategory("FileSystemActivities.ArchiveCSVActivity.Output.Category")]
        [SRDescription("FileSystemActivities.ArchiveCSVActivity.ArchiveDirectory.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue("")]
        public string ArchiveDirectory
        {
            get
            {
                return ((string)(base.GetValue(ArchiveDirectoryProperty)));
            }
            set
            {
                base.SetValue(ArchiveDirectoryProperty, value);
            }
        }

        /// <summary>
        /// Appended after the archived file's full name rather than replacing its extension; see
        /// appendArchiveFileExtension for a worked example.
        /// </summary>
        [SRCategory("FileSystemActivities.ArchiveCSVActivity.Output.Category")]
        [SRDescription("FileSystemActivities.ArchiveCSVActivity.PartialSuccessExtension.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(".succeeded")]
        public string PartialSuccessExtension
        {
            get
            {
                return ((string)(base.GetValue(PartialSuccessExtensionProperty)));
            }
            set
            {
                base.SetValue(PartialSuccessExtensionProperty, value);
            }
        }

        [SRCategory("FileSystemActivities.ArchiveCSVActivity.Output.Category")]
        [SRDescription("FileSystemActivities.ArchiveCSVActivity.PartialFailureExtension.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(".failed")]
        public string PartialFailureExtension
        {
            get
            {
                return ((string)(base.GetValue(PartialFailureExtensionProperty)));
            }
            set
            {
                base.SetValue(PartialFailureExtensionProperty, value);
            }
        }
        #endregion
        #endregion
        #region Private fields
        /// <summary>
        /// Set on each Execute from the chosen input; outputPartialDetails does not read it and
        /// takes the columns from rows[0].Table instead.
        /// </summary>
        DataTable processingTable = null;
        #endregion
        #region Constructors
        public ArchiveCSVActivity()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Repeats the registered defaults for the four output settings after base initialisation,
        /// so a freshly initialised activity holds them as values set on the activity itself.
        /// </summary>
        public override void InitialiseActivity()
        {
            base.InitialiseActivity();
            IncludeColumnHeaders = true;
            SeparationCharacter = ',';
            PartialSuccessExtension = ".succeeded";
            PartialFailureExtension = ".failed";
        }
        #endregion
        #region Implementation

        /// <summary>
        /// Both paths return Closed; exceptions from the file and directory calls are not caught
        /// here and propagate to the workflow runtime.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Perform runtime validation.
            this.RuntimeValidation(executionContext);

            // Extract the filename of the file to be archived
            String filename = Path.GetFileName(SourceFilePath);

            // Select the source data table
            if (InputType == IOType.DataSet)
                processingTable = InputDataSet.Tables[InputTableName];
            else if (InputType == IOType.DataView)
                processingTable = InputDataView.Table;

            // Check if the data table has errors
            if (processingTable.HasErrors)
            {
                string successFilePath, failureFilePath = null;

                // Construct complete file paths for export
                successFilePath = appendArchiveFileExtension(PartialSuccessExtension);
                // Both paths are tracked before any file is written, so the tracked values exist
                // even if writing fails afterwards.
                TrackData("PartialSuccessArchivePath", successFilePath);
                failureFilePath = appendArchiveFileExtension(PartialFailureExtension);
                TrackData("PartialFailureArchivePath", failureFilePath);

                // The partial files are written straight into ArchiveDirectory, so it must exist
                // before File.CreateText runs.
                if (!Directory.Exists(ArchiveDirectory)) Directory.CreateDirectory(ArchiveDirectory);

                // Collect data and write the failed rows that need to be archived
                DataRow[] errorRows = processingTable.GetErrors();
                // workFilesAreEqual is true when every row has errors, e.g. 5 error rows in a
                // 5-row table; then no success file is written. With 2 error rows out of 5, the
                // other 3 rows go to the success file.
                bool workFilesAreEqual = (errorRows.GetLength(0) == processingTable.Rows.Count);
                // The failure file is always written on this path, and HasErrors being true means
                // there is at least one error row, so rows[0] exists inside outputPartialDetails.
                outputPartialDetails(failureFilePath, errorRows);

                // If there are any rows without errros, write the successful rows to a csv file
                if (!workFilesAreEqual)
                {
                    // Rows are collected in table order, so the success file keeps the original
                    // ordering with the error rows left out.
                    List<DataRow> successfulRows = new List<DataRow>();
                    foreach (DataRow row in processingTable.Rows)
                    {
                        if (!row.HasErrors)
                        {
                            successfulRows.Add(row);
                        }
                    }
                    outputPartialDetails(successFilePath, successfulRows.ToArray());
                }

                // Process with the activity as it would usually, except delete the file as it hasnt been successful for all data
                File.Delete(SourceFilePath);
                // The source file was deleted just above, so on this path only the partial CSV
                // output remains and no ArchivePath is tracked.
                return ActivityExecutionStatus.Closed;
            }

            // Finalise the path for the archive and perform the archiving process
            String archivePath = Path.Combine(ArchiveDirectory, filename);
            // File.Move throws if the destination exists, so an earlier archive with the same file
            // name is deleted first and the newest file replaces it.
            if (File.Exists(archivePath)) File.Delete(archivePath);
            // The directory is created before the move; the partial path creates it before
            // writing into ArchiveDirectory.
            if (!Directory.Exists(ArchiveDirectory)) Directory.CreateDirectory(ArchiveDirectory);

            // This is a move, not a copy, so SourceFilePath no longer exists after this step.
            File.Move(SourceFilePath, archivePath);

            // Track archive path
            TrackData("ArchivePath", archivePath);

            // Finished
            return ActivityExecutionStatus.Closed;
        }

        /// <summary>
        /// Keeps the source file's full name and adds the extension after it, inserting a dot when
        /// the extension lacks one. For example, with SourceFilePath C:\in\orders.csv and
        /// ArchiveDirectory C:\arch, both "failed" and ".failed" give C:\arch\orders.csv.failed.
        /// </summary>
        private string appendArchiveFileExtension(string extension)
        {
            string archivePath = Path.Combine(ArchiveDirectory, Path.GetFileName(SourceFilePath));

            // Add the FailureExtension
            archivePath += extension[0] == '.' ? extension : ("." + extension);
            return archivePath;
        }

        /// <summary>
        /// File.CreateText overwrites any existing file at filePath; one header line is written,
        /// then one line per row. It always returns true, and Execute ignores the result.
        /// </summary>
        private bool outputPartialDetails(string filePath, DataRow[] rows)
        {
            StringBuilder strBuilder = new System.Text.StringBuilder();

            using (TextWriter textWriter = File.CreateText(filePath))
            {
                // First line is the column headers (if required)
                if (IncludeColumnHeaders)
                {
                    // Headers come from the table of the first row; Execute only calls this with
                    // at least one row, all taken from processingTable.
                    foreach (DataColumn column in rows[0].Table.Columns)
                    {
                        // Each name is followed by a separator and the last one is cut off after
                        // the loop, so columns Id and Name become "Id,Name," and then "Id,Name".
                        strBuilder.Append(column.ColumnName);
                        strBuilder.Append(SeparationCharacter);
                    }
                    // Remove last separation character
                    strBuilder.Length -= 1;
                }

                // Write out column header if required
                textWriter.WriteLine(strBuilder);

                // Date rows follow
                foreach (DataRow row in rows)
                {
                    // Reset string to empty
                    strBuilder.Length = 0;
                    // ItemArray gives values in column order, matching the header line; a DBNull
                    // value prints as an empty string.
                    foreach (Object item in row.ItemArray)
                    {
                        // For each row in the datatable writer the values in right order using the seperation characters
                        strBuilder.Append(item.ToString());
                        strBuilder.Append(SeparationCharacter);
                    }
                    // Remove last separation character
                    strBuilder.Length -= 1;
                    // The builder is emptied at the start of each row, so each written line holds
                    // only that row's values.
                    textWriter.WriteLine(strBuilder.ToString());
                }
            }
            return true;
        }
        #endregion
        #region InitializeComponent Method
        /// <summary>
        /// Called from the constructor to give each new instance its default activity name.
        /// </summary>
        [DebuggerNonUserCode()]
        private void InitializeComponent()
        {
            this.Name = "ArchiveCSVActivity";
        }
        #endregion

    }
}
