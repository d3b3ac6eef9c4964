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
using System.Net;
using Torleren.Vellelia.Workflow.Diagnostics;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// WebFaultHandlerActivity - Handles Web exceptions <see cref="WebFaultHandlerActivity"/>.
    /// </summary>
    [ActivityValidator(typeof(WebFaultHandlerActivityValidator))]
    [Designer(typeof(WebFaultHandlerActivityDesigner), typeof(IDesigner))]
    [DefaultProperty("Row")]
    [DesignTimeVisible(true)]
    [DesignerCategory("Code")]
    public sealed class WebFaultHandlerActivity : VelleliaActivity
    {
        #region Dependency Properties
        /// <summary>
        /// Define the Web Exception dependency property.
        /// </summary>
        public static DependencyProperty WebExceptionProperty =
            DependencyProperty.Register("WebException",
            typeof(Exception), typeof(WebFaultHandlerActivity));
        #endregion

        #region Member Variables
        #endregion

        #region Constructors
        /// <summary>
        /// WebFaultHandlerActivity constructor.  Default initializes an
        /// instance of an WebFaultHandlerActivity object.  Calls InitializeComponent
        /// to refresh the state of the activity to a default
        /// state.
        /// </summary>
        public WebFaultHandlerActivity()
            : base()
        {
            // Sets the default activity name.
            InitializeComponent();
        }

        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "WebFaultHandlerActivity";
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the value of the WebException dependency property.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Exception WebException
        {
            set { SetValue(WebExceptionProperty, value); }
            get { return (Exception)GetValue(WebExceptionProperty); }
        }
        #endregion

        #region Execute
        /// <summary>
        /// Handles all of the web exceptions.
        /// </summary>
        /// <param name="executionContext">The <see cref="ActivityExecutionContext"/> in which to execute the activity.</param>
        /// <returns><see cref=" ActivityExecutionStatus"/></returns>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Runtime validation runs before logging; a null exception only warns and is still
            // logged.
            RuntimeValidation(executionContext);

            Exception exception = WebException;
            if (exception == null)
            {
                Log.Warning(AssemblyResources.GetString("FaultHandlingActivities.WebFaultHandlerActivity_Validate_ExceptionProperty"));
            }
            // Null exception is written as a fixed placeholder so the error text is never empty;
            // ToString includes the stack trace.
            string exceptionMessage = (exception != null) ? exception.ToString() : "(Unknown exception)";
            // The resource string takes a single placeholder, for the exception text.
            Log.Error(string.Format(
                AssemblyResources.GetString("FaultHandlingActivities.WebFaultHandlerActivity_Validate.WebException"), exceptionMessage));

            return base.Execute(executionContext);
        }
        #endregion
    }
}
