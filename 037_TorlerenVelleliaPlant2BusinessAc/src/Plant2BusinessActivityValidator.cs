using System;
using System.Text;
using System.Workflow.ComponentModel.Compiler;
using Plant2BizActivities = Torleren.Vellelia.Plant2Business.Activities;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities
{
    public class Plant2BusinessActivityValidator : ActivityValidator
    {
        #region Overridden Methods
        /// <summary>
        /// Determines if the activity has been configured correctly to ensure that
        /// the plant2business message integration config will be valid.
        /// </summary>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            ArgumentCheck.IsNotNull(manager, "manager");
            ArgumentCheck.IsInstanceOfType(typeof(Plant2BusinessActivity), obj, "obj");
            Plant2BusinessActivity activity = obj as Plant2BusinessActivity;

            // Errors from the base validator are kept and the checks below only add to them.
            ValidationErrorCollection validationErrors = new ValidationErrorCollection(base.Validate(manager, obj));

            // Only add Errors if this is a root activity.
            if (activity.Parent != null)
            {
                // A Plant2BusinessActivity nested under any parent gets an error; it is only valid
                // as the workflow root.
                validationErrors.Add(new ValidationError(AssemblyResources.GetString("Plant2BusinessActivityValidator.MustBeRootActivity"), 0, false));
            }
            // Only apply this validation at designtime, this prevents this activity being created via deserialisation from failing
            if (activity.Site != null && activity.Site.DesignMode && activity.IntegrationGuid == Guid.Empty && activity.Activities.Count > 0)
            {
                // IntegrationGuid must be set
                validationErrors.Add(ValidationError.GetNotSetValidationError(Plant2BusinessActivity.IntegrationGuidProperty.Name));
            }

            return validationErrors;
        }
        
        #endregion
    }
}
