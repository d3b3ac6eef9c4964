/*
 * Base workflow activity for adapters, which routes each run either to data integration or to a
 * health check, depending on a private integration mode. Execute is sealed: it calls the base
 * Execute first, then chooses a path, and logs and rethrows any exception. Subclasses change
 * behaviour only by overriding the two virtual execute methods. SetHealthCheckMode and
 * ClearHealthCheckMode write the mode into a dependency property, and Execute reads it on each
 * run, so the mode must be set before execution. The health check reads the adapter fields from
 * the root workflow, and only gets them when that root is in web service mode.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Plant2Business.Activities.HealthCheck;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Helpers;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.Adapters
{
	[Designer(typeof(AdapterDesigner), typeof(IDesigner))]
	[System.ComponentModel.DesignTimeVisible(false)]
	[DesignerCategory( "Code" )]
	public abstract class AdapterActivity : VelleliaActivity, IAdapter, IHealthCheck
	{
		#region Constructors

		public AdapterActivity()
		{
			InitializeComponent();
		}

		#endregion


		#region Dependency Properties

		/// <summary>
		/// The <see cref="DependencyProperty"/> used for the <see cref="AdapterGuid"/> property.
		/// </summary>
		public static DependencyProperty AdapterGuidProperty =
			DependencyProperty.Register(
			"AdapterGuid",
			typeof( Guid ),
			typeof( AdapterActivity ),
			new PropertyMetadata( DependencyPropertyOptions.Metadata ) );

		/// <summary>
		/// Gets or sets the <see cref="Guid"/> of the adapter configuration.
		/// </summary>
		[Browsable( true )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		[ValidationOption( ValidationOption.Required )]
		[SRDescription("Adapters.AdapterActivity.AdapterGuid.Description")]
		[SRCategory("Adapters.AdapterActivity.Mapping.Category")]
		public Guid AdapterGuid
		{
			get
			{
				return ( ( Guid )GetValue( AdapterGuidProperty ) );
			}
			set
			{
				SetValue( AdapterGuidProperty, value );
			}
		}

		/// <summary>
		/// Registered without metadata and kept private. Only the IHealthCheck methods below change
		/// it.
		/// </summary>
		private static DependencyProperty IntegrationModeProperty =
			DependencyProperty.Register(
			"IntegrationMode",
			typeof( IntegrationMode ),
			typeof( AdapterActivity ) );

		private IntegrationMode IntegrationMode
		{
			get
			{
				object value = GetValue( IntegrationModeProperty );
				// A null stored value is read as Default, which Execute sends down the data
				// integration path.
				return ( value != null ) ? ( IntegrationMode )value : IntegrationMode.Default;
			}
			set
			{
				SetValue( IntegrationModeProperty, value );
			}
		}

		public static DependencyProperty AdapterFieldsProperty =
			DependencyProperty.Register(
			"AdapterFields",
			typeof( AdapterFieldCollection ),
			typeof( AdapterActivity ) );

		[Browsable( true )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
		[SRDescription("Adapters.AdapterActivity.AdapterFields.Description")]
		[SRCategory("Adapters.AdapterActivity.Mapping.Category")]
		public AdapterFieldCollection AdapterFields
		{
			get
			{
				// Attempt to retrieve the adapter definition for this instance ...
				Plant2BusinessActivity root = ActivityHelper.GetRootActivity( this ) as Plant2BusinessActivity;
				// This tests the root workflow's integration mode, not this activity's own
				// IntegrationMode. The fields are looked up by this activity's Name, so renaming
				// the activity changes which fields are returned.
				if( ( root != null ) && ( root.IntegrationMode == IntegrationMode.WebService ) )
				{
					return root.GetAdapterFields( Name );
				}
				return null;
			}
		}

		#endregion


		#region Activity Members

		/// <summary>
		/// Sealed so that every adapter keeps the same logging and mode dispatch. Subclasses
		/// customise through ExecuteDataIntegration and ExecuteHealthCheck.
		/// </summary>
		[SuppressMessage( "Microsoft.Design", "CA1062:Validate arguments of public methods" )]
		protected sealed override ActivityExecutionStatus Execute( ActivityExecutionContext executionContext )
		{
			ArgumentCheck.IsNotNull( executionContext, "executionContext" );

			try
			{
				// Base execution runs before the mode is read, so any work the base class does
				// happens on both paths.
				base.Execute( executionContext );

				// Default, DataIntegration and WebService all share the data integration path.
				// HealthCheck uses its own path. Any other value throws, and that exception is
				// caught and logged below.
				switch( IntegrationMode )
				{
					case IntegrationMode.Default:
					case IntegrationMode.DataIntegration:
					case IntegrationMode.WebService:
						return ExecuteDataIntegration( executionContext );

					case IntegrationMode.HealthCheck:
						return ExecuteHealthCheck( executionContext );

					default:
						throw new InvalidOperationException( AssemblyResources.GetString( "Adapters.AdapterActivity.InvalidItegrationMode" ) );
				}
			}
			catch( Exception ex )
			{
				Log.Error( "{0}", ex );
				// A bare throw keeps the original stack trace, so the runtime still faults the
				// activity after the error is logged.
				throw;
			}
		}

		/// <summary>
		/// The default implementation only logs and reports Closed. An adapter that moves data must
		/// override it.
		/// </summary>
		protected virtual ActivityExecutionStatus ExecuteDataIntegration( ActivityExecutionContext context )
		{
			Log.Information( "DataIntegration: Executing" );
			Log.Information( "DataIntegration: Executed" );
			return ActivityExecutionStatus.Closed;
		}

		protected virtual ActivityExecutionStatus ExecuteHealthCheck( ActivityExecutionContext context )
		{
			Log.Information( "HealthCheck: starting" );
			// AdapterFields is null outside web service mode, so in any other mode there are no
			// fields to check.
			AdapterFieldCollection fields = AdapterFields;
			if( fields != null )
			{
				foreach( AdapterField field in fields )
				{
					Log.Information( "HealthCheck: checking {0}", field );
				}
			}
			Log.Information( "HealthCheck: complete" );
			return ActivityExecutionStatus.Closed;
		}

		#endregion


		#region IHealthCheck Members

		/// <summary>
		/// Stays in effect for every later Execute until ClearHealthCheckMode is called.
		/// </summary>
		public void SetHealthCheckMode()
		{
			Log.Information( "SetHealthCheckMode" );

			// Turn on health check mode ...
			IntegrationMode = IntegrationMode.HealthCheck;
		}

		/// <summary>
		/// Default, not DataIntegration, is restored; both take the same path in Execute.
		/// </summary>
		public void ClearHealthCheckMode()
		{
			Log.Information( "ClearHealthCheckMode" );

			// Turn off health check mode ...
			IntegrationMode = IntegrationMode.Default;
		}

		#endregion

		[DebuggerNonUserCode]
		private void InitializeComponent()
		{
			this.Name = "AdapterActivity";
		}
	}
}
