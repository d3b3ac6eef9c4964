using System;
using System.Text;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Workflow.ComponentModel.Design;
using Torleren.Common.Globalization;
using System.Workflow.Activities;
using Torleren.Common;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// Provides validation operations for RetrySequenceActivity objects.
    /// </summary>
    class RetrySequenceValidator : VelleliaActivityValidator
    {
        #region Property Overrides
        /// <summary>
        /// Validates the properties belonging to the 
        /// RetrySequenceActivity.
        /// </summary>
        /// <param name="manager">The <see cref="ValidationManager"/>.</param>
        /// <param name="obj">Reference to the RetrySequenceActivity.</param>
        /// <returns>A generic collection of ValidationError objects.
        /// </returns>
        public override ValidationErrorCollection Validate(
            ValidationManager manager, object obj)
        {
            // manager must be non-null and obj a RetrySequenceActivity; both checks throw rather
            // than add errors.
            ArgumentCheck.IsNotNull(manager, "manager");
            ArgumentCheck.IsInstanceOfType(typeof(RetrySequenceActivity), obj, "obj");

            RetrySequenceActivity activity = obj as RetrySequenceActivity;
            // Base errors come first, so the caller sees them ahead of the checks added here.
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.Validate(manager, obj));

            // Don't need to validate any further if this activity has yet to be added as a child
            // to another activity
            if (activity.Parent == null)
            {
                return validationErrorCollection;
            }

            // check property values
            validatePropertyValues(activity, validationErrorCollection);

            return validationErrorCollection;
        }

        /// <summary>
        /// Validates the properties belonging to the 
        /// RetrySequenceActivity.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="obj">Reference to the RetrySequenceActivity.</param>
        /// <returns>A generic collection of ValidationError objects.
        /// </returns>
        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            // At runtime the checks run regardless of parent, since the activity is already placed
            // in a workflow.
            RetrySequenceActivity activity = obj as RetrySequenceActivity;
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

            // check property values
            validatePropertyValues(activity, validationErrorCollection);

            return validationErrorCollection;
        }
        #endregion

        /// <summary>
        /// Shared by design-time and runtime validation; bindings are not considered, only current
        /// values.
        /// </summary>
        private static void validatePropertyValues(RetrySequenceActivity activity, ValidationErrorCollection validationErrorCollection)
        {
            // check the child activity
            if (activity.EnabledActivities.Count > 1 ||
                activity.EnabledActivities.Count == 0 ||
                !typeof(RetryActivityContainerActivity).IsInstanceOfType(activity.EnabledActivities[0]))
            {
                validationErrorCollection.Add(new ValidationError(
                    AssemblyResources.GetString("FaultHandlingActivities.RetrySequenceValidator.InvalidChildActivity"),
                    0));
            }

            // check MaxNumberOfAttempts
            if (activity.MaxNumberOfAttempts <= 0)
            {
                validationErrorCollection.Add(new ValidationError(
                    AssemblyResources.GetString("FaultHandlingActivities.RetrySequenceValidator.InvalidMaxNumberOfAttempts"),
                    0, false, RetrySequenceActivity.MaxNumberOfAttemptsProperty.Name));
            }

            // check FailedAttemptDelay
            if (activity.FailedAttemptDelay < System.TimeSpan.Zero)
            {
                validationErrorCollection.Add(new ValidationError(
                    AssemblyResources.GetString("FaultHandlingActivities.RetrySequenceValidator.InvalidFailedAttemptDelay"),
                    0, false, RetrySequenceActivity.FailedAttemptDelayProperty.Name));
            }
        }
    }
}
