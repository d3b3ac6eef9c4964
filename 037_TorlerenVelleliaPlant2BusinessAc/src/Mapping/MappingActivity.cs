/*
 * Workflow activity that names a source and a target activity and carries a mapping GUID; all
 * three are metadata dependency properties. The field mapping is not stored on the activity. Each
 * read asks the root Plant2BusinessActivity for the mapping registered under this activity's Name,
 * and only in web service integration mode. The source and target names are resolved to IAdapter
 * activities on demand. A separate IntegrationMode flag on this activity is switched by the health
 * check methods.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.ComponentModel;
using System.Resources;
using System.ComponentModel.Design;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Workflow.Common.Helpers;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Plant2Business.Activities.HealthCheck;

namespace Torleren.Vellelia.Plant2Business.Activities.Mapping
{
    [DesignTimeVisible(false)]
    [ActivityValidator(typeof(MappingActivityValidator))]
    [DesignerCategory("Code")]
    [Designer(typeof(MappingActivityDesigner), typeof(IDesigner))]
    public class MappingActivity : VelleliaActivity, IMapping, IHealthCheck
    {
        #region Dependency Properties
        /// <summary>
        /// The mapping GUID
        /// </summary>
        public static DependencyProperty MappingGuidProperty =
            DependencyProperty.Register("MappingGuid", typeof(Guid), typeof(MappingActivity),
                new PropertyMetadata(DependencyPropertyOptions.Metadata));
        /// <summary>
        /// Marked required for the workflow validator, and categorised and described through
        /// resource keys for the property grid.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Torleren.Vellelia.Workflow.Common.Resources.SRCategory("Mapping.MappingActivity.Mapping.Category")]
        [Torleren.Vellelia.Workflow.Common.Resources.SRDescription("Mapping.MappingActivity.MappingGuid.Description")]
        [ValidationOption(ValidationOption.Required)]
        public Guid MappingGuid
        {
            get
            {
                return (Guid)base.GetValue(MappingGuidProperty);
            }
            set
            {
                base.SetValue(MappingGuidProperty, value);
            }
        }

        /// <summary>
        /// The source activity name
        /// </summary>
        public static DependencyProperty SourceProperty =
            DependencyProperty.Register("Source", typeof(string), typeof(MappingActivity),
                new PropertyMetadata(DependencyPropertyOptions.Metadata));
        /// <summary>
        /// RefreshProperties.All makes the property grid re-query every property after Source
        /// changes, so values that depend on the chosen adapter are redrawn.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Torleren.Vellelia.Workflow.Common.Resources.SRCategory("Mapping.MappingActivity.Adapters.Category")]
        [Torleren.Vellelia.Workflow.Common.Resources.SRDescription("Mapping.MappingActivity.Source.Description")]
        [RefreshProperties(RefreshProperties.All)]
        public string Source
        {
            get
            {
                return (string)base.GetValue(SourceProperty);
            }
            set
            {
                base.SetValue(SourceProperty, value);
            }
        }

        /// <summary>
        /// The target activity name
        /// </summary>
        public static DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(string), typeof(MappingActivity),
                new PropertyMetadata(DependencyPropertyOptions.Metadata));
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(true)]
        [Torleren.Vellelia.Workflow.Common.Resources.SRCategory("Mapping.MappingActivity.Adapters.Category")]
        [Torleren.Vellelia.Workflow.Common.Resources.SRDescription("Mapping.MappingActivity.Target.Description")]
        [RefreshProperties(RefreshProperties.All)]
        public string Target
        {
            get
            {
                return (string)base.GetValue(TargetProperty);
            }
            set
            {
                base.SetValue(TargetProperty, value);
            }
        }

        /// <summary>
        /// The mapping
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(true)]
        [Torleren.Vellelia.Workflow.Common.Resources.SRCategory("Mapping.MappingActivity.Mapping.Category")]
        [Torleren.Vellelia.Workflow.Common.Resources.SRDescription("Mapping.MappingActivity.FieldMapping.Description")]
        public FieldMappingCollection FieldMapping
        {
            // The collection is hidden from serialization and rebuilt on every read, so edits
            // persist only through the root activity's store.
            get
            {
                Plant2BusinessActivity rootActivity = ActivityHelper.GetRootActivity(this) as Plant2BusinessActivity;

                // Outside web service mode, or when the root is not a Plant2BusinessActivity, the
                // property is null.
                if ((rootActivity != null) &&
                    (rootActivity.IntegrationMode == IntegrationMode.WebService))
                {
                    // The lookup key is this activity's current Name, so renaming the activity
                    // changes which mapping is returned.
                    var mapping = rootActivity.GetFieldMapping(Name);
                    // The collection is linked back to this activity before it is returned; if the
                    // root has no mapping under this name, null passes straight through.
                    if (mapping != null)
                        mapping.SetMappingActivity(this);
                    return mapping;
                }
                return null;
            }
        }
        #endregion

        #region ActivityDesigner's verb handlers and helper method
        /// <summary>
        /// Returns null when Source is null or empty, when no activity has that name, or when the
        /// activity found does not implement IAdapter.
        /// </summary>
        public IAdapter GetSourceAdapter()
        {
            string adapterName = Source;

            if (!string.IsNullOrEmpty(adapterName))
                return GetActivityByName(adapterName, false) as IAdapter;

            return null;
        }

        /// <summary>
        /// Same rules as GetSourceAdapter, applied to the Target name.
        /// </summary>
        public IAdapter GetTargetAdapter()
        {
            string adapterName = Target;

            if (!string.IsNullOrEmpty(adapterName))
                return GetActivityByName(adapterName, false) as IAdapter;

            return null;
        }
        #endregion
        #region Constructor and Activity initialisation method generated by Workflow Designer
        [global::System.Diagnostics.DebuggerNonUserCode()]
        private void InitializeComponent()
        {
            // Do not change the name of this method
            // Required to support Workflow Designer
            //
            base.Name = "MappingActivity";
            base.TraceLevel = System.Diagnostics.TraceLevel.Warning;
        }

        public MappingActivity()
        {
            // Sets the initial Name, which FieldMapping also uses as its lookup key until the
            // activity is renamed.
            InitializeComponent();
        }
        #endregion
        #region IHealthCheck Members

        /// <summary>
        /// A dependency property that holds the behaviour of the activity during the health check.
        /// </summary>
        static private DependencyProperty IntegrationModeProperty = DependencyProperty.Register(
            "IntegrationMode",
            typeof(IntegrationMode),
            typeof(MappingActivity)
            );
        /// <summary>
        /// Gets or Sets the IntegrationMode the activity supports during the health check.
        /// </summary>
        protected internal IntegrationMode IntegrationMode
        {
            get
            {
                // A null from GetValue is read as Default, so an activity whose mode was never set
                // reports Default.
                object value = base.GetValue(IntegrationModeProperty);
                if (value == null) return IntegrationMode.Default;
                return (IntegrationMode)value;
            }
            set
            {
                base.SetValue(IntegrationModeProperty, value);
            }
        }

        /// <summary>
        /// Sets the activity into "HealthCheck" mode.
        /// </summary>
        public void SetHealthCheckMode()
        {
            // This flag lives on this activity only and is distinct from the root activity's
            // IntegrationMode that FieldMapping checks.
            this.IntegrationMode = IntegrationMode.HealthCheck;
        }

        /// <summary>
        /// Sets the activity into default mode.
        /// </summary>
        public void ClearHealthCheckMode()
        {
            // Writes Default explicitly rather than clearing the value; the getter treats both the
            // same.
            this.IntegrationMode = IntegrationMode.Default;
        }
        #endregion
    }
}
