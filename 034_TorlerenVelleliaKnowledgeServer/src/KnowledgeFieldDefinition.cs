using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Framework.ItemReplication;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Enums;
using Torleren.Vellelia.General.Server;
using Torleren.Common.Globalization;
using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Torleren.Vellelia.Knowledge.Server
{
    /// <summary>
    /// Defines the server-side description of a knowledge field.
    /// </summary>
    [ItemDisplay("Field", "Items", "Resources.Icons.KnowledgeField.ico")]
    [ParentAllowed(typeof(KnowledgeFieldsFolder))]
    [ChildAllowed(typeof(ThresholdRange))]
    public class KnowledgeFieldDefinition : CaptureConditionFieldDefinition,
        IKnowledgeFieldDefinition
    {
        /// <summary>
        /// The name of the <see cref="FieldType">FieldType</see> configuration property.
        /// </summary>
        private const string fieldTypePropertyName = "FieldType";
        /// <summary>
        /// The name of the <see cref="Filterable">Filterable</see> configuration property.
        /// </summary>
        private const string filterablePropertyName = "Filterable";
        /// <summary>
        /// The name of the <see cref="ShowInPreviewPane">ShowInPreviewPane</see> configuration property.
        /// </summary>
        private const string showInPreviewPanePropertyName = "ShowInPreviewPane";

        /// <summary>
        /// The icon bytes.
        /// </summary>
        private static readonly byte[] iconBytes =
            AssemblyResources.GetIconBytes("KnowledgeField.ico");

        /// <summary>
        /// Initialises a new instance of the <see cref="KnowledgeFieldDefinition"/> class with the specified project and data row.
        /// </summary>
        /// <param name="project">The project the knowledge field is defined in.</param>
        /// <param name="itemDataRow">An <see cref="ItemRow">ItemRow</see> containing the knowledge field configuration.</param>
        protected KnowledgeFieldDefinition(Project project, ItemRow itemDataRow)
            : base(project, itemDataRow)
        { }

        /// <summary>
        /// Gets or sets a value indicating whether this instance's value is the ID of a related item.
        /// </summary>
        /// <value><c>true</c> if this instance's value is the ID of a related item; otherwise, <c>false</c>.</value>
        [ConfigProperty]
        [DefaultValue(KnowledgeFieldType.Other)]
        [RefreshProperties(RefreshProperties.All)]
        [Category("Behavior")]
        [Description("KnowledgeFieldDefinition.FieldType.Description")]
        public KnowledgeFieldType FieldType
        {
            // The cast assumes the stored value is a KnowledgeFieldType; the default of Other is
            // declared by the DefaultValue attribute on this property.
            get { return (KnowledgeFieldType)ConfigProperties[fieldTypePropertyName]; }
            set { ConfigProperties[fieldTypePropertyName] = value; }
        }

        /// <summary>
        /// Gets the icon bytes associated with the field definition.
        /// </summary>
        /// <value>The icon bytes.</value>
        public override byte[] IconBytes
        {
            get { return iconBytes; }
        }

        /// <summary>
        /// Gets a value indicating whether the <b>DataAvailabilityType</b> property should be shown in the property grid.
        /// </summary>
        /// <value><c>true</c> if the <b>DataAvailabilityType</b> property is to be shown in the property grid; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public override bool DataAvailabilityTypeBrowsable
        {
            get
            {
                // The data availability setting is only offered when the field has no calculation
                // type, so a calculated field cannot also pick an availability type.
                return base.DataAvailabilityTypeBrowsable
                    && CalculationType == FieldCalculationType.None;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance's accumulator threshold is browsable.
        /// </summary>
        /// <value><c>true</c> if this instance's accumulator threshold browsable; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public override bool AccumulatorThresholdBrowsable
        {
            get
            {
                // The threshold is shown only when the field could be an accumulator and is
                // actually set to one; either condition alone hides it.
                return IsPossibleAccumulator()
                    && CalculationType == FieldCalculationType.Accumulator;
            }
        }

        /// <summary>
        /// Gets or sets the calculation type of this knowledge field.
        /// </summary>
        /// <value>The calculation type of this knowledge field.</value>
        [ConfigProperty]
        [DefaultValue(FieldCalculationType.None)]
        [TypeConverter(typeof(FieldCalculationTypeConverter))]
        [FieldCalculationTypeEntry(FieldCalculationType.Accumulator, FieldCalculationType.RunningHours)]
        [RefreshProperties(RefreshProperties.All)]
        [Category("Behavior")]
        [Description("KnowledgeFieldDefinition.CalculationType.Description")]
        public override FieldCalculationType CalculationType
        {
            // This override exists to attach the attributes that limit the choices to Accumulator
            // and RunningHours; the stored value is still kept by the base class.
            get { return base.CalculationType; }
            set { base.CalculationType = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the <b>CalculationType</b> property should be shown in the property grid.
        /// </summary>
        /// <value><c>true</c> if the <b>CalculationType</b> property is to be shown in the property grid; otherwise, <c>false</c>.</value>
        [Browsable(false)]
        public override bool CalculationTypeBrowsable
        {
            // A calculation type is only offered for fields whose action is Set.
            get { return Action == ActionType.Set; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is a filterable item in views.
        /// If this is set to <c>true</c> then the field will be loaded in the field filter list for this item
        /// </summary>
        /// <value><c>true</c> if this instance is filterable; otherwise, <c>false</c>.</value>
        [ConfigProperty]
        [DefaultValue(false)]
        public override bool Filterable
        {
            // The cast assumes the config entry always holds a bool; the declared default is
            // false.
            get { return (bool)ConfigProperties[filterablePropertyName]; }
            set { ConfigProperties[filterablePropertyName] = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the field should be shown in the preview pane
        /// or not. Only relevant if ShowInGrid is true
        /// </summary>
        /// <value>
        /// <c>true</c> if the field should be shown in the preview pane in the
        /// case that ShowInGrid is true; otherwise, <c>false</c>.
        /// </value>
        [ConfigProperty]
        [DefaultValue(true)]
        [Category("KnowledgeFieldDefinition.Display.Category")]
        [Description("KnowledgeFieldDefinition.ShowInPreviewPane.Description")]
        public virtual bool ShowInPreviewPane
        {
            // The cast assumes the config entry always holds a bool; the declared default is true,
            // which matches the value the 5243 upgrade registers for this property.
            get { return (bool)ConfigProperties[showInPreviewPanePropertyName]; }
            set { ConfigProperties[showInPreviewPanePropertyName] = value; }
        }

        /// <summary>
        /// Indicates if the TableType is readonly
        /// </summary>
        /// <returns><c>true</c> if table type is readonly; otherwise, <c>false</c>.</returns>
        public bool TableTypeReadOnly()
        {
            // Always true, so the table type of a knowledge field can never be edited.
            return true;
        }

        /// <summary>
        /// Gets or sets the type of the string.
        /// </summary>
        /// <value>The type of the string.</value>
        [Category("KnowledgeFieldDefinition.Behavior.Category"), ConfigProperty,
        Description("KnowledgeFieldDefinition.StringType.Description"),
        Editor(typeof(UITypeEditor), typeof(UITypeEditor)), TypeConverter]
        [DefaultValue(typeof(StringType), "String"), RefreshProperties(RefreshProperties.All)]
        public override StringType StringType
        {
            // This override exists to attach the property grid attributes; the value is kept by
            // the base class.
            get { return base.StringType; }
            set { base.StringType = value; }
        }

        /// <summary>
        /// determines whether the field is a valid Field Id based on the defined field type and field id type
        /// </summary>
        /// <returns>bool to represent whether or not the field is a field id</returns>
        public override bool IsFieldID()
        {
            // A field counts as a field ID by its FieldType alone.
            return this.FieldType == KnowledgeFieldType.ID;
        }

        /// <summary>
        /// Gets the field descriptor for the field value of the item.
        /// </summary>
        /// <param name="fdValue">Field definition for the value to describe.</param>
        /// <returns>The field descriptor for the field value of the item.</returns>
        protected override FieldDescriptor GetFieldValueFieldDescriptor(IFieldDefinition fdValue)
        {
            // The base descriptor is filled first and then given the knowledge settings, so these
            // values replace whatever the base set.
            FieldDescriptor fieldDescriptor = base.GetFieldValueFieldDescriptor(fdValue);
            fieldDescriptor.FieldType = FieldType.ToString();
            // The sub type is only written for ID fields; for every other type it stays as the
            // base descriptor left it.
            if (FieldType == KnowledgeFieldType.ID)
            {
                fieldDescriptor.FieldSubType = FieldIDType.ToString();
            }
            // The preview pane flag is copied even when ShowInGrid is false, although the property
            // comment says it only matters when ShowInGrid is true.
            fieldDescriptor.ShowInPreviewPane = this.ShowInPreviewPane;
            return fieldDescriptor;
        }

        #region IKnowledgeFieldDefinition Members
        /// <summary>
        /// Gets or sets the accumulator threshold value.
        /// </summary>
        /// <value>The accumulator threshold value.</value>
        object IKnowledgeFieldDefinition.AccumulatorThreshold
        {
            // The explicit interface member passes straight through to the accumulator threshold
            // the class already has, so both ways of access share one value.
            get { return this.AccumulatorThreshold; }
            set { this.AccumulatorThreshold = value; }
        }
        #endregion
    }
}
