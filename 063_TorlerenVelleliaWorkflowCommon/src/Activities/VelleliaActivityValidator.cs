using System;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;

namespace Torleren.Vellelia.Workflow.Common.Activities
{
    /// <summary>
    /// The base of the product's validators: Validate checks the design-time settings (bindings count
    /// as set), ValidateRuntime the values that the activity holds when it runs.
    /// </summary>
    public class VelleliaActivityValidator : CompositeActivityValidator
    {
        public virtual ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            if (obj == null) throw new ArgumentNullException("obj");
            return new ValidationErrorCollection();
        }
    }
}
