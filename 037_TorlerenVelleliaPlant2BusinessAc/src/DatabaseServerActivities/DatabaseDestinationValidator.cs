/*
 * Checks that a database destination activity has a connection string and a command with non-empty
 * text. It reports each missing item as a "not set" error added to the base validator's errors.
 * Validate runs at design time and accepts a property that is bound rather than given a value.
 * ValidateRuntime checks only the actual values.
 */
using System;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.DatabaseServerActivities
{
    public sealed class DatabaseDestinationValidator : VelleliaActivityValidator
    {
        /// <summary>
        /// Design-time check. An activity with no parent gets only the base errors. Otherwise the
        /// connection string and the command are each checked once.
        /// </summary>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            Torleren.Common.ArgumentCheck.IsNotNull(manager, "manager");
            Torleren.Common.ArgumentCheck.IsInstanceOfType(typeof(DatabaseDestinationActivity), obj, "obj");

            ValidationErrorCollection validationErrors = new ValidationErrorCollection(base.Validate(manager, obj));
            DatabaseDestinationActivity activity = obj as DatabaseDestinationActivity;

            if (activity.Parent == null) return validationErrors;

            // A binding counts as set, because its value is only known at run time. So an empty
            // ConnectionString with a binding gives no error.
            if (String.IsNullOrEmpty(activity.ConnectionString) && activity.GetBinding(DatabaseDestinationActivity.ConnectionStringProperty) == null)
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(DatabaseDestinationActivity.ConnectionStringProperty.Name));
            }

            // A null command with no binding and a command whose CommandText is empty both give
            // the same Command "not set" error. For example, a Command whose CommandText is ""
            // yields one error named after CommandProperty.
            if (activity.Command == null && activity.GetBinding(DatabaseDestinationActivity.CommandProperty) == null)
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(DatabaseDestinationActivity.CommandProperty.Name));
            }
            else if (activity.Command != null && String.IsNullOrEmpty(activity.Command.CommandText))
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(DatabaseDestinationActivity.CommandProperty.Name));
            }

            return validationErrors;
        }

        /// <summary>
        /// Run-time check. Bound properties have been resolved by now, so no binding exception
        /// applies. A null or empty ConnectionString is always reported.
        /// </summary>
        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            ValidationErrorCollection validationErrors = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));
            DatabaseDestinationActivity activity = obj as DatabaseDestinationActivity;

            if (String.IsNullOrEmpty(activity.ConnectionString))
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(DatabaseDestinationActivity.ConnectionStringProperty.Name));
            }

            // As at design time, a null Command and an empty CommandText both map to one Command
            // "not set" error.
            if (activity.Command == null)
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(DatabaseDestinationActivity.CommandProperty.Name));
            }
            else if (String.IsNullOrEmpty(activity.Command.CommandText))
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(DatabaseDestinationActivity.CommandProperty.Name));
            }

            return validationErrors;
        }
    }
}
