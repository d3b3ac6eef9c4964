/*
 * Design-time validator for UserScopeActivity. It copies the base validator's errors, then adds a
 * not-set error for Username and one for Password when the property has neither a value nor a
 * binding. An activity with no parent gets only the base errors.
 */
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Resources;

using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
	public class UserScopeValidator : VelleliaActivityValidator
	{
		public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
		{
			ArgumentCheck.IsNotNull(manager, "manager");
			// Besides the type, this check lets the direct cast below succeed.
			ArgumentCheck.IsInstanceOfType(typeof(UserScopeActivity), obj, "obj");

			UserScopeActivity activity = (UserScopeActivity)obj;

			// Get default validation errors
			ValidationErrorCollection validationErrors = new ValidationErrorCollection(base.Validate(manager, obj));
            
			// Perform design time validation
			if (activity.Parent != null)
			{
				// True means the check failed, that is, the name is empty and unbound, so an error
				// is added; the two flags are independent and can both report errors.
				bool validateUsername = string.IsNullOrEmpty(activity.Username) && 
					activity.GetBinding(UserScopeActivity.UsernameProperty) == null;
				// The password check passes when the Password property is set or bound.
				bool validatePassword = string.IsNullOrEmpty(activity.Password) &&
					activity.GetBinding(UserScopeActivity.PasswordProperty) == null;

				if (validateUsername)
				{
					validationErrors.Add(ValidationError.GetNotSetValidationError(UserScopeActivity.UsernameProperty.Name));
				}
				if (validatePassword)
				{
					validationErrors.Add(ValidationError.GetNotSetValidationError(UserScopeActivity.PasswordProperty.Name));
				}
			}

			return validationErrors;
		}
	}
}
