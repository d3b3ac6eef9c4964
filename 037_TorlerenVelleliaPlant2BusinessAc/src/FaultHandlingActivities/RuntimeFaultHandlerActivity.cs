/*
 * Workflow activity that logs a runtime fault. It holds the exception as a dependency property,
 * runs runtime validation on execution, and warns if the exception is missing. It then always logs
 * one error containing the exception text and returns the base Execute result.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// RuntimeFaultHandlerActivityValidator and RuntimeFaultHandlerActivityDesigner are attached
    /// here, so validation and designer behaviour live in those types.
    /// </summary>
    [ActivityValidator(typeof(RuntimeFaultHandlerActivityValidator))]
    [Designer(typeof(RuntimeFaultHandlerActivityDesigner), typeof(IDesigner))]
    [DefaultProperty("Row")]
    [DesignTimeVisible(true)]
    [DesignerCategory("Code")]
    public class RuntimeFaultHandlerActivity : VelleliaActivity
    {
        /// <summary>
        /// A dependency property lets the exception be bound to a value produced elsewhere in the
        /// workflow.
        /// </summary>
        public static DependencyProperty RuntimeExceptionProperty = DependencyProperty.Register("RuntimeException", typeof(Exception), typeof(RuntimeFaultHandlerActivity));

        public RuntimeFaultHandlerActivity()
        {
            InitializeComponent();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Exception RuntimeException
        {
            get
            {
                return ((Exception)(base.GetValue(RuntimeExceptionProperty)));
            }
            set
            {
                base.SetValue(RuntimeExceptionProperty, value);
            }
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            //RuntimeValidation will throw if Activity has validation errors
            RuntimeValidation(executionContext);

            // A null exception only produces a warning and does not stop the activity.
            Exception runtimeException = RuntimeException;
            if (runtimeException == null)
            {
                Log.Warning(AssemblyResources.GetString("FaultHandlingActivities.RuntimeFaultHandlerActivity_Validate_ExceptionProperty"));
            }

            // ToString gives the full exception text. When there is no exception, a fixed
            // placeholder is used so the error entry is still written.
            string exceptionMessage = (runtimeException != null) ? runtimeException.ToString() : "(Unknown exception)";
            Log.Error(String.Format(AssemblyResources.GetString("FaultHandlingActivities.RuntimeFaultHandlerActivity_Validate.RuntimeException"), exceptionMessage));

            // The status returned is whatever the base VelleliaActivity Execute returns.
            return base.Execute(executionContext);
        }

        [DebuggerNonUserCode()]
        private void InitializeComponent()
        {
            this.Name = "RuntimeFaultHandlerActivity";
        }
    }
}
