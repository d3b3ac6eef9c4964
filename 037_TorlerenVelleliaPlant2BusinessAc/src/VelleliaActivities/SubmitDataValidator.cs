/*
 * Validates SubmitDataActivity in two passes. Validate runs at design time and counts a property
 * as set when it has either a value or a binding. ValidateRuntime runs on the live activity and
 * looks only at current values. Both apply the same rules: a session id or a full username and
 * password, a location, a module and filter columns when record updates are checked, and an input
 * property matching the chosen input type. Each copies the base class's errors and hands the input
 * check to its own helper.
 */
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Plant2Business.Activities;
using Torleren.Vellelia.Workflow.Common.Activities;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Plant2Business.Common;
using Torleren.Vellelia.Workflow.Diagnostics;
using Torleren.Common;
using System.Workflow.Runtime;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
	/// <summary>
	/// Validator for the <see cref="SubmitDataActivity"/>.
	/// </summary>
	public sealed class SubmitDataValidator : VelleliaActivityValidator
	{
		#region VelleliaActivityValidator Members

		/// <summary>
		/// Validation of the SubmitDataActivity Activity.
		/// </summary>
		/// <param name="manager">The Validation Manager.</param>
		/// <param name="obj">The object being validated.</param>
		/// <returns>Validation Errors.</returns>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
		{
			ArgumentCheck.IsNotNull(manager, "manager");
			ArgumentCheck.IsInstanceOfType(typeof(SubmitDataActivity), obj, "obj");
			SubmitDataActivity submitDataActivity = obj as SubmitDataActivity;
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.Validate(manager, obj));

			// An activity without a parent returns only the base errors, skipping every check
			// below.
			if(submitDataActivity.Parent == null)
			{
				return validationErrorCollection;
			}

			// If the user is using SessionID's they must give both username and sessionID.  Otherwise they must
			// give a username and password.
			bool usernameIsEmpty  = (string.IsNullOrEmpty(submitDataActivity.Username) && 
										submitDataActivity.GetBinding(SubmitDataActivity.UsernameProperty) == null);
			// Each flag is true only when the property has neither a value nor a binding.
			bool passwordIsEmpty  = (string.IsNullOrEmpty(submitDataActivity.Password) && 
										submitDataActivity.GetBinding(SubmitDataActivity.PasswordProperty) == null);
			bool sessionIdIsEmpty = (string.IsNullOrEmpty(submitDataActivity.SessionId) && 
										submitDataActivity.GetBinding(SubmitDataActivity.SessionIdProperty) == null);

			// Credentials pass when a session id is set or when both username and password are.
			// For example, no session, username "u" and no password gives one Password error.
			if (sessionIdIsEmpty && (usernameIsEmpty || passwordIsEmpty))
			{
				if (usernameIsEmpty == true)
				{
					// Both are named because setting a session id alone would clear every
					// credential error, as would setting a username with a password.
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.UsernameProperty.Name));
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.SessionIdProperty.Name));
				}
				if (passwordIsEmpty == true)
				{
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.PasswordProperty.Name));
				}
			}

			// Check required.
			if (string.IsNullOrEmpty(submitDataActivity.Location) && submitDataActivity.GetBinding(SubmitDataActivity.LocationProperty) == null)
			{
				validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.LocationProperty.Name));
			}

			// Check required when CheckForRecordUpdate is true.
			if (submitDataActivity.CheckForRecordUpdate && submitDataActivity.CheckForRecordUpdate)
			{
				// With CheckForRecordUpdate true, Module must be set and FilterColumns must hold
				// at least one entry. A null or empty list passes only when the property is bound.
				if (string.IsNullOrEmpty(submitDataActivity.Module) && submitDataActivity.GetBinding(SubmitDataActivity.ModuleProperty) == null)
				{
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.ModuleProperty.Name));
				}

				if (submitDataActivity.FilterColumns == null || submitDataActivity.FilterColumns.Count == 0)
				{
					if (submitDataActivity.GetBinding(SubmitDataActivity.FilterColumnsProperty) == null)
					{
						validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.FilterColumnsProperty.Name));
					}
				}
			}

			// Input checks run last and only for activities with a parent, after the credential
			// and required-field errors.
			validateInput(submitDataActivity, validationErrorCollection);

			return validationErrorCollection;
		}

		/// <summary>
		/// Validation at runtime.
		/// </summary>
		/// <param name="executionContext">The execution context.</param>
		/// <param name="obj">The object being validated.</param>
		/// <returns>Validation Errors.</returns>
		public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
		{
			SubmitDataActivity submitDataActivity = obj as SubmitDataActivity;
			// Unlike Validate, there is no parent check and bindings are ignored; only the values
			// the properties hold when this runs are tested.
			ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

			// If the user is using SessionID's they must give both username and sessionID.  Otherwise they must
			// give a username and password.
			bool usernameIsEmpty  = string.IsNullOrEmpty(submitDataActivity.Username);
			bool passwordIsEmpty  = string.IsNullOrEmpty(submitDataActivity.Password);
			bool sessionIdIsEmpty = string.IsNullOrEmpty(submitDataActivity.SessionId);

			// Same credential rule as at design time, applied to plain values.
			if (sessionIdIsEmpty && (usernameIsEmpty || passwordIsEmpty))
			{
				if (usernameIsEmpty == true)
				{
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.UsernameProperty.Name));
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.SessionIdProperty.Name));
				}
				if (passwordIsEmpty == true)
				{
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.PasswordProperty.Name));
				}
			}

			// Check required.
			if (string.IsNullOrEmpty(submitDataActivity.Location))
			{
				validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.LocationProperty.Name));
			}

			// Check required when CheckForRecordUpdate is true.
			if (submitDataActivity.CheckForRecordUpdate && submitDataActivity.CheckForRecordUpdate)
			{
				if (string.IsNullOrEmpty(submitDataActivity.Module))
				{
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.ModuleProperty.Name));
				}

				// At runtime an empty or null FilterColumns list is an error even if the property
				// is bound.
				if (submitDataActivity.FilterColumns == null || submitDataActivity.FilterColumns.Count == 0)
				{
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.FilterColumnsProperty.Name));
				}
			}

			validateRuntimeInput(submitDataActivity, validationErrorCollection);

			return validationErrorCollection;
		}

		/// <summary>
		/// Validates the input properties are of the correct type.
		/// </summary>
		/// <param name="activity">The activity we are validating.</param>
		/// <param name="validationErrorCollection">The list we add any errors to.</param>
		private static void validateInput(SubmitDataActivity activity, ValidationErrorCollection validationErrorCollection)
		{
			// Only the four tabular types have an input property to check here. Any other IOType,
			// such as XmlDocument or String, falls to the default branch and is rejected.
			IOType inputType = activity.InputType;
			switch (inputType)
			{
				case IOType.DataRow:
					if (activity.InputDataRow == null && activity.GetBinding(SubmitDataActivity.InputDataRowProperty) == null)
					{
						validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.InputDataRowProperty.Name));
					}
					break;

				case IOType.DataRowView:
					if (activity.InputDataRowView == null && activity.GetBinding(SubmitDataActivity.InputDataRowViewProperty) == null)
					{
						validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.InputDataRowViewProperty.Name));
					}
					break;

				case IOType.DataSet:
					if (activity.InputDataSet == null && activity.GetBinding(SubmitDataActivity.InputDataSetProperty) == null)
					{
						validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.InputDataSetProperty.Name));
					}
					break;

				case IOType.DataView:
					if (activity.InputDataView == null && activity.GetBinding(SubmitDataActivity.InputDataViewProperty) == null)
					{
						validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.InputDataViewProperty.Name));
					}
					break;

				default:
					// The error is not a warning, has number 0 and is tied to the InputType
					// property. Its message is built from the resource text and the chosen type.
					validationErrorCollection.Add(
						new ValidationError(AssemblyResources.GetString("VelleliaActivities.SubmitDataValidator.InvalidInputType", activity.InputType), 0, false, SubmitDataActivity.InputTypeProperty.Name));
					break;
			}
		}

		/// <summary>
		/// Validates the input properties are of the correct type.
		/// </summary>
		/// <param name="activity">The activity we are validating.</param>
		/// <param name="validationErrorCollection">The list we add any errors to.</param>
		private static void validateRuntimeInput(SubmitDataActivity activity, ValidationErrorCollection validationErrorCollection)
		{
			// Mirrors validateInput case by case, but a bound property with no value is reported
			// as not set.
			IOType inputType = activity.InputType;
			switch (inputType)
			{
				case IOType.DataRow:
					if (activity.InputDataRow == null)
					{
						validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.InputDataRowProperty.Name));
					}
					break;

				case IOType.DataRowView:
					if (activity.InputDataRowView == null)
					{
						validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.InputDataRowViewProperty.Name));
					}
					break;

				case IOType.DataSet:
					if (activity.InputDataSet == null)
					{
						validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.InputDataSetProperty.Name));
					}
					break;

				case IOType.DataView:
					if (activity.InputDataView == null)
					{
						validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitDataActivity.InputDataViewProperty.Name));
					}
					break;

				default:
					// Same rejection as at design time for types without an input property.
					validationErrorCollection.Add(
						new ValidationError(AssemblyResources.GetString("VelleliaActivities.SubmitDataValidator.InvalidInputType", activity.InputType), 0, false, SubmitDataActivity.InputTypeProperty.Name));
					break;
			}
		}
		#endregion
	}
}
