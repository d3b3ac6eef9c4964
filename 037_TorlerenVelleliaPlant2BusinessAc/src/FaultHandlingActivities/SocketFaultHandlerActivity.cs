using System;
using System.Text;
using System.Workflow.ComponentModel;
using System.Workflow.Activities;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Resources;
using Torleren.Vellelia.Plant2Business.Activities.Properties;
using Torleren.Common.Globalization;
using ampLog = Torleren.Vellelia.Workflow.Diagnostics.VelleliaLogger;
using System.Workflow.Runtime;
using Torleren.Vellelia.Workflow.Diagnostics;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// SocketFaultHandlerActivity - Handles socket exceptions <see cref="SocketFaultHandlerActivity"/>.
    /// </summary>
    [ActivityValidator(typeof(SocketFaultHandlerActivityValidator))]
    [Designer(typeof(SocketFaultHandlerActivityDesigner), typeof(IDesigner))]
    [DefaultProperty("Row")]
    [DesignTimeVisible(true)]
    [DesignerCategory("Code")]
    public class SocketFaultHandlerActivity : VelleliaActivity
    {
        #region Dependency Properties
        /// <summary>
        /// Define the Socket Exception dependency property.
        /// </summary>
        public static DependencyProperty SocketExceptionProperty =
            DependencyProperty.Register("SocketException",
            typeof(Exception), typeof(SocketFaultHandlerActivity));

        /// <summary>
        /// Define the Server Name dependency property.
        /// </summary>
        public static DependencyProperty ServerNameProperty =
            DependencyProperty.Register("ServerName",
            typeof(string), typeof(SocketFaultHandlerActivity));
        #endregion

        #region Member Variables
        #endregion

        #region Constructors
        /// <summary>
        /// SocketFaultHandlerActivity constructor.  Default initializes an
        /// instance of an SocketFaultHandlerActivity object.  Calls InitializeComponent
        /// to refresh the state of the activity to a default
        /// state.
        /// </summary>
        public SocketFaultHandlerActivity()
            : base()
        {
            // Sets the default activity name.
            InitializeComponent();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "SocketFaultHandlerActivity";
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the value of the SocketException dependency property.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Exception SocketException
        {
            set { SetValue(SocketExceptionProperty, value); }
            get { return (Exception)GetValue(SocketExceptionProperty); }
        }

        /// <summary>
        /// Gets or sets the value of the ServerName dependency property.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public string ServerName
        {
            set { SetValue(ServerNameProperty, value); }
            get { return (string)GetValue(ServerNameProperty); }
        }
        #endregion

        #region Execute

        /// <summary>
        /// Handles all of the socket exceptions.
        /// </summary>
        /// <param name="executionContext">The <see cref="ActivityExecutionContext"/> in which to execute the activity.</param>
        /// <returns><see cref=" ActivityExecutionStatus"/></returns>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Runtime validation runs first; the missing-value warnings below still let the fault
            // be logged.
            RuntimeValidation(executionContext);

            Exception exception = SocketException;
            // A missing exception or server name only warns, so logging never fails because of
            // incomplete input.
            if (exception == null)
            {
                Log.Warning(AssemblyResources.GetString("FaultHandlingActivities.SocketFaultHandlerActivity_Validate_ExceptionProperty"));
            }
            if (string.IsNullOrEmpty(ServerName))
            {
                Log.Warning(AssemblyResources.GetString("FaultHandlingActivities.SocketFaultHandlerActivity_Validate_ServerNameProperty"));
            }
            // Null exception is written as a fixed placeholder so the error message always has
            // text; ToString includes the stack trace.
            string exceptionMessage = (exception != null) ? exception.ToString() : "(Unknown exception)";
            // Format argument 0 is the server name and argument 1 the exception text; the resource
            // string must use both placeholders in that order.
            Log.Error(string.Format(
                AssemblyResources.GetString("FaultHandlingActivities.SocketFaultHandlerActivity_Validate.SocketException"), ServerName, exceptionMessage));

            return base.Execute(executionContext);
        }
        #endregion
    }
}
