using System.Workflow.ComponentModel.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Vellelia.Plant2Business.Common;
using Torleren.Vellelia.Plant2Business.Common.UserInterface;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Exceptions;
using System.Globalization;
using System.Data.Common;
using System.Data;


namespace Torleren.Vellelia.Plant2Business.Activities.DatabaseServerActivities
{
    /// <summary>
    /// Contains a Database Command, connection, and the results of the execution after the activity has executed.
    /// Converts Database source data to a common format, and passes it to the next configured activity.
    /// </summary>
    [ActivityValidator(typeof(DatabaseSourceValidator))]
    [DesignTimeVisible(true)]
    [DesignerCategory("Code")]
    [ToolboxBitmap(typeof(DatabaseSourceActivity), "Resources.DatabaseSourceActivity.png" )]
    [ToolboxItem(typeof(VelleliaActivityToolboxItem))]
    [Designer(typeof(DatabaseSourceDesigner), typeof(IDesigner))]
    public class DatabaseSourceActivity : SourceAdapterActivity
    {
        public static DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(DatabaseCommand), typeof(DatabaseSourceActivity));
        public static DependencyProperty ConnectionStringProperty = DependencyProperty.Register("ConnectionString", typeof(string), typeof(DatabaseSourceActivity));
        public static DependencyProperty OutputDataSetProperty = DependencyProperty.Register("OutputDataSet", typeof(System.Data.DataSet), typeof(DatabaseSourceActivity));
        /// <summary>
        /// The Table Name to use when a DataSet is being returned.
        /// </summary>
        public static DependencyProperty OutputTableNameProperty = DependencyProperty.Register("OutputTableName", typeof(string), typeof(DatabaseSourceActivity));
        /// <summary>
        /// Stores the culture information of the server in order to properly convert data types in the data source
        /// </summary>
        public static DependencyProperty ServerCultureProperty = DependencyProperty.Register("ServerCulture", typeof(string), typeof(DatabaseSourceActivity));
        public static DependencyProperty DatabaseTypeProperty = DependencyProperty.Register("DatabaseType", typeof(DatabaseType), typeof(DatabaseSourceActivity));

        /// <summary>
        /// Held in a plain field rather than a dependency property, so it is only meaningful after
        /// this instance has executed.
        /// </summary>
        private int rowsReturned;

        /// <summary>
        /// The Database Command to Execute.
        /// </summary>
        [TypeConverter(typeof(DatabaseCommandConverter))]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DatabaseCommand Command
        {
            get { return ((DatabaseCommand)(base.GetValue(CommandProperty))); }
            set { base.SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// The database connection string to use when connecting to the server
        /// </summary>
        [DefaultValue("")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string ConnectionString
        {
            get { return ((string)(base.GetValue(ConnectionStringProperty))); }
            set { base.SetValue(ConnectionStringProperty, value); }
        }

        /// <summary>
        /// The dataset to store the output in.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataSet OutputDataSet
        {
            get { return ((DataSet)(base.GetValue(OutputDataSetProperty))); }
            set { base.SetValue(OutputDataSetProperty, value); }
        }

        /// <summary>
        /// The Table Name to use when a DataSet is being returned.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string OutputTableName
        {
            get { return ((string)(base.GetValue(OutputTableNameProperty))); }
            set { base.SetValue(OutputTableNameProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int RowsReturned
        {
            get { return rowsReturned; }
        }

        /// <summary>
        /// Stores the culture information of the server in order to properly convert data types in the data source
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public string ServerCulture
        {
            get { return ((string)(base.GetValue(ServerCultureProperty))); }
            set { base.SetValue(ServerCultureProperty, value); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public DatabaseType DatabaseType
        {
            get { return ((DatabaseType)(base.GetValue(DatabaseTypeProperty))); }
            set { base.SetValue(DatabaseTypeProperty, value); }
        }

        /// <summary>
        /// Creates a new instance of the DatabaseSourceActivity class.
        /// </summary>
        public DatabaseSourceActivity()
        {
            this.InitializeComponent();
        }

        public override void InitialiseActivity()
        {
            base.InitialiseActivity();
            // The database name in this default is a placeholder the user is expected to replace
            // before the activity can connect.
            this.ConnectionString = @"Initial Catalog=<DatabaseName>;Data Source=localhost;Integrated Security=SSPI;Persist Security Info=False";
            this.Command = new DatabaseCommand();
            // Defaults to the culture of the machine where the activity is initialised, which need
            // not be the server's culture.
            this.ServerCulture = System.Globalization.CultureInfo.CurrentCulture.Name;
        }

        /// <summary>
        /// Acts as the entry point of execution for this activity.  This also validates all configuration that may have been performed
        /// on the Source Adapter Activity.
        /// </summary>
        /// <param name="context">The execution context of this activity</param>
        /// <returns>The status of this activity when it has finished executing</returns>
        protected override ActivityExecutionStatus ExecuteDataIntegration(ActivityExecutionContext context)
        {
            // Perform runtime validation.
            this.RuntimeValidation(context);

            // Create a DatabaseFactory instance to create all objects necessary to execute the command on the database
            DatabaseFactory factory = new DatabaseFactory(DatabaseType);

            DatabaseCommand currentCommand = this.Command;

            using (DbConnection connection = factory.CreateConnection())
            {
                connection.ConnectionString = this.ConnectionString;

                using (DbCommand command = currentCommand.ToCommand(factory, true))
                {
                    command.Connection = connection;
                    // RowsReturned is set before validation, so it still reflects the fill when
                    // validation later throws.
                    this.rowsReturned = this.fillDataset(factory, command);

                    // Validation runs inside the using blocks, after the fill, and checks every
                    // row already in the table, not only the rows just returned.
                    this.validateSourceTable();

                }
            }

            base.Log.Information("DatabaseSource: {0} rows returned from {1}", new object[] { this.rowsReturned, currentCommand.ToString() });

            return ActivityExecutionStatus.Closed;
        }

        private int fillDataset(DatabaseFactory factory, DbCommand command)
        {
            // either use the dataset that has been assigned, or create a new one
            DataSet ds = this.OutputDataSet;

            // A dataset created here takes its locale from ServerCulture, so a null or unknown
            // culture name throws before any query runs; an assigned dataset keeps its own locale.
            if (ds == null)
            {
                // create a new one
                ds = new DataSet();
                ds.Locale = CultureInfo.GetCultureInfo(this.ServerCulture);
                this.OutputDataSet = ds;
            }

            // Determine the table name to fill
            string tableName = this.OutputTableName;
            // The "Data" fallback must match the one in validateSourceTable, or validation would
            // look at a different table than the one filled.
            string name = string.IsNullOrEmpty(tableName) ? "Data" : tableName;

            DataTable destinationTable = ds.Tables[name];
            if (destinationTable == null)
            {
                destinationTable = ds.Tables.Add(name);
            }

            // Check for Adapter Field Definitions, which includes fields mapping to non-existant fields on the external server.
            if (this.AdapterFields != null)
            {
                // Create all appropriate Columns in the destination table
                foreach (AdapterField field in this.AdapterFields)
                {
                    // Columns from AdapterFields are added before Fill so that fields with no
                    // matching server column still exist in the table; a column whose name is
                    // already present is left as it is, so a second run does not throw on
                    // duplicates.
                    DataColumn column = field.GetDataColumn();
                    if (!destinationTable.Columns.Contains(column.ColumnName))
                    {
                        destinationTable.Columns.Add(column);
                    }
                }
            }

            // Create a data adapter to fill the dataset
            using (DbDataAdapter adapter = factory.CreateDataAdapter())
            {
                // Assign the command to the adapter.
                //   The adapter performs connectivity management itself, so we don't have to.
                adapter.SelectCommand = command;

                // Fill appends to whatever rows the table already holds, so reusing an assigned
                // dataset accumulates rows across runs; the return value counts only the rows
                // added by this call.
                int recordsAffected = adapter.Fill(destinationTable);
                
                return recordsAffected;
            }//end using
        }

        private void validateSourceTable()
        {
            string name;
            string message = null;

            if (this.OutputDataSet != null)
            {
                // Need to determine the table name
                name = string.IsNullOrEmpty(OutputTableName) ? "Data" : OutputTableName;
                DataTable destinationTable = OutputDataSet.Tables[name];
                if ((destinationTable != null) && (AdapterFields != null))
                {
                    foreach (AdapterField field in AdapterFields)
                    {
                        foreach (DataRow row in destinationTable.Rows)
                        {
                            // The first value that fails any field stops the whole activity with a
                            // configuration exception carrying that field's message; later fields
                            // and rows are not checked.
                            if (!field.ValidateSourceData(row[field.Name], out message))
                            {
                                throw new ActivityConfigurationException(message);
                            }//end if
                        }//end foreach
                    }//end foreach
                }//end if
            }//end if
        }
        #region InitializeComponent Method
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "DatabaseSourceActivity";
        }

        #endregion
    }
}
