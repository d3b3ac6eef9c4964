/*
 * Validates an HttpFaultHandlerActivity in two passes, each starting from the base validator's
 * errors copied into a new collection and then adding a not-set error for WebServiceName and one
 * for HttpException. The design-time Validate accepts either a value or a binding for each
 * property, and it skips its own checks when the activity has no parent. The runtime
 * ValidateRuntime accepts only actual values.
 */
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Runtime;

using Torleren.Vellelia.Plant2Business.Common;
using Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Common;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
	public class HttpFaultHandlerActivityValidator : VelleliaActivityValidator
	{
		public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
		{
			Torleren.Common.ArgumentCheck.IsNotNull(manager, "manager");
			Torleren.Common.ArgumentCheck.IsNotNull(obj, "obj");
			Torleren.Common.ArgumentCheck.IsInstanceOfType(typeof(HttpFaultHandlerActivity), obj, "obj");

			// The instance-of-type check above guarantees this cast yields a non-null activity.
			HttpFaultHandlerActivity activity = obj as HttpFaultHandlerActivity;

			// Get default validation errors
			ValidationErrorCollection validationErrors = new ValidationErrorCollection(base.Validate(manager, obj));

			// Runtime validation will occur then so do nothing here
			if (activity.Parent == null)
				return validationErrors;

			// A binding counts as set here because its value only exists at run time.
			if (string.IsNullOrEmpty(activity.WebServiceName) &&
				activity.GetBinding(HttpFaultHandlerActivity.WebServiceNameProperty) == null)
			{
				validationErrors.Add(ValidationError.GetNotSetValidationError(HttpFaultHandlerActivity.WebServiceNameProperty.Name));
			}

			if (activity.HttpException == null &&
				activity.GetBinding(HttpFaultHandlerActivity.HttpExceptionProperty) == null)
			{
				validationErrors.Add(ValidationError.GetNotSetValidationError(HttpFaultHandlerActivity.HttpExceptionProperty.Name));
			}

			return validationErrors;
		}

		public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
		{
			Torleren.Common.ArgumentCheck.IsNotNull(obj, "obj");
			Torleren.Common.ArgumentCheck.IsInstanceOfType(typeof(HttpFaultHandlerActivity), obj, "obj");

			HttpFaultHandlerActivity activity = obj as HttpFaultHandlerActivity;

			// Get default validation errors
			ValidationErrorCollection validationErrors = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));
			
			// By run time the binding has been resolved into the value, so only the value is
			// checked; an empty name fails the same way as null.
			if (string.IsNullOrEmpty(activity.WebServiceName))
			{
				validationErrors.Add(ValidationError.GetNotSetValidationError(HttpFaultHandlerActivity.WebServiceNameProperty.Name));
			}

			// A null exception here adds an error even when a binding was present at design time.
			if (activity.HttpException == null)
			{
				validationErrors.Add(ValidationError.GetNotSetValidationError(HttpFaultHandlerActivity.HttpExceptionProperty.Name));
			}

			return validationErrors;
		}
	}
}
