using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Common;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// Provides validation operations for SoapFaultHandlerActivity objects.
    /// </summary>
    public class SoapFaultHandlerActivityValidator : VelleliaActivityValidator
    {
        /// <summary>
        /// Validates the properties belonging to the SoapFaultHandlerActivity.
        /// </summary>
        /// <param name="manager">The <see cref="ValidationManager"/>.</param>
        /// <param name="obj">Reference to the SoapFaultHandlerActivity.</param>
        /// <returns>A generic collection of ValidationError objects.</returns>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            // Throws rather than reporting an error when manager or obj is missing or of the wrong
            // type.
            ArgumentCheck.IsNotNull(manager, "manager");
            ArgumentCheck.IsNotNull(obj, "obj");
            ArgumentCheck.IsInstanceOfType(typeof(SoapFaultHandlerActivity), obj, "obj");

            SoapFaultHandlerActivity activity = obj as SoapFaultHandlerActivity;
            // Base errors come first, so the caller sees them ahead of the checks added here.
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.Validate(manager, obj));

            // Don't need to validate any further if this activity has yet to be added as a child
            // to another activity
            if (activity.Parent == null)
            {
                return validationErrorCollection;
            }

            // Counted as set when it has a value or a binding, since bindings resolve only at run
            // time.
            if (string.IsNullOrEmpty(activity.WebServiceName) &&
                activity.GetBinding(SoapFaultHandlerActivity.WebServiceNameProperty) == null)
            {
                validationErrorCollection.Add(
                    ValidationError.GetNotSetValidationError(SoapFaultHandlerActivity.WebServiceNameProperty.Name));
            }
            if (activity.SoapException == null &&
                activity.GetBinding(SoapFaultHandlerActivity.SoapExceptionProperty) == null)
            {
                validationErrorCollection.Add(
                    ValidationError.GetNotSetValidationError(SoapFaultHandlerActivity.SoapExceptionProperty.Name));
            }

            return validationErrorCollection;
        }

        /// <summary>
        /// Validates the properties belonging to the SoapFaultHandlerActivity at runtime.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="obj">Reference to the SoapFaultHandlerActivity.</param>
        /// <returns>A generic collection of ValidationError objects.</returns>
        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            // No manager is taken at runtime, so only obj is checked.
            ArgumentCheck.IsNotNull(obj, "obj");
            ArgumentCheck.IsInstanceOfType(typeof(SoapFaultHandlerActivity), obj, "obj");

            SoapFaultHandlerActivity activity = obj as SoapFaultHandlerActivity;
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

            // Bindings have resolved by now, so only actual values count; an empty name fails the
            // same as null.
            if (string.IsNullOrEmpty(activity.WebServiceName))
            {
                validationErrorCollection.Add(
                    ValidationError.GetNotSetValidationError(SoapFaultHandlerActivity.WebServiceNameProperty.Name));
            }
            if (activity.SoapException == null)
            {
                validationErrorCollection.Add(
                    ValidationError.GetNotSetValidationError(SoapFaultHandlerActivity.SoapExceptionProperty.Name));
            }

            return validationErrorCollection;
        }
    }
}
