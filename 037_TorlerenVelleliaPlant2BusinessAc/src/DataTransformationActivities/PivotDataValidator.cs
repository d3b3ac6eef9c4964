using System;
using System.Collections.Generic;
using System.Linq;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Common;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.DataTransformationActivities
{
    /// <summary>
    /// Validator class for the PivotDataActivity class.
    /// </summary>
    public class PivotDataValidator : VelleliaActivityValidator
    {
        #region VelleliaActivityValidator overrides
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
            ArgumentCheck.IsInstanceOfType(typeof(PivotDataActivity), obj, "obj");

            // Cast to the correct type
            PivotDataActivity activity = obj as PivotDataActivity;

            // Call the base validator
            ValidationErrorCollection baseResult = new ValidationErrorCollection(base.Validate(manager, obj));

            // Check the parent is not null, if it is, then the activity is being constructed for the first time (validation for dependency
            // properties will fail if they have not been set) - this is OK - they will be set later
            if(activity.Parent == null)
            {
                // Without a parent the activity is still being constructed, so the required
                // property checks are skipped until the properties are set.
                return baseResult;
            }

            // Check the source name
            if (string.IsNullOrEmpty(activity.Source) && (activity.GetBinding(PivotDataActivity.SourceProperty) == null))
            {
                // Each design-time check accepts either a literal value or a binding. An empty
                // string with no binding counts as not set.
                baseResult.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.SourceProperty.Name));
            }

            // Check the PivotColumn
            if (string.IsNullOrEmpty(activity.PivotColumn) && (activity.GetBinding(PivotDataActivity.PivotColumnProperty) == null))
            {
                baseResult.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.PivotColumnProperty.Name));
            }

            // Check the PivotedValueColumn
            if (string.IsNullOrEmpty(activity.PivotedValueColumn) && (activity.GetBinding(PivotDataActivity.PivotedValueColumnProperty) == null))
            {
                baseResult.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.PivotedValueColumnProperty.Name));
            }

            // Check the GroupingColumns
            if (((activity.GroupingColumns == null) || (activity.GroupingColumns.Count == 0)) && activity.GetBinding(PivotDataActivity.GroupingColumnsProperty) == null)
            {
                baseResult.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.GroupingColumnsProperty.Name));
            }

            // This check compares literal values only, so bound values are compared only by the
            // run-time check.
            checkPivotColumnsMutuallyExclusive(activity, baseResult);            
            
            // Validate input type data provided
            validateInput(activity, baseResult);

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
            // Cast to the correct type
            PivotDataActivity activity = obj as PivotDataActivity;

            // Call the base validator
            ValidationErrorCollection baseResult = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

            // Check the source name
            if (string.IsNullOrEmpty(activity.Source))
            {
                // From here on, checks use the resolved values, because bindings have been
                // evaluated by run time.
                baseResult.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.SourceProperty.Name));
            }

            // Check the PivotColumn
            if (string.IsNullOrEmpty(activity.PivotColumn))
            {
                baseResult.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.PivotColumnProperty.Name));
            }

            // Check the PivotedValueColumn
            if (string.IsNullOrEmpty(activity.PivotedValueColumn))
            {
                baseResult.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.PivotedValueColumnProperty.Name));
            }
            
            // Check the GroupingColumns
            if ((activity.GroupingColumns == null) || (activity.GroupingColumns.Count == 0))
            {
                baseResult.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.GroupingColumnsProperty.Name));
            }

            // Check the grouping columns
            if ((activity.AdapterFields != null) && (activity.GroupingColumns != null) && 
                (!validateGroupingColumns(activity.AdapterFields, activity.GroupingColumns)))
            {
                // The check fails when none of the adapter fields is named by a grouping column.
                // One matching field is enough to pass.
                baseResult.Add(new ValidationError(AssemblyResources.GetString("DatabaseServerActivities.PivotDataValidator.InvalidGroupingColumns"), 0, false, PivotDataActivity.GroupingColumnsProperty.Name));
            }

            checkPivotColumnsMutuallyExclusive(activity, baseResult); 

            // Validate input 
            validateRuntimeInput(activity, baseResult);
            
            return baseResult;
        }
        #endregion

        #region Input/Output Validation

        /// <summary>
        /// Validates if the provided pivot columns are mutually exclusive.
        /// </summary>
        /// <param name="activity">Current activity.</param>
        /// <param name="validationErrorCollection">Validation error collection.</param>
        private static void checkPivotColumnsMutuallyExclusive(PivotDataActivity activity, ICollection<ValidationError> validationErrorCollection)
        {
            // Validate provided Pivot columns are mutually exclusive
            if (!string.IsNullOrEmpty(activity.PivotedValueColumn) && !string.IsNullOrEmpty(activity.PivotColumn) && activity.PivotColumn == activity.PivotedValueColumn)
            {
                // The pivot column and the pivoted value column must differ. The comparison is
                // ordinal and case-sensitive.
                validationErrorCollection.Add(new ValidationError(AssemblyResources.GetString("DatabaseServerActivities.PivotDataValidator.InvalidPivotValue"), 0, false, PivotDataActivity.PivotColumnProperty.Name));
            }

            // Neither pivot column may also appear among the grouping columns. The List Contains
            // comparison is case-sensitive.
            if (activity.GroupingColumns != null)
            {
                // Validate mutually exclusive pivot columns with grouping column
                if (!string.IsNullOrEmpty(activity.PivotedValueColumn) && activity.GroupingColumns.Contains(activity.PivotedValueColumn))
                {
                    validationErrorCollection.Add(new ValidationError(AssemblyResources.GetString("DatabaseServerActivities.PivotDataValidator.InvalidGroupingColumns"), 0, false, PivotDataActivity.GroupingColumnsProperty.Name));
                }

                if (!string.IsNullOrEmpty(activity.PivotColumn) && activity.GroupingColumns.Contains(activity.PivotColumn))
                {
                    validationErrorCollection.Add(new ValidationError(AssemblyResources.GetString("DatabaseServerActivities.PivotDataValidator.InvalidGroupingColumns"), 0, false, PivotDataActivity.GroupingColumnsProperty.Name));
                }
            }
        }

        /// <summary>
        /// Validates that the provided data for Input/Output is valid.
        /// </summary>
        /// <param name="activity">Current activity.</param>
        /// <param name="validationErrorCollection">Validation error collection.</param>
        private static void validateInput(PivotDataActivity activity, ICollection<ValidationError> validationErrorCollection)
        {
            // Only the DataSet and DataView input types are accepted. Any other value is reported
            // as an error.
            switch (activity.InputType)
            {
                case IOType.DataSet:
                    // DataSet input needs both the data set and the table name, each given either
                    // as a value or as a binding.
                    if ((activity.InputDataSet == null) && (activity.GetBinding(PivotDataActivity.InputDataSetProperty) == null))
                    {
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.InputDataSetProperty.Name));
                    }
                    if (string.IsNullOrEmpty(activity.InputTableName) && (activity.GetBinding(PivotDataActivity.InputTableNameProperty) == null))
                    {
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.InputTableNameProperty.Name));
                    }
                    break;

                case IOType.DataView:
                    if ((activity.InputDataView == null) && (activity.GetBinding(PivotDataActivity.InputDataViewProperty) == null))
                    {
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.InputDataViewProperty.Name));
                    }
                    break;

                default:
                    validationErrorCollection.Add(new ValidationError(
                        AssemblyResources.GetString("DatabaseServerActivities.PivotDataValidator.InvalidOutputType", activity.InputType), 
                        0, false, PivotDataActivity.InputTypeProperty.Name));
                    break;
            }
        }

        /// <summary>
        /// Validates that the provided data for Input/Output is valid at runtime.
        /// </summary>
        /// <param name="activity">Current activity.</param>
        /// <param name="validationErrorCollection">Validation error collection.</param>
        private static void validateRuntimeInput(PivotDataActivity activity, ICollection<ValidationError> validationErrorCollection)
        {
            // This is the run-time form of validateInput, and it checks resolved values only.
            switch (activity.InputType)
            {
                case IOType.DataSet:
                    if (activity.InputDataSet == null)
                    {
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.InputDataSetProperty.Name));
                    }
                    if (string.IsNullOrEmpty(activity.InputTableName))
                    {
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.InputTableNameProperty.Name));
                    }
                    break;

                case IOType.DataView:
                    if (activity.InputDataView == null)
                    {
                        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(PivotDataActivity.InputDataViewProperty.Name));
                    }
                    break;

                default:
                    validationErrorCollection.Add(new ValidationError(
                        AssemblyResources.GetString("DatabaseServerActivities.PivotDataValidator.InvalidGroupingColumns", activity.InputType),
                        0, false, PivotDataActivity.InputTypeProperty.Name));
                    break;
            }
        }

        /// <summary>
        /// Validates the grouping columns.
        /// </summary>
        /// <param name="sourceFields">The source fields.</param>
        /// <param name="groupColumns">The group columns.</param>
        /// <returns>true if the grouping columns are valid else false.</returns>
        private static bool validateGroupingColumns(IEnumerable<Plant2Business.Mapping.AdapterField> sourceFields, List<string> groupColumns)
        {
            // Make sure we aren't checking null data.
            if (sourceFields == null || groupColumns == null)
            {
                // Null inputs count as invalid, so the caller reports an error instead of the
                // check passing.
                return false;
            }

            // Check if any of the fields is a grouping column
            return sourceFields.Any(field => groupColumns.Contains(field.Name));
        }
        #endregion
    }
}
