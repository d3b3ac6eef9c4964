using System;
using System.Linq;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Workflow.Common.Resources;
using System.Data;
using Torleren.Vellelia.Plant2Business.Common.Interfaces;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.WebServiceClients.RuntimeData;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Common;
using System.Drawing;
using System.Workflow.ComponentModel.Compiler;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
  /// <summary>
  /// Activity class for the Submit Runtime Data Activity.
  /// </summary>
  [DesignerCategory("Code")]
  [ToolboxItem(typeof(VelleliaActivityToolboxItem))]
  [ToolboxBitmap(typeof(SubmitRuntimeDataActivity), "Resources.Bitmaps.SubmitRuntimeData.png")]
  [Designer(typeof(SubmitRuntimeDataDesigner), typeof(IDesigner))]
  [ActivityValidator(typeof(SubmitRuntimeDataValidator))]
  [DesignTimeVisible(true)]
  public class SubmitRuntimeDataActivity : DestinationAdapterActivity
  {
    #region Variable Declaration

    /// <summary>
    /// A private variable for the WebService Client proxy to call its actual WebMethod.
    /// </summary>
    private ISubmitRuntimeDataService service;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructor for the SubmitRuntimeDataActivity
    /// </summary>
    public SubmitRuntimeDataActivity()
    {
      // The base constructor has already named the activity "DestinationAdapter". This replaces
      // that name.
      InitializeComponent();
    }

    [System.Diagnostics.DebuggerNonUserCode]
    private void InitializeComponent()
    {
      this.Name = "SubmitRuntimeDataActivity";
    }

    #endregion

    #region Available Activity Properties Exposed to the End User

    /// <summary>
    /// A read/write string property that defines an Vellelia authorized user as part of the WebService 
    /// credential requirements.
    /// </summary>
    public static DependencyProperty UsernameProperty = DependencyProperty.Register("Username", typeof(System.String), typeof(SubmitRuntimeDataActivity));
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [SRDescription("VelleliaActivities.SubmitRuntimeDataActivity.Username.Description")]
    [SRCategory("VelleliaActivities.SubmitRuntimeDataActivity.WebService.Category")]
    [Browsable(true)]
    public string Username
    {
      get
      {
        return ((string)(base.GetValue(SubmitRuntimeDataActivity.UsernameProperty)));
      }
      set
      {
        base.SetValue(SubmitRuntimeDataActivity.UsernameProperty, value);
      }
    }

    /// <summary>
    /// A read/write string property that defines a password of the user who has authenticated the call 
    /// to the WebService.
    /// </summary>
    public static DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(System.String), typeof(SubmitRuntimeDataActivity));
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [SRDescription("VelleliaActivities.SubmitRuntimeDataActivity.Password.Description")]
    [SRCategory("VelleliaActivities.SubmitRuntimeDataActivity.WebService.Category")]
    [Browsable(true)]
    public string Password
    {
      get
      {
        return ((string)(base.GetValue(SubmitRuntimeDataActivity.PasswordProperty)));
      }
      set
      {
        base.SetValue(SubmitRuntimeDataActivity.PasswordProperty, value);
      }
    }

    /// <summary>
    /// Defines the end of "the present" in UTC. 
    /// A DateTime object with a Kind ofDateTimeKind.Utc.
    /// All roll-ups and archive tables will be generated up to this time.
    /// To generate roll-ups and archives for the present, DateTime.UtcNow should be used.
    /// To avoid generating roll-ups and archives for a section of the input tables set DatabaseTimeHorizonUtc
    /// to be earlier than the time that the sections should be created for.
    /// </summary>
    public static DependencyProperty DatabaseTimeHorizonUtcProperty = DependencyProperty.Register("DatabaseTimeHorizonUtc", typeof(System.DateTime), typeof(SubmitRuntimeDataActivity));
    /// <summary>
    /// Passed through to the service as it stands. No check in this class enforces
    /// DateTimeKind.Utc.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [SRDescription("VelleliaActivities.SubmitRuntimeDataActivity.DatabaseTimeHorizonUtc.Description")]
    [SRCategory("VelleliaActivities.SubmitRuntimeDataActivity.Input.Category")]
    [Browsable(true)]
    public DateTime DatabaseTimeHorizonUtc
    {
      get
      {
        return ((DateTime)(base.GetValue(SubmitRuntimeDataActivity.DatabaseTimeHorizonUtcProperty)));
      }
      set
      {
        base.SetValue(SubmitRuntimeDataActivity.DatabaseTimeHorizonUtcProperty, value);
      }
    }

    /// <summary>
    /// A read/write property that defines a sample stream.
    /// </summary>
    public static DependencyProperty SampleStreamInfoProperty = DependencyProperty.Register("SampleStreamInfo", typeof(ISampleStream), typeof(SubmitRuntimeDataActivity));
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [SRDescription("VelleliaActivities.SubmitRuntimeDataActivity.SampleStreamInfo.Description")]
    [SRCategory("VelleliaActivities.SubmitRuntimeDataActivity.Input.Category")]
    [Browsable(true)]
    public ISampleStream SampleStreamInfo
    {
      get
      {
        return ((ISampleStream)(base.GetValue(SubmitRuntimeDataActivity.SampleStreamInfoProperty)));
      }
      set
      {
        base.SetValue(SubmitRuntimeDataActivity.SampleStreamInfoProperty, value);
      }
    }

    /// <summary>
    /// A read/write DataSet property that defines data to be submitted to the destination Vellelia database.
    /// </summary>
    public static DependencyProperty InputDataSetProperty = DependencyProperty.Register("InputDataSet", typeof(DataSet), typeof(SubmitRuntimeDataActivity));
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [SRDescription("VelleliaActivities.SubmitRuntimeDataActivity.InputDataSet.Description")]
    [SRCategory("VelleliaActivities.SubmitRuntimeDataActivity.Input.Category")]
    [Browsable(true)]
    public DataSet InputDataSet
    {
      get
      {
        return ((DataSet)(base.GetValue(SubmitRuntimeDataActivity.InputDataSetProperty)));
      }
      set
      {
        base.SetValue(SubmitRuntimeDataActivity.InputDataSetProperty, value);
      }
    }

    /// <summary>
    /// A read/write string property for the Input DataTable Name value.
    /// </summary>
    public static DependencyProperty InputTableNameProperty = DependencyProperty.Register("InputTableName", typeof(System.String), typeof(SubmitRuntimeDataActivity), new PropertyMetadata("Data"));
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [SRDescription("VelleliaActivities.SubmitRuntimeDataActivity.InputTableName.Description")]
    [SRCategory("VelleliaActivities.SubmitRuntimeDataActivity.Input.Category")]
    [Browsable(true)]
    [DefaultValue("Data")]
    public string InputTableName
    {
      get
      {
        return ((string)(base.GetValue(SubmitRuntimeDataActivity.InputTableNameProperty)));
      }
      set
      {
        base.SetValue(SubmitRuntimeDataActivity.InputTableNameProperty, value);
      }
    }

    /// <summary>
    /// Defines which column in the source dataTable to map as the Value into the Vellelia database.
    /// </summary>
    public static DependencyProperty ValueColumnProperty = DependencyProperty.Register("ValueColumn", typeof(string), typeof(SubmitRuntimeDataActivity));
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string ValueColumn
    {
      get
      {
        return ((string)(base.GetValue(SubmitRuntimeDataActivity.ValueColumnProperty)));
      }
      set
      {
        base.SetValue(SubmitRuntimeDataActivity.ValueColumnProperty, value);
      }
    }

    /// <summary>
    /// Defines which column in the source dataTable to use as the quality in  the Vellelia database.
    /// </summary>
    public static DependencyProperty QualityColumnProperty = DependencyProperty.Register("QualityColumn", typeof(string), typeof(SubmitRuntimeDataActivity));
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string QualityColumn
    {
      get
      {
        return ((string)(base.GetValue(SubmitRuntimeDataActivity.QualityColumnProperty)));
      }
      set
      {
        base.SetValue(SubmitRuntimeDataActivity.QualityColumnProperty, value);
      }
    }

    /// <summary>
    /// Defines which column in the source dataTable to use as the Timestamp attribute in the Vellelia database.
    /// </summary>
    public static DependencyProperty DateTimeColumnProperty = DependencyProperty.Register("DateTimeColumn", typeof(string), typeof(SubmitRuntimeDataActivity));
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [Browsable(true)]
    public string DateTimeColumn
    {
      get
      {
        return ((string)(base.GetValue(SubmitRuntimeDataActivity.DateTimeColumnProperty)));
      }
      set
      {
        base.SetValue(SubmitRuntimeDataActivity.DateTimeColumnProperty, value);
      }
    }

    /// <summary>
    /// Output parameter to define the number of rows processed from the input table.
    /// </summary>
    public static DependencyProperty RowsProcessedProperty = DependencyProperty.Register("RowsProcessed", typeof(System.Int32), typeof(SubmitRuntimeDataActivity));
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(true)]
    public int RowsProcessed
    {
      get
      {
        return ((int)(base.GetValue(SubmitRuntimeDataActivity.RowsProcessedProperty)));
      }
      set
      {
        base.SetValue(SubmitRuntimeDataActivity.RowsProcessedProperty, value);
      }
    }

    #endregion

    /// <summary>
    /// This is the main method that is called from the ExecuteActivity.
    /// </summary>
    /// <param name="executionContext">An ActivityExecutionContext that contains the services</param>
    /// <returns>Execution Status at runtime.</returns>
    protected override ActivityExecutionStatus ExecuteDataIntegration(ActivityExecutionContext executionContext)
    {
      // Runs the registered validator before anything else, so missing inputs are caught before
      // the service is resolved or called.
      RuntimeValidation(executionContext);

      // Create the required IRuntimeDataFieldMappings
      IRuntimeDataFieldMappings runtimeDataFieldMappings = new RuntimeDataFieldMappings()
        {
            ValueColumn = this.ValueColumn,
            QualityColumn = this.QualityColumn,
            DateTimeColumn = this.DateTimeColumn,
        };

      // get the service
      this.service = executionContext.GetService<ISubmitRuntimeDataService>();

      // Process the DataSet with its selected table
      DataTable table = this.InputDataSet.Tables[this.InputTableName];

      // Generate a new WriteSamplesRequest from the data in the dataTable
      WriteSamplesRequest request = this.service.GenerateWriteSamples(this.Username, this.Password, table, runtimeDataFieldMappings, this.DatabaseTimeHorizonUtc, this.SampleStreamInfo);

      // Submit the runtime data to the destination database
      this.service.SubmitRuntimeData(request);

      // Update the rows processed
      this.RowsProcessed = table.Rows.Count;

      // And tell the runtime to close.
      return ActivityExecutionStatus.Closed;
    }
  }
}
