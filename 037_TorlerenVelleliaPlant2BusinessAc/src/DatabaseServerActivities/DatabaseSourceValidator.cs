using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Plant2Business.Common;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.DatabaseServerActivities
{
	/// <summary>
	/// Provides validation for the <see cref="DatabaseSourceActivity"/>.
	/// </summary>
	internal class DatabaseSourceValidator : VelleliaActivityValidator
	{
		/// <summary>
		/// Validates the specified activity.
		/// </summary>
		/// <param name="manager">The validation manager.</param>
		/// <param name="obj">The activity to validate.</param>
		/// <returns>
		/// A <see cref="ValidationErrorCollection"/> that represents the validation errors; otherwise an empty <see cref="ValidationErrorCollection"/>.
		/// </returns>
		public override ValidationErrorCollection Validate( ValidationManager manager, object obj )
		{
			// Design-time rule: connection string, output table name and command each need either
			// a value or a binding, and a set command must have text and no parameters whose
			// source is Rows.
			ArgumentCheck.IsNotNull( manager, "manager" );
			ArgumentCheck.IsInstanceOfType( typeof( DatabaseSourceActivity ), obj, "obj" );
			DatabaseSourceActivity activity = obj as DatabaseSourceActivity;
			ValidationErrorCollection errors = new ValidationErrorCollection();
			errors.AddRange( base.Validate( manager, obj ) );
			// An activity with no parent is only given the base checks.
			if( activity.Parent == null )
				return errors;

			// 'ConnectionString' binding cannot be empty ...
			if( string.IsNullOrEmpty( activity.ConnectionString ) && activity.GetBinding( DatabaseSourceActivity.ConnectionStringProperty ) == null )
			{
				errors.Add( ValidationError.GetNotSetValidationError( DatabaseSourceActivity.ConnectionStringProperty.Name ) );
			}

			// 'OutputTableName' binding cannot be empty ...
			if( string.IsNullOrEmpty( activity.OutputTableName ) && activity.GetBinding( DatabaseSourceActivity.OutputTableNameProperty ) == null )
			{
				errors.Add( ValidationError.GetNotSetValidationError( DatabaseSourceActivity.OutputTableNameProperty.Name ) );
			}

			// 'Command' binding cannot be empty ...
			if( ( activity.Command == null ) && ( activity.GetBinding( DatabaseSourceActivity.CommandProperty ) == null ) )
			{
				errors.Add( ValidationError.GetNotSetValidationError( DatabaseSourceActivity.CommandProperty.Name ) );
			}
			else if( activity.Command != null )
			{
				if( string.IsNullOrEmpty( activity.Command.CommandText ) )
				{
					errors.Add( ValidationError.GetNotSetValidationError( DatabaseSourceActivity.CommandProperty.Name ) );
				}

				// Every parameter whose source is Rows adds its own error, so one command can
				// report several.
				foreach( DatabaseParameter parameter in activity.Command.Parameters )
				{
					if( parameter.Source == DatabaseParameter.ParameterSource.Rows )
					{
						errors.Add( new ValidationError(
							AssemblyResources.GetString( "DatabaseServerActivities.DatabaseSourceValidator.InvalidParameterSource" ),
							0,
							false,
							DatabaseSourceActivity.CommandProperty.Name
							) );
					}
				}
			}

			return errors;
		}

		/// <summary>
		/// Validates the properties of an activity at runtime.
		/// </summary>
		/// <param name="executionContext">An <see cref="ActivityExecutionContext"/> that is used for resolving services.</param>
		/// <param name="obj">The object to be validated.</param>
		/// <returns>
		/// A <see cref="ValidationErrorCollection"/> that represents the validation errors; otherwise an empty <see cref="ValidationErrorCollection"/>.
		/// </returns>
		public override ValidationErrorCollection ValidateRuntime( ActivityExecutionContext executionContext, object obj )
		{
			// Same rules as at design time, but bindings no longer count: each setting must hold a
			// real value.
			DatabaseSourceActivity activity = obj as DatabaseSourceActivity;
			ValidationErrorCollection errors = new ValidationErrorCollection();
			errors.AddRange( base.ValidateRuntime( executionContext, obj ) );

			// An empty string fails the same way as null.
			if( string.IsNullOrEmpty( activity.ConnectionString ) )
				errors.Add( ValidationError.GetNotSetValidationError( DatabaseSourceActivity.ConnectionStringProperty.Name ) );

			if( string.IsNullOrEmpty( activity.OutputTableName ) )
				errors.Add( ValidationError.GetNotSetValidationError( DatabaseSourceActivity.OutputTableNameProperty.Name ) );

			if( activity.Command == null )
			{
				errors.Add( ValidationError.GetNotSetValidationError( DatabaseSourceActivity.CommandProperty.Name ) );
			}
			else
			{
				if( string.IsNullOrEmpty( activity.Command.CommandText ) )
					errors.Add( ValidationError.GetNotSetValidationError( DatabaseSourceActivity.CommandProperty.Name ) );

				foreach( DatabaseParameter parameter in activity.Command.Parameters )
				{
					if( parameter.Source == DatabaseParameter.ParameterSource.Rows )
					{
						errors.Add( new ValidationError(
							AssemblyResources.GetString( "DatabaseServerActivities.DatabaseSourceValidator.InvalidParameterSource" ),
							0,
							false,
							DatabaseSourceActivity.CommandProperty.Name
							) );
					}
				}
			}

			return errors;
		}
	}
}
