/*
 * Validates SubmitRuntimeDataActivity at design time through Validate and on the live activity
 * through ValidateRuntime. Both require username and password to be set together or left out
 * together. Both then pass to a helper that checks the input data set and the value, quality and
 * date-time column names. The design-time path counts a binding as a value and only checks that
 * names are given. The runtime path also checks that each named column exists in the input table.
 */
using System.Collections.Generic;
using System.Data;
using Torleren.Vellelia.Plant2Business.Activities;
using Torleren.Vellelia.Workflow.Common.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Common;
using System.Workflow.Runtime;
using Torleren.Common.Globalization;
using System;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
	/// <summary>
	/// Validator for the <see cref="SubmitRuntimeDataActivity"/>.
	/// </summary>
	public sealed class SubmitRuntimeDataValidator : VelleliaActivityValidator
	{
		#region VelleliaActivityValidator Members

		/// <summary>
		/// Validation of the SubmitRuntimeData Activity.
		/// </summary>
		/// <param name="manager">The Validation Manager.</param>
		/// <param name="obj">The object being validated.</param>
		/// <returns>Validation Errors.</returns>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
		{
			ArgumentCheck.IsNotNull(manager, "manager");
			ArgumentCheck.IsInstanceOfType(typeof(SubmitRuntimeDataActivity), obj, "obj");
			SubmitRuntimeDataActivity submitRuntimeDataActivity = obj as SubmitRuntimeDataActivity;
            ValidationErrorCollection ValidationErrorCollection = new ValidationErrorCollection(base.Validate(manager, obj));

			// Without a parent, only the base errors come back and no property is checked.
			if(submitRuntimeDataActivity.Parent == null)
			{
				return ValidationErrorCollection;
			}

			bool usernameIsEmpty     = (string.IsNullOrEmpty(submitRuntimeDataActivity.Username) &&
										submitRuntimeDataActivity.GetBinding(SubmitRuntimeDataActivity.UsernameProperty) == null);
			bool passwordIsEmpty     = (string.IsNullOrEmpty(submitRuntimeDataActivity.Password) &&
										submitRuntimeDataActivity.GetBinding(SubmitRuntimeDataActivity.PasswordProperty) == null);

			// If only one property has a value, this will result in a validation error.
			if ((usernameIsEmpty && !passwordIsEmpty) || (!usernameIsEmpty && passwordIsEmpty))
			{
				// Leaving both empty is allowed; having only one set adds one error naming the
				// empty one. For example, username "u" with no password adds a Password error, and
				// both empty adds none.
				if (usernameIsEmpty)
				{
					ValidationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.UsernameProperty.Name));
				}
				else
				{
					ValidationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.PasswordProperty.Name));
				}
			}

			validateInput(submitRuntimeDataActivity, ValidationErrorCollection);

			return ValidationErrorCollection;
		}

        /// <summary>
        /// Runtime counterpart of Validate: there is no parent check, bindings are ignored, and the
        /// helper also checks that the named columns exist.
        /// </summary>
        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            SubmitRuntimeDataActivity submitRuntimeDataActivity = obj as SubmitRuntimeDataActivity;
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

            // Same pairing rule as in Validate, tested on current values only.
            bool usernameIsEmpty = string.IsNullOrEmpty(submitRuntimeDataActivity.Username);
            bool passwordIsEmpty = string.IsNullOrEmpty(submitRuntimeDataActivity.Password);

            // If only one property has a value, this will result in a validation error.
            if ((usernameIsEmpty && !passwordIsEmpty) || (!usernameIsEmpty && passwordIsEmpty))
            {
                if (usernameIsEmpty)
                {
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.UsernameProperty.Name));
                }
                else
                {
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.PasswordProperty.Name));
                }
            }

            validateRuntimeInput(submitRuntimeDataActivity, validationErrorCollection);

            return validationErrorCollection;
        }

		/// <summary>
		/// Validates the input properties are of the correct type.
		/// </summary>
		/// <param name="activity">The activity we are validating.</param>
		/// <param name="validationErrorCollection">The list we add any errors to.</param>
		private static void validateInput(SubmitRuntimeDataActivity activity, ICollection<ValidationError> validationErrorCollection)
		{
			// Each of the four properties is required; a value or a binding satisfies it. A
			// missing one adds one not-set error naming that property.
			if (activity.InputDataSet == null && activity.GetBinding(SubmitRuntimeDataActivity.InputDataSetProperty) == null)
			{
				validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.InputDataSetProperty.Name));
			}

			if (String.IsNullOrEmpty(activity.ValueColumn) && activity.GetBinding(SubmitRuntimeDataActivity.ValueColumnProperty) == null)
			{
				validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.ValueColumnProperty.Name));
			}

			if (String.IsNullOrEmpty(activity.QualityColumn) && activity.GetBinding(SubmitRuntimeDataActivity.QualityColumnProperty) == null)
			{
				validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.QualityColumnProperty.Name));
			}

			if (String.IsNullOrEmpty(activity.DateTimeColumn) && activity.GetBinding(SubmitRuntimeDataActivity.DateTimeColumnProperty) == null)
			{
				validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.DateTimeColumnProperty.Name));
			}
		}

		/// <summary>
		/// Validates the input properties are of the correct type.
		/// </summary>
		/// <param name="activity">The activity we are validating.</param>
		/// <param name="validationErrorCollection">The list we add any errors to.</param>
		private static void validateRuntimeInput(SubmitRuntimeDataActivity activity, ICollection<ValidationError> validationErrorCollection)
		{
			// A null data set is reported here, and the column checks below are then skipped, so
			// no column errors appear with it.
			if (activity.InputDataSet == null)
			{
				validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.InputDataSetProperty.Name));
			}

			// The three names are read once up front and reused for both the empty checks and the
			// column lookups.
			string valueColumn = activity.ValueColumn;
			string qualityColumn = activity.QualityColumn;
			string dateTimeColumn = activity.DateTimeColumn;

			if (activity.InputDataSet != null)
			{
				// The table is looked up by InputTableName; when no table has that name the lookup
				// gives null and each column that is set is reported as missing.
				DataTable table = activity.InputDataSet.Tables[activity.InputTableName];

				// Each column goes through the same two steps: an empty name is a not-set error,
				// otherwise the name must be a column of the looked-up table. For example,
				// ValueColumn "Reading" on a table with only "Val" and "Time" adds an
				// InvalidValueColumn error.
				if (String.IsNullOrEmpty(valueColumn))
				{
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.ValueColumnProperty.Name));
				}
				else  if (table == null || !table.Columns.Contains(valueColumn))
				{
					// The error is not a warning, has number 0, and passes the column name from
					// ValueColumn as its property-name argument.
					validationErrorCollection.Add(
						new ValidationError(AssemblyResources.GetString("VelleliaActivities.SubmitRuntimeDataActivity.InvalidValueColumn", valueColumn), 0, false, activity.ValueColumn));
				}

				if (String.IsNullOrEmpty(qualityColumn))
				{
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.QualityColumnProperty.Name));
				}
				else if (table == null || !table.Columns.Contains(qualityColumn))
				{
					// Quality column: same checks and error shape as the value column.
					validationErrorCollection.Add(
						new ValidationError(AssemblyResources.GetString("VelleliaActivities.SubmitRuntimeDataActivity.InvalidQualityColumn", qualityColumn), 0, false, activity.QualityColumn));
				}

				if (String.IsNullOrEmpty(dateTimeColumn))
				{
					validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitRuntimeDataActivity.DateTimeColumnProperty.Name));
				}
				else if (table == null || !table.Columns.Contains(dateTimeColumn))
				{
					// Date-time column: same checks. A missing table gives this error alongside
					// the other two for every name that is set.
					validationErrorCollection.Add(
						new ValidationError(AssemblyResources.GetString("VelleliaActivities.SubmitRuntimeDataActivity.InvalidDateTimeColumn", dateTimeColumn), 0, false, activity.DateTimeColumn));
				}
			}
		}
		#endregion
	}
}
