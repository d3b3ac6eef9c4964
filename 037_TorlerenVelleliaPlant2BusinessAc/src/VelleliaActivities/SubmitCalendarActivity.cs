using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Common;
using Torleren.Vellelia.Workflow.Diagnostics;
using Torleren.Vellelia.Workflow.Common.Activities;
using System.Workflow.ComponentModel.Compiler;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
  /// <summary>
  /// Activity class to submit calendars to the Vellelia web service.
  /// </summary>
  [ActivityValidator(typeof(SubmitCalendarValidator))]
  [DesignerCategory("Code")]
  [DesignTimeVisible(true)]
  [Designer(typeof(SubmitCalendarDesigner), typeof(IDesigner))]
  [ToolboxItem(typeof(VelleliaActivityToolboxItem))]
  public class SubmitCalendarActivity : DestinationAdapterActivity
  {
    /// <summary>
    /// Resolved in ExecuteDataIntegration on each run, not in the constructor.
    /// </summary>
    private ISubmitCalendarService service;

    /// <summary>
    /// Default constructor - Initialises activity.
    /// </summary>
    public SubmitCalendarActivity()
    {
      // Replaces the "DestinationAdapter" name that the base constructor set.
      InitializeComponent();
    }

    [System.Diagnostics.DebuggerNonUserCode]
    private void InitializeComponent()
    {
      this.Name = "SubmitCalendarActivity";
    }

    /// <summary>
    /// Identifies the calendar to submit.
    /// </summary>
    public static DependencyProperty CalendarKeyProperty = DependencyProperty.Register(
      "CalendarKey", typeof(string), typeof(SubmitCalendarActivity));

    /// <summary>
    /// Gets or sets the property identifying the
    /// calendar to submit.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string CalendarKey
    {
      get
      {
        return (string)GetValue(CalendarKeyProperty);
      }
      set
      {
        SetValue(CalendarKeyProperty, value);
      }
    }

    /// <summary>
    /// Identifies the result timestamp(UTC).
    /// </summary>
    public static DependencyProperty TimestampUtcProperty = DependencyProperty.Register(
      "TimestampUtc", typeof(DateTime), typeof(SubmitCalendarActivity));

    /// <summary>
    /// Gets or sets the property identifying the
    /// result timestamp(UTC).
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public DateTime TimestampUtc
    {
      // Sent exactly as it is. The UTC in the name is not enforced here.
      get
      {
        return (DateTime)GetValue(TimestampUtcProperty);
      }
      set
      {
        SetValue(TimestampUtcProperty, value);
      }
    }

    /// <summary>
    /// Identifies the period type.
    /// </summary>
    public static DependencyProperty PeriodTypeProperty = DependencyProperty.Register(
      "PeriodType", typeof(string), typeof(SubmitCalendarActivity));

    /// <summary>
    /// Gets or sets the property identifying the
    /// period type.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string PeriodType
    {
      get
      {
        return (string)GetValue(PeriodTypeProperty);
      }
      set
      {
        SetValue(PeriodTypeProperty, value);
      }
    }

    /// <summary>
    /// Identifies the period.
    /// </summary>
    public static DependencyProperty PeriodProperty = DependencyProperty.Register(
      "Period", typeof(int), typeof(SubmitCalendarActivity));

    /// <summary>
    /// Gets or sets the property identifying the
    /// period.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public int Period
    {
      // An int dependency property with no metadata, so it reads 0 when it has not been set.
      get
      {
        return (int)GetValue(PeriodProperty);
      }
      set
      {
        SetValue(PeriodProperty, value);
      }
    }

    /// <summary>
    /// Identifies the calendar value.
    /// </summary>
    public static DependencyProperty ValueProperty = DependencyProperty.Register(
      "Value", typeof(string), typeof(SubmitCalendarActivity));

    /// <summary>
    /// Gets or sets the property identifying the
    /// calendar value.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string Value
    {
      get
      {
        return (string)GetValue(ValueProperty);
      }
      set
      {
        SetValue(ValueProperty, value);
      }
    }

    /// <summary>
    /// Identifies the Vellelia authorized username.
    /// </summary>
    public static DependencyProperty VelleliaUserProperty = DependencyProperty.Register(
      "VelleliaUser", typeof(string), typeof(SubmitCalendarActivity));

    /// <summary>
    /// Gets or sets the property identifying the Vellelia authorized username.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string VelleliaUser
    {
      get
      {
        return (string)GetValue(VelleliaUserProperty);
      }
      set
      {
        SetValue(VelleliaUserProperty, value);
      }
    }

    /// <summary>
    /// Identifies the Vellelia authorized password.
    /// </summary>
    public static DependencyProperty VelleliaPasswordProperty = DependencyProperty.Register(
      "VelleliaPassword", typeof(string), typeof(SubmitCalendarActivity));

    /// <summary>
    /// Gets or sets the property identifying the Vellelia authorized password.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string VelleliaPassword
    {
      get
      {
        return (string)GetValue(VelleliaPasswordProperty);
      }
      set
      {
        SetValue(VelleliaPasswordProperty, value);
      }
    }

    /// <summary>
    /// Identifies the session id. This can be a group id.
    /// </summary>
    public static DependencyProperty SessionIdProperty = DependencyProperty.Register(
      "SessionId", typeof(string), typeof(SubmitCalendarActivity));

    /// <summary>
    /// Gets or sets the property identifying the session id. This can be a group id.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string SessionId
    {
      get
      {
        return (string)GetValue(SessionIdProperty);
      }
      set
      {
        SetValue(SessionIdProperty, value);
      }
    }

    /// <summary>
    /// The main runtime execution method.
    /// </summary>
    /// <param name="executionContext">The workflow execution context.</param>
    /// <returns>A closed status.</returns>
    protected override ActivityExecutionStatus ExecuteDataIntegration(ActivityExecutionContext executionContext)
    {
      // Validation runs before the service lookup, so a misconfigured activity never reaches the
      // web service.
      RuntimeValidation(executionContext);

      // get the service
      this.service = executionContext.GetService<ISubmitCalendarService>();

      // Create the required SubmitCalendarServiceParameterList
      SubmitCalendarServiceParameterList sendCalendarParameter = new SubmitCalendarServiceParameterList()
      {
          CalendarKey = this.CalendarKey,
          TimestampUtc = this.TimestampUtc,
          PeriodType = this.PeriodType,
          Period = this.Period,
          Value = this.Value,
          Username = this.VelleliaUser,
          Password = this.VelleliaPassword,
          SessionId = this.SessionId
      };

      // Send the new calendar value
      this.service.SubmitCalendarData(sendCalendarParameter);

      // Close the activity
      return ActivityExecutionStatus.Closed;
    }
  }
}
