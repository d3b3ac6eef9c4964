using System;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// Checks that a socket fault handler has its server name and exception before it is placed and
    /// run.
    /// </summary>
    public sealed class SocketFaultHandlerActivityValidator : VelleliaActivityValidator
    {
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            /* Ensure the correct activity type is being validated */
            Torleren.Common.ArgumentCheck.IsNotNull(manager, "manager");
            Torleren.Common.ArgumentCheck.IsNotNull(obj, "obj");
            Torleren.Common.ArgumentCheck.IsInstanceOfType(typeof(SocketFaultHandlerActivity), obj, "obj");

            SocketFaultHandlerActivity activity = obj as SocketFaultHandlerActivity;
            ValidationErrorCollection validationErrors = new ValidationErrorCollection(base.Validate(manager, obj));

            /* If this activity has no parent, no further validation can be done at this point */
            if (activity.Parent == null)
                return validationErrors;

            // Server name must be set, unless bound to another activity
            if (String.IsNullOrEmpty(activity.ServerName) && activity.GetBinding(SocketFaultHandlerActivity.ServerNameProperty) == null)
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(SocketFaultHandlerActivity.ServerNameProperty.Name));
            }

            // SocketException must be set, unless bound to another activity
            if (activity.SocketException == null && activity.GetBinding(SocketFaultHandlerActivity.SocketExceptionProperty) == null)
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(SocketFaultHandlerActivity.SocketExceptionProperty.Name));
            }
            
            return validationErrors;
        }

        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            /* Ensure the correct activity type is being validated */
            Torleren.Common.ArgumentCheck.IsNotNull(obj, "obj");
            Torleren.Common.ArgumentCheck.IsInstanceOfType(typeof(SocketFaultHandlerActivity), obj, "obj");

            SocketFaultHandlerActivity activity = obj as SocketFaultHandlerActivity;
            // At run time bindings are resolved, so only actual values are checked; both fields
            // can be reported in a single pass.
            ValidationErrorCollection validationErrors = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

            // Server name must be set
            if (String.IsNullOrEmpty(activity.ServerName))
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(SocketFaultHandlerActivity.ServerNameProperty.Name));
            }

            // SocketException must be set
            if (activity.SocketException == null)
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(SocketFaultHandlerActivity.SocketExceptionProperty.Name));
            }

            return validationErrors;
        }
    }
}
