/*
 * Runs its children as a sequence. When its parent is a RetrySequenceActivity, a child's failure
 * is turned into a recorded attempt instead of a fault. HandleFault reports each exception to that
 * parent and then checks two things: whether FailedAttempts is still below MaxNumberOfAttempts,
 * and whether the exception is retryable. If both hold, it clears the current exception and closes
 * normally. In every other case the fault passes to the base handling.
 */
using System;
using System.ComponentModel;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Exceptions;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    [Designer(typeof(RetryActivityContainerDesigner))]
    [DesignerCategory("Code")]
    [DesignTimeVisible(false)]
    public class RetryActivityContainerActivity : VelleliaSequenceActivity
    {
        public RetryActivityContainerActivity()
        {
            InitializeComponent();
        }

        protected override ActivityExecutionStatus HandleFault(ActivityExecutionContext executionContext, Exception exception)
        {
            RetrySequenceActivity retrySequenceActivity = this.Parent as RetrySequenceActivity;

            if (retrySequenceActivity != null)
            {
                retrySequenceActivity.RegisterFailedAttempt(exception);

                // The count is compared after the failure has been registered with the parent.
                if (retrySequenceActivity.FailedAttempts < retrySequenceActivity.MaxNumberOfAttempts && isRetry(exception))
                {
                    // Clearing the current exception makes the container close without a fault.
                    SetValue(ActivityExecutionContext.CurrentExceptionProperty, null); // Hide the exception to let subsequent activities execute
                    return ActivityExecutionStatus.Closed;
                }
            }

            return base.HandleFault(executionContext, exception);
        }

        /// <summary>
        /// A null exception counts as retryable; configuration, data and runtime-validation
        /// exceptions end retrying at once.
        /// </summary>
        private static bool isRetry(Exception exception)
        {
            return exception == null ||
                   !(exception is ActivityConfigurationException || exception is ActivityDataException ||
                     exception is RuntimeValidationException);
        }

        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.Name = "RetryActivityContainerActivity";
            this.Description = AssemblyResources.GetString("FaultHandlingActivities.RetryActivityContainerActivity.Description");
        }
    }
}
