/*
 * Validates SubmitCalendarActivity at design time and again at run time. A calendar key, a value
 * and a period type are required. A user and password are required only when no session id is
 * given. At design time a property counts as set if it has a value or a binding. At run time only
 * the actual values are checked. Errors from the base validator are copied in first, and each
 * missing field adds one not-set error.
 */
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
    public sealed class SubmitCalendarValidator : VelleliaActivityValidator
    {
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            ArgumentCheck.IsNotNull(manager, "manager");
            ArgumentCheck.IsInstanceOfType(typeof(SubmitCalendarActivity), obj, "obj");

            SubmitCalendarActivity activity = obj as SubmitCalendarActivity;

            // Base errors are included even when the early return below skips this class's own
            // checks.
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.Validate(manager, obj));
            // An activity with no parent is validated only by the base class, so none of the
            // not-set errors below are added.
            if (activity.Parent == null)
            {
                return validationErrorCollection;
            }

            bool checkVelleliaUser = string.IsNullOrEmpty(activity.VelleliaUser) && activity.GetBinding(SubmitCalendarActivity.VelleliaUserProperty) == null;
            bool checkVelleliaPassword = string.IsNullOrEmpty(activity.VelleliaPassword) && activity.GetBinding(SubmitCalendarActivity.VelleliaPasswordProperty) == null;
            // Each flag is true only when the value is null or empty and no binding supplies it.
            bool checkSessionId = string.IsNullOrEmpty(activity.SessionId) && activity.GetBinding(SubmitCalendarActivity.SessionIdProperty) == null;

            // always check VelleliaUser and VelleliaPassword if SessionId is empty
            if (checkSessionId)
            {
                // For example, with SessionId and VelleliaPassword empty and unbound and
                // VelleliaUser set, only the password error is added.
                if (checkVelleliaUser)
                {
                    validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitCalendarActivity.VelleliaUserProperty.Name));
                }

                if (checkVelleliaPassword)
                {
                    validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitCalendarActivity.VelleliaPasswordProperty.Name));
                }
            }

            // check properties that are common for both runtime/designtime
            validateInput(activity, validationErrorCollection);

            return validationErrorCollection;
        }

        public override ValidationErrorCollection ValidateRuntime(System.Workflow.ComponentModel.ActivityExecutionContext executionContext, object obj)
        {
            SubmitCalendarActivity activity = obj as SubmitCalendarActivity;
            // Bindings are not consulted here; the property values are read directly at run time.
            ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

            bool checkVelleliaUser = string.IsNullOrEmpty(activity.VelleliaUser);
            bool checkVelleliaPassword = string.IsNullOrEmpty(activity.VelleliaPassword);
            bool checkSessionId = string.IsNullOrEmpty(activity.SessionId);

            // always check VelleliaUser and VelleliaPassword if SessionId is empty
            if (checkSessionId)
            {
                if (checkVelleliaUser)
                {
                    validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitCalendarActivity.VelleliaUserProperty.Name));
                }

                if (checkVelleliaPassword)
                {
                    validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitCalendarActivity.VelleliaPasswordProperty.Name));
                }
            }

            validateRuntimeInput(activity, validationErrorCollection);
            return validationErrorCollection;
        }

        private static void validateInput(SubmitCalendarActivity activity, ValidationErrorCollection validationErrorCollection)
        {
            if (string.IsNullOrEmpty(activity.CalendarKey) && activity.GetBinding(SubmitCalendarActivity.CalendarKeyProperty) == null)
            {
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitCalendarActivity.CalendarKeyProperty.Name));
            }
            if (activity.Value == null && activity.GetBinding(SubmitCalendarActivity.ValueProperty) == null)
            {
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitCalendarActivity.ValueProperty.Name));
            }

            // The comparison is with string.Empty only, so a null PeriodType adds no error here,
            // unlike CalendarKey.
            if (activity.PeriodType == string.Empty && activity.GetBinding(SubmitCalendarActivity.PeriodTypeProperty) == null)
            {
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitCalendarActivity.PeriodTypeProperty.Name));
            }
        }

        private static void validateRuntimeInput(SubmitCalendarActivity activity, ValidationErrorCollection validationErrorCollection)
        {
            // Mirrors validateInput without the binding fallback, so an empty bound value still
            // fails at run time.
            if (string.IsNullOrEmpty(activity.CalendarKey))
            {
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitCalendarActivity.CalendarKeyProperty.Name));
            }
            if (activity.Value == null)
            {
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitCalendarActivity.ValueProperty.Name));
            }
            if (activity.PeriodType == string.Empty)
            {
                validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SubmitCalendarActivity.PeriodTypeProperty.Name));
            }
        }
    }
}
