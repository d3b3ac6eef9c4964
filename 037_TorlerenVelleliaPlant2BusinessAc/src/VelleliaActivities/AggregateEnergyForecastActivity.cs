#region
using System.ComponentModel;
using System.Data;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using Torleren.Vellelia.Plant2Business.Activities.Adapters;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Exceptions;
using Torleren.Vellelia.Workflow.Common.Helpers;
using Torleren.Vellelia.Workflow.Common.Resources;

#endregion
namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities {
    /// <summary>
    /// An activity that aggregates energy forecasts across time.
    /// </summary>
    [DesignerCategory("Code")]
    [DesignTimeVisible(true)]
    [ActivityValidator(typeof(AggregateEnergyForecastValidator))]
    [ToolboxItem(typeof(VelleliaActivityToolboxItem))]
    public class AggregateEnergyForecastActivity : DestinationAdapterActivity
    {
        #region Fields (3)

        /// <summary>
        /// A dependency property for the forecast data table
        /// </summary>
        public static DependencyProperty ForecastDataTableProperty = 
            DependencyProperty.Register(
                "ForecastDataTable", typeof(DataTable),typeof(AggregateEnergyForecastActivity));

        /// <summary>
        /// A dependency property for the aggregated data table
        /// </summary>
        public static DependencyProperty AggregatedDataTableProperty =
            DependencyProperty.Register(
                "AggregatedDataTable", typeof(DataTable), typeof(AggregateEnergyForecastActivity));

        /// <summary>
        /// the data service used to aggregate the data
        /// </summary>
        private IAggregateEnergyForecastDataService service;

        #endregion

        #region Constructors (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="AggregateEnergyForecastActivity"/> class.
        /// </summary>
        public AggregateEnergyForecastActivity()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties (2)

        /// <summary>
        /// Gets or sets the forecast datatable.
        /// </summary>
        /// <value>The forecast data table.</value>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataTable ForecastDataTable
        {
            get { return (DataTable)GetValue(ForecastDataTableProperty); }
            set { SetValue(ForecastDataTableProperty, value); }
        }

        /// <summary>
        /// Gets or sets the aggregated datatable.
        /// </summary>
        /// <value>The aggregated data table.</value>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public DataTable AggregatedDataTable
        {
            get { return (DataTable)GetValue(AggregatedDataTableProperty); }
            set { SetValue(AggregatedDataTableProperty, value); }
        }

        #endregion

        #region Methods (2)

        /// <summary>
        /// Initialises the data service
        /// </summary>
        /// <param name="executionContext">The <see cref="ActivityExecutionContext"/></param>
        /// <returns>
        /// In the end we always close.
        /// </returns>
        protected override ActivityExecutionStatus ExecuteDataIntegration(ActivityExecutionContext executionContext)
        {
            // Perform runtime validation of activity
            RuntimeValidation(executionContext);
            // No fallback is used here. The runtime must register an
            // IAggregateEnergyForecastDataService, or the next line fails on a null service.
            service = executionContext.GetService<IAggregateEnergyForecastDataService>();
            // The whole forecast table is handed to the service, and the table it returns replaces
            // AggregatedDataTable on every run.
            AggregatedDataTable = service.AggregateEnergyForecastData(ForecastDataTable);

            // The aggregation is synchronous, so the activity always closes in the same call.
            return ActivityExecutionStatus.Closed;
        }

        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            Name = "AggregateEnergyForecastsActivity";
        }

        #endregion 
    }
}
