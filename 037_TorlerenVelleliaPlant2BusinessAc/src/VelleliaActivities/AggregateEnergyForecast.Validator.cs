/*
 * Checks that an AggregateEnergyForecastActivity has a ForecastDataTable, once at design time and
 * again at runtime, each time adding to the base validator's errors. At design time either a value
 * or a binding on the property is enough, and an activity without a parent gets only the base
 * errors. At runtime only an actual table value counts.
 */
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
	public sealed class AggregateEnergyForecastValidator : VelleliaActivityValidator
	{
		public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
		{
			ArgumentCheck.IsNotNull( manager, "manager" );
			ArgumentCheck.IsInstanceOfType( typeof( AggregateEnergyForecastActivity ), obj, "obj" );
			AggregateEnergyForecastActivity activity = obj as AggregateEnergyForecastActivity;
			ValidationErrorCollection errors = new ValidationErrorCollection();
			errors.AddRange( base.Validate( manager, obj ) );
			// Without a parent, the property checks are skipped and only the base errors are
			// returned.
			if( activity.Parent == null )
				return errors;

			// Either a value or a binding satisfies design time, since a binding supplies the
			// table only at runtime.
			bool valueAndBindingMissing = activity.ForecastDataTable == null && activity.GetBinding( AggregateEnergyForecastActivity.ForecastDataTableProperty ) == null;
			if( valueAndBindingMissing )
			{
				errors.Add( ValidationError.GetNotSetValidationError( AggregateEnergyForecastActivity.ForecastDataTableProperty.Name ) );
			}

			return errors;
		}

		public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
		{
			AggregateEnergyForecastActivity activity = obj as AggregateEnergyForecastActivity;
			ValidationErrorCollection errors = new ValidationErrorCollection();
			errors.AddRange( base.ValidateRuntime( executionContext, obj ) );

			// By runtime any binding should have produced a value, so a null table is reported
			// even if a binding exists.
			if( activity.ForecastDataTable == null )
				errors.Add( ValidationError.GetNotSetValidationError( AggregateEnergyForecastActivity.ForecastDataTableProperty.Name ) );

			return errors;
		}
	}
}
