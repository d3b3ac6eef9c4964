/*
 * Checks a FolderContentsIteratorActivity's settings twice: Validate at design time and
 * ValidateRuntime with actual values during execution. Both allow at most one enabled child and
 * require a folder path with no characters from Path.GetInvalidPathChars. They also require a
 * search pattern and a MaxNumberOfFiles above zero. At design time, a bound property passes the
 * not-set checks, and an activity without a parent gets only the base rules. Errors accumulate in
 * one collection instead of stopping at the first.
 */
using System;
using System.IO;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.IterationActivities
{
    internal sealed class FolderContentsIteratorValidator : VelleliaActivityValidator
    {
        /// <summary>
        /// Error number attached to the child-count error; the other errors here use 0.
        /// </summary>
        private const int InvalidNumberOfChildren = 100;

        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            ArgumentCheck.IsNotNull(manager, "manager");

            ArgumentCheck.IsInstanceOfType(typeof(FolderContentsIteratorActivity), obj, "obj");

            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.Validate(manager, obj));
            FolderContentsIteratorActivity activity = obj as FolderContentsIteratorActivity;
            // Without a parent, only the base validator's errors are returned and none of the
            // checks below run.
            if (activity.Parent == null)
            {
                return validationErrorCollection;
            }
            // Only enabled children are counted, so disabled children are ignored and having no
            // child at all passes.
            if (activity.EnabledActivities.Count > 1)
            {
                validationErrorCollection.Add(new ValidationError(AssemblyResources.GetString("IterationActivities.FolderContentsIteratorActivity.InvalidChildCount"), InvalidNumberOfChildren));
            }
            // At design time a bound path has no value yet, so a binding counts as set; the
            // character check then runs only on a literal value, when the property holds one.
            if (String.IsNullOrEmpty(activity.FolderPath) && activity.GetBinding(FolderContentsIteratorActivity.FolderPathProperty) == null)
            {
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(FolderContentsIteratorActivity.FolderPathProperty.Name));
            }
            else if (!String.IsNullOrEmpty(activity.FolderPath))
            {
                // find out if the path has invalid characters
                checkForInvalidCharacters(activity.FolderPath, FolderContentsIteratorActivity.FolderPathProperty.Name, AssemblyResources.GetString("IterationActivities.FolderContentsIteratorActivity.InvalidPathFormat.Folder"), validationErrorCollection);                
            }
            // Follows the same binding rule as the folder path, but the search pattern gets no
            // character check.
            if (String.IsNullOrEmpty(activity.SearchPattern) && activity.GetBinding(FolderContentsIteratorActivity.SearchPatternProperty) == null)
            {
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(FolderContentsIteratorActivity.SearchPatternProperty.Name));
            }
            
            // Zero and negative values are rejected; the error is tied to the property name and
            // marked as an error, not a warning.
            if (activity.MaxNumberOfFiles <= 0)
            {
                validationErrorCollection.Add(
                    new ValidationError(
                        string.Format(AssemblyResources.GetString("IterationActivities.FolderContentsIteratorActivity.InvalidMaxNumberOfFiles"), FolderContentsIteratorActivity.MaxNumberOfFilesProperty.Name), 0, false, FolderContentsIteratorActivity.MaxNumberOfFilesProperty.Name));
            }

            return validationErrorCollection;
        }

        /// <summary>
        /// By execution time, bound properties return their resolved values, so there is no binding
        /// exception, no parent check and no argument check here. An empty path or pattern is
        /// reported as not set.
        /// </summary>
        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

            FolderContentsIteratorActivity activity = obj as FolderContentsIteratorActivity;

            if (activity.EnabledActivities.Count > 1)
            {
                validationErrorCollection.Add(new ValidationError(AssemblyResources.GetString("IterationActivities.FolderContentsIteratorActivity.InvalidChildCount"), InvalidNumberOfChildren));
            }
            if (String.IsNullOrEmpty(activity.FolderPath))
            {
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(FolderContentsIteratorActivity.FolderPathProperty.Name));
            }
            else
            {
                // find out if the path has invalid characters
                checkForInvalidCharacters(activity.FolderPath, FolderContentsIteratorActivity.FolderPathProperty.Name, AssemblyResources.GetString("IterationActivities.FolderContentsIteratorActivity.InvalidPathFormat.Folder"), validationErrorCollection);                
            }
            if (String.IsNullOrEmpty(activity.SearchPattern))
            {
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(FolderContentsIteratorActivity.SearchPatternProperty.Name));
            }
            
            if (activity.MaxNumberOfFiles <= 0)
            {
                validationErrorCollection.Add(
                    new ValidationError(
                        string.Format(AssemblyResources.GetString("IterationActivities.FolderContentsIteratorActivity.InvalidMaxNumberOfFiles"), FolderContentsIteratorActivity.MaxNumberOfFilesProperty.Name), 0, false, FolderContentsIteratorActivity.MaxNumberOfFilesProperty.Name));
            }

            return validationErrorCollection;
        }

        /// <summary>
        /// Adds one error for each distinct invalid character found, however often it occurs. For
        /// example, a path holding two different invalid characters gives two errors.
        /// </summary>
        private static void checkForInvalidCharacters(string value, string propertyName, string valueType, ValidationErrorCollection validationErrorCollection)
        {
            // find out if the path involves invalid characters from a file system point of view
            char[] invalidPathChars = Path.GetInvalidPathChars();
            foreach (char invalidPathChar in invalidPathChars)
            {
                if (value.IndexOf(invalidPathChar) >= 0)
                {
                    validationErrorCollection.Add(new ValidationError(
                                                      String.Format(
                                                          AssemblyResources.GetString(
                                                              "IterationActivities.FolderContentsIteratorActivity.InvalidPathFormat"),
                                                          valueType, invalidPathChar), 0, false, propertyName));
                }
            }
        }
    }
}
