/*
 * Checks and draws the activity that handles web faults in a workflow.
 * WebFaultHandlerActivityValidator reports a not-set error for WebExceptionProperty in two cases.
 * At design time, it does so when the activity sits inside a workflow and has neither a value nor
 * a binding. At run time, it does so when the value is null. Both checks add to whatever the base
 * validator returned. WebFaultHandlerActivityDesigner adds nothing to its base except the theme
 * attribute, which points at WebFaultHandlerActivityDesignerTheme for its colours and border.
 */
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Reflection;
using System.Resources;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;

using Torleren.Vellelia.Plant2Business.Common.UserInterface;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Resources;

using Torleren.Common;
using Torleren.Common.Globalization;
using System.Web;
using System.Web.Services.Protocols;


namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    #region WebFaultHandlerActivityValidator

    /// <summary>
    /// Both methods start from the base validator's errors so inherited checks are kept, then add
    /// at most one error about WebException.
    /// </summary>
    sealed class WebFaultHandlerActivityValidator : VelleliaActivityValidator
    {
        #region Public Methods

        #region Overridden Methods

        /// <summary>
        /// Ensures that the activity has a web exception set or bound when it is part of a workflow. 
        /// </summary>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            // The arguments are checked before the cast, so the as-cast below cannot yield null
            // for an argument that passed these checks.
            ArgumentCheck.IsNotNull(manager, "manager");
            ArgumentCheck.IsNotNull(obj, "obj");
            ArgumentCheck.IsInstanceOfType(typeof(WebFaultHandlerActivity), obj, "obj");
            WebFaultHandlerActivity activity = obj as WebFaultHandlerActivity;

            // Copies the base errors into a new collection so the not-set error is appended to
            // them rather than replacing them.
            ValidationErrorCollection validationErrors = new ValidationErrorCollection(base.Validate(manager, obj));

            // This validation is only applicable if we are in the workflow.
            if (activity.Parent == null)
            {
                // Do not report these errors here.
                return validationErrors;
            }

            // A binding counts as set at design time because the bound value only exists once the
            // workflow runs; the error is added only when both the value and the binding are
            // missing.
            if (activity.WebException == null && activity.GetBinding(WebFaultHandlerActivity.WebExceptionProperty) == null)
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(WebFaultHandlerActivity.WebExceptionProperty.Name));
            }

            return validationErrors;
        }

        /// <summary>
        /// Validates that the activity has all its properties set correctly when  running. 
        /// </summary>
        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            // executionContext is not checked here; it is only passed on to the base validator.
            ArgumentCheck.IsNotNull(obj, "obj");
            ArgumentCheck.IsInstanceOfType(typeof(WebFaultHandlerActivity), obj, "obj");
            WebFaultHandlerActivity activity = obj as WebFaultHandlerActivity;

            ValidationErrorCollection validationErrors = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));
            // At run time only the value matters: a null WebException gives the same not-set error
            // that the design-time check reports.
            if (activity.WebException == null)
            {
                validationErrors.Add(ValidationError.GetNotSetValidationError(WebFaultHandlerActivity.WebExceptionProperty.Name));
            }
            return validationErrors;
        }
        #endregion

        #endregion
    }
    #endregion

    #region WebFaultHandlerActivityDesigner

    /// <summary>
    /// The theme attribute is this designer's only addition; the empty body keeps all behaviour of
    /// VelleliaActivityDesigner.
    /// </summary>
    [ActivityDesignerThemeAttribute(typeof(WebFaultHandlerActivityDesignerTheme))]
    sealed class WebFaultHandlerActivityDesigner : VelleliaActivityDesigner
    {
    }
    #endregion

    #region WebFaultHandlerActivityDesignerTheme

    sealed class WebFaultHandlerActivityDesignerTheme : System.Workflow.ComponentModel.Design.CompositeDesignerTheme
    {
        /// <summary>
        /// Every appearance value is set in the constructor, so each designer using this theme
        /// draws a two-pixel solid border and a horizontal gradient from NavajoWhite to
        /// LightSalmon, with no drop shadow.
        /// </summary>
        public WebFaultHandlerActivityDesignerTheme(System.Workflow.ComponentModel.Design.WorkflowTheme theme)
            : base(theme)
        {
            this.ShowDropShadow = false;
            this.ForeColor = Color.Black;
            this.BorderColor = ColorTranslator.FromHtml("#8C8E8C");
            this.BorderPen.Width = 2;
            this.BorderStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            this.BackgroundStyle = System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
            this.BackColorStart = Color.NavajoWhite;
            this.BackColorEnd = Color.LightSalmon;
        }
    }
    #endregion
}
