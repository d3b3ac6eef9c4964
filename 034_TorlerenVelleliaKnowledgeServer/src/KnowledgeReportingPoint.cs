/*
 * Defines a sealed reporting-point item type for the knowledge area, together with the static
 * setup and per-item hooks that give each such item its fields, its library folder, its validation
 * and its data writes. InitializePropertyMaskSets registers one named PropertyMaskSet per
 * knowledge standard field. The Add…FieldDefinition methods later attach those sets by the same
 * names to new field definitions. When a reporting point is created, AddFieldsFolder adds a
 * "Fields" folder and fills it through AddStandardKnowledgeFieldDefinitions, and
 * CreateChildFolders adds a library that holds a diary. Each field either gets its full
 * configuration, under the standard knowledge item or in unit tests, or is linked by its
 * Definition to the field of the same name under that standard item. Inserts and updates of sample
 * data go to a KnowledgeDataManager obtained from the project's data repository.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.Knowledge.Server.Helper;
using Torleren.Vellelia.Server;
using Torleren.Vellelia.Knowledge.Server.DataDelivery;
using Torleren.Common.Globalization;
using Torleren.Common;
using System.ComponentModel;
using Torleren.Vellelia.General.Server.DataDelivery;
using Torleren.Vellelia.Framework.Validation;


namespace Torleren.Vellelia.Knowledge.Server
{
    /// <summary>
    /// Represents the knowledge reporting point.
    /// </summary>
    [ParentAllowed(typeof(ApplicationsFolder), true)]
    [NoChildrenAllowed]
    [ItemDisplay("Knowledge", "Reporting Points", "Resources.Icons.Knowledge.ico")]
    public sealed class KnowledgeReportingPoint : CaptureConditionReportingPoint
    {
        /// <summary>
        /// Icon image shared by every instance. It is loaded once in the static constructor and
        /// returned as is by IconBytes, so all instances get the same array reference.
        /// </summary>
        private static readonly byte[] iconBytes;

        /// <summary>
        /// Runs once, before first use of the type. It caches the icon and looks up the
        /// display-name strings of Memo, Topic, Sketch and Priority, ignoring the results. Those
        /// four are the fields whose mask sets take their resources from this server assembly and
        /// not from the ReportingPoint assembly.
        /// </summary>
        static KnowledgeReportingPoint()
        {
            // Cache the icon bytes to improve performance
            iconBytes = Torleren.Common.Globalization.AssemblyResources.GetIconBytes("Knowledge.ico");

            // Force to resolve the names for some fields.
            AssemblyResources.GetString("Knowledge.StandardField.Memo.DisplayName");
            AssemblyResources.GetString("Knowledge.StandardField.Topic.DisplayName");
            AssemblyResources.GetString("Knowledge.StandardField.Sketch.DisplayName");
            AssemblyResources.GetString("Knowledge.StandardField.Priority.DisplayName");
        }

        /// <summary>
        /// The constructor is private, so no code outside this class can construct an instance with
        /// new. It only passes the project and the backing item row to the base class.
        /// </summary>
        private KnowledgeReportingPoint(Project project, Torleren.Vellelia.Data.ItemRow itemDataRow)
            : base(project, itemDataRow)
        {
        }

        /// <summary>
        /// Gets the folder that contains fields associated with this reporting point.
        /// </summary>
        [Browsable(false)]
        public override FieldsFolder FieldsFolder
        {
            // Finds the fields folder by type, not by its "Fields" name. The first child of type
            // KnowledgeFieldsFolder wins, and if there is none the as-cast yields null.
            get { return GetFirstChildItemByType(typeof(KnowledgeFieldsFolder)) as FieldsFolder; }
        }

        /// <summary>
        /// Gets the icon bytes.
        /// </summary>
        /// <value>The icon bytes.</value>
        public override byte[] IconBytes
        {
            // Returns the array cached by the static constructor without reloading the resource.
            get { return iconBytes; }
        }

        /// <summary>
        /// Adds the standard fields and the standard knowledge fields to the fields folder.
        /// </summary>
        /// <param name="fieldsFolder">The fields folder.</param>
        public static void AddStandardKnowledgeFieldDefinitions(ApplicationsItem fieldsFolder)
        {
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || fieldsFolder.Parent == KnowledgeConfiguration.GetStandardItem(fieldsFolder.Project))
            {
                // Folder sits under the standard knowledge item, or unit tests are running: the
                // base standard fields are created with their own full configuration.
                ReportingPoint.AddStandardFieldDefinitions(fieldsFolder);
            }
            else
            {
                // Any other location: the base standard fields are created, and the standard
                // knowledge item is passed as the source they are tied to. The cast assumes
                // GetStandardItem returns an ApplicationsItem, and it throws InvalidCastException
                // otherwise.
                ReportingPoint.AddStandardFieldDefinitions(fieldsFolder, (ApplicationsItem)KnowledgeConfiguration.GetStandardItem(fieldsFolder.Project));
            }

            // Eleven knowledge fields follow the base ones, each created as a child of the folder
            // by its own Add method. Each method repeats the same standard-item test as above, so
            // a folder is either fully configured or fully linked, never a mix of the two.
            AddConfirmedByFieldDefinition(fieldsFolder);
            AddConfirmedDateTimeFieldDefinition(fieldsFolder);
            AddIsConfirmedFieldDefinition(fieldsFolder);
            AddSampleDateTimeFieldDefinition(fieldsFolder);
            AddDurationFieldDefinition(fieldsFolder);
            AddObjectIdFieldDefinition(fieldsFolder);
            AddEquipmentIdFieldDefinition(fieldsFolder);
            AddMemoFieldDefinition(fieldsFolder);
            AddTopicFieldDefinition(fieldsFolder);
            AddSketchFieldDefinition(fieldsFolder);
            AddPriorityFieldDefinition(fieldsFolder);
        }

        /// <summary>
        /// Builds and registers one PropertyMaskSet per knowledge standard field, eleven in all.
        /// Each set's name must match the resource string that the matching Add…FieldDefinition
        /// method passes to PropertyMaskSet.Add, because that string is the only link between them.
        /// Every set marks the same three read-only flags. The sets differ only in which property
        /// names they flag under Server or Client.
        /// </summary>
        internal static void InitializePropertyMaskSets()
        {
            // The first seven sets take their resources from the assembly that defines
            // ReportingPoint and reuse its General.StandardField identifiers.
            Assembly referenceAssembly = typeof(ReportingPoint).Assembly;
            // The last four sets (Memo, Topic, Sketch, Priority) take their resources from this
            // executing assembly and set no ResourcesIdentifier.
            Assembly serverAssembly = Assembly.GetExecutingAssembly();

            #region Confirmed by field definition

            // The name "Knowledge.StandardField.ConfirmedBy" is the key that
            // AddConfirmedByFieldDefinition uses.
            PropertyMaskSet confirmedByPMS = new PropertyMaskSet("Knowledge.StandardField.ConfirmedBy");
            confirmedByPMS.ResourcesAssembly = referenceAssembly;
            // Text for this set is looked up under the general ConfirmedBy identifier in the
            // reference assembly, not under the knowledge name above.
            confirmedByPMS.ResourcesIdentifier = "General.StandardField.ConfirmedBy";

            // These properties are readonly, can't be changed
            confirmedByPMS[PropertyFlags.ReadOnlyFullName] = true;
            confirmedByPMS[PropertyFlags.ReadOnlyDefinition] = true;
            confirmedByPMS[PropertyFlags.ReadOnlyVelleliaObjectId] = true;

            // Property names flagged under the Server scope. Each one is a separate name/flag pair
            // set on the same mask.
            confirmedByPMS[PropertyFlags.Server, "TableType"] = true;
            confirmedByPMS[PropertyFlags.Server, "DataType"] = true;
            confirmedByPMS[PropertyFlags.Server, "PasteInGrid"] = true;

            // Property names flagged under the Client scope. ConfirmedBy is the only set that
            // flags neither Expression nor CaptureDataWhen.
            confirmedByPMS[PropertyFlags.Client, "Action"] = true;
            confirmedByPMS[PropertyFlags.Client, "DataAvailabilityType"] = true;
            confirmedByPMS[PropertyFlags.Client, "HasBudget"] = true;
            confirmedByPMS[PropertyFlags.Client, "HasTarget"] = true;
            confirmedByPMS[PropertyFlags.Client, "HasTrendDirection"] = true;
            confirmedByPMS[PropertyFlags.Client, "RefreshValueOnCapture"] = true;

            // Register must run before any field definition is tied to this name through
            // PropertyMaskSet.Add.
            PropertyMaskSet.Register(confirmedByPMS);

            #endregion

            #region Confirmed datetime field definition

            // Same shape as ConfirmedBy, plus four more Client entries for date-time handling and
            // capture: IsDateTimeInUTC, UTCOffset, Expression and CaptureDataWhen.
            PropertyMaskSet confirmedDateTimePMS = new PropertyMaskSet("Knowledge.StandardField.ConfirmedDateTime");
            confirmedDateTimePMS.ResourcesAssembly = referenceAssembly;
            confirmedDateTimePMS.ResourcesIdentifier = "General.StandardField.ConfirmedDateTime";

            // These properties are readonly, can't be changed
            confirmedDateTimePMS[PropertyFlags.ReadOnlyFullName] = true;
            confirmedDateTimePMS[PropertyFlags.ReadOnlyDefinition] = true;
            confirmedDateTimePMS[PropertyFlags.ReadOnlyVelleliaObjectId] = true;

            confirmedDateTimePMS[PropertyFlags.Server, "TableType"] = true;
            confirmedDateTimePMS[PropertyFlags.Server, "DataType"] = true;
            confirmedDateTimePMS[PropertyFlags.Server, "PasteInGrid"] = true;

            confirmedDateTimePMS[PropertyFlags.Client, "Action"] = true;
            confirmedDateTimePMS[PropertyFlags.Client, "DataAvailabilityType"] = true;
            confirmedDateTimePMS[PropertyFlags.Client, "HasBudget"] = true;
            confirmedDateTimePMS[PropertyFlags.Client, "HasTarget"] = true;
            confirmedDateTimePMS[PropertyFlags.Client, "HasTrendDirection"] = true;
            confirmedDateTimePMS[PropertyFlags.Client, "RefreshValueOnCapture"] = true;
            confirmedDateTimePMS[PropertyFlags.Client, "IsDateTimeInUTC"] = true;
            confirmedDateTimePMS[PropertyFlags.Client, "UTCOffset"] = true;
            confirmedDateTimePMS[PropertyFlags.Client, "Expression"] = true;
            confirmedDateTimePMS[PropertyFlags.Client, "CaptureDataWhen"] = true;

            PropertyMaskSet.Register(confirmedDateTimePMS);

            #endregion

            #region IsConfirmed field definition

            // Mask set for the tri-state IsConfirmed field. It is the only one of the first seven
            // sets that flags AllowEdit under Server.
            PropertyMaskSet isConfirmedPMS = new PropertyMaskSet("Knowledge.StandardField.IsConfirmed");
            isConfirmedPMS.ResourcesAssembly = referenceAssembly;
            isConfirmedPMS.ResourcesIdentifier = "General.StandardField.IsConfirmed";

            // These properties are readonly, can't be changed
            isConfirmedPMS[PropertyFlags.ReadOnlyFullName] = true;
            isConfirmedPMS[PropertyFlags.ReadOnlyDefinition] = true;
            isConfirmedPMS[PropertyFlags.ReadOnlyVelleliaObjectId] = true;

            isConfirmedPMS[PropertyFlags.Server, "TableType"] = true;
            isConfirmedPMS[PropertyFlags.Server, "AllowEdit"] = true;
            isConfirmedPMS[PropertyFlags.Server, "DataType"] = true;
            isConfirmedPMS[PropertyFlags.Server, "PasteInGrid"] = true;

            isConfirmedPMS[PropertyFlags.Client, "Action"] = true;
            isConfirmedPMS[PropertyFlags.Client, "DataAvailabilityType"] = true;
            isConfirmedPMS[PropertyFlags.Client, "HasBudget"] = true;
            isConfirmedPMS[PropertyFlags.Client, "HasTarget"] = true;
            isConfirmedPMS[PropertyFlags.Client, "HasTrendDirection"] = true;
            isConfirmedPMS[PropertyFlags.Client, "RefreshValueOnCapture"] = true;
            isConfirmedPMS[PropertyFlags.Client, "Expression"] = true;
            isConfirmedPMS[PropertyFlags.Client, "CaptureDataWhen"] = true;

            PropertyMaskSet.Register(isConfirmedPMS);

            #endregion

            #region Duration field definition

            // Mask set for Duration. Unlike ConfirmedBy and ConfirmedDateTime, it also flags
            // FieldType under Client.
            PropertyMaskSet durationPMS = new PropertyMaskSet("Knowledge.StandardField.Duration");
            durationPMS.ResourcesAssembly = referenceAssembly;
            durationPMS.ResourcesIdentifier = "General.StandardField.Duration";

            // These properties are readonly, can't be changed
            durationPMS[PropertyFlags.ReadOnlyFullName] = true;
            durationPMS[PropertyFlags.ReadOnlyDefinition] = true;
            durationPMS[PropertyFlags.ReadOnlyVelleliaObjectId] = true;

            durationPMS[PropertyFlags.Server, "TableType"] = true;
            durationPMS[PropertyFlags.Server, "DataType"] = true;
            durationPMS[PropertyFlags.Server, "PasteInGrid"] = true;

            durationPMS[PropertyFlags.Client, "FieldType"] = true;
            durationPMS[PropertyFlags.Client, "Action"] = true;
            durationPMS[PropertyFlags.Client, "DataAvailabilityType"] = true;
            durationPMS[PropertyFlags.Client, "HasBudget"] = true;
            durationPMS[PropertyFlags.Client, "HasTarget"] = true;
            durationPMS[PropertyFlags.Client, "HasTrendDirection"] = true;
            durationPMS[PropertyFlags.Client, "RefreshValueOnCapture"] = true;
            durationPMS[PropertyFlags.Client, "Expression"] = true;
            durationPMS[PropertyFlags.Client, "CaptureDataWhen"] = true;

            PropertyMaskSet.Register(durationPMS);

            #endregion

            #region Sample datatime field definition

            PropertyMaskSet sampleDateTimePMS = new PropertyMaskSet("Knowledge.StandardField.SampleDateTime");
            sampleDateTimePMS.ResourcesAssembly = referenceAssembly;
            // The resource identifier here is General.StandardField.SamplePeriod, while the set's
            // own name uses SampleDateTime, so the two strings do not follow the same pattern.
            sampleDateTimePMS.ResourcesIdentifier = "General.StandardField.SamplePeriod";
            // These properties are readonly, can't be changed
            sampleDateTimePMS[PropertyFlags.ReadOnlyFullName] = true;
            sampleDateTimePMS[PropertyFlags.ReadOnlyDefinition] = true;
            sampleDateTimePMS[PropertyFlags.ReadOnlyVelleliaObjectId] = true;

            sampleDateTimePMS[PropertyFlags.Server, "TableType"] = true;
            sampleDateTimePMS[PropertyFlags.Server, "DataType"] = true;
            sampleDateTimePMS[PropertyFlags.Server, "PasteInGrid"] = true;

            sampleDateTimePMS[PropertyFlags.Client, "FieldType"] = true;
            sampleDateTimePMS[PropertyFlags.Client, "Action"] = true;
            sampleDateTimePMS[PropertyFlags.Client, "DataAvailabilityType"] = true;
            sampleDateTimePMS[PropertyFlags.Client, "HasBudget"] = true;
            sampleDateTimePMS[PropertyFlags.Client, "HasTarget"] = true;
            sampleDateTimePMS[PropertyFlags.Client, "HasTrendDirection"] = true;
            sampleDateTimePMS[PropertyFlags.Client, "RefreshValueOnCapture"] = true;
            sampleDateTimePMS[PropertyFlags.Client, "IsDateTimeInUTC"] = true;
            sampleDateTimePMS[PropertyFlags.Client, "UTCOffset"] = true;
            sampleDateTimePMS[PropertyFlags.Client, "CaptureDataWhen"] = true;

            PropertyMaskSet.Register(sampleDateTimePMS);

            #endregion

            #region EquipmentId field definition

            // Mask set for EquipmentId. It is the one set that flags AllowEdit under Client and
            // also ShowInGrid and ShowInDetails under Server.
            PropertyMaskSet equipmentIdPMS = new PropertyMaskSet("Knowledge.StandardField.EquipmentId");
            equipmentIdPMS.ResourcesAssembly = referenceAssembly;
            equipmentIdPMS.ResourcesIdentifier = "General.StandardField.EquipmentId";

            // These properties are readonly, can't be changed
            equipmentIdPMS[PropertyFlags.ReadOnlyFullName] = true;
            equipmentIdPMS[PropertyFlags.ReadOnlyDefinition] = true;
            equipmentIdPMS[PropertyFlags.ReadOnlyVelleliaObjectId] = true;

            equipmentIdPMS[PropertyFlags.Server, "TableType"] = true;
            equipmentIdPMS[PropertyFlags.Server, "DataType"] = true;
            equipmentIdPMS[PropertyFlags.Server, "PasteInGrid"] = true;
            equipmentIdPMS[PropertyFlags.Server, "ShowInGrid"] = true;
            equipmentIdPMS[PropertyFlags.Server, "ShowInDetails"] = true;

            equipmentIdPMS[PropertyFlags.Client, "FieldType"] = true;
            equipmentIdPMS[PropertyFlags.Client, "Action"] = true;
            equipmentIdPMS[PropertyFlags.Client, "DataAvailabilityType"] = true;
            equipmentIdPMS[PropertyFlags.Client, "AllowEdit"] = true;
            equipmentIdPMS[PropertyFlags.Client, "HasBudget"] = true;
            equipmentIdPMS[PropertyFlags.Client, "HasTarget"] = true;
            equipmentIdPMS[PropertyFlags.Client, "HasTrendDirection"] = true;
            equipmentIdPMS[PropertyFlags.Client, "RefreshValueOnCapture"] = true;
            equipmentIdPMS[PropertyFlags.Client, "Expression"] = true;
            equipmentIdPMS[PropertyFlags.Client, "CaptureDataWhen"] = true;

            PropertyMaskSet.Register(equipmentIdPMS);

            #endregion

            #region ObjectId field definition

            PropertyMaskSet objectIdPMS = new PropertyMaskSet("Knowledge.StandardField.ObjectId");
            objectIdPMS.ResourcesAssembly = referenceAssembly;
            objectIdPMS.ResourcesIdentifier = "General.StandardField.ObjectId";
            // These properties are readonly, can't be changed
            objectIdPMS[PropertyFlags.ReadOnlyFullName] = true;
            objectIdPMS[PropertyFlags.ReadOnlyDefinition] = true;
            objectIdPMS[PropertyFlags.ReadOnlyVelleliaObjectId] = true;

            objectIdPMS[PropertyFlags.Server, "TableType"] = true;
            objectIdPMS[PropertyFlags.Server, "DataType"] = true;
            // ObjectId is the only set that flags ColumnName and DisplayName, both under Server.
            objectIdPMS[PropertyFlags.Server, "ColumnName"] = true;
            objectIdPMS[PropertyFlags.Server, "DisplayName"] = true;
            objectIdPMS[PropertyFlags.Server, "PasteInGrid"] = true;

            objectIdPMS[PropertyFlags.Client, "FieldType"] = true;
            objectIdPMS[PropertyFlags.Client, "Action"] = true;
            objectIdPMS[PropertyFlags.Client, "DataAvailabilityType"] = true;
            objectIdPMS[PropertyFlags.Client, "HasBudget"] = true;
            objectIdPMS[PropertyFlags.Client, "HasTarget"] = true;
            objectIdPMS[PropertyFlags.Client, "HasTrendDirection"] = true;
            objectIdPMS[PropertyFlags.Client, "RefreshValueOnCapture"] = true;
            objectIdPMS[PropertyFlags.Client, "Expression"] = true;
            objectIdPMS[PropertyFlags.Client, "CaptureDataWhen"] = true;

            PropertyMaskSet.Register(objectIdPMS);

            #endregion

            #region Memo field definition

            PropertyMaskSet memoPMS = new PropertyMaskSet("Knowledge.StandardField.Memo");
            // Memo uses this assembly for its resources, which matches the Memo display-name
            // string resolved in the static constructor.
            memoPMS.ResourcesAssembly = serverAssembly;

            // These properties are readonly, can't be changed
            memoPMS[PropertyFlags.ReadOnlyFullName] = true;
            memoPMS[PropertyFlags.ReadOnlyDefinition] = true;
            memoPMS[PropertyFlags.ReadOnlyVelleliaObjectId] = true;

            memoPMS[PropertyFlags.Server, "TableType"] = true;
            memoPMS[PropertyFlags.Server, "DataType"] = true;

            // In the Memo, Topic, Sketch and Priority sets, PasteInGrid is flagged under Client.
            // The seven sets above flag it under Server.
            memoPMS[PropertyFlags.Client, "PasteInGrid"] = true;
            memoPMS[PropertyFlags.Client, "Action"] = true;
            memoPMS[PropertyFlags.Client, "DataAvailabilityType"] = true;
            memoPMS[PropertyFlags.Client, "HasBudget"] = true;
            memoPMS[PropertyFlags.Client, "HasTarget"] = true;
            memoPMS[PropertyFlags.Client, "HasTrendDirection"] = true;
            memoPMS[PropertyFlags.Client, "RefreshValueOnCapture"] = true;
            memoPMS[PropertyFlags.Client, "IsDateTimeInUTC"] = true;
            memoPMS[PropertyFlags.Client, "UTCOffset"] = true;
            memoPMS[PropertyFlags.Client, "Expression"] = true;
            memoPMS[PropertyFlags.Client, "CaptureDataWhen"] = true;
            memoPMS[PropertyFlags.Client, "DisplayFormat"] = true;
            memoPMS[PropertyFlags.Client, "Units"] = true;

            PropertyMaskSet.Register(memoPMS);

            #endregion

            #region Topic field definition

            PropertyMaskSet topicPMS = new PropertyMaskSet("Knowledge.StandardField.Topic");
            // Topic's flags are identical to Memo's. Only the name differs.
            topicPMS.ResourcesAssembly = serverAssembly;

            // These properties are readonly, can't be changed
            topicPMS[PropertyFlags.ReadOnlyFullName] = true;
            topicPMS[PropertyFlags.ReadOnlyDefinition] = true;
            topicPMS[PropertyFlags.ReadOnlyVelleliaObjectId] = true;

            topicPMS[PropertyFlags.Server, "TableType"] = true;
            topicPMS[PropertyFlags.Server, "DataType"] = true;

            topicPMS[PropertyFlags.Client, "PasteInGrid"] = true;
            topicPMS[PropertyFlags.Client, "Action"] = true;
            topicPMS[PropertyFlags.Client, "DataAvailabilityType"] = true;
            topicPMS[PropertyFlags.Client, "HasBudget"] = true;
            topicPMS[PropertyFlags.Client, "HasTarget"] = true;
            topicPMS[PropertyFlags.Client, "HasTrendDirection"] = true;
            topicPMS[PropertyFlags.Client, "RefreshValueOnCapture"] = true;
            topicPMS[PropertyFlags.Client, "IsDateTimeInUTC"] = true;
            topicPMS[PropertyFlags.Client, "UTCOffset"] = true;
            topicPMS[PropertyFlags.Client, "Expression"] = true;
            topicPMS[PropertyFlags.Client, "CaptureDataWhen"] = true;
            topicPMS[PropertyFlags.Client, "DisplayFormat"] = true;
            topicPMS[PropertyFlags.Client, "Units"] = true;

            PropertyMaskSet.Register(topicPMS);

            #endregion

            #region Sketch field definition

            PropertyMaskSet sketchPMS = new PropertyMaskSet("Knowledge.StandardField.Sketch");
            sketchPMS.ResourcesAssembly = serverAssembly;

            // These properties are readonly, can't be changed
            sketchPMS[PropertyFlags.ReadOnlyFullName] = true;
            sketchPMS[PropertyFlags.ReadOnlyDefinition] = true;
            sketchPMS[PropertyFlags.ReadOnlyVelleliaObjectId] = true;

            sketchPMS[PropertyFlags.Server, "TableType"] = true;
            sketchPMS[PropertyFlags.Server, "DataType"] = true;
            // Sketch is the only set that flags Filterable and ShowInGrid under Server.
            sketchPMS[PropertyFlags.Server, "Filterable"] = true;
            sketchPMS[PropertyFlags.Server, "ShowInGrid"] = true;

            sketchPMS[PropertyFlags.Client, "PasteInGrid"] = true;
            sketchPMS[PropertyFlags.Client, "Action"] = true;
            sketchPMS[PropertyFlags.Client, "DataAvailabilityType"] = true;
            sketchPMS[PropertyFlags.Client, "HasBudget"] = true;
            sketchPMS[PropertyFlags.Client, "HasTarget"] = true;
            sketchPMS[PropertyFlags.Client, "HasTrendDirection"] = true;
            sketchPMS[PropertyFlags.Client, "RefreshValueOnCapture"] = true;
            sketchPMS[PropertyFlags.Client, "IsDateTimeInUTC"] = true;
            sketchPMS[PropertyFlags.Client, "UTCOffset"] = true;
            sketchPMS[PropertyFlags.Client, "Expression"] = true;
            sketchPMS[PropertyFlags.Client, "CaptureDataWhen"] = true;
            sketchPMS[PropertyFlags.Client, "DisplayFormat"] = true;
            sketchPMS[PropertyFlags.Client, "Units"] = true;
            // For sketch field definition, can't change AllowedValues, AllowedValuesType
            // AssociatedModel, AssociatedModelValues
            sketchPMS[PropertyFlags.Client, "AllowedValues"] = true;
            sketchPMS[PropertyFlags.Client, "AllowedValuesType"] = true;
            sketchPMS[PropertyFlags.Client, "AssociatedModel"] = true;
            sketchPMS[PropertyFlags.Client, "AssociatedModelValues"] = true;

            PropertyMaskSet.Register(sketchPMS);

            #endregion

            #region Priority field definition

            PropertyMaskSet priorityPMS = new PropertyMaskSet("Knowledge.StandardField.Priority");
            // Priority's flags are identical to Memo's and Topic's. Its allowed values are set in
            // AddPriorityFieldDefinition.
            priorityPMS.ResourcesAssembly = serverAssembly;

            // These properties are readonly, can't be changed
            priorityPMS[PropertyFlags.ReadOnlyFullName] = true;
            priorityPMS[PropertyFlags.ReadOnlyDefinition] = true;
            priorityPMS[PropertyFlags.ReadOnlyVelleliaObjectId] = true;

            priorityPMS[PropertyFlags.Server, "TableType"] = true;
            priorityPMS[PropertyFlags.Server, "DataType"] = true;

            priorityPMS[PropertyFlags.Client, "PasteInGrid"] = true;
            priorityPMS[PropertyFlags.Client, "Action"] = true;
            priorityPMS[PropertyFlags.Client, "DataAvailabilityType"] = true;
            priorityPMS[PropertyFlags.Client, "HasBudget"] = true;
            priorityPMS[PropertyFlags.Client, "HasTarget"] = true;
            priorityPMS[PropertyFlags.Client, "HasTrendDirection"] = true;
            priorityPMS[PropertyFlags.Client, "RefreshValueOnCapture"] = true;
            priorityPMS[PropertyFlags.Client, "IsDateTimeInUTC"] = true;
            priorityPMS[PropertyFlags.Client, "UTCOffset"] = true;
            priorityPMS[PropertyFlags.Client, "Expression"] = true;
            priorityPMS[PropertyFlags.Client, "CaptureDataWhen"] = true;
            priorityPMS[PropertyFlags.Client, "DisplayFormat"] = true;
            priorityPMS[PropertyFlags.Client, "Units"] = true;

            PropertyMaskSet.Register(priorityPMS);

            #endregion
        }

        /// <summary>
        /// Populate a list with all the validators in the inheritance tree
        /// </summary>
        /// <param name="validators">The dictionary</param>
        protected override void PopulateValidators(Dictionary<Type, ItemTypeValidator> validators)
        {
            // Base validators are collected first, so this type's entry is added after those of
            // its base types.
            base.PopulateValidators(validators);

            // The key check makes the method safe to call more than once on the same dictionary.
            // Dictionary.Add would throw ArgumentException on a duplicate key.
            if (!validators.ContainsKey(typeof(KnowledgeReportingPoint)))
            {
                validators.Add(typeof(KnowledgeReportingPoint), new ReportingPointValidator<KnowledgeReportingPoint>());
            }
        }

        #region Verify standard fields' Add() methods

        /// <summary>
        /// Adds the ConfirmedBy child to the parent fields folder. Under the standard knowledge
        /// item, or in unit tests, it is configured in full. Elsewhere it points at the standard
        /// copy of the field.
        /// </summary>
        internal static void AddConfirmedByFieldDefinition(ApplicationsItem parent)
        {
            // The child is created before the branch, so it is added in both cases. Only its
            // configuration differs.
            CaptureConditionFieldDefinition fieldDefinition = parent.AddNew<CaptureConditionFieldDefinition>("ConfirmedBy");
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || parent.Parent == KnowledgeConfiguration.GetStandardItem(parent.Project))
            {
                string resource = "Knowledge.StandardField.ConfirmedBy";
                // Attaches the mask set registered under this name in InitializePropertyMaskSets.
                // The returned value replaces the old PropertyMaskSets value.
                fieldDefinition.PropertyMaskSets = PropertyMaskSet.Add(fieldDefinition.PropertyMaskSets, resource);
                fieldDefinition.DataType = typeof(string);
                fieldDefinition.ShowInGrid = false;
                fieldDefinition.TableType = TableType.NormalData;
                fieldDefinition.DisplayOrderGroup = 0;
                // Group 0 holds ConfirmedBy at index 60 and ConfirmedDateTime at index 70, so
                // ConfirmedBy is ordered first within that group.
                fieldDefinition.DisplayOrderIndex = 60;
                fieldDefinition.PasteInGrid = false;
                fieldDefinition.Visibility = PropertyVisibility.ReadOnly;
            }
            else
            {
                // The standard field is found by full name. For a standard item whose FullName is
                // "A.B", the key is "A.B.Standard Fields.ConfirmedBy". Every Add method builds its
                // key the same way, with its own field name at the end.
                fieldDefinition.Definition = parent.Project.AllItems[KnowledgeConfiguration.GetStandardItem(parent.Project).FullName + ".Standard Fields.ConfirmedBy"];
            }                    
        }

        internal static void AddConfirmedDateTimeFieldDefinition(ApplicationsItem parent)
        {
            CaptureConditionFieldDefinition fieldDefinition = parent.AddNew<CaptureConditionFieldDefinition>("ConfirmedDateTime");
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || parent.Parent == KnowledgeConfiguration.GetStandardItem(parent.Project))
            {
                string resource = "Knowledge.StandardField.ConfirmedDateTime";
                fieldDefinition.PropertyMaskSets = PropertyMaskSet.Add(fieldDefinition.PropertyMaskSets, resource);
                // Same pattern as ConfirmedBy, with a DateTime value placed next in group 0 at
                // index 70.
                fieldDefinition.DataType = typeof(DateTime);
                fieldDefinition.ShowInGrid = false;
                fieldDefinition.TableType = TableType.NormalData;
                fieldDefinition.DisplayOrderGroup = 0;
                fieldDefinition.DisplayOrderIndex = 70;
                fieldDefinition.PasteInGrid = false;
                fieldDefinition.Visibility = PropertyVisibility.ReadOnly;
            }
            else
            {
                fieldDefinition.Definition = parent.Project.AllItems[KnowledgeConfiguration.GetStandardItem(parent.Project).FullName + ".Standard Fields.ConfirmedDateTime"];
            }
        }

        internal static void AddIsConfirmedFieldDefinition(ApplicationsItem parent)
        {
            // IsConfirmed is a bool shown in the grid and hidden in details. It is filterable and
            // cannot be edited.
            CaptureConditionFieldDefinition fieldDefinition = parent.AddNew<CaptureConditionFieldDefinition>("IsConfirmed");
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || parent.Parent == KnowledgeConfiguration.GetStandardItem(parent.Project))
            {
                string resource = "Knowledge.StandardField.IsConfirmed";
                fieldDefinition.PropertyMaskSets = PropertyMaskSet.Add(fieldDefinition.PropertyMaskSets, resource);
                fieldDefinition.DataType = typeof(bool);
                fieldDefinition.ShowInGrid = true;
                fieldDefinition.ShowInDetails = false;
                // UsageType is a free string. Each field that sets one uses its own value:
                // "tristate", "memo", "sketch", "duration", "location" and "equipmentid".
                fieldDefinition.UsageType = "tristate";
                fieldDefinition.TableType = TableType.NormalData;
                fieldDefinition.AllowEdit = false;
                fieldDefinition.DisplayOrderGroup = 1;
                fieldDefinition.DisplayOrderIndex = 20;
                // The icon is read from the assembly that defines ApplicationsFolder, not from
                // this one.
                fieldDefinition.DisplayIconBytes = AssemblyResources.GetIconBytes(typeof(ApplicationsFolder).Assembly, "Confirmed.ico");
                fieldDefinition.Filterable = true;
                fieldDefinition.PasteInGrid = false;
                fieldDefinition.Visibility = PropertyVisibility.ReadOnly;
            }
            else
            {
                fieldDefinition.Definition = parent.Project.AllItems[KnowledgeConfiguration.GetStandardItem(parent.Project).FullName + ".Standard Fields.IsConfirmed"];
            }
        }

        internal static void AddSampleDateTimeFieldDefinition(ApplicationsItem parent)
        {
            // SampleDateTime opens display group 3 at index 20. The group continues with Duration
            // 30, ObjectId 40, EquipmentId 50, Priority 60, Topic 70, Memo 80 and Sketch 90.
            CaptureConditionFieldDefinition fieldDefinition = parent.AddNew<CaptureConditionFieldDefinition>("SampleDateTime");
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || parent.Parent == KnowledgeConfiguration.GetStandardItem(parent.Project))
            {
                string resource = "Knowledge.StandardField.SampleDateTime";
                fieldDefinition.PropertyMaskSets = PropertyMaskSet.Add(fieldDefinition.PropertyMaskSets, resource);
                fieldDefinition.DataType = typeof(DateTime);
                fieldDefinition.ShowInGrid = true;
                fieldDefinition.TableType = TableType.NormalData;
                fieldDefinition.DisplayOrderGroup = 3;
                fieldDefinition.DisplayOrderIndex = 20;
                fieldDefinition.DisplayFormat = Torleren.Vellelia.General.Common.Constants.FieldConstants.DisplayFormats.DateTime;
                // Summaries of this field count its values, while Duration sums them.
                fieldDefinition.SummaryType = Torleren.Vellelia.General.Common.Constants.FieldConstants.SummaryType.Count;
                fieldDefinition.Filterable = true;
                fieldDefinition.PasteInGrid = false;
                fieldDefinition.Visibility = PropertyVisibility.ReadOnly;
            }
            else
            {
                fieldDefinition.Definition = parent.Project.AllItems[KnowledgeConfiguration.GetStandardItem(parent.Project).FullName + ".Standard Fields.SampleDateTime"];
            }         
        }

        internal static void AddMemoFieldDefinition(ApplicationsItem parent)
        {
            // Memo and Sketch are created as KnowledgeFieldDefinition. The other nine are
            // CaptureConditionFieldDefinition.
            KnowledgeFieldDefinition fieldDefinition = parent.AddNew<KnowledgeFieldDefinition>("Memo");
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || parent.Parent == KnowledgeConfiguration.GetStandardItem(parent.Project))
            {
                string resource = "Knowledge.StandardField.Memo";
                fieldDefinition.PropertyMaskSets = PropertyMaskSet.Add(fieldDefinition.PropertyMaskSets, resource);
                fieldDefinition.DataType = typeof(string);
                fieldDefinition.ShowInGrid = false;
                fieldDefinition.ShowInDetails = false;
                fieldDefinition.UsageType = "memo";
                // Memo, Topic, Sketch and Priority use the DowntimeData table type. Their category
                // and subcategory are the defaults for that table type, taken in the project's
                // languages.
                fieldDefinition.Category = FieldDefinition.GetDefaultCategory(TableType.DowntimeData, parent.Project.Languages);
                fieldDefinition.SubCategory = FieldDefinition.GetDefaultSubCategory(TableType.DowntimeData, parent.Project.Languages);
                fieldDefinition.TableType = TableType.DowntimeData;
                fieldDefinition.DisplayOrderGroup = 3;
                fieldDefinition.DisplayOrderIndex = 80;
                fieldDefinition.PasteInGrid = false;
                fieldDefinition.Filterable = false;
                fieldDefinition.ShowInPreviewPane = false;
                // 5242880 is 5 × 1024 × 1024. Sketch uses the same limit.
                fieldDefinition.MaximumEditLength = 5242880;
                fieldDefinition.Visibility = PropertyVisibility.ReadOnly;
            }
            else
            {
                fieldDefinition.Definition = parent.Project.AllItems[KnowledgeConfiguration.GetStandardItem(parent.Project).FullName + ".Standard Fields.Memo"];
            }
        }

        internal static void AddTopicFieldDefinition(ApplicationsItem parent)
        {
            // Topic is a hidden, filterable string in the DowntimeData table. It is the only field
            // here that sets IsMandatory.
            CaptureConditionFieldDefinition fieldDefinition = parent.AddNew<CaptureConditionFieldDefinition>("Topic");
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || parent.Parent == KnowledgeConfiguration.GetStandardItem(parent.Project))
            {
                string resource = "Knowledge.StandardField.Topic";
                fieldDefinition.PropertyMaskSets = PropertyMaskSet.Add(fieldDefinition.PropertyMaskSets, resource);
                fieldDefinition.DataType = typeof(string);
                fieldDefinition.ShowInGrid = false;
                fieldDefinition.ShowInDetails = false;
                fieldDefinition.Category = FieldDefinition.GetDefaultCategory(TableType.DowntimeData, parent.Project.Languages);
                fieldDefinition.SubCategory = FieldDefinition.GetDefaultSubCategory(TableType.DowntimeData, parent.Project.Languages);
                fieldDefinition.TableType = TableType.DowntimeData;
                fieldDefinition.DisplayOrderGroup = 3;
                fieldDefinition.DisplayOrderIndex = 70;
                // IsMandatory is set to false explicitly, so the field does not have to be filled
                // in.
                fieldDefinition.IsMandatory = false;
                fieldDefinition.Filterable = true;
                fieldDefinition.Visibility = PropertyVisibility.ReadOnly;
            }
            else
            {
                fieldDefinition.Definition = parent.Project.AllItems[KnowledgeConfiguration.GetStandardItem(parent.Project).FullName + ".Standard Fields.Topic"];
            }

        }

        internal static void AddSketchFieldDefinition(ApplicationsItem parent)
        {
            // Sketch is a string with UsageType "sketch". It shares Memo's edit-length limit and
            // is hidden in grid, details and preview pane.
            KnowledgeFieldDefinition fieldDefinition = parent.AddNew<KnowledgeFieldDefinition>("Sketch");
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || parent.Parent == KnowledgeConfiguration.GetStandardItem(parent.Project))
            {
                string resource = "Knowledge.StandardField.Sketch";
                fieldDefinition.PropertyMaskSets = PropertyMaskSet.Add(fieldDefinition.PropertyMaskSets, resource);
                fieldDefinition.DataType = typeof(string);
                fieldDefinition.ShowInGrid = false;
                fieldDefinition.ShowInDetails = false;
                fieldDefinition.ShowInPreviewPane = false;
                // The AllowedValues and AssociatedModel entries in the Sketch mask set cover the
                // value-restriction properties of this field.
                fieldDefinition.UsageType = "sketch";
                fieldDefinition.Category = FieldDefinition.GetDefaultCategory(TableType.DowntimeData, parent.Project.Languages);
                fieldDefinition.SubCategory = FieldDefinition.GetDefaultSubCategory(TableType.DowntimeData, parent.Project.Languages);
                fieldDefinition.TableType = TableType.DowntimeData;
                fieldDefinition.DisplayOrderGroup = 3;
                fieldDefinition.DisplayOrderIndex = 90;
                fieldDefinition.PasteInGrid = false;
                fieldDefinition.Filterable = false;
                fieldDefinition.MaximumEditLength = 5242880;
                fieldDefinition.Visibility = PropertyVisibility.ReadOnly;
            }
            else
            {
                fieldDefinition.Definition = parent.Project.AllItems[KnowledgeConfiguration.GetStandardItem(parent.Project).FullName + ".Standard Fields.Sketch"];
            }
        }

        internal static void AddPriorityFieldDefinition(ApplicationsItem parent)
        {
            // Priority is a string field limited to a fixed list of values.
            CaptureConditionFieldDefinition fieldDefinition = parent.AddNew<CaptureConditionFieldDefinition>("Priority");
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || parent.Parent == KnowledgeConfiguration.GetStandardItem(parent.Project))
            {
                string resource = "Knowledge.StandardField.Priority";
                fieldDefinition.PropertyMaskSets = PropertyMaskSet.Add(fieldDefinition.PropertyMaskSets, resource);
                fieldDefinition.DataType = typeof(string);
                fieldDefinition.ShowInGrid = false;
                fieldDefinition.ShowInDetails = false;
                fieldDefinition.Category = FieldDefinition.GetDefaultCategory(TableType.DowntimeData, parent.Project.Languages);
                fieldDefinition.SubCategory = FieldDefinition.GetDefaultSubCategory(TableType.DowntimeData, parent.Project.Languages);
                fieldDefinition.TableType = TableType.DowntimeData;
                fieldDefinition.DisplayOrderGroup = 3;
                fieldDefinition.DisplayOrderIndex = 60;
                fieldDefinition.PasteInGrid = false;
                // A new collection is built on each call, so no two field definitions share one
                // list. The values are stored in the order High, Normal, Low.
                ComparableStringCollection allowedValues = new ComparableStringCollection();
                allowedValues.Add("High");
                allowedValues.Add("Normal");
                allowedValues.Add("Low");
                fieldDefinition.AllowedValues = allowedValues;
                fieldDefinition.Filterable = true;
                fieldDefinition.Visibility = PropertyVisibility.ReadOnly;
            }
            else
            {
                fieldDefinition.Definition = parent.Project.AllItems[KnowledgeConfiguration.GetStandardItem(parent.Project).FullName + ".Standard Fields.Priority"];
            }

        }

        internal static void AddDurationFieldDefinition(ApplicationsItem parent)
        {
            // Duration is an int count of seconds, as its Units string states. It is hidden in
            // both grid and details.
            CaptureConditionFieldDefinition fieldDefinition = parent.AddNew<CaptureConditionFieldDefinition>("Duration");
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || parent.Parent == KnowledgeConfiguration.GetStandardItem(parent.Project))
            {
                string resource = "Knowledge.StandardField.Duration";
                fieldDefinition.PropertyMaskSets = PropertyMaskSet.Add(fieldDefinition.PropertyMaskSets, resource);
                fieldDefinition.DataType = typeof(int);
                fieldDefinition.ShowInGrid = false;
                fieldDefinition.ShowInDetails = false;
                fieldDefinition.Units = "seconds";
                fieldDefinition.DisplayOrderGroup = 3;
                fieldDefinition.DisplayOrderIndex = 30;
                fieldDefinition.TableType = TableType.NormalData;
                // Summing gives the total seconds across rows. For example, rows of 30 and 90
                // summarize to 120.
                fieldDefinition.SummaryType = Torleren.Vellelia.General.Common.Constants.FieldConstants.SummaryType.Sum;
                fieldDefinition.UsageType = "duration";
                fieldDefinition.PasteInGrid = false;
                fieldDefinition.Visibility = PropertyVisibility.ReadOnly;
            }
            else
            {
                fieldDefinition.Definition = parent.Project.AllItems[KnowledgeConfiguration.GetStandardItem(parent.Project).FullName + ".Standard Fields.Duration"];
            }
        }

        internal static void AddObjectIdFieldDefinition(ApplicationsItem parent)
        {
            // ObjectId is a filterable string shown in the grid, with UsageType "location".
            CaptureConditionFieldDefinition fieldDefinition = parent.AddNew<CaptureConditionFieldDefinition>("ObjectId");
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || parent.Parent == KnowledgeConfiguration.GetStandardItem(parent.Project))
            {
                string resource = "Knowledge.StandardField.ObjectId";
                fieldDefinition.PropertyMaskSets = PropertyMaskSet.Add(fieldDefinition.PropertyMaskSets, resource);
                fieldDefinition.DataType = typeof(string);
                fieldDefinition.ShowInGrid = true;
                fieldDefinition.TableType = TableType.NormalData;
                fieldDefinition.DisplayOrderGroup = 3;
                fieldDefinition.DisplayOrderIndex = 40;
                fieldDefinition.Filterable = true;
                fieldDefinition.UsageType = "location";
                fieldDefinition.PasteInGrid = false;
                fieldDefinition.Visibility = PropertyVisibility.ReadOnly;
            }
            else
            {
                fieldDefinition.Definition = parent.Project.AllItems[KnowledgeConfiguration.GetStandardItem(parent.Project).FullName + ".Standard Fields.ObjectId"];
            }
        }

        internal static void AddEquipmentIdFieldDefinition(ApplicationsItem parent)
        {
            // EquipmentId is the only field here stored in the Equipment table type. It cannot be
            // edited and is hidden in grid and details.
            CaptureConditionFieldDefinition fieldDefinition = parent.AddNew<CaptureConditionFieldDefinition>("EquipmentId");
            // Only overrides it when this item is under the Standard Knowledge folder, or unit testing
            if (UserSettings.UnitTesting || parent.Parent == KnowledgeConfiguration.GetStandardItem(parent.Project))
            {
                string resource = "Knowledge.StandardField.EquipmentId";
                fieldDefinition.PropertyMaskSets = PropertyMaskSet.Add(fieldDefinition.PropertyMaskSets, resource);
                fieldDefinition.DataType = typeof(string);
                fieldDefinition.ShowInGrid = false;
                fieldDefinition.TableType = TableType.Equipment;
                fieldDefinition.DisplayOrderGroup = 3;
                fieldDefinition.DisplayOrderIndex = 50;
                fieldDefinition.AllowEdit = false;
                fieldDefinition.PasteInGrid = false;
                fieldDefinition.ShowInDetails = false;
                fieldDefinition.Visibility = PropertyVisibility.ReadOnly;
                fieldDefinition.UsageType = "equipmentid";
            }
            else
            {
                fieldDefinition.Definition = parent.Project.AllItems[KnowledgeConfiguration.GetStandardItem(parent.Project).FullName + ".Standard Fields.EquipmentId"];
            }
        }

        /// <summary>
        /// Adds a capture condition to the condition folder.
        /// </summary>
        [MenuCommand("Add 'Capture' Condition", 2)]
        public void AddCaptureCondition()
        {
            // The conditions folder is looked up by its localized name from the ConditionsFolder
            // assembly's resources. The child must carry exactly that name, and the cast throws
            // InvalidCastException if the item found is not a ConditionsFolder.
            ConditionsFolder conditionsFolder = (ConditionsFolder)Items[AssemblyResources.GetString(
                (typeof(ConditionsFolder)).Assembly, "ConditionsFolder.Name")];
            // The new condition is added by the folder itself. This command only locates the
            // folder.
            conditionsFolder.AddCondition();        
        }

        #endregion

        #region Abstract/Virtual methods

        /// <summary>
        /// Do nothing implementation.
        /// Knowledge reporting point doesn't have late bound data.
        /// </summary>
        /// <param name="project"></param>
        protected override void AddLateBoundDataFolder(Project project)
        {
        }

        /// <summary>
        /// Base validation always runs. The library check is added only once the item has finished
        /// initializing.
        /// </summary>
        protected override bool OnValidate()
        {
            bool isValid = base.OnValidate();
            // While Initializing is set, child folders may not exist yet, so the library check is
            // skipped.
            if (!Initializing)
            {
                // &= does not short-circuit, so the library check runs and writes its trace
                // message even when the base validation has already failed.
                isValid &= hasValidLibraryFolder();            
            }
            return isValid; 
        }

        /// <summary>
        /// Always returns true in case of Knowledge reporting point
        /// Knowledge reporting point doesn't have late bound data.
        /// </summary>
        /// <returns></returns>
        protected override bool HasValidLateBoundDataFolder()
        {
            // Pairs with the empty AddLateBoundDataFolder. No late-bound folder is created, so its
            // check always passes.
            return true;
        }

        /// <summary>
        /// Adds the fields folder for this reporting point.
        /// It includes the standard fields and the standard knowledge fields.
        /// </summary>
        /// <param name="project">The project.</param>
        protected override void AddFieldsFolder(Project project)
        {
            // The folder is named "Fields". The FieldsFolder property finds it later by type, not
            // by this name.
            KnowledgeFieldsFolder fields = AddNew<KnowledgeFieldsFolder>("Fields");
            // Runs in the same call that creates the folder, so a new reporting point gets its
            // standard and knowledge fields right away.
            AddStandardKnowledgeFieldDefinitions(fields);
        }

        /// <summary>
        /// Create child folders.
        /// </summary>
        protected override void CreateChildFolders()
        {
            // Base folders are created first and the library second. On a new item this adds the
            // single Library that hasValidLibraryFolder expects.
            base.CreateChildFolders();
            // The Project property is passed, but addLibraryFolder does not use its parameter.
            addLibraryFolder(Project);
        }        

        /// <summary>
        /// Insert the data into the knowledge data tables.
        /// </summary>
        /// <param name="data">The edited data.</param>
        /// <returns>The number of records inserted.</returns>
        protected override int OnInsertSampleData(EditedDataDescriptorCollection data)
        {
            // The data repository is fetched per call and used as an IServiceProvider.
            IServiceProvider serviceProvider = DataRepository.GetDataRepository(Project);
            // GetService returns null when no KnowledgeDataManager is registered. The cast lets
            // null through, and the next line then throws NullReferenceException.
            KnowledgeDataManager dataManager = (KnowledgeDataManager)serviceProvider.GetService(typeof(KnowledgeDataManager));

            // The manager does the write and returns how many records it inserted. If it throws,
            // the notification below is skipped.
            int updateCount = dataManager.InsertKnowledgeSet(data);

            // Notify late bound data that the data was updated.
            NotifyLateBoundDataOfEditedData(data);
            // The count is returned after listeners were notified, so callers see the result only
            // once the notification is done.
            return updateCount;
        }

        /// <summary>
        /// Update the knowledge data tables.
        /// </summary>
        /// <param name="data">The edited data.</param>
        /// <returns>The number of records updated.</returns>
        protected override int OnUpdateSampleData(EditedDataDescriptorCollection data)
        {
            // Same lookup as in OnInsertSampleData, with the same null behavior.
            IServiceProvider serviceProvider = DataRepository.GetDataRepository(Project);
            KnowledgeDataManager dataManager = (KnowledgeDataManager)serviceProvider.GetService(typeof(KnowledgeDataManager));

            // Writes updates through the manager, then notifies listeners exactly as the insert
            // path does.
            int updateCount = dataManager.UpdateKnowledgeData(data);

            // Notify late bound data that the data was updated.
            NotifyLateBoundDataOfEditedData(data);
            return updateCount;
        }

        /// <summary>
        /// Builds the data submission by adding the record to system tables.
        /// </summary>
        /// <param name="dataSubmission">The data submission.</param>
        protected override ReportingPointDataSubmission BuildDataSubmission(DateTime captureTime,
            TimeSpan duration, ReportingPointDataSubmission dataSubmission)
        {
            // A submission is only created here when the caller passes none. A non-null submission
            // goes to the base unchanged, and its Duration is not set here.
            if (dataSubmission == null)
            {
                // The new submission is tied to this reporting point's FullName and to the capture
                // time. The duration is stored on it right after.
                dataSubmission = new KnowledgeDataSubmission(captureTime, FullName);
                ((KnowledgeDataSubmission)dataSubmission).Duration = duration;
            }
            // The base method always runs last, on either the new or the given submission, and its
            // result is returned.
            return base.BuildDataSubmission(captureTime, duration, dataSubmission);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Adds a Library child named "Library" under the system-update change context and gives it
        /// a diary. The project parameter is not read.
        /// </summary>
        private void addLibraryFolder(Project project)
        {
            Library library = AddNew<Library>("Library",
                                                 ChangeContext.SystemUpdate);

            // The diary is added right after the library, so a freshly created library always has
            // one.
            library.AddDiary();
        }

        /// <summary>
        /// Counts Library children. Exactly one makes the item valid. Zero or more than one writes
        /// a diagnostic trace message and makes it invalid.
        /// </summary>
        private bool hasValidLibraryFolder()
        {
            int count = 0;
            foreach (Item item in Items)
            {
                // Non-Library children, for example the fields folder, are ignored by the count.
                if (item != null && item is Library)
                {
                    count++;
                }
            }
            // Duplicates fail as well. Two Library children give count 2, which is not 1.
            bool isValid = (count == 1);
            if (!isValid)
            {
                // The message is a failed ValidateDiagnosticMessage for this item. Its text comes
                // from the InvalidLibraryFolder resource.
                WriteTraceMessage(new ValidateDiagnosticMessage(false, this,
                    AssemblyResources.GetString("ReportingPoint.InvalidLibraryFolder.Error")));
            }
            return isValid;
        }

        #endregion
    }
}
