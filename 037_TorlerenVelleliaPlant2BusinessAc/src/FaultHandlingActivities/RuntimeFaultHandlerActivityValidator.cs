using System.Workflow.ComponentModel.Compiler;
using Torleren.Common;
using System.Workflow.Runtime;
using System.Workflow.ComponentModel;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Resources;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// Validator class for the RuntimeFaultHandler activity.
    /// </summary>
    public class RuntimeFaultHandlerActivityValidator : VelleliaActivityValidator
    {
        /// <summary>
        /// Validates the complete activity tree.
        /// </summary>
        /// <param name="manager">Validation Manager provides access to configured services and provides a way for the validator to look up properties and fields by name.</param>
        /// <param name="obj">Represents the root activity to be validated.</param>
        /// <returns>Returns combined validation errors from validator.</returns>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            // Validate variables
            ArgumentCheck.IsNotNull(manager, "manager");
            ArgumentCheck.IsNotNull(obj, "obj");
            ArgumentCheck.IsInstanceOfType(typeof(RuntimeFaultHandlerActivity), obj, "obj");

            // Cast to the correct type
            RuntimeFaultHandlerActivity activity = obj as RuntimeFaultHandlerActivity;

            // Call the base validator
            ValidationErrorCollection baseResult = new ValidationErrorCollection(base.Validate(manager, obj));

            // Check the parent is not null, if it is, then the activity is being constructed for the first time (validation for dependency
            // properties will fail if they have not been set) - this is OK - they will be set later
            if(activity.Parent == null)
            {
                // Without a parent the activity is still being built, and unset properties are
                // expected at that point, so only the base errors are returned.
                return baseResult;
            }

            // Validate the runtime exception
            if((activity.RuntimeException == null) && (activity.GetBinding(RuntimeFaultHandlerActivity.RuntimeExceptionProperty) == null))
            {
                // At design time a binding counts as set, because its value is only resolved at
                // run time.
                baseResult.Add(ValidationError.GetNotSetValidationError(RuntimeFaultHandlerActivity.RuntimeExceptionProperty.Name));
            }

            return baseResult;
        }

        /// <summary>
        /// Validates the tree specified by the activity during runtime.
        /// </summary>
        /// <param name="executionContext">Provides runtime information about the execution of a running workflow instance.</param>
        /// <param name="obj">The root activity to be validated.</param>
        /// <returns>Returns combined validation errors from validator.</returns>
        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            // Validate variables
            ArgumentCheck.IsNotNull(obj, "obj");
            ArgumentCheck.IsInstanceOfType(typeof(RuntimeFaultHandlerActivity), obj, "obj");

            // Cast to the correct type
            RuntimeFaultHandlerActivity activity = obj as RuntimeFaultHandlerActivity;

            // Call the base validator
            ValidationErrorCollection baseResult = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

            // Check exception
            if(activity.RuntimeException == null)
            {
                // At run time bindings have already been resolved, so only the actual exception
                // value is checked.
                baseResult.Add(ValidationError.GetNotSetValidationError(RuntimeFaultHandlerActivity.RuntimeExceptionProperty.Name));
            }

            return baseResult;
        }
    }
}
