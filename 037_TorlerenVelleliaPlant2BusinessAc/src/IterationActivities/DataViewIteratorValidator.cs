/*
 * Validates a DataViewIteratorActivity at design time (Validate) and at run time
 * (ValidateRuntime). Each path starts from a copy of the base validator's errors and adds an error
 * when there is more than one enabled child activity. It then checks the input properties that the
 * current InputType needs. The design-time path counts a property as set when it has either a
 * value or a binding, and it skips everything beyond the base checks while the activity has no
 * parent. The run-time path looks only at current values.
 */
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel;
using System.Text;
using System.Reflection;
using System.Resources;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common.Globalization;
using Torleren.Common;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;

namespace Torleren.Vellelia.Plant2Business.Activities.IterationActivities
{
    /// <summary>
    /// Provides validation operations for DataViewIteratorActivity objects.
    /// </summary>
    class DataViewIteratorValidator : VelleliaActivityValidator
    {
        #region Property Overrides
        /// <summary>
        /// Validates the properties belonging to the 
        /// DataViewIteratorActivity.
        /// </summary>
        /// <param name="manager">The <see cref="ValidationManager"/>.</param>
        /// <param name="obj">Reference to the DataViewIteratorActivity 
        /// event activity.</param>
        /// <returns>A generic collection of ValidationError objects.
        /// </returns>
        public override ValidationErrorCollection Validate(
            ValidationManager manager, object obj)
        {
            // Only obj's type is checked before the cast; manager goes to base.Validate without a
            // check of its own.
            ArgumentCheck.IsInstanceOfType(typeof(DataViewIteratorActivity), obj, "obj");

            DataViewIteratorActivity activity = obj as DataViewIteratorActivity;
            // Copies the base errors into a new collection, so the errors added below go into that
            // copy.
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.Validate(manager, obj));

            // Don't need to validate any further if this activity has yet to be added as a child
            // to another activity
            if (activity.Parent == null)
            {
                return validationErrorCollection;
            }

            // check the number of child activities
            if (activity.EnabledActivities.Count > 1)
            {
                // The test is Count > 1 only, so an iterator with no enabled child passes this
                // check. EnabledActivities leaves disabled children out of the count.
                validationErrorCollection.Add(new ValidationError(
                    AssemblyResources.GetString("IterationActivities.DataViewIteratorValidator.InvalidChildCount"),
                    0));
            }

            // check input type properties
            validateInput(activity, validationErrorCollection);

            return validationErrorCollection;
        }

        /// <summary>
        /// Validates the properties belonging to the 
        /// DataViewIteratorActivity.
        /// </summary>
        /// <param name="executionContext"></param>
        /// <param name="obj">Reference to the DataViewIteratorActivity 
        /// event activity.</param>
        /// <returns>A generic collection of ValidationError objects.
        /// </returns>
        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            // No argument or parent checks here. obj is expected to be a DataViewIteratorActivity,
            // and the child-count and input checks run whether or not the activity has a parent.
            DataViewIteratorActivity activity = obj as DataViewIteratorActivity;
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

            // check the number of child activities
            if (activity.EnabledActivities.Count > 1)
            {
                // Uses the same message and error number 0 as the design-time child-count check.
                validationErrorCollection.Add(new ValidationError(
                    AssemblyResources.GetString("IterationActivities.DataViewIteratorValidator.InvalidChildCount"),
                    0));
            }

            // check input type properties
            validateRuntimeInput(activity, validationErrorCollection);

            return validationErrorCollection;
        }
        #endregion

        /// <summary>
        /// DataSet input needs InputTableName and InputDataSet, each either set or bound; DataView
        /// input needs InputDataView, either set or bound. Example: InputType DataView with
        /// InputDataView null but bound to another activity's property adds no error; if it is also
        /// unbound, one not-set error is added for InputDataView.
        /// </summary>
        private static void validateInput(DataViewIteratorActivity activity,
            ValidationErrorCollection validationErrorCollection)
        {
            switch (activity.InputType)
            {
                case IOType.DataSet:
                    // An empty table name counts as unset, just as null does.
                    if (string.IsNullOrEmpty(activity.InputTableName) &&
                        activity.GetBinding(DataViewIteratorActivity.InputTableNameProperty) == null)
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(DataViewIteratorActivity.InputTableNameProperty.Name));
                    }
                    if (activity.InputDataSet == null &&
                        activity.GetBinding(DataViewIteratorActivity.InputDataSetProperty) == null)
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(DataViewIteratorActivity.InputDataSetProperty.Name));
                    }
                    break;
                case IOType.DataView:
                    if (activity.InputDataView == null &&
                        activity.GetBinding(DataViewIteratorActivity.InputDataViewProperty) == null)
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(DataViewIteratorActivity.InputDataViewProperty.Name));
                    }
                    break;
                default:
                    // Any other InputType value: string.Format combines the resource text with the
                    // InputType value, and the error points at InputTypeProperty with error number
                    // 0 and isWarning false.
                    validationErrorCollection.Add(new ValidationError(string.Format(
                        AssemblyResources.GetString("IterationActivities.DataViewIteratorValidator.InvalidInputType"), activity.InputType),
                        0, false, DataViewIteratorActivity.InputTypeProperty.Name));
                    break;
            }
        }

        /// <summary>
        /// Same rules as validateInput without the binding alternative. At run time the properties
        /// return what their bindings supply, so a binding that yields null, or an empty table
        /// name, is reported as not set.
        /// </summary>
        private static void validateRuntimeInput(DataViewIteratorActivity activity,
            ValidationErrorCollection validationErrorCollection)
        {
            switch (activity.InputType)
            {
                case IOType.DataSet:
                    if (string.IsNullOrEmpty(activity.InputTableName))
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(DataViewIteratorActivity.InputTableNameProperty.Name));
                    }
                    if (activity.InputDataSet == null)
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(DataViewIteratorActivity.InputDataSetProperty.Name));
                    }
                    break;
                case IOType.DataView:
                    if (activity.InputDataView == null)
                    {
                        validationErrorCollection.Add(
                            ValidationError.GetNotSetValidationError(DataViewIteratorActivity.InputDataViewProperty.Name));
                    }
                    break;
                default:
                    validationErrorCollection.Add(new ValidationError(string.Format(
                        AssemblyResources.GetString("IterationActivities.DataViewIteratorValidator.InvalidInputType"), activity.InputType),
                        0, false, DataViewIteratorActivity.InputTypeProperty.Name));
                    break;
            }
        }
    }
}
