using System;
using System.Text;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel.Design;
using System.IO;
using System.Data;
using System.Xml.Schema;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.FileSystemActivities
{
    #region ArchiveCSVValidator

    /// <summary>
    /// Class providing the validation for the <see cref="ArchiveCSVActivity"/>.
    /// </summary>
    internal class ArchiveCSVValidator : VelleliaActivityValidator
    {
        #region Validate

        /// <summary>
        /// This function encapsulate the logic for the validate.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            // Null checks come first because base.Validate and the property reads below need a
            // real ArchiveCSVActivity.
            ArgumentCheck.IsNotNull(manager, "manager");
            ArgumentCheck.IsInstanceOfType(typeof(ArchiveCSVActivity), obj, "obj");

            ArchiveCSVActivity activity = obj as ArchiveCSVActivity;

            // Errors from the base validator are kept and the checks below add to them.
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.Validate(manager, obj));

            // An activity with no parent has not been placed in a workflow yet, so only the base
            // checks apply.
            if (activity.Parent == null)
            {
                return validationErrorCollection;
            }
            else
            {

                // Check whether the Source file path must be set.
                if (String.IsNullOrEmpty(activity.SourceFilePath) && activity.GetBinding(ArchiveCSVActivity.SourceFilePathProperty) == null)
                    validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.SourceFilePathProperty.Name));
                else
                    ArchiveCSVValidator.checkForInvalidCharacters(activity.SourceFilePath, ArchiveCSVActivity.SourceFilePathProperty.Name, true, validationErrorCollection);

                // Check whether the Archive directory path must be set.
                if (String.IsNullOrEmpty(activity.ArchiveDirectory) && activity.GetBinding(ArchiveCSVActivity.ArchiveDirectoryProperty) == null)
                    validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.ArchiveDirectoryProperty.Name));
                else
                    checkForInvalidCharacters(activity.ArchiveDirectory, ArchiveCSVActivity.ArchiveDirectoryProperty.Name, true, validationErrorCollection);

                // Check whether the Partial Failure File Extension must be set.
                if (String.IsNullOrEmpty(activity.PartialFailureExtension) && activity.GetBinding(ArchiveCSVActivity.PartialFailureExtensionProperty) == null)
                    validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.PartialFailureExtensionProperty.Name));
                else
                    checkForInvalidCharacters(activity.PartialFailureExtension, ArchiveCSVActivity.PartialFailureExtensionProperty.Name, false, validationErrorCollection);

                // Check whether the Partial Success File Extension must be set.
                if (String.IsNullOrEmpty(activity.PartialSuccessExtension) && activity.GetBinding(ArchiveCSVActivity.PartialSuccessExtensionProperty) == null)
                    validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.PartialSuccessExtensionProperty.Name));
                else
                    checkForInvalidCharacters(activity.PartialSuccessExtension, ArchiveCSVActivity.PartialSuccessExtensionProperty.Name, false, validationErrorCollection);

                // Check whether the Separation character must be set.
                if (activity.SeparationCharacter == 0 && activity.GetBinding(ArchiveCSVActivity.SeparationCharacterProperty) == null)
                    validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.SeparationCharacterProperty.Name));

                // Validate the input parameters
                ArchiveCSVValidator.validateInput(activity, validationErrorCollection);

                // Each required property passes design-time validation if it has either a literal
                // value or a binding, since a bound value is known only at run time.
                return validationErrorCollection;
            }
        }

        /// <summary>
        /// Validates the runtime.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            // At run time bindings have been resolved, so every property must hold an actual
            // value; there is no binding fallback as in Validate.
            ArchiveCSVActivity activity = obj as ArchiveCSVActivity;

            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

            // Check whether the Source file path must be set.
            if (String.IsNullOrEmpty(activity.SourceFilePath))
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.SourceFilePathProperty.Name));
            else
                ArchiveCSVValidator.checkForInvalidCharacters(activity.SourceFilePath, ArchiveCSVActivity.SourceFilePathProperty.Name, true, validationErrorCollection);

            // Check whether the Archive directory path must be set.
            if (String.IsNullOrEmpty(activity.ArchiveDirectory))
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.ArchiveDirectoryProperty.Name));
            else
                checkForInvalidCharacters(activity.ArchiveDirectory, ArchiveCSVActivity.ArchiveDirectoryProperty.Name, true, validationErrorCollection);

            // Check whether the Partial Failure File Extension must be set.
            if (String.IsNullOrEmpty(activity.PartialFailureExtension))
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.PartialFailureExtensionProperty.Name));
            else
                checkForInvalidCharacters(activity.PartialFailureExtension, ArchiveCSVActivity.PartialFailureExtensionProperty.Name, false, validationErrorCollection);

            // Check whether the Partial Success File Extension must be set.
            if (String.IsNullOrEmpty(activity.PartialSuccessExtension))
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.PartialSuccessExtensionProperty.Name));
            else
                checkForInvalidCharacters(activity.PartialSuccessExtension, ArchiveCSVActivity.PartialSuccessExtensionProperty.Name, false, validationErrorCollection);

            // Check whether the Separation character must be set.
            if (activity.SeparationCharacter == 0)
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.SeparationCharacterProperty.Name));


            // Validate the input parameters
            ArchiveCSVValidator.validateRuntimeInput(activity, validationErrorCollection);

            // Runtime errors are collected rather than thrown, so the caller decides how to react
            // to them.
            return validationErrorCollection;
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Validates the activity's input.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="validationErrorCollection">The validation error collection.</param>
        private static void validateInput(ArchiveCSVActivity activity, ValidationErrorCollection validationErrorCollection)
        {
            // Check the type of input.
            switch (activity.InputType)
            {
                // DataSet input needs both a dataset and a table name, each either set or bound.
                case IOType.DataSet:
                    // Check whether there is no input dataset.
                    if (activity.InputDataSet == null && activity.GetBinding(ArchiveCSVActivity.InputDataSetProperty) == null)
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.InputDataSetProperty.Name));

                    // Check whether there is an input table.
                    if (String.IsNullOrEmpty(activity.InputTableName) && activity.GetBinding(ArchiveCSVActivity.InputTableNameProperty) == null)
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.InputTableNameProperty.Name));
                    break;
                // DataView input needs only the view; the dataset and table name are not checked
                // in this mode.
                case IOType.DataView:
                    // Check whether there is an empty table.
                    if (activity.InputDataView == null && activity.GetBinding(ArchiveCSVActivity.InputDataViewProperty) == null)
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.InputDataViewProperty.Name));
                    break;
                // Any other IOType value, such as an unsupported or out-of-range enum, gives one
                // error naming the value that was given.
                default:
                    // Add an error message for not supported input type.
                    validationErrorCollection.Add(
                        new ValidationError(
                            String.Format(AssemblyResources.GetString("FileSystemActivities.ArchiveCSVValidator.InvalidInputType"), activity.InputType),
                            0,
                            false,
                            ArchiveCSVActivity.InputTypeProperty.Name));
                    break;
            }
        }

        /// <summary>
        /// Validates the activity's input.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="validationErrorCollection">The validation error collection.</param>
        private static void validateRuntimeInput(ArchiveCSVActivity activity, ValidationErrorCollection validationErrorCollection)
        {
            // The same checks as validateInput, except that bindings no longer count as set.
            switch (activity.InputType)
            {
                case IOType.DataSet:
                    // Check whether there is no input dataset.
                    if (activity.InputDataSet == null)
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.InputDataSetProperty.Name));
                    // Check whether there is an input table.
                    if (String.IsNullOrEmpty(activity.InputTableName))
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.InputTableNameProperty.Name));
                    break;
                case IOType.DataView:
                    // Check whether there is an empty table.
                    if (activity.InputDataView == null)
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(ArchiveCSVActivity.InputDataViewProperty.Name));
                    break;
                default:
                    // Add an error message for not supported input type.
                    validationErrorCollection.Add(
                        new ValidationError(
                            String.Format(AssemblyResources.GetString("FileSystemActivities.ArchiveCSVValidator.InvalidInputType"), activity.InputType),
                            0,
                            false,
                            ArchiveCSVActivity.InputTypeProperty.Name));
                    break;
            }
        }

        /// <summary>
        /// Checks for invalid characters.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="directoryPath">if set to <c>true</c> [directory path].</param>
        /// <param name="validationErrorCollection">The validation error collection.</param>
        private static void checkForInvalidCharacters(string value, string propertyName, bool directoryPath, ValidationErrorCollection validationErrorCollection)
        {
            // A bound property has no value to check yet.
            if (String.IsNullOrEmpty(value))
                return;

            // Make sure there are no invalid characters in the file path or directory path.
            char[] invalidPathChars = directoryPath ? Path.GetInvalidPathChars() : Path.GetInvalidFileNameChars();

            // Only the first invalid character found is reported, which keeps one error per
            // property.
            foreach (char invalidPathChar in invalidPathChars)
            {
                // Directory paths are checked against the invalid path characters, and extensions
                // against the stricter invalid file-name characters, so separators such as '\' are
                // rejected in an extension but allowed in a path.
                if (value.IndexOf(invalidPathChar) >= 0)
                {
                    // The wording differs by kind, so the message says whether a directory or a
                    // file extension held the character.
                    String pathType = directoryPath ? AssemblyResources.GetString("FileSystemActivities.ArchiveCSVValidator.InvalidPathFormat.Directory") : AssemblyResources.GetString("FileSystemActivities.ArchiveCSVValidator.InvalidPathFormat.FileExtension");
                    String message = String.Format(AssemblyResources.GetString("FileSystemActivities.ArchiveCSVValidator.InvalidPathFormat"), pathType, invalidPathChar);
                    // Add the error.
                    validationErrorCollection.Add(new ValidationError(message, 0, false, propertyName));
                    // No need to check for others.
                    break;
                }
            }            
        }

        #endregion
    }
    #endregion
}
