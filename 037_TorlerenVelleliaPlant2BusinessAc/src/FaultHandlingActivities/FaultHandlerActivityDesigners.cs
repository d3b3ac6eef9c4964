using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Helpers;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
	#region SocketFaultHandlerActivityDesigner

	/// <summary>
	/// The following designer class registers the designer theme.
	/// </summary>
	[ActivityDesignerTheme( typeof( SocketFaultHandlerActivityDesignerTheme ) )]
	public sealed class SocketFaultHandlerActivityDesigner : VelleliaActivityDesigner
	{
	}

	/// <summary>
	/// The following class provides the designer theme.
	/// </summary>
	internal sealed class SocketFaultHandlerActivityDesignerTheme : CompositeDesignerTheme
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SocketFaultHandlerActivityDesignerTheme"/> class.	
		/// </summary>
		/// <param name="theme">The <see cref="WorkflowTheme"/> that this is a part of.</param>
		/// <remarks>The constructor is implemented to apply a gray colored 2-pixel border with a gradient colored
		/// background to the activity. It also disables the drop shadow.</remarks>
		public SocketFaultHandlerActivityDesignerTheme( WorkflowTheme theme ) : base( theme )
		{
			//apply theme attributes, like back color etc
			this.ShowDropShadow = false;
			// Same look as the invalid credential theme: 2-pixel solid gray border, horizontal
			// NavajoWhite to LightSalmon gradient, no drop shadow.
			this.ForeColor = Color.Black;
			this.BorderColor = ColorTranslator.FromHtml( "#8C8E8C" );
			this.BorderPen.Width = 2;
			this.BorderStyle = DashStyle.Solid;
			this.BackgroundStyle = LinearGradientMode.Horizontal;
			this.BackColorStart = Color.NavajoWhite;
			this.BackColorEnd = Color.LightSalmon;
		}

		#endregion
	}

	#endregion


	#region SoapFaultHandlerActivity

	/// <summary>
	/// Logs faults caused by the Web Service.
	/// </summary>
	[ActivityValidator( typeof( SoapFaultHandlerActivityValidator ) )]
	[DesignerCategory( "Code" )]
	[DesignTimeVisible( true )]
	[Designer( typeof( SoapFaultHandlerActivityDesigner ), typeof( IDesigner ) )]
	[DefaultProperty( "Row" )]
	public class SoapFaultHandlerActivity : VelleliaActivity
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SoapFaultHandlerActivity"/> class.
		/// </summary>
		public SoapFaultHandlerActivity()
		{
			InitializeComponent();
		}

		#endregion


		#region Dependency Properties

		/// <summary>
		/// Typed as Exception rather than a SOAP exception type, so any caught fault can be bound
		/// here.
		/// </summary>
		public static DependencyProperty SoapExceptionProperty =
			DependencyProperty.Register( "SoapException", typeof( Exception ), typeof( SoapFaultHandlerActivity ) );

		[Browsable( true )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		public Exception SoapException
		{
			get
			{
				return ( ( Exception )base.GetValue( SoapFaultHandlerActivity.SoapExceptionProperty ) );
			}
			set
			{
				base.SetValue( SoapFaultHandlerActivity.SoapExceptionProperty, value );
			}
		}

		public static DependencyProperty WebServiceNameProperty =
			DependencyProperty.Register( "WebServiceName", typeof( string ), typeof( SoapFaultHandlerActivity ) );

		[Browsable( true )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		public string WebServiceName
		{
			get
			{
				return ( ( string )base.GetValue( WebServiceNameProperty ) );
			}
			set
			{
				base.SetValue( WebServiceNameProperty, value );
			}
		}

		#endregion


		#region Execute Members

		/// <summary>
		/// Executes this activity.
		/// </summary>
		/// <param name="executionContext">The <see cref="ActivityExecutionContext"/> containing the runtime services.</param>
		/// <returns>
		/// An <see cref="ActivityExecutionStatus"/> indicating the activity execution status.
		/// </returns>
		protected override ActivityExecutionStatus Execute( ActivityExecutionContext executionContext )
		{
			// The validation result is not used and the missing-property checks below only warn,
			// so the activity logs an error even when nothing is set.
			RuntimeValidation( executionContext );

			Exception ex = SoapException;
			if( ex == null )
			{
				Log.Warning( AssemblyResources.GetString( "FaultHandlingActivities.SoapFaultHandlerActivity_Validate_ExceptionProperty" ) );
			}

			if( string.IsNullOrEmpty( WebServiceName ) )
			{
				Log.Warning( AssemblyResources.GetString( "FaultHandlingActivities.SoapFaultHandlerActivity_Validate_WebServiceNameProperty" ) );
			}

			// A null exception is logged as "(Unknown exception)" instead of failing, so the fault
			// is still recorded.
			var exceptionString = ( ex == null ) ? "(Unknown exception)" : ex.ToString();
			// The resource format receives the service name first and the exception text second;
			// an empty service name still produces a log entry.
			Log.Error( string.Format( AssemblyResources.GetString( "FaultHandlingActivities.SoapFaultHandlerActivity_Validate.SoapException" ), WebServiceName, exceptionString ) );

			return base.Execute( executionContext );
		}

		#endregion

		[System.Diagnostics.DebuggerNonUserCode]
		private void InitializeComponent()
		{
			this.Name = "SoapFaultHandlerActivity";
		}
	}
	#endregion


	#region SetRowErrorActivity

	/// <summary>
	/// Requires both a row and a row exception: set or bound at design time, and actually set at
	/// run time.
	/// </summary>
	internal class SetRowErrorValidator : VelleliaActivityValidator
	{
		#region Validate Members

		public override ValidationErrorCollection Validate( ValidationManager manager, object obj )
		{
			ArgumentCheck.IsNotNull( manager, "manager" );
			ArgumentCheck.IsInstanceOfType( typeof( SetRowErrorActivity ), obj, "obj" );
			SetRowErrorActivity activity = obj as SetRowErrorActivity;
			ValidationErrorCollection errors = new ValidationErrorCollection();
			errors.AddRange( base.Validate( manager, obj ) );
			// Activities with no parent are not checked for row settings.
			if( activity.Parent == null )
				return errors;

			if( ( activity.Row == null ) && ( activity.GetBinding( SetRowErrorActivity.RowProperty ) == null ) )
				errors.Add( ValidationError.GetNotSetValidationError( SetRowErrorActivity.RowProperty.Name ) );

			if( ( activity.RowException == null ) && ( activity.GetBinding( SetRowErrorActivity.RowExceptionProperty ) == null ) )
				errors.Add( ValidationError.GetNotSetValidationError( SetRowErrorActivity.RowExceptionProperty.Name ) );

			return errors;
		}

		/// <summary>
		/// Only values are checked at run time; a binding that resolved to null is reported as not
		/// set.
		/// </summary>
		public override ValidationErrorCollection ValidateRuntime( ActivityExecutionContext executionContext, object obj )
		{
			SetRowErrorActivity activity = obj as SetRowErrorActivity;
			ValidationErrorCollection errors = new ValidationErrorCollection();
			errors.AddRange( base.ValidateRuntime( executionContext, obj ) );

			if( activity.Row == null )
				errors.Add( ValidationError.GetNotSetValidationError( SetRowErrorActivity.RowProperty.Name ) );

			if( activity.RowException == null )
				errors.Add( ValidationError.GetNotSetValidationError( SetRowErrorActivity.RowExceptionProperty.Name ) );

			return errors;
		}

		#endregion
	}

	#endregion


	#region InvalidCredentialFaultHandlerActivity

	/// <summary>
	/// The following designer class registers the designer theme.
	/// </summary>
	[ActivityDesignerTheme( typeof( InvalidCredentialFaultHandlerActivityDesignerTheme ) )]
	internal sealed class InvalidCredentialFaultHandlerActivityDesigner : VelleliaActivityDesigner
	{
	}

	/// <summary>
	/// The following class provides the designer theme.
	/// </summary>
	internal sealed class InvalidCredentialFaultHandlerActivityDesignerTheme : CompositeDesignerTheme
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidCredentialFaultHandlerActivityDesignerTheme"/> class.	
		/// </summary>
		/// <param name="theme">The <see cref="WorkflowTheme"/> that this is a part of.</param>
		/// <remarks>The constructor is implemented to apply a gray colored 2-pixel border with a gradient colored
		/// background to the activity. It also disables the drop shadow.</remarks>
		public InvalidCredentialFaultHandlerActivityDesignerTheme( WorkflowTheme theme ) : base( theme )
		{
			//apply theme attributes, like back color etc
			this.ShowDropShadow = false;
			// Same look as the socket fault theme, so both fault handlers look alike in the
			// designer.
			this.ForeColor = Color.Black;
			this.BorderColor = ColorTranslator.FromHtml( "#8C8E8C" );
			this.BorderPen.Width = 2;
			this.BorderStyle = DashStyle.Solid;
			this.BackgroundStyle = LinearGradientMode.Horizontal;
			this.BackColorStart = Color.NavajoWhite;
			this.BackColorEnd = Color.LightSalmon;
		}

		#endregion
	}
	/// <summary>
	/// Logs faults caused by invalid credentials.
	/// </summary>
	[ActivityValidator( typeof( InvalidCredentialFaultHandlerActivityValidator ) )]
	[DesignerCategory( "Code" )]
	[DesignTimeVisible( true )]
	[Designer( typeof( InvalidCredentialFaultHandlerActivityDesigner ), typeof( IDesigner ) )]
	[DefaultProperty( "Row" )]
	public class InvalidCredentialFaultHandlerActivity : VelleliaActivity
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="InvalidCredentialFaultHandlerActivity"/> class.
		/// </summary>
		public InvalidCredentialFaultHandlerActivity()
		{
			InitializeComponent();
		}

		#endregion


		#region Dependency Properties

		/// <summary>
		/// The InvalidCredentialException dependency property
		/// </summary>
		public static DependencyProperty InvalidCredentialExceptionProperty =
			DependencyProperty.Register( 
				"InvalidCredentialException",
				typeof( Exception ),
				typeof( InvalidCredentialFaultHandlerActivity ) );

		/// <summary>
		/// Gets or sets the <see cref="Exception"/> raised for invalid credentials.
		/// </summary>
		[Browsable( true )]
		[DesignerSerializationVisibility( DesignerSerializationVisibility.Visible )]
		public Exception InvalidCredentialException
		{
			get
			{
				return ( ( Exception )base.GetValue( InvalidCredentialFaultHandlerActivity.InvalidCredentialExceptionProperty ) );
			}
			set
			{
				base.SetValue( InvalidCredentialFaultHandlerActivity.InvalidCredentialExceptionProperty, value );
			}
		}

		#endregion


		#region Execute Members

		/// <summary>
		/// Executes this activity.
		/// </summary>
		/// <param name="executionContext">The <see cref="ActivityExecutionContext"/> containing the runtime services.</param>
		/// <returns>
		/// An <see cref="ActivityExecutionStatus"/> indicating the activity execution status.
		/// </returns>
		protected override ActivityExecutionStatus Execute( ActivityExecutionContext executionContext )
		{
			// As with the SOAP handler, a missing exception only causes a warning and the error is
			// still logged.
			RuntimeValidation( executionContext );

			Exception ex = InvalidCredentialException;
			if( ex == null )
			{
				Log.Warning( AssemblyResources.GetString( "FaultHandlingActivities.InvalidCredentialFaultHandlerActivity_Validate_ExceptionProperty" ) );
			}

			var exceptionString = ( ex == null ) ? "(Unknown exception)" : ex.ToString();
			// Unlike the SOAP handler, the format receives only the exception text, with no
			// service name.
			Log.Error( string.Format( AssemblyResources.GetString( "FaultHandlingActivities.InvalidCredentialFaultHandlerActivity_Validate.InvalidCredentialException" ), exceptionString ) );

			return base.Execute( executionContext );
		}

		#endregion

		[System.Diagnostics.DebuggerNonUserCode]
		private void InitializeComponent()
		{
			this.Name = "InvalidCredentialFaultHandlerActivity";
		}
	}

	#endregion
}
