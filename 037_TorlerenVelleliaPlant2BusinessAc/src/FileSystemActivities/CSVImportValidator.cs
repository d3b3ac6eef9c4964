using System;
using System.Text;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.IO;
using Torleren.Vellelia.Workflow.Common;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.FileSystemActivities
{
	/// <summary>
	/// Validator for the CSVImport activity.
	/// </summary>
	internal class CSVImportValidator : VelleliaActivityValidator
	{
		/// <summary>
		/// Validate a <see cref="CSVImportActivity"/> within the workflow model
		/// </summary>
		/// <param name="manager">Validation manager</param>
		/// <param name="obj">The activity to validate</param>
		/// <returns>On failure, a set of errors</returns>
		public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
		{
			ArgumentCheck.IsNotNull(manager, "manager");
			ArgumentCheck.IsInstanceOfType(typeof(CSVImportActivity), obj, "obj");

			CSVImportActivity activity = obj as CSVImportActivity;
			ValidationErrorCollection errors = new ValidationErrorCollection(base.Validate(manager, obj));

			// An activity with no parent is only being loaded, not placed in a workflow, so the
			// property checks are skipped.
			if (activity.Parent == null)	// Being parsed by XAML
			{
				return errors;
			}

			// File path must have a value
			if (String.IsNullOrEmpty(activity.FilePath) && (activity.GetBinding(CSVImportActivity.FilePathProperty) == null))
			{
				// At design time a bound property counts as set, because its value is only known
				// at run time.
				errors.Add(ValidationError.GetNotSetValidationError(CSVImportActivity.FilePathProperty.Name));
			}
			else
			{
				// The path check also runs when FilePath is empty but bound. In that case the
				// literal value, not the bound one, is what gets checked.
				checkForInvalidCharacters(activity.FilePath, CSVImportActivity.FilePathProperty.Name, AssemblyResources.GetString("FileSystemActivities.CSVImportValidator.InvalidPathFormat.FilePath"), errors);
			}

			// Separation character must have a value
			if (activity.SeparationCharacter == default(char) && (activity.GetBinding(CSVImportActivity.SeparationCharacterProperty) == null))
			{
				// The NUL character '\0' means "not set". A NUL separator therefore cannot be
				// configured unless it is supplied through a binding.
				errors.Add(ValidationError.GetNotSetValidationError(CSVImportActivity.SeparationCharacterProperty.Name));
			}

			// File culture must have a value
			if (String.IsNullOrEmpty(activity.FileCulture) && (activity.GetBinding(CSVImportActivity.FileCultureProperty) == null))
			{
				errors.Add(ValidationError.GetNotSetValidationError(CSVImportActivity.FileCultureProperty.Name));
			}
			
			// Validate output type in use
			validateOutputType(activity, errors, false);

			return errors;
		}

		/// <summary>
		/// Runtime validate a <see cref="CSVImportActivity"/> within the workflow model
		/// </summary>
		/// <param name="executionContext">Execution context</param>
		/// <param name="obj">The activity to validate</param>
		/// <returns>On failure, a set of errors</returns>
		public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
		{
			// Bindings have been resolved by run time, so the actual values are checked and
			// bindings are no longer an excuse for a missing value.
			CSVImportActivity activity = obj as CSVImportActivity;
			ValidationErrorCollection errors = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

			// File path must have a value
			if (String.IsNullOrEmpty(activity.FilePath))
			{
				errors.Add(ValidationError.GetNotSetValidationError(CSVImportActivity.FilePathProperty.Name));
			}
			else
			{
				checkForInvalidCharacters(activity.FilePath, CSVImportActivity.FilePathProperty.Name, AssemblyResources.GetString("FileSystemActivities.CSVImportValidator.InvalidPathFormat.FilePath"), errors);
			}

			// Separation character must have a value
			if (activity.SeparationCharacter == default(char))
			{
				errors.Add(ValidationError.GetNotSetValidationError(CSVImportActivity.SeparationCharacterProperty.Name));
			}

			// File culture must have a value
			if (String.IsNullOrEmpty(activity.FileCulture))
			{
				errors.Add(ValidationError.GetNotSetValidationError(CSVImportActivity.FileCultureProperty.Name));
			}

			// Validate output type in use
			validateOutputType(activity, errors, true);

			return errors;
		}

		/// <summary>
		/// Checks the given value for any invalid characters and add a validation error if one is found
		/// </summary>
		/// <param name="value">The value</param>
		/// <param name="propertyName">The name of the property</param>
		/// <param name="valueType">The type of value being checked (e.g. URL)</param>
		/// <param name="validationErrorCollection">The collection of validation errors</param>
		private static void checkForInvalidCharacters(string value, string propertyName, string valueType, ValidationErrorCollection validationErrorCollection)
		{
			// A bound property has no value to check yet.
			if (String.IsNullOrEmpty(value))
				return;

			Char[] invalidChars = System.IO.Path.GetInvalidPathChars();
			foreach (Char invalidChar in invalidChars)
			{
				// Reports only the first invalid character found, and only one error per value.
				if (value.IndexOf(invalidChar) >= 0)
				{
					validationErrorCollection.Add(new ValidationError(String.Format(AssemblyResources.GetString("FileSystemActivities.CSVImportValidator.InvalidPathFormat"), valueType, invalidChar), 0, false, propertyName));
					return;
				}
			}
		}

		/// <summary>
		/// Setup the validation errors coming from output type
		/// </summary>
		/// <param name="activity">The csv import activity</param>
		/// <param name="validationErrorCollection">Validation error collection</param>
		/// <param name="runtimeCheck">True for runtime check, false for design time</param>
		private static void validateOutputType(CSVImportActivity activity, ValidationErrorCollection validationErrorCollection, bool runtimeCheck)
		{
			switch (activity.OutputType)
			{
				case IOType.DataSet:
					{
						// DataSet output needs a table name to write into. DataView output needs
						// no extra settings.
						if (!String.IsNullOrEmpty(activity.OutputTableName))
						{
							break;
						}

						if (runtimeCheck)
						{
							validationErrorCollection.Add(ValidationError.GetNotSetValidationError(CSVImportActivity.OutputTableNameProperty.Name));
						}
						else if (activity.GetBinding(CSVImportActivity.OutputTableNameProperty) == null)
						{
							// At design time, a binding stands in for the missing table name.
							validationErrorCollection.Add(ValidationError.GetNotSetValidationError(CSVImportActivity.OutputTableNameProperty.Name));
						}
						break;
					}
				case IOType.DataView:
					{
						break;
					}
				default:
					{
						// Any output type other than DataSet or DataView is rejected.
						validationErrorCollection.Add(new ValidationError(String.Format(AssemblyResources.GetString("FileSystemActivities.CSVImportValidator.InvalidOutputType"), activity.OutputType), 0, false, CSVImportActivity.OutputTypeProperty.Name));
						break;
					}
			}
		}
	}
}
