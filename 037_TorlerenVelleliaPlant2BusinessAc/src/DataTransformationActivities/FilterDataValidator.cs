/*
 * Checks that a FilterDataActivity has the input its InputType needs, at two stages: design time
 * through Validate and run time through ValidateRuntime. Both stages copy the base validator's
 * errors into a new collection and then add a not-set error for each missing input property.
 * Validate treats a property as set when it has either a value or a binding, because a binding
 * supplies its value only when the workflow runs. ValidateRuntime looks only at current values.
 * Validate returns early while the activity has no parent, so an activity that stands alone
 * reports only the base errors.
 */
using System.Collections.Generic;
using System.Text;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel;
using System.Reflection;
using System.Resources;
using System.Workflow.ComponentModel.Design;
using Torleren.Common.Globalization;
using System.Workflow.Activities;
using System.Collections;
using Torleren.Common;
using Torleren.Vellelia.Workflow.Common.Activities;

namespace Torleren.Vellelia.Plant2Business.Activities.DataTransformationActivities
{
    /// <summary>
    /// Provides validation operations for FilterDataActivity objects.
    /// </summary>
    public class FilterDataValidator : VelleliaActivityValidator
    {
        #region Property Overrides
        /// <summary>
        /// Handles the validation of the <see cref="FilterDataActivity"/>.
        /// </summary>
        /// <param name="manager">The <see cref="ValidationManager"/>.</param>
        /// <param name="obj">Reference to the <see cref="FilterDataActivity"/> activity.</param>
        /// <returns>A <see cref="ValidationErrorCollection"/>.
        /// </returns>
        public override ValidationErrorCollection Validate(
            ValidationManager manager, object obj)
        {
            // The type check runs before the `as` cast below, so the cast is expected to give a
            // non-null activity; on its own, the cast would give null for any other type.
            ArgumentCheck.IsNotNull(manager, "manager");
            ArgumentCheck.IsInstanceOfType(typeof(FilterDataActivity), obj, "obj");

            FilterDataActivity activity = obj as FilterDataActivity;
            // The constructor copies the base errors into a fresh collection, and the errors added
            // below go into that copy.
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.Validate(manager, obj));

            // Don't need to validate any further if this activity has yet to be added as a child
            // to another activity
            if (activity.Parent == null)
            {
                return validationErrorCollection;
            }

            // check input type properties
            validateInput(activity, validationErrorCollection);

            return validationErrorCollection;
        }

        /// <summary>
        /// Handles the validation of the <see cref="FilterDataActivity"/>.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="obj">Reference to the <see cref="FilterDataActivity"/> activity.</param>
        /// <returns>A <see cref="ValidationErrorCollection"/>.
        /// </returns>
        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            // ValidateRuntime makes no argument or parent checks. It expects obj to be a
            // FilterDataActivity, since the `as` cast gives null otherwise, and it checks the
            // input properties whether or not the activity has a parent.
            FilterDataActivity activity = obj as FilterDataActivity;
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

            // check input type properties
            validateRuntimeInput(activity, validationErrorCollection);

            return validationErrorCollection;
        }
        #endregion


        /// <summary>
        /// Design-time rules for each InputType: DataSet needs both InputDataSet and
        /// InputTableName, and DataView needs InputDataView; each property counts as set when it
        /// has a value or a binding. Example: with InputType DataSet, InputDataSet bound and
        /// InputTableName empty and unbound, exactly one not-set error is added, for
        /// InputTableName.
        /// </summary>
        private static void validateInput(FilterDataActivity activity, ICollection<ValidationError> validationErrorCollection)
        {
            switch (activity.InputType)
            {
                case IOType.DataSet:
                    // A null value alone is not an error here, because a binding to another
                    // activity's property can supply the data set at run time.
                    if (activity.InputDataSet == null &&
                        activity.GetBinding(FilterDataActivity.InputDataSetProperty) == null)
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(FilterDataActivity.InputDataSetProperty.Name));
                    }
                    // IsNullOrEmpty makes an empty table name count as unset, just as null does.
                    if (string.IsNullOrEmpty(activity.InputTableName) &&
                        activity.GetBinding(FilterDataActivity.InputTableNameProperty) == null)
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(FilterDataActivity.InputTableNameProperty.Name));
                    }
                    break;
                case IOType.DataView:
                    if (activity.InputDataView == null &&
                        activity.GetBinding(FilterDataActivity.InputDataViewProperty) == null)
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(FilterDataActivity.InputDataViewProperty.Name));
                    }
                    break;
                // Any IOType other than DataSet or DataView lands here. The error is tied to
                // InputTypeProperty by name, with error number 0, and is reported as an error, not
                // a warning (isWarning false).
                default:
                    validationErrorCollection.Add(new ValidationError(
                        AssemblyResources.GetString("DataTransformationActivities.FilterDataActivity.InvalidInputType", activity.InputType),
                        0, false, FilterDataActivity.InputTypeProperty.Name));
                    break;
            }
        }

        /// <summary>
        /// Same cases as validateInput, but without the binding alternative. At run time the
        /// properties return whatever their bindings supply, so a binding that yields null, or an
        /// empty table name, is reported as not set.
        /// </summary>
        private static void validateRuntimeInput(FilterDataActivity activity, ICollection<ValidationError> validationErrorCollection)
        {
            switch (activity.InputType)
            {
                case IOType.DataSet:
                    if (activity.InputDataSet == null)
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(FilterDataActivity.InputDataSetProperty.Name));
                    }
                    if (string.IsNullOrEmpty(activity.InputTableName))
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(FilterDataActivity.InputTableNameProperty.Name));
                    }
                    break;
                case IOType.DataView:
                    if (activity.InputDataView == null)
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(FilterDataActivity.InputDataViewProperty.Name));
                    }
                    break;
                default:
                    validationErrorCollection.Add(new ValidationError(
                        AssemblyResources.GetString("DataTransformationActivities.FilterDataActivity.InvalidInputType", activity.InputType),
                        0, false, FilterDataActivity.InputTypeProperty.Name));
                    break;
            }
        }
    }
}
