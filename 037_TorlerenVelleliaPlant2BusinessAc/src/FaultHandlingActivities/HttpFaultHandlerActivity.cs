/*
 * Workflow activity that logs an HTTP fault. It holds the exception and the web service name as
 * dependency properties, so both can be set or bound in the designer. When executed, it runs
 * runtime validation first. Then it logs a warning for each missing value and always logs one
 * error combining the service name and the exception text. Finally it returns whatever the base
 * activity's Execute returns.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common.Globalization;
using System.Workflow.ComponentModel.Compiler;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// The designer, validator and toolbox attributes tie this activity to
    /// HttpFaultHandlerActivityDesigner and HttpFaultHandlerActivityValidator.
    /// </summary>
    [Designer(typeof(HttpFaultHandlerActivityDesigner), typeof(IDesigner))]
    [DesignTimeVisible(true)]
    [DefaultProperty("Row")]
    [DesignerCategory("Code")]
    [ActivityValidator(typeof(HttpFaultHandlerActivityValidator))]
    public class HttpFaultHandlerActivity : VelleliaActivity
    {
        /// <summary>
        /// Registered as a dependency property so the exception can be bound to another activity's
        /// value rather than only assigned.
        /// </summary>
        public static DependencyProperty HttpExceptionProperty = DependencyProperty.Register("HttpException", typeof(Exception), typeof(HttpFaultHandlerActivity));
        public static DependencyProperty WebServiceNameProperty = DependencyProperty.Register("WebServiceName", typeof(string), typeof(HttpFaultHandlerActivity));

        public HttpFaultHandlerActivity()
        {
            InitializeComponent();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public Exception HttpException
        {
            get
            {
                return ((Exception)(base.GetValue(HttpFaultHandlerActivity.HttpExceptionProperty)));
            }
            set
            {
                base.SetValue(HttpFaultHandlerActivity.HttpExceptionProperty, value);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        public string WebServiceName
        {
            get
            {
                return ((string)(base.GetValue(HttpFaultHandlerActivity.WebServiceNameProperty)));
            }
            set
            {
                base.SetValue(HttpFaultHandlerActivity.WebServiceNameProperty, value);
            }
        }

        /// <summary>
        /// Missing values do not stop execution here; they only add warnings. The error entry is
        /// written in every case.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            //RuntimeValidation will throw if Activity has validation errors
            RuntimeValidation(executionContext);

            Exception httpException = HttpException;
            // A null exception is still logged below, with placeholder text in place of the
            // exception details.
            if (httpException == null)
            {
                Log.Warning(AssemblyResources.GetString("FaultHandlingActivities.HttpFaultHandlerActivity_Validate_ExceptionProperty"));
            }

            if (String.IsNullOrEmpty(WebServiceName))
            {
                Log.Warning(AssemblyResources.GetString("FaultHandlingActivities.HttpFaultHandlerActivity_Validate_WebServiceNameProperty"));
            }

            // Example: if HttpException is null and WebServiceName is "Orders", a warning is
            // logged. The error then receives "Orders" and "(Unknown exception)" as its two format
            // arguments.
            string exceptionMessage = (httpException != null) ? httpException.ToString() : "(Unknown exception)";
            Log.Error(String.Format(AssemblyResources.GetString("FaultHandlingActivities.HttpFaultHandlerActivity_Validate.SoapException"), WebServiceName, exceptionMessage));

            // The returned status is the base VelleliaActivity's result, so any closing behaviour
            // comes from the base class.
            return base.Execute(executionContext);
        }

        [DebuggerNonUserCode()]
        private void InitializeComponent()
        {
            this.Name = "HttpFaultHandlerActivity";
        }
    }
}
