using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Runtime;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using Torleren.Common;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Resources;
using System.Drawing;
using System.Data;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// Activity for marking the row with an exception.
    /// </summary>
    [ActivityValidator(typeof(SetRowErrorValidator))]
    [Designer(typeof(SetRowErrorDesigner), typeof(IDesigner))]
    [DesignTimeVisible(true)]
    [ToolboxBitmap(typeof(SetRowErrorActivity), "Resources.SetRowErrorActivity.png")]
    [DefaultProperty("Row")]
    [DesignerCategory("Code")]
    public class SetRowErrorActivity : VelleliaActivity
    {
        #region Dependency properties
        /// <summary>
        /// Dependency property for Row
        /// </summary>
        public static DependencyProperty RowProperty = DependencyProperty.Register("Row", typeof(DataRow), typeof(SetRowErrorActivity));
        /// <summary>
        /// Dependency property for Exception
        /// </summary>
        public static DependencyProperty RowExceptionProperty = DependencyProperty.Register("RowException", typeof(Exception), typeof(SetRowErrorActivity));
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            // Initialise the memeber variables
            Name = "SetRowErrorActivity";
        }
        #endregion

        #region Public properties
        /// <summary>
        /// The row for the error
        /// </summary>
        [SRCategory("FaultHandlingActivities.SetRowErrorActivity.Input.Category")]
        [SRDescription("FaultHandlingActivities.SetRowErrorActivity.Row.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataRow Row
        {
            get
            {
                return ((DataRow)(base.GetValue(SetRowErrorActivity.RowProperty)));
            }
            set
            {
                base.SetValue(SetRowErrorActivity.RowProperty, value);
            }
        }

        /// <summary>
        /// The exception for the row
        /// </summary>
        [SRCategory("FaultHandlingActivities.SetRowErrorActivity.Input.Category")]
        [SRDescription("FaultHandlingActivities.SetRowErrorActivity.RowException.Description")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Exception RowException
        {
            get
            {
                return ((Exception)(base.GetValue(SetRowErrorActivity.RowExceptionProperty)));
            }
            set
            {
                base.SetValue(SetRowErrorActivity.RowExceptionProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="SetRowErrorActivity"/> class.
        /// </summary>
        public SetRowErrorActivity()
        {
            InitializeComponent();
        }

        #region Execution Handlers
        /// <summary>
        /// Called to execute this activity
        /// </summary>
        /// <param name="executionContext">The provider of execution services</param>
        /// <returns>The status of the execution.</returns>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Do validation checks
            RuntimeValidation(executionContext);

            // Get the exception
            Exception exception = RowException;

            // Get the row
            DataRow row = Row;

            // Log if it is null
            if(exception == null)
            {
                // A missing exception or row is logged as a warning and does not stop execution.
                // The activity still logs an error and completes.
                base.Log.Warning("RowException property is null");
            }

            if(row == null)
            {
                base.Log.Warning("Row property is null");
            }

            // Set the row error
            string error = exception != null? exception.ToString() : "(Unknown exception)";
            if (row != null)
            {
                // The error is set on the first column only. A row whose table has no columns
                // makes SetColumnError throw.
                row.SetColumnError(0, error);
            }


            // Logging
            Log.Error("{0} marked with exception {1}", logRow(row), error);

            // Done
            return base.Execute(executionContext);
        }

        /// <summary>
        /// Creates a string for logging the provided DataRow
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private static string logRow(DataRow row)
        {
            // The null row is reported as text rather than letting the column loop dereference a
            // null row.
            if(row == null)
            {
                return "Row : <null>";
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append("Row: ");
            foreach(DataColumn column in row.Table.Columns)
            {
                // Every column is written as name='value'. For example, a row with ID 5 and Name A
                // gives "Row:  ID='5' Name='A'".
                sb.AppendFormat(" {0}='{1}'", column.ColumnName, row[column]);
            }
            return sb.ToString();
        }
        #endregion
    }
}
