/*
 * Runs a sequential workflow root in one of two ways, chosen by IntegrationMode. In the
 * data-integration modes, Execute, Cancel and HandleFault hand over to the base
 * SequentialWorkflowActivity, which runs the children in order. In HealthCheck mode they go to the
 * HealthCheck_ methods instead. Those methods run each enabled adapter and mapping child one at a
 * time, with that child's health-check mode switched on. HealthCheck_Execute starts the first
 * child, and each child's Closed handler starts the next one that has not run, or closes the
 * workflow when none is left. The configuration is held in dependency properties, and the two
 * lists are searched by name through GetAdapterFields and GetFieldMapping.
 */
namespace Torleren.Vellelia.Plant2Business.Activities {
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.IO.IsolatedStorage;
    using System.Workflow.Activities;
    using System.Workflow.ComponentModel;
    using System.Workflow.ComponentModel.Compiler;
    using System.Workflow.ComponentModel.Design;
    using System.Linq;

    using Torleren.Vellelia.Workflow.Common;

    using Torleren.Vellelia.Plant2Business.Activities.Adapters;
    using Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities;
    using Torleren.Vellelia.Plant2Business.Activities.HealthCheck;
    using Torleren.Vellelia.Plant2Business.Activities.Mapping;
    using Torleren.Vellelia.Plant2Business.Mapping;

    using Torleren.Vellelia.Workflow.Common.Helpers;

    using Torleren.Common;
    using Torleren.Common.Globalization;
    /// <summary>
    /// Activity responsible for P2B DI from Vellelia to Business.
    /// </summary>
    [Designer(typeof(Plant2BusinessActivityDesigner), typeof(IRootDesigner))]
    [Designer(typeof(Plant2BusinessActivityDesigner), typeof(IDesigner))]
    [ActivityValidator(typeof(Plant2BusinessActivityValidator))]
    [DesignerCategory("Code")]
    public class Plant2BusinessActivity : SequentialWorkflowActivity
    {
        #region Fields

        /// <summary>
        /// Each property below stores its value under one of these registered keys through GetValue
        /// and SetValue, not in a field of its own.
        /// </summary>
        public static DependencyProperty IntegrationModeProperty = DependencyProperty.Register("IntegrationMode", typeof(Torleren.Vellelia.Plant2Business.Activities.IntegrationMode), typeof(Torleren.Vellelia.Plant2Business.Activities.Plant2BusinessActivity));
        public static DependencyProperty IntegrationNameProperty = DependencyProperty.Register("IntegrationName", typeof(System.String), typeof(Torleren.Vellelia.Plant2Business.Activities.Plant2BusinessActivity));
        public static DependencyProperty ScenarioNameProperty = DependencyProperty.Register("ScenarioName", typeof(System.String), typeof(Torleren.Vellelia.Plant2Business.Activities.Plant2BusinessActivity));
        public static DependencyProperty AdapterFieldCollectionListProperty = DependencyProperty.Register("AdapterFieldCollectionList", typeof(System.Collections.Generic.List<Torleren.Vellelia.Plant2Business.Mapping.AdapterFieldCollection>), typeof(Torleren.Vellelia.Plant2Business.Activities.Plant2BusinessActivity));
        public static DependencyProperty FieldMappingCollectionListProperty = DependencyProperty.Register("FieldMappingCollectionList", typeof(System.Collections.Generic.List<Torleren.Vellelia.Plant2Business.Mapping.FieldMappingCollection>), typeof(Torleren.Vellelia.Plant2Business.Activities.Plant2BusinessActivity));
        /// <summary>
        /// Its Name is the property name reported when the GUID is left unset at design time.
        /// </summary>
        internal static DependencyProperty IntegrationGuidProperty = DependencyProperty.Register("IntegrationGuid", typeof(System.Guid), typeof(Torleren.Vellelia.Plant2Business.Activities.Plant2BusinessActivity));

        public static DependencyProperty RowsProcessedProperty = DependencyProperty.Register("RowsProcessed", typeof(int), typeof(Torleren.Vellelia.Plant2Business.Activities.Plant2BusinessActivity));

        /// <summary>
        /// Not serialized with the workflow instance, so after a reload it is null again and Log
        /// builds a new logger on first use.
        /// </summary>
        [NonSerialized]
        private ILogger logger;
        #endregion

        #region Constructors

        public Plant2BusinessActivity()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Because of DefaultValue, the designer serializer leaves out a value that equals
        /// IntegrationMode.Default.
        /// </summary>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(IntegrationMode.Default)]
        public IntegrationMode IntegrationMode
        {
            get { return (Torleren.Vellelia.Plant2Business.Activities.IntegrationMode)(base.GetValue(Plant2BusinessActivity.IntegrationModeProperty)); }
            set { base.SetValue(Plant2BusinessActivity.IntegrationModeProperty, value); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string IntegrationName
        {
            get { return ((System.String)(base.GetValue(Plant2BusinessActivity.IntegrationNameProperty))); }
            set { base.SetValue(Plant2BusinessActivity.IntegrationNameProperty, value); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string ScenarioName
        {
            get { return ((System.String)(base.GetValue(Plant2BusinessActivity.ScenarioNameProperty))); }
            set { base.SetValue(Plant2BusinessActivity.ScenarioNameProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public Guid IntegrationGuid
        {
            get { return ((System.Guid)(base.GetValue(Plant2BusinessActivity.IntegrationGuidProperty))); }
            set { base.SetValue(Plant2BusinessActivity.IntegrationGuidProperty, value); }
        }

        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int RowsProcessed
        {
            get { return (int)(base.GetValue(Plant2BusinessActivity.RowsProcessedProperty)); }
            set { base.SetValue(Plant2BusinessActivity.RowsProcessedProperty, value); }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<AdapterFieldCollection> AdapterFieldCollectionList
        {
            get { return ((List<AdapterFieldCollection>)(base.GetValue(Plant2BusinessActivity.AdapterFieldCollectionListProperty))); }
            set { base.SetValue(Plant2BusinessActivity.AdapterFieldCollectionListProperty, value); }
        }
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public List<Torleren.Vellelia.Plant2Business.Mapping.FieldMappingCollection> FieldMappingCollectionList
        {
            get { return ((List<Torleren.Vellelia.Plant2Business.Mapping.FieldMappingCollection>)(base.GetValue(Plant2BusinessActivity.FieldMappingCollectionListProperty))); }
            set { base.SetValue(Plant2BusinessActivity.FieldMappingCollectionListProperty, value); }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Name is set while CanModifyActivities is briefly true, and the flag is reset to false
        /// afterwards.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode]
        private void InitializeComponent()
        {
            this.CanModifyActivities = true;
            this.Name = "Plant2BusinessActivity";
            this.CanModifyActivities = false;
        }

        /// <summary>
        /// Determines if the activity is running in Data Integration mode.
        /// </summary>
        /// <returns>True if running in Data Integration mode, else false.</returns>
        public bool IsDataIntegrationMode()
        {
            // Default, DataIntegration and WebService all count as data integration, and only
            // HealthCheck gives false. Any other value, such as an undefined integer cast to the
            // enum, throws, and Execute, Cancel and HandleFault then throw too because they call
            // this.
            switch (this.IntegrationMode)
            {
                case IntegrationMode.Default:
                case IntegrationMode.DataIntegration:
                case IntegrationMode.WebService:
                    return true;

                case IntegrationMode.HealthCheck:
                    return false;

                default:
                    throw new InvalidOperationException(AssemblyResources.GetString("Plant2BusinessActivity.InvalidIntegrationMode"));
            }
        }

        /// <summary>
        /// Determines if the activity is running in Health Check mode.
        /// </summary>
        /// <returns>True if running in Health Check mode, else false.</returns>
        public bool IsHealthCheckMode()
        {
            // The exact inverse of IsDataIntegrationMode for the four known modes, and it throws
            // for any other value in the same way.
            switch (this.IntegrationMode)
            {
                case IntegrationMode.Default:
                case IntegrationMode.DataIntegration:
                case IntegrationMode.WebService:
                    return false;
                case IntegrationMode.HealthCheck:
                    return true;

                default:
                    throw new InvalidOperationException(AssemblyResources.GetString("Plant2BusinessActivity.InvalidIntegrationMode"));
            }
        }

        /// <summary>
        /// The logger is created lazily and only once. It is an ActivityLogger tied to the workflow
        /// instance id when diagnostics logging is enabled, and a TraceLogger otherwise. A later
        /// change to IsEnabled is not picked up until the field is null again, for example after
        /// the instance is reloaded.
        /// </summary>
        protected ILogger Log
        {
            get
            {
                if (logger == null)
                {
                    if (Torleren.Vellelia.Workflow.Diagnostics.Log.IsEnabled)
                    {
                        logger = new ActivityLogger(this, this.WorkflowInstanceId);
                    }
                    else
                    {
                        logger = new TraceLogger(this);
                    }
                }

                return logger;
            }
        }

        /// <summary>
        /// Computed on each read from OutputSummary, which returns an empty string unless a
        /// subclass overrides it.
        /// </summary>
        public string Summary
        {
            get { return OutputSummary(); }
        }

        protected virtual string OutputSummary()
        {
            return string.Empty;
        }

        /// <summary>
        /// In data-integration mode the base sequential execution runs the children. In
        /// health-check mode, Executing is returned while a child is being checked, and Closed is
        /// returned at once when there is nothing to check.
        /// </summary>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            ArgumentCheck.IsNotNull(executionContext, "executionContext");
            
            Log.Verbose("Execute({0})", executionContext.ContextGuid);

            if (this.IsDataIntegrationMode())
            {
                Log.Information("Execute(Default mode)");
                return base.Execute(executionContext);
            }

            // The base Execute is bypassed in health-check mode, so the Initialized event is
            // raised here to keep its handlers running in this mode too.
            this.RaiseEvent(SequentialWorkflowActivity.InitializedEvent, this, EventArgs.Empty);
            Log.Information("Execute(HealthCheck mode)");
            return this.HealthCheck_Execute(executionContext);
        }

        protected override ActivityExecutionStatus Cancel(ActivityExecutionContext executionContext)
        {
            Log.Verbose("Cancel({0})", executionContext.ContextGuid);

            ArgumentCheck.IsNotNull(executionContext, "executionContext");

            // In health-check mode, Cancel returns the status that HealthCheck_Cancel returns.
            if (this.IsDataIntegrationMode())
            {
                return base.Cancel(executionContext);
            }

            return this.HealthCheck_Cancel(executionContext);
        }

        protected override ActivityExecutionStatus HandleFault(ActivityExecutionContext executionContext, Exception exception)
        {
            ArgumentCheck.IsNotNull(executionContext, "executionContext");

            Log.Verbose("HandleFault({0}, {1})", executionContext.ContextGuid, exception);

            if (this.IsDataIntegrationMode())
            {
                return base.HandleFault(executionContext, exception);
            }

            return this.HealthCheck_HandleFault(executionContext, exception);
        }

        /// <summary>
        /// A linear search that returns the first entry whose AdapterName equals activityName
        /// exactly, using case-sensitive string equality. If two entries share a name, the first
        /// one wins. Null is returned when the list is null, empty or has no match; for example,
        /// looking up "Reader" in [Writer, Reader, Reader] returns the second entry.
        /// </summary>
        internal AdapterFieldCollection GetAdapterFields(string activityName)
        {
            if ((this.AdapterFieldCollectionList != null) && (this.AdapterFieldCollectionList.Count > 0))
            {
                foreach (AdapterFieldCollection afc in this.AdapterFieldCollectionList)
                {
                    if (afc.AdapterName == activityName)
                    {
                        return afc;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Works the same way as GetAdapterFields, but matches on ActivityName in the field mapping
        /// list: the first exact match, or null.
        /// </summary>
        internal Torleren.Vellelia.Plant2Business.Mapping.FieldMappingCollection GetFieldMapping(string activityName)
        {
            if ((this.FieldMappingCollectionList != null) && (this.FieldMappingCollectionList.Count > 0))
            {
                foreach (Torleren.Vellelia.Plant2Business.Mapping.FieldMappingCollection mapping in this.FieldMappingCollectionList)
                {
                    if (mapping.ActivityName == activityName)
                    {
                        return mapping;
                    }
                }
            }

            return null;
        }

        #region Health Check
        /// <summary>
        /// The list is rebuilt on every call, with all enabled AdapterActivity children first and
        /// MappingActivity children after them, and that is the order the health check runs in. The
        /// handlers call this repeatedly and rely on it returning the same children in the same
        /// order each time.
        /// </summary>
        protected ReadOnlyCollection<Activity> GetActivitiesToHealthCheck()
        {
            IList<Activity> inputAdapters = ActivityHelper.GetAllEnabledActivities<AdapterActivity>(this, true);
            IList<Activity> outputAdapters = ActivityHelper.GetAllEnabledActivities<MappingActivity>(this, true);

            List<Activity> all = new List<Activity>();
            all.AddRange(inputAdapters);
            all.AddRange(outputAdapters);
            
            return all.AsReadOnly();
        }

        protected ActivityExecutionStatus HealthCheck_Execute(ActivityExecutionContext executionContext)
        {
            ArgumentCheck.IsNotNull(executionContext, "executionContext");

            Log.Information("HealthCheck_Execute({0})", executionContext.ContextGuid);

            ReadOnlyCollection<Activity> activities = this.GetActivitiesToHealthCheck();

            // With no children to check, the workflow closes straight away.
            if (activities.Count == 0)
            {
                executionContext.CloseActivity();
                return ActivityExecutionStatus.Closed;
            }
            else
            {
                // Logs the share of children that have been started. For example, with 4 children
                // the first start logs 25.0%, and with 1 child it logs 100.0%.
                Log.Verbose("HealthCheck: {0:00.0}% complete", 1.0 / activities.Count * 100.0);

                // Only the first child is started here. Each following child is started from
                // healthCheckActivity_Closed once the previous one closes.
                this.startAdapterHealthCheck(executionContext, activities[0]);
                return ActivityExecutionStatus.Executing;
            }
        }

        protected ActivityExecutionStatus HealthCheck_Cancel(ActivityExecutionContext executionContext)
        {
            ArgumentCheck.IsNotNull(executionContext, "executionContext");

            Log.Information("HealthCheck_Cancel({0})", executionContext.ContextGuid);

            // The walk stops at the first executing child and cancels it, or at the first child
            // that is already canceling or faulting. In either case the current status is
            // returned, so the workflow stays open until that child closes. Children that have not
            // started or have already closed are passed over, and if no child is busy the result
            // is Closed.
            ReadOnlyCollection<Activity> activities = this.GetActivitiesToHealthCheck();

            foreach (Activity activity in activities)
            {
                switch (activity.ExecutionStatus)
                {
                    case ActivityExecutionStatus.Executing:
                        executionContext.CancelActivity(activity);
                        return this.ExecutionStatus;

                    case ActivityExecutionStatus.Canceling:
                    case ActivityExecutionStatus.Faulting:
                        return this.ExecutionStatus;

                    case ActivityExecutionStatus.Initialized:
                        break;
                }
            }

            return ActivityExecutionStatus.Closed;
        }

        protected ActivityExecutionStatus HealthCheck_HandleFault(ActivityExecutionContext executionContext, Exception exception)
        {
            ArgumentCheck.IsNotNull(executionContext, "executionContext");

            Log.Information("HealthCheck_HandleFault({0})", executionContext.ContextGuid);

            // While executing, the fault becomes a cancel request for this activity and Canceling
            // is returned. In any other state the status is returned unchanged.
            if (this.ExecutionStatus == ActivityExecutionStatus.Executing)
            {
                executionContext.CancelActivity(this);
                return ActivityExecutionStatus.Canceling;
            }
            return this.ExecutionStatus;
        }

        /// <summary>
        /// The child must implement IHealthCheck, because the result of the cast is used without a
        /// null check. The Closed handler is attached and health-check mode is set before the child
        /// is executed, so neither its run nor its closing is missed.
        /// </summary>
        private void startAdapterHealthCheck(ActivityExecutionContext executionContext, Activity activity)
        {
            IHealthCheck h = activity as IHealthCheck;

            Log.Information("startAdapterHealthCheck({0}, {1})", executionContext.ContextGuid, activity);

            activity.Closed += new EventHandler<ActivityExecutionStatusChangedEventArgs>(this.healthCheckActivity_Closed);
            h.SetHealthCheckMode();

            executionContext.ExecuteActivity(activity);
        }

        private void healthCheckActivity_Closed(object sender, ActivityExecutionStatusChangedEventArgs e)
        {
            Log.Information("healthCheckActivity_Closed({0}, {1})", sender, e);

            // Detaching the handler and clearing health-check mode here means that a later run of
            // the same child neither calls this handler twice nor runs in health-check mode.
            e.Activity.Closed -= this.healthCheckActivity_Closed;
            IHealthCheck h = e.Activity as IHealthCheck;
            h.ClearHealthCheckMode();

            // The sender of the Closed event is the execution context, and it is used below to
            // cancel, start or close activities.
            ActivityExecutionContext context = sender as ActivityExecutionContext;
            ReadOnlyCollection<Activity> activities = this.GetActivitiesToHealthCheck();

            // allClosed stays true only if no child is found executing and no new child is started
            // in this pass.
            bool allClosed = true;

            int i = 0;
            foreach (Activity activity in activities)
            {
                i += 1;

                // Any child that is still executing is cancelled and keeps the workflow open. For
                // example, during cancellation this cancels the remaining active children instead
                // of starting new ones.
                if (activity.ExecutionStatus == ActivityExecutionStatus.Executing)
                {
                    allClosed = false;
                    context.CancelActivity(activity);
                }

                // Starts the next child that has not run yet, only while the workflow is still
                // executing; i is its 1-based position, e.g. the 2nd of 4 logs 50.0%.
                if (activity.ExecutionStatus == ActivityExecutionStatus.Initialized && this.ExecutionStatus == ActivityExecutionStatus.Executing)
                {
                    allClosed = false;

                    Log.Verbose("HealthCheck: {0:00.0}% complete", 1.0 * i / activities.Count * 100.0);

                    this.startAdapterHealthCheck(context, activity);
                    break;
                }
            }

            // Reached only when no child is executing or, while still executing, waiting to start,
            // which ends the health check.
            if (allClosed)
            {
                context.CloseActivity();
            }
        }
        #endregion
        #endregion Methods

    }
}
