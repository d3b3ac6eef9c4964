namespace Torleren.Vellelia.Plant2Business.Activities {
    using Torleren.Common.Globalization;
    using System.IO.IsolatedStorage;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Compiler;

    /// <summary>
    /// Hooked to the activity by its ActivityValidator attribute.
    /// </summary>
    public class Plant2BusinessActivityValidator : ActivityValidator
    {
        /// <summary>
        /// Adds no rules of its own and returns exactly the base validation errors.
        /// </summary>
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            ValidationErrorCollection errors = base.Validate(manager, obj);

            return errors;
        }
    }
}
