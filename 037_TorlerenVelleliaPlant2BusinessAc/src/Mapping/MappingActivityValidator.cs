/*
 * Checks at design time that a MappingActivity placed inside a workflow names existing activities
 * as its Source and Target. For each name that does not resolve, it adds a not-set error to the
 * base class's errors. The private isValid helper does the lookup.
 */
using Torleren.Vellelia.Workflow.Common.Activities;
using System.Workflow.ComponentModel.Compiler;

namespace Torleren.Vellelia.Plant2Business.Activities.Mapping
{
    /// <summary>
    /// Class <c>MappingActivityValidator</c> validates MappingActivity
    /// </summary>
    public class MappingActivityValidator : VelleliaActivityValidator
    {
        /// <summary>
        /// Validate MappingActivity
        /// </summary>
        /// <param name="manager">Validation Manager</param>
        /// <param name="obj">MappingActivity instance</param>
        /// <returns>ValidationErrorCollection</returns>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            ValidationErrorCollection validationErrors = base.Validate(manager, obj);

            MappingActivity mappingActivity = obj as MappingActivity;
            if (mappingActivity != null)
            {
                // An activity with no parent is validated only by the base class, so a mapping
                // standing on its own gets no Source or Target errors.
                if (mappingActivity.Parent != null)
                {
                    if (!isValid(mappingActivity, mappingActivity.Source))
                    {
                        validationErrors.Add(ValidationError.GetNotSetValidationError(MappingActivity.SourceProperty.Name));
                    }
                    if (!isValid(mappingActivity, mappingActivity.Target))
                    {
                        validationErrors.Add(ValidationError.GetNotSetValidationError(MappingActivity.TargetProperty.Name));
                    }
                }               
            }
            return validationErrors;
        }

        private static bool isValid(MappingActivity activity, string activityName)
        {
            if (activity != null && !string.IsNullOrEmpty(activityName))
            {
                // Passing false searches beyond this activity's own children, so any activity in
                // the workflow with that name counts. A null or empty name never reaches the
                // lookup and counts as invalid.
                if (activity.GetActivityByName(activityName, false) != null)
                {
                    return true;
                }              
            }

            return false;
        }
    }
}
