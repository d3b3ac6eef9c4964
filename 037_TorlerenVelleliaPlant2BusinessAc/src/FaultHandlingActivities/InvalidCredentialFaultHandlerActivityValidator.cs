using System.Web.Services.Protocols;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
	/// <summary>
	/// Validator for the InvalidCredentialFaultHandlerActivity activity.
	/// </summary>
	sealed internal class InvalidCredentialFaultHandlerActivityValidator : VelleliaActivityValidator
	{
		/// <summary>
		/// Validate a <see cref="InvalidCredentialFaultHandlerActivity"/> within the workflow model
		/// </summary>
		/// <param name="manager">The validation manager</param>
		/// <param name="obj">The activity to validate</param>
		/// <returns>On failure, a set of errors</returns>
		public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
		{
			ArgumentCheck.IsNotNull(manager, "manager");
			ArgumentCheck.IsNotNull(obj, "obj");
			ArgumentCheck.IsInstanceOfType(typeof(InvalidCredentialFaultHandlerActivity), obj, "obj");

			InvalidCredentialFaultHandlerActivity activity = obj as InvalidCredentialFaultHandlerActivity;
			ValidationErrorCollection errors = new ValidationErrorCollection(base.Validate(manager, obj));

			// An activity with no parent is still being parsed from XAML, so only the base
			// validation result is returned.
			if (activity.Parent == null)	// Being parsed by XAML
			{
				return errors;
			}

			// Invalid credential exception property
			if ((activity.InvalidCredentialException == null) && (activity.GetBinding(InvalidCredentialFaultHandlerActivity.InvalidCredentialExceptionProperty) == null))
			{
				errors.Add(ValidationError.GetNotSetValidationError(InvalidCredentialFaultHandlerActivity.InvalidCredentialExceptionProperty.Name));
			}

			return errors;
		}

		/// <summary>
		/// Runtime validate a <see cref="InvalidCredentialFaultHandlerActivity"/> within the workflow model
		/// </summary>
		/// <param name="executionContext">Execution context</param>
		/// <param name="obj">The activity to validate</param>
		/// <returns>On failure, a set of errors</returns>
		public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
		{
			ArgumentCheck.IsNotNull(obj, "obj");
			ArgumentCheck.IsInstanceOfType(typeof(InvalidCredentialFaultHandlerActivity), obj, "obj");

			InvalidCredentialFaultHandlerActivity activity = obj as InvalidCredentialFaultHandlerActivity;
			ValidationErrorCollection errors = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

			// Invalid credential exception property
			if (activity.InvalidCredentialException == null)
			{
				// At run time the resolved exception itself must be present.
				errors.Add(ValidationError.GetNotSetValidationError(InvalidCredentialFaultHandlerActivity.InvalidCredentialExceptionProperty.Name));
			}

			return errors;
		}
	}
}
