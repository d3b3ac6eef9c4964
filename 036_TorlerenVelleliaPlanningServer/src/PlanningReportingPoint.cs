/*
 * Turns a planning area into a reporting point that keeps two recipe schema names, creates its own
 * actions and fields folders, and reads and writes planning sets through the planning data
 * manager. A state change goes through RequestRecordStateChange. It asks the record state manager
 * whether the change is allowed. For the active state it also checks the product and machine
 * recipes and runs the sorted download actions, then writes either the requested state or the
 * error state. Ordinary updates pass through updateSampleData, which may replace State with the
 * manager's next valid state. Static helpers create the standard planning field definitions and
 * register a property mask for each one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Framework.Validation;
using Torleren.Vellelia.Planning.Recipe.Server;
using Torleren.Vellelia.Planning.Server.Helper;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.Data;

using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Constants;
using Torleren.Vellelia.General.Common.Helper;
using Torleren.Vellelia.General.Server.Helper;

using Torleren.Vellelia.Server;

using Torleren.Common;
using Torleren.Common.Globalization;

using Autofac;

using Torleren.Vellelia.UIElements;

using Torleren.Vellelia.General.Common.Data;
using Torleren.Vellelia.General.Server.RecordStates;
using Torleren.PelnoVik.RuntimeConfiguration;

namespace Torleren.Vellelia.Planning.Server
{
    /// <summary>
    /// Planning Reporting Point, which represents a planning and scheduling area 
    /// at a site at which events can transpire while processing work, where the 
    /// source of those events may be a machine, a device or a person.
    /// </summary>
	[ParentAllowed(typeof(Project))]
	[ParentAllowed(typeof(ApplicationsFolder), true)]
	[ItemDisplay("Planning", "Reporting Points", @"Resources.Icons.PlanningReportingPoint.ico")]
    [NoChildrenAllowed]
    public sealed class PlanningReportingPoint : ReportingPoint, IValidate
    {
        #region Constructor

        /// <summary>
        /// Looks up the display-name resource of each standard planning field once, when the type
        /// is first touched. The returned strings are not kept, so nothing in this class depends on
        /// these results.
        /// </summary>
        static PlanningReportingPoint()
        {
            AssemblyResources.GetString("Planning.StandardField.State.DisplayName");
            AssemblyResources.GetString("Planning.StandardField.StateChangedBy.DisplayName");
            AssemblyResources.GetString("Planning.StandardField.StateChangedDateTime.DisplayName");
            AssemblyResources.GetString("Planning.StandardField.PlannedStartDateTime.DisplayName");
            AssemblyResources.GetString("Planning.StandardField.PlannedEndDateTime.DisplayName");
            AssemblyResources.GetString("Planning.StandardField.ActualStartDateTime.DisplayName");
            AssemblyResources.GetString("Planning.StandardField.ActualEndDateTime.DisplayName");
            AssemblyResources.GetString("Planning.StandardField.ActivityId.DisplayName");
            AssemblyResources.GetString("Planning.StandardField.Product.DisplayName");
            AssemblyResources.GetString("Planning.StandardField.RequiredQuantity.DisplayName");
            AssemblyResources.GetString("Planning.StandardField.RequiredQuantityUnits.DisplayName");
        }

        /// <summary>
        /// Creates an instance of <see cref="PlanningReportingPoint"/>.
        /// </summary>
        /// <param name="project"> Root project object. </param>
        private PlanningReportingPoint(Project project, ItemRow itemDataRow)
            : base(project, itemDataRow)
        {
        }

        #endregion

        #region Validation

        /// <summary>
        /// Validates the object.
        /// </summary>
        /// <param name="messageData">Returns any messages.</param>
        /// <returns>True if valid.</returns>
        public bool Validate(ref MessageDataDescriptor messageData)
        {
            // Both checks use a non-short-circuit &=, so the cross-schema check still runs and
            // adds its warnings when the first check has already failed.
            bool isValid = true;

            isValid &= validateRecipeSchemas(messageData);
            isValid &= validateCrossRecipeSchemas(messageData);

            return isValid;
        }

        #endregion Validation

        #region Properties

        [Browsable(false)]
        public override FieldsFolder FieldsFolder
        {
            get
            {
                // Returns the first PlanningFieldsFolder child. The result is null when there is
                // none, because the as-cast yields null rather than throwing.
                return GetFirstChildItemByType(typeof(PlanningFieldsFolder)) as FieldsFolder;
            }
        }

        /// <summary>
        /// Keys under which the two schema names are stored in ConfigProperties. The getters read
        /// these keys and the setters write them.
        /// </summary>
        private const string recipeSchemaPropertyName = "RecipeSchema";
        private const string machineRecipeSchemaPropertyName = "MachineRecipeSchema";

		/// <summary>
		/// The name of the recipe schema used by this planning area for product/resource recipes.
		/// </summary>
        [DefaultValue("")]
        [Category("PlanningReportingPoint.Recipe.Category")]
        [ConfigProperty]
        [Description("PlanningReportingPoint.RecipeSchema.Description")]
        [MergableProperty(false)]
        [ItemSelector(typeof(RecipeSchema))]
        [Editor(typeof(ItemSelectorEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string RecipeSchema
        {
            get
            {
                // The setter never stores null here, which is what lets hasRecipeSchema and
                // onRecipeSchemaChanged call Length on this value.
                return (string)ConfigProperties[recipeSchemaPropertyName];
            }

            set
            {
                // A null is stored as an empty string. The value is then read back through the
                // getter and handed on as a product recipe (isMachineRecipe false).
                ConfigProperties[recipeSchemaPropertyName] = value ?? string.Empty;
                onRecipeSchemaChanged(RecipeSchema, false);
            }
        }

		/// <summary>
		/// The name of the recipe schema used by this planning area for machine/equipment recipes.
		/// </summary>
        [ConfigProperty]
        [DefaultValue("")]
        [Category("PlanningReportingPoint.Recipe.Category")]
        [Description("PlanningReportingPoint.MachineRecipeSchema.Description")]
        [MergableProperty(false)]
        [ItemSelector(typeof(RecipeSchema))]
        [Editor(typeof(ItemSelectorEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string MachineRecipeSchema
        {
            get
            {
                return (string)ConfigProperties[machineRecipeSchemaPropertyName];
            }

            set
            {
                // Same handling as RecipeSchema, but isMachineRecipe is true, so the single
                // MachineRecipe child is created or rebound as well.
                ConfigProperties[machineRecipeSchemaPropertyName] = value ?? string.Empty;
                onRecipeSchemaChanged(MachineRecipeSchema, true);
            }
        }

        #endregion Properties

        #region Private event handlers

        /// <summary>
        /// When the recipe schema changes, reset the RecipeItem subitems.
        /// </summary>
        /// <param name="recipeSchemaName"></param>
        /// <param name="isMachineRecipe">True if the RecipeSchema is to be used for recipes
        /// which are specific to Resources.</param>
        private void onRecipeSchemaChanged(string recipeSchemaName, bool isMachineRecipe)
        {
            // Runs only on the client and only for a non-empty name. Clearing a schema to ""
            // changes the setting but leaves recipes and download actions untouched.
            if (Project.IsClient && recipeSchemaName.Length > 0)
            {
                // The name is resolved through the project indexer. A missing item, or an item
                // that is not a RecipeSchema, gives null and the whole update is skipped.
                var recipeSchema = Project[recipeSchemaName] as RecipeSchema;

                if (recipeSchema != null)
                {
                    RecipeDownloadAction actionItem;

                    if (isMachineRecipe)
                    {
                        // Both branches fetch the matching download action from this point's
                        // actions folder, so the folder created in OnCreated must already exist.
                        actionItem = MachineRecipeDownloadAction.GetMachineRecipeDownloadAction(
                            getActionsFolder(), true);
                        // With zero MachineRecipe children one is created and bound to the schema.
                        // With exactly one it is rebound. With two or more none is changed, but
                        // the action parameters below are still refreshed.
                        var items = GetItemsByType(typeof(MachineRecipe));

                        if (items.Count == 0)
                        {
                            // Create the Machine Recipe item all resources will get their recipe from
                            var machineRecipe = AddNew<MachineRecipe>("MachineRecipe");
                            machineRecipe.RecipeSchema = MachineRecipeSchema;
                        }
                        else if (items.Count == 1)
                        {
                            // In this version only a single machine recipe is available
                            ((MachineRecipe)items[0]).RecipeSchema = MachineRecipeSchema;
                        }
                    }
                    else
                    {
                        actionItem = RecipeDownloadAction.GetRecipeDownloadAction(
                            getActionsFolder(), true);
                    }

                    // Populate the parameters used by any download action requests
                    if (actionItem != null)
                    {
                        // Refreshes the download action's parameters from the newly chosen schema.
                        // A null action leaves nothing to refresh.
                        actionItem.PopulateParameters(recipeSchema);
                    }
                }
            }
        }

        /// <summary>
        /// True as soon as a product schema name is set, whether or not it resolves.
        /// canChangeToActiveState reports a name that does not resolve as a separate warning.
        /// </summary>
        private bool hasRecipeSchema
        {
            get { return RecipeSchema.Length > 0; }
        }

        private bool hasMachineRecipeSchema
        {
            // The machine-recipe counterpart of hasRecipeSchema. It only decides whether the
            // machine step in canChangeToActiveState runs at all.
            get { return MachineRecipeSchema.Length > 0; }
        }

        #endregion Private event handlers

        #region View related properties and methods

        [Browsable(false)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public Torleren.Vellelia.General.Server.Views.View View 
		{
			// A new view is built on every read, so each caller gets its own object reflecting the
			// current fields and module links.
			get { return buildView(); }
		}

        #endregion View related properties and methods

        #region Private properties

        private RecordStateManager recordStateManager
        {
            get 
			{ 
				// Fetched from the project configuration on each access and may be null. That is
				// why the public state methods throw NotInitialisedException before using it.
				return PlanningConfiguration.GetRecordStateManager(Project); 
			}
        }

        private PlanningActionsFolder getActionsFolder()
        {
            // Looks the folder up by the fixed name "Actions" that OnCreated adds. A missing
            // child, or a child of another type, gives null.
            return (Items[actionFolderName] as PlanningActionsFolder);
        }

        private PlanningDataManager planningDataManager
        {
            get
            {
                return PlanningDataManager.GetPlanningDataManager(Project);
            }
        }

        private ChildItemsCollection getActionItems()
        {
            // Returns the actions folder's children. performDownload sorts them and runs them in
            // that order.
            return getActionsFolder().Items;
        }

        #endregion Private properties

        #region Permission methods

        /// <summary>
        /// Determines whether the specified planning set can be edited, 
        /// based on its record state, and the user's permissions.
        /// </summary>
        /// <param name="setId"></param>
        /// <returns></returns>
        public bool CanEditRecordForState(int setId)
        {
            // Without a record state manager no permission can be decided, so the method throws
            // instead of returning false.
            if (recordStateManager == null)
            {
                throw new NotInitialisedException("There is no Record State Manager defined.");
            }

            bool canEdit = false;

            // Loads the stored set by id through getSampleById, which includes deleted sets.
            DataSet planningDs = getSampleById(setId);

            // An unknown set id gives an empty result, and the method then returns false.
            if (planningDs.Tables.Count > 0 && planningDs.Tables[0].Rows.Count > 0)
            {
                DataRow row = planningDs.Tables[0].Rows[0];

                if (row != null && row.Table.Columns.Contains("State") && row.Table.Columns.Contains("ObjectId"))
                {
                    object objectId = row["ObjectId"];
                    object state = row["State"];

                    // Both ObjectId and State must be non-null and non-DBNull, and ObjectId must
                    // also be non-empty once converted. For example, an ObjectId of 17 becomes
                    // "17" and a State column value becomes its invariant string before the
                    // permission check.
                    if (objectId != null && objectId != DBNull.Value && Convert.ToString(objectId, DisplayFormatInfo.InvariantDisplayFormat).Length > 0 &&
                        state != null && state != DBNull.Value)
                    {
                        // The decision is left wholly to the record state manager, which gets the
                        // object id and the current state as strings.
                        canEdit = recordStateManager.HasPermissionToEditForState(Convert.ToString(objectId, DisplayFormatInfo.InvariantDisplayFormat), Convert.ToString(state, DisplayFormatInfo.InvariantDisplayFormat));
                    }
                }
            }

            // False when the set is missing, lacks either column, or holds an empty value.
            return canEdit;
        }

        public DataSet GetActiveSample()
        {
            DataSet returnDataSet = new DataSet();

            // A point that is not running returns an empty DataSet, with no tables, instead of
            // querying.
            if (this.IsRunning)
            {
                FilterValues filterValues = new FilterValues();
                // Filters on this point's full name as location, the configured active state name,
                // and Deleted equal to false.ToString(invariant), which is "False".
                filterValues[FieldConstants.InvariantDisplayName.Location] = this.FullName;
                filterValues[FieldConstants.InvariantDisplayName.State] = PlanningConfiguration.ActiveStateName;
                filterValues[FieldConstants.InvariantDisplayName.Deleted] = false.ToString(DisplayFormatInfo.InvariantDisplayFormat);

                // The module descriptor is taken from this class type, while createDataContext
                // uses the PlanningDataManager type.
                ModuleDescriptor planningModule = ModuleDescriptor.GetModuleDescriptor(typeof(PlanningReportingPoint));

                returnDataSet = planningDataManager.GetSamplesByFilter(planningModule,
                    filterValues,
                    QueryFlags.IncludeDeletedSets);
            }

            return returnDataSet;
        }

        #endregion Permission methods

        #region Add methods

        [MenuCommand("Add Field", 1)]
        public void AddFieldDefinition()
        {
            // If no PlanningFieldsFolder child exists, the cast gives null and the AddField call
            // then fails.
            PlanningFieldsFolder fieldsFolder = (PlanningFieldsFolder)FieldsFolder;
            fieldsFolder.AddField();
        }

        protected override void OnCreated()
        {
            base.OnCreated();

            // Creates the "Actions" folder. getActionsFolder, onRecipeSchemaChanged and
            // performDownload all look it up by this name.
            AddNew<PlanningActionsFolder>(actionFolderName);
        }

        #endregion Add methods

        #region Overrides

        protected override bool IsSensitiveToRename()
        {
            // Returning true opts this item into the rename notifications that OnItemRenamed
            // handles below.
            return true;
        }

        protected override void OnItemRenamed(string oldName, string newName)
        {
            base.OnItemRenamed(oldName, newName);

            // Update the RecipeSchema references
            if (Project.IsClient)
            {
                // The comparison ignores case in the invariant culture. For example, RecipeSchema
                // "Mix" matches a rename of "MIX" to "Blend" and becomes "Blend". Assigning
                // through the property runs onRecipeSchemaChanged again on the client.
                if (!string.IsNullOrEmpty(RecipeSchema) &&
                    string.Compare(RecipeSchema, oldName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    RecipeSchema = newName;
                }

                // The machine schema reference is updated on its own, so a point whose two
                // settings name the same schema has both renamed.
                if (!string.IsNullOrEmpty(MachineRecipeSchema) &&
                    string.Compare(MachineRecipeSchema, oldName, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    MachineRecipeSchema = newName;
                }
            }
        }

        public override DataSet GetNewSampleDataSet(QueryFlags queryFlags)
        {
            // The base method supplies the template set. The code below assumes its set table has
            // at least one row and a State column.
            DataSet dataSet = base.GetNewSampleDataSet(queryFlags);
            
            DataTable dataTable = ResultSetHelper.FindSetTable(dataSet);
            // Keeps the table that belongs to the returned dataSet. The edits go into a copy,
            // which is then reloaded into this table.
            DataTable realDataTable = dataTable;
            
            // Make sure the initial state is set correctly
            dataTable = dataTable.Copy();
            // A new set starts in the record state manager's initial state, the same value
            // OnInsertSampleData uses when State is missing or empty.
            dataTable.Rows[0]["State"] = recordStateManager.GetInitialState();

			// Set the start time to midnight on current day
			DateTime startTime = DateTimeHelper.RoundToNearest(DateTime.UtcNow, DateTimeResolution.Day);
            // The planned window is always 8 hours long. For example, a start of 00:00 UTC gives a
            // planned end of 08:00 UTC on the same day.
            dataTable.Rows[0]["PlannedStartDateTime"] = startTime;
            dataTable.Rows[0]["PlannedEndDateTime"] = startTime.AddHours(8);

            // The column is added to the copy only. DataTable.Load later brings it into the real
            // table.
            if (!dataTable.Columns.Contains("RequiredQuantityUnits"))
            {
                dataTable.Columns.Add("RequiredQuantityUnits", typeof(string));
            }
            // The product schema wins. The machine schema is used only when the product schema
            // does not resolve. If neither resolves, RequiredQuantityUnits stays DBNull.
            RecipeSchema schema = GetRecipeSchema();

            if (schema == null)
            {
                schema = GetMachineRecipeSchema();
            }

            if (schema != null)
            {
                dataTable.Rows[0]["RequiredQuantityUnits"] = schema.ScalingUnits;
            }

            // Clearing and reloading from the copy's reader swaps the edited row into the original
            // table object, so the dataSet handed back holds the new values.
            realDataTable.Clear();
            realDataTable.Load(dataTable.CreateDataReader());

            return dataSet;
        }

        public RecipeSchema GetRecipeSchema()
        {
            string schemaName = RecipeSchema;
            // The name is resolved through RecipeSchema.GetRecipeSchema, unlike
            // onRecipeSchemaChanged and validateCrossRecipeSchemas, which use the project indexer.
            return Torleren.Vellelia.Planning.Recipe.Server.RecipeSchema.GetRecipeSchema(this.Project, schemaName);
        }

        public RecipeSchema GetMachineRecipeSchema()
        {
            string schemaName = MachineRecipeSchema;
            // The same lookup as GetRecipeSchema, but using the machine schema name.
            return Torleren.Vellelia.Planning.Recipe.Server.RecipeSchema.GetRecipeSchema(this.Project, schemaName);
        }

        public string[] GetValidManualStates(int setId)
        {
            if (recordStateManager == null)
            {
                throw new NotInitialisedException("There is no Record State Manager defined.");
            }

            // The context wraps the stored row for setId, or a null row when the set is not found.
            // The state manager derives the allowed manual states from it.
            DataContext context = this.createDataContext(setId);
            return recordStateManager.GetValidManualStates(context);
        }

        protected override int OnInsertSampleData(EditedDataDescriptorCollection data)
        {
            // A new set always gets a State. If the caller sent none, an initial-state descriptor
            // is added.
            if (!data.ContainsKey("State"))
            {
                EditedDataDescriptor state = new EditedDataDescriptor(data.SetId, "State", recordStateManager.GetInitialState(), TableType.PlanningItem, true);
                data.Add(state);
            }
            else
            {
                EditedDataDescriptor state = data["State"];
                // An explicit empty-string State is also replaced by the initial state.
                if (((string)state.EditedValue) == String.Empty)
                {
                    state.EditedValue = recordStateManager.GetInitialState();
                }
            }

            // Returns the id that the planning data manager assigns to the inserted set.
            int setId=planningDataManager.InsertPlanningSet(data);

            return setId;
        }

        #endregion

        #region Update methods

        public MessageDescriptor IsValidForDownload(int setId)
        {
            if (recordStateManager == null)
            {
                throw new NotInitialisedException("There is no Record State Manager defined.");
            }

            string productFullName;
            MessageDataDescriptor messageData = new MessageDataDescriptor();

            // Runs only the active-state checks, not the state manager's general CanChangeState
            // check. It uses firstPass true, so recipe items take their AddActiveRecipeForDownload
            // path.
            if (canChangeToActiveState(createDataContext(setId), PlanningConfiguration.ActiveStateName, true, ref messageData, out productFullName))
            {
                // Only a passing check adds this localized information message. A failing check
                // returns just the warnings the checks merged.
                messageData.Merge(new MessageDescriptor(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.42"), MessageType.Information));
            }

            return messageData;
        }

		/// <summary>
		/// Requests a change of state for the sample with a certain tag and location. For example “this Red Spice 300g Batch is ready”.
		/// </summary>
		/// <param name="setId">The setId.</param>
		/// <param name="state">The state.</param>
		/// <param name="messageData">The message data.</param>
		/// <returns></returns>
        public MessageDescriptor RequestRecordStateChange(int setId, string state, MessageDataDescriptor messageData)
        {
            if (recordStateManager == null)
            {
                throw new NotInitialisedException("There is no Record State Manager defined.");
            }

            DataContext context = this.createDataContext(setId);
            bool firstPass = false;

            // A null or empty messageData marks the first pass. A caller that sends back a
            // non-empty messageData from an earlier call gets the second-pass path, where recipe
            // items only validate what is already in it.
            if(messageData == null ||messageData.IsEmpty())
            {
                messageData = new MessageDataDescriptor();
                firstPass = true;
            }

            string productFullName;

            // When the checks fail, or they ask for user interaction, nothing is written and the
            // merged messages are returned as they stand.
            if (canChangeState(context, state, firstPass, ref messageData, out productFullName))
            {
                if (!messageData.InteractionRequired)
                {
                    bool changeState = true;
                    bool performedDownload   = false;

                    // Only the active state triggers a download. A failed download sets
                    // changeState to false, and the set goes to the error state instead.
                    if (state == PlanningConfiguration.ActiveStateName)
                    {
                        performedDownload = performDownload(context, ref messageData);
                        changeState = performedDownload;
                    }

                    string userName = Torleren.Vellelia.General.Server.UserExtenderProvider.CurrentUserSettings.UserFullName;

                    if (changeState)
                    {
                        // Writes the new state. ClearData then drops the interim check messages,
                        // so the reply holds only the outcome messages.
                        setRecordState(setId, state, userName);
                        messageData.ClearData();
                        IDictionary localizedStates = recordStateManager.GetLocalizedStates(Culture.Instance.CurrentCulture);

                        // The outcome message is the localized prefix, the localized state name
                        // from the manager's table, and a closing "'.".
                        messageData.Merge(new MessageDescriptor(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.3") + localizedStates[state] + "'.", Torleren.Vellelia.General.Common.MessageType.Information));

                        // The product name is reported only after a successful download for which
                        // the checks supplied a product name.
                        if (performedDownload && !string.IsNullOrEmpty(productFullName))
                        {
                            messageData.Merge(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.4") + productFullName + "'.", Torleren.Vellelia.General.Common.MessageType.Information);                            
                        }

                        // Logs the point's full name, the set id, the localized state and the user
                        // for diagnostics.
                        Torleren.Vellelia.General.Common.UserDiagnostics.Log.WriteLine(ModuleName(), AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.5"), FullName, setId, localizedStates[state], userName);
                    }
                    else
                    {
                        messageData.ClearData();
                        string errorState = AssemblyResources.GetString("DefaultRecordStates.Error.Name");
                        // The error state's name comes from resources, and it is written through
                        // the same setRecordState path as a normal change.
                        setRecordState(setId, errorState, userName);

                        // had to add in the ' due to localisation issue.
                        messageData.Merge(new MessageDescriptor(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.6") + errorState + "'", Torleren.Vellelia.General.Common.MessageType.Information));
                    }
                }
            }

            return messageData;
        }

        protected override int OnUpdateSampleData(EditedDataDescriptorCollection data)
        {
            // An edit collection goes through the state check, so the state manager may advance
            // State based on the edited values.
            int setId = updateSampleData(data, true);

            return setId;
        }

        protected override int OnUpdateSampleData(DataSet dataSet)
        {
			// The guards reject a null dataSet, a dataSet without tables, or a first table without
			// rows.
			ArgumentCheck.IsNotNull(dataSet, "dataSet");
            ArgumentCheck.IsTrue(dataSet.Tables.Count > 0, "dataSet", "Should contain at least one table");
            ArgumentCheck.IsTrue(dataSet.Tables[0].Rows.Count > 0, "dataSet", "Should contain at least one row");

            int setId = DataManager.NoSetId;

            // Each row becomes its own update. The returned id is that of the last row, so for
            // three rows it is the third row's set id.
            foreach (DataRow aRow in dataSet.Tables[0].Rows)
            {
                EditedDataDescriptorCollection editedData = new EditedDataDescriptorCollection();
				editedData.UserName = Torleren.Vellelia.General.Server.UserExtenderProvider.CurrentUserSettings.UserName;

                if (recordStateManager != null)
                {
                    // The next state is worked out from the row as it is, before it is copied into
                    // descriptors. That is why updateSampleData is later called with checkState
                    // false.
                    string nextState = recordStateManager.GetNextValidState(
                        createDataContext(aRow));

                    if (nextState != null)
                    {
                        // Update the state in the row data, otherwise any following operations (like calling
                        // CanEditRecordForState will fail)
                        aRow["State"] = nextState;
                    }
                }

                foreach (DataColumn aColumn in aRow.Table.Columns)
                {
                    // Every column, including Id and State, is copied from the current row
                    // version. The set id comes from the row's Id column, and Convert.ToInt32
                    // throws for a DBNull Id.
                    editedData.Add(new EditedDataDescriptor(
                        Convert.ToInt32(aRow["Id"], DisplayFormatInfo.InvariantDisplayFormat),
                        aColumn.ColumnName, aRow[aColumn, DataRowVersion.Current], TableType.PlanningItem));
                }

                setId = updateSampleData(editedData, false);
            }

            return setId;
        }

        #endregion Update methods

        #region Internal methods

        protected override void AddFieldsFolder(Project project)
        {
            // The fields folder is always named "Fields", and the planning standard fields are
            // added to it straight away.
            ApplicationsItem fieldsFolder = AddNew<PlanningFieldsFolder>("Fields");
            AddStandardPlanningFieldDefinitions(fieldsFolder);
        }

        /// <summary>
        /// Ensures that the reportingPoint is ok
        /// </summary>
        /// <returns></returns>
        protected override bool OnValidate()
        {
            // The base result and this class's recipe checks are combined with &=, so both always
            // run.
            bool isValid = base.OnValidate();

            MessageDataDescriptor messageData = new MessageDataDescriptor();
            isValid &= Validate(ref messageData);

            if (!messageData.IsEmpty())
            {
                // Messages are traced even when isValid is true, for example when a check only
                // added information messages.
                this.WriteTraceMessage(new ValidateDiagnosticMessage(false, this, messageData.Message));
            }

            return isValid;
        }

        /// <summary>
        /// Method for registering the validators for this type.
        /// </summary>
        /// <param name="validators">Registered validators.</param>
        protected override void PopulateValidators(Dictionary<Type, ItemTypeValidator> validators)
        {
            base.PopulateValidators(validators);

            // The key check avoids the exception Dictionary.Add throws on a duplicate key, and
            // keeps any validator already registered for this type.
            if (!validators.ContainsKey(typeof(PlanningReportingPoint)))
            {
                validators.Add(typeof(PlanningReportingPoint), new Torleren.Vellelia.General.Server.ReportingPointValidator<PlanningReportingPoint>());
            }

        }

        #endregion

        #region Private methods

        private DataContext createDataContext(int setId)
        {
            ModuleDescriptor planningModule = ModuleDescriptor.GetModuleDescriptor(typeof(PlanningDataManager));

            // The context row is the first row of the stored set. When the set is missing it stays
            // null, and the DataContext is built without data.
            DataSet contextDs = getSampleById(setId);
            DataRow contextRow = null;

            if (contextDs.Tables.Count > 0)
            {
                DataTable contextTable = contextDs.Tables[0];

                if (contextTable.Rows.Count > 0)
                {
                    contextRow = contextDs.Tables[0].Rows[0];
                }
            }

            return new DataContext(this.FullName, planningDataManager, planningModule, contextRow);
        }

        private DataContext createDataContext(DataRow row)
        {
            ModuleDescriptor planningModule = ModuleDescriptor.GetModuleDescriptor(typeof(PlanningDataManager));

            // Used for rows the caller already holds, as in OnUpdateSampleData, so no database
            // read is needed.
            return new DataContext(this.FullName, planningDataManager, planningModule, row);
        }

        private bool validateRecipeSchemas(MessageDataDescriptor messageData)
        {
            bool isValid = true;

            // Validate the RecipeSchema config setting
            string recipeSchemaName = RecipeSchema;

            // An empty name counts as valid. Only a name that is set and does not resolve adds a
            // warning.
            if (recipeSchemaName.Length > 0)
            {
                RecipeSchema schema = Torleren.Vellelia.Planning.Recipe.Server.RecipeSchema.GetRecipeSchema(Project, recipeSchemaName);

                if (schema == null)
                {
                    string msg = AssemblyResources.GetString("PlanningReportingPoint.InvalidRecipeSchema.ValidationMessage", FullName,
                                                             recipeSchemaName);
                    messageData.Merge(msg, MessageType.Warning);
                    isValid = false;
                }
            }

            // Validate the MachineRecipeSchema config setting
            recipeSchemaName = MachineRecipeSchema;

            // The machine setting is checked even when the product setting has already failed, so
            // both problems can be reported in one pass.
            if (recipeSchemaName.Length > 0)
            {
                RecipeSchema schema = Torleren.Vellelia.Planning.Recipe.Server.RecipeSchema.GetRecipeSchema(Project, recipeSchemaName);

                if (schema == null)
                {
                    string msg = AssemblyResources.GetString("PlanningReportingPoint.InvalidMachineRecipeSchema.ValidationMessage", FullName,
                                                             recipeSchemaName);
                    messageData.Merge(msg, MessageType.Warning);
                    isValid = false;
                }
            }

            return isValid;
        }

        private bool validateCrossRecipeSchemas(MessageDataDescriptor messageData)
        {
            bool areValid = true;
            // Validate the cross RecipeSchema & MachineRecipeSchema config settings

            RecipeSchema productSchema = null;
            RecipeSchema machineSchema = null;

            string recipeSchemaName = RecipeSchema;

            if (!string.IsNullOrEmpty(recipeSchemaName))
            {
                // The project indexer is used here. A name that is set but does not resolve to a
                // RecipeSchema leaves the variable null, and the cross-check is skipped.
                productSchema = Project[recipeSchemaName] as RecipeSchema;
            }

            recipeSchemaName = MachineRecipeSchema;

            if (!string.IsNullOrEmpty(recipeSchemaName))
            {
                machineSchema = Project[recipeSchemaName] as RecipeSchema;
            }

            // Runs only when both schemas resolve. Each product group name found among the machine
            // group names adds one warning. For example, product groups {"Mix", "Bake"} against
            // machine groups {"Bake", "Oven"} give one warning for "Bake".
            if (productSchema != null && machineSchema != null)
            {
                string[] productGroupNames = productSchema.GetParameterGroupNames(true);
                ArrayList machineGroupNames =
                    new ArrayList(machineSchema.GetParameterGroupNames(true));

                foreach (string productGroup in productGroupNames)
                {
                    // ArrayList.Contains compares with string equality, so the match is
                    // case-sensitive.
                    if (machineGroupNames.Contains(productGroup))
                    {
                        messageData.Merge(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.48"), MessageType.Warning);
                        areValid = false;
                    }
                }
            }

            return areValid;
        }

        private bool validateRunning(ref MessageDataDescriptor messageData)
        {
            bool isValid = true;

            // Checks the whole subtree starting at this point, including this point itself.
            isValid &= validateRunningChildren(this, ref messageData);

            return isValid;
        }

        private static bool validateRunningChildren(Item item, ref MessageDataDescriptor messageData)
        {
            bool isValid = true;

            // Any item in the tree that is not running adds a warning naming the item and its
            // type, and validation carries on.
            if (item.RunState != RunState.Running)
            {
                string msg = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.18", item.Name, item.GetType().Name);
                messageData.Merge(msg, MessageType.Warning);
                isValid = false;
            }

            IValidate validated = item as IValidate;

            if (validated != null)
            {
                // Any item that implements IValidate is validated too. For this point that means
                // Validate and its recipe schema checks run again here.
                isValid &= validated.Validate(ref messageData);
            }

            foreach (Item child in item.Items)
            {
                // Recursion walks every descendant depth-first. Its cost grows with the size of
                // the subtree.
                isValid &= validateRunningChildren(child, ref messageData);
            }

            return isValid;
        }

        private static string getProductFromDataContext(DataContext context)
        {
            string product = String.Empty;

            if (context != null)
            {
                // Reads the context's Product value as a string. A null context gives an empty
                // string, so no product lookup follows.
                product = (string)context.GetValue("Product", typeof(string));
            }

            return product;
        }

        private RecipeItem getMachineRecipe()
        {
            // The first MachineRecipe child, the one onRecipeSchemaChanged creates or rebinds.
            return (GetFirstChildItemByType(typeof(MachineRecipe)) as RecipeItem);
        }

        private Torleren.Vellelia.General.Server.Views.View buildView()
		{
            // The view has one primary table for this point's own sets, secondary tables for
            // linked points, and a field for each supported field type.
            Torleren.Vellelia.General.Server.Views.View view = new Torleren.Vellelia.General.Server.Views.View();

			//
			// Create the primary view table
			//

            Torleren.Vellelia.General.Server.Views.ViewTable primaryTable = new Torleren.Vellelia.General.Server.Views.ViewTable
				{
					Name = "PrimaryTable",
					ModuleDescriptor = ModuleDescriptor.GetModuleDescriptor(this),
					ViewName = standardViewName,
					SourceData = new Item[]
                    {
						this
					}
				};

			view.PrimaryTable = primaryTable;

            //
            // Create any secondary view tables
            //

            view.SecondaryTables = new Torleren.Vellelia.General.Server.Views.ViewTable[0];

			//
			// Create the view fields
			//

			ArrayList viewFieldList = new ArrayList();
            // By default the only candidate is this point, and buildSecondaryTables skips it by
            // full name. Without a single ModuleLinks sibling the view therefore has no secondary
            // tables.
            ReportingPoint[] secondaryPoints = new ReportingPoint[] { this };
            StringCollection secondaryFields = new StringCollection();

            if (Parent != null)
            {
                ChildItemsCollection moduleLinks = Parent.GetItemsByType(typeof(ModuleLinks));

                // Exactly one ModuleLinks sibling is needed. Zero or several leave the defaults,
                // with no linked points and no join fields.
                if (moduleLinks.Count == 1)
                {
                    ModuleLinks link = (ModuleLinks)moduleLinks[0];
                    secondaryPoints = link.ReportingPoints;

                    foreach (string field in link.Fields)
                    {
                        secondaryFields.Add(field);
                    }
                }
            }

            // Every secondary table is joined on the same fields listed by the ModuleLinks item.
            view.SecondaryTables = buildSecondaryTables(secondaryPoints, secondaryFields);

            FieldDescriptorCollection fields = new FieldDescriptorCollection();
            FillFieldDescriptors(fields);

            // Fields are handled in their sorted order, and the field type is compared in lower
            // case. A type that matches no case adds no view field.
            foreach (FieldDescriptor field in fields.Sort())
            {
                string lowerCaseType = (field.FieldType == null) ? null : field.FieldType.ToLower();

                switch (lowerCaseType)
                {
                    // Fields without a type and id fields are shown with no summary action and
                    // come straight from the set.
                    case null:
                    case FieldConstants.FieldType.Id:
                    {
						Torleren.Vellelia.General.Server.Views.ViewField viewField = 
							buildViewField(field, Torleren.Vellelia.General.Server.Views.RecordAction.None, Torleren.Vellelia.General.Server.Views.RecordSource.Set, primaryTable.Name);

                        viewFieldList.Add(viewField);
                        break;
                    }
                    // Other and planned fields are built the same way: set-sourced, editable, with
                    // the summary action taken from their summary method.
                    case FieldConstants.FieldType.Other:
                    {
						Torleren.Vellelia.General.Server.Views.ViewField viewField = 
							buildViewField(field, getRecordAction(field.SummaryMethod), Torleren.Vellelia.General.Server.Views.RecordSource.Set, primaryTable.Name);

                        viewFieldList.Add(viewField);
                        break;
                    }
                    case FieldConstants.FieldType.Planned:
                    {
						Torleren.Vellelia.General.Server.Views.ViewField viewField = 
							buildViewField(field, getRecordAction(field.SummaryMethod), Torleren.Vellelia.General.Server.Views.RecordSource.Set, primaryTable.Name);

                        viewFieldList.Add(viewField);
                        break;
                    }
                    // Actual fields are taken from a secondary table, so they depend on the linked
                    // reporting points found above.
                    case FieldConstants.FieldType.Actual:
					{
						Torleren.Vellelia.General.Server.Views.ViewField viewField = 
							buildLinkedViewField(field, view.SecondaryTables);

                        viewFieldList.Add(viewField);
                        break;
					}
                }
            }

            // The ArrayList is copied into a typed array for the view.
            view.Fields = (Torleren.Vellelia.General.Server.Views.ViewField[])viewFieldList.ToArray(typeof(Torleren.Vellelia.General.Server.Views.ViewField));

			return view;
		}

        private Torleren.Vellelia.General.Server.Views.ViewTable[] buildSecondaryTables(IEnumerable<ReportingPoint> points, StringCollection fields)
        {
            Torleren.Vellelia.General.Server.Views.ViewTable.Join[] joins
                = new Torleren.Vellelia.General.Server.Views.ViewTable.Join[fields.Count];

            // Each join pairs a field with the same name on both sides. The same joins array is
            // shared by every secondary table.
            for (int i = 0; i < fields.Count; i++)
            {
                joins[i] = new Torleren.Vellelia.General.Server.Views.ViewTable.Join(fields[i], fields[i]);
            }

            ArrayList list = new ArrayList();

            foreach (ReportingPoint rp in points)
            {
                // Null points and this point itself are skipped.
                if (rp != null && rp.FullName != FullName)
                {
                    // Tables are numbered by how many have been added so far, so the numbers stay
                    // contiguous. For points [this, A, B], A becomes SecondaryTable00 and B
                    // becomes SecondaryTable01.
                    Torleren.Vellelia.General.Server.Views.ViewTable table = new Torleren.Vellelia.General.Server.Views.ViewTable
                    {
                        Name = string.Format(DisplayFormatInfo.InvariantDisplayFormat,
                                             "{0}{1:00}", "SecondaryTable", list.Count),
                        SourceData = new Item[] { rp },
                        ModuleDescriptor = ModuleDescriptor.GetModuleDescriptor(rp),
                        ViewName = standardViewName,
                        Joins = joins,
                    };

                    list.Add(table);
                }
            }

            return (Torleren.Vellelia.General.Server.Views.ViewTable[])list.ToArray(typeof(Torleren.Vellelia.General.Server.Views.ViewTable));
        }

		private static Torleren.Vellelia.General.Server.Views.ViewField buildViewField(
			FieldDescriptor field, Torleren.Vellelia.General.Server.Views.RecordAction action, Torleren.Vellelia.General.Server.Views.RecordSource recordSource,
			string tableName)
		{
            // Only set-sourced fields can be edited. Fields read from actions are read-only, and
            // pasting is always off.
            return new Torleren.Vellelia.General.Server.Views.ViewField
			{
				Action = action,
				CanPaste = false,
				CanShow = field.CanShow,
				CanEdit = (recordSource == Torleren.Vellelia.General.Server.Views.RecordSource.Set),
				DataSource = recordSource,
				DisplayFormat = field.DisplayFormat,
				DisplayName = field.DisplayNames,
				Name = field.Name,
				SourceField = field.Name,
				SummaryMethod = field.SummaryMethod,
				SystemDataType = field.SystemDataType,
                Table = tableName,
                Units = field.Units
			};
		}

        private Torleren.Vellelia.General.Server.Views.ViewField buildLinkedViewField(
            FieldDescriptor field, IEnumerable<Torleren.Vellelia.General.Server.Views.ViewTable> viewTables)
        {
            foreach (Torleren.Vellelia.General.Server.Views.ViewTable viewTable in viewTables)
            {
                // Only the first source item of each table is looked at, and it must be a
                // ReportingPoint.
                ReportingPoint reportingPoint = viewTable.SourceData[0] as ReportingPoint;

                if (reportingPoint != null)
                {
                    FieldDescriptorCollection fields = new FieldDescriptorCollection();
                    reportingPoint.FillFieldDescriptors(fields);

                    // The lookup uses the part of the name before the first dot. For example, a
                    // field named "Temperature.Actual" is looked up as "Temperature" on each
                    // linked point in turn, and the first match wins.
                    FieldDescriptor attributeField = fields[field.Name.Split('.')[0]];

                    if (attributeField != null)
                    {
                        Torleren.Vellelia.General.Server.Views.RecordAction action = getRecordAction(attributeField.SummaryMethod);

                        Torleren.Vellelia.General.Server.Views.ViewField viewField = buildViewField(
                            attributeField, action, Torleren.Vellelia.General.Server.Views.RecordSource.Action, viewTable.Name);
                        // The view field's name gets the actual sub-field suffix, so it stays
                        // separate from a planned field of the same base name.
                        viewField.Name += "." + Torleren.Vellelia.General.Common.Constants.FieldConstants.SubFieldName.Actual;

                        // Modify display names for actual and target values
                        var actualNames = AssemblyResources.GetStringSet("Planning.StandardField.Actual.DisplayName", Project.Languages);

                        foreach (var language in viewField.DisplayName.DisplayLanguages)
                        {
                            // Every display language gets "." plus the localized word for actual,
                            // taken from the project's languages.
                            viewField.DisplayName[language] += "." + actualNames[language];
                        }

                        // Must be last
                        viewField.DisplayName[DisplayLanguageInfo.InvariantDisplayLanguage] +=
                            "." + actualNames[DisplayLanguageInfo.InvariantDisplayLanguage];

                        return viewField;
                    }
                }
            }

            // Returned when no secondary table has a field with that base name.
            return null;
        }

		private static Torleren.Vellelia.General.Server.Views.RecordAction getRecordAction(string summaryMethod)
		{
            Torleren.Vellelia.General.Server.Views.RecordAction action = Torleren.Vellelia.General.Server.Views.RecordAction.None;

			// Mean maps to Average, Sum to Sum, Count to Count, and anything else, including null,
			// to None.
			if (FieldConstants.SummaryMethod.Match(summaryMethod, FieldConstants.SummaryMethod.Mean))
			{
				action = Torleren.Vellelia.General.Server.Views.RecordAction.Average;
			}
			else if (FieldConstants.SummaryMethod.Match(summaryMethod, FieldConstants.SummaryMethod.Sum))
			{
				action = Torleren.Vellelia.General.Server.Views.RecordAction.Sum;
			}
			else if (FieldConstants.SummaryMethod.Match(summaryMethod, FieldConstants.SummaryMethod.Count))
			{
				action = Torleren.Vellelia.General.Server.Views.RecordAction.Count;
			}

			return action;
		}

        private void setRecordState(int setId, string state, string userName)
		{
            // The edit is stamped with this point's location. A null user name is recorded as
            // "System", and the comment is a localized string formatted with the new state.
            EditedDataDescriptorCollection data = new EditedDataDescriptorCollection
            {
                Location = this.FullName,
                UserName = userName ?? "System",
                Comment = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.19", state)
            };

            // State goes to the planning item table. LastModified goes to the planning period
            // table, with the server time horizon as its value.
            data.Add(new EditedDataDescriptor(setId, setId, FieldConstants.Name.State, state, TableType.PlanningItem));
            data.Add(new EditedDataDescriptor(setId, setId, FieldConstants.Name.LastModified, ServerTime.TimeHorizon, TableType.PlanningPeriod));

            // checkState is false, so the requested state is written as given and not replaced by
            // the next valid state.
            updateSampleData(data, false);

            // The change is turned into a record and announced as an update only when the base
            // class asks for record change events.
            if (base.RecordChangedRequired)
            {
                VelleliaRecord record = ModuleDataManager.ConvertToVelleliaRecord(this, data, setId);

                base.OnRecordChanged(new RecordChangedEventArgs(record, RecordChangeAction.Updated));
            }
        }

		/// <summary>
		/// Takes a data descriptor collection of edited field and converts them
		/// into the format required for the update then does the update
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		private int updateSampleData(EditedDataDescriptorCollection data, bool checkState)
		{
			// check to see if the state is correct on update
            if (checkState &&
                data.SetId != DataManager.NoSetId &&
                recordStateManager != null)
			{
				// The context starts from the stored row, and the edited values are laid over it.
				// GetNextValidState therefore sees the set as it will be after the update.
				DataContext context =
					createDataContext(data.SetId);

				foreach (EditedDataDescriptor value in data.Values)
				{
					if (value != null)
					{
						context.Values[value.Name] = value.EditedValue;
					}
				}

				// A non-null next state replaces any State the caller sent. For example, if the
				// caller sends State "A" and the manager returns "B", only a descriptor for "B" is
				// written.
				string nextState = recordStateManager.GetNextValidState(context);

				if (nextState != null)
				{
					if (data.ContainsKey(FieldConstants.Name.State))
					{
						data.Remove(FieldConstants.Name.State);
					}

					EditedDataDescriptor stateDescriptor =
						new EditedDataDescriptor(data.SetId, FieldConstants.Name.State, nextState, TableType.PlanningItem);

					data.Add(stateDescriptor);
				}
			}

            // Returns the id given back by UpdatePlanningData.
            return planningDataManager.UpdatePlanningData(data);
        }

        private DataSet getSampleById(int id)
        {
            ModuleDescriptor planningModule = ModuleDescriptor.GetModuleDescriptor(this);

            FilterValues filterValues = new FilterValues();
            // The id is matched as an invariant string. For example, 42 becomes "42".
            filterValues[FieldConstants.Name.Id] = id.ToString(DisplayFormatInfo.InvariantDisplayFormat);

            // Includes deleted sets and the last-changed time, so permission checks and contexts
            // also work for deleted sets.
            return planningDataManager.GetSamplesByFilter(planningModule,
                                                          filterValues,
                                                          QueryFlags.IncludeLastChangedDateTime | QueryFlags.IncludeDeletedSets);
        }

        /// <summary>
        /// Performs download to reportingpoint and child machines where relevant
        /// </summary>
        /// <param name="context"></param>
        /// <param name="messageData"></param>
        /// <returns></returns>
        private bool performDownload(DataContext context, ref MessageDataDescriptor messageData)
        {
            bool isValid = true;

            // Make sure the field values are contained in the context dictionary
            foreach (DictionaryEntry entry in messageData.FieldDescriptors)
            {
                // Entries that are not FieldDescriptors are skipped.
                FieldDescriptor descriptor = entry.Value as FieldDescriptor;

                if (descriptor != null)
                {
                    // If the field descriptor has no dots, it is a product field
                    // descriptor, so add the Recipe prefix. If there are any custom
                    // target fields in here they must be already be qualified.
                    string fieldName = descriptor.Name;

                    // An unqualified name gets the "Recipe." prefix. For example, "Speed" becomes
                    // "Recipe.Speed", while "Mixer.Speed" is kept as it is. The value is still
                    // read under the descriptor's own name.
                    if (fieldName.IndexOf('.') == -1)
                    {
                        fieldName = "Recipe." + fieldName;
                    }

                    context.Values[fieldName] = messageData[descriptor.Name];
                }
            }

            ChildItemsCollection actionItems = getActionItems();

            if (actionItems != null)
            {
                int count = 0;

				// Actions run in ItemSorter order, and every one of them gets the same context
				// values and message data.
				foreach (Action action in ItemSorter.Sort(actionItems))
				{
                    count++;
                    isValid &= action.Execute(context.Values, ref messageData);

                    if (!isValid)
                    {
                        // The first failing action stops the run. With five actions and a failure
                        // at the third, the warning is formatted with 3 and 5, and actions four
                        // and five never run.
                        string error = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.7", count, actionItems.Count);
                        messageData.Merge(new MessageDescriptor(error, MessageType.Warning));
                        break; // do not continue
                    }
				}
			}

            // True when every action succeeded, or when there was no action collection to run.
            return isValid;
        }

        /// <summary>
        /// Checks if a record state can be changed. If the requested state is Active, also calls canChangeToActiveState
        /// </summary>
        /// <param name="context">DataContext of record whose state we wish to change</param>
        /// <param name="requestedState">New record state</param>
        /// <param name="firstPass">Is this the first time this method has been called</param>
        /// <param name="messageData">Message data that is returned in the process</param>
        /// <param name="productFullName">Full name of new product type, if any</param>
        /// <returns>True if state change is possible, otherwise false</returns>
        private bool canChangeState(
            DataContext context, string requestedState, 
            bool firstPass, ref MessageDataDescriptor messageData, out string productFullName)
        {
            bool isValid = false;
            RecordStateManager manager = recordStateManager;
            productFullName = null;

            // The general state-manager rule comes first. The active-state recipe checks run only
            // when it allows the change.
            if (manager.CanChangeState(context, requestedState, ref messageData))
            {
                if (requestedState == PlanningConfiguration.ActiveStateName)
                {
                    isValid = canChangeToActiveState(context, requestedState, firstPass,
                        ref messageData, out productFullName);
                }
                else
                {
                    // Any state other than the active state needs no recipe check once the manager
                    // allows it.
                    isValid = true;
                }
            }

            return isValid;
        }

        /// <summary>
        /// Checks if a record can be change to Active.
        /// </summary>
        /// <param name="context">DataContext of record whose state we wish to change</param>
        /// <param name="requestedState">New record state</param>
        /// <param name="firstPass">Is this the first time this method has been called</param>
        /// <param name="messageData">Message data that is returned in the process</param>
        /// <param name="productFullName">Full name of new product type, if any</param>
        /// <returns>True if state change is possible, otherwise false</returns>
        private bool canChangeToActiveState(
            DataContext context, string requestedState, 
            bool firstPass, ref MessageDataDescriptor messageData, out string productFullName)
        {
            bool productCanChange = false;
            bool machineCanChange = false;
            productFullName = null;

            // 1) Check if the product defined against this planning row has a recipe schema defined.  If so it will have sufficient information
            // to perform the download action to any reporting point that executes the relevant module type

            if (hasRecipeSchema)
            {
                // A schema name that is set but does not resolve adds a warning and leaves
                // productCanChange false.
                RecipeSchema schema = GetRecipeSchema();

                if (schema == null)
                {
                    string error = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.8") + RecipeSchema + AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.9");
                    messageData.Merge(new MessageDescriptor(error, MessageType.Warning));
                }
                else if(validateRunning(ref messageData))
                {
                    // The recipe check runs only when the whole subtree is running and valid, as
                    // reported by validateRunning.
                    productCanChange = canChangeToActiveStateForRecipe(context, 
                        requestedState, firstPass, ref messageData, out productFullName);
                }
			}
			else
			{
				// With no product schema configured, the product step passes.
				productCanChange = true;
			}

            // 2) Check if the product defined against this planing row has a machine scaling schema defined.  If so it will have sufficient information
			// to perform the Machine download action to any reporting point that executes the relevant module type
            
            if (productCanChange && hasMachineRecipeSchema)
            {
                RecipeSchema schema = GetMachineRecipeSchema();

                if (schema == null)
                {
                    string error = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.43") + MachineRecipeSchema + AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.44");
                    messageData.Merge(new MessageDescriptor(error, MessageType.Warning));
                }
                else if (validateRunning(ref messageData))
                {
                    machineCanChange = canChangeToActiveStateForMachineRecipe(context, 
                        requestedState, firstPass, ref messageData, out productFullName);
                }
            }
            else
            {
                machineCanChange = true;
            }
                
            // 3) If neither problem, get out

            if (!productCanChange)
            {
                return false;
            }
            else
            {
                return machineCanChange;
            }
        }

        /// <summary>
        /// Checks if a recipe schema has a product or use data needed to change the state to Active. Is also used to perform the Download when
        /// state is set to Active.
        /// </summary>
        /// <param name="context">DataContext of record whose state we wish to change</param>
        /// <param name="requestedState">New record state</param>
        /// <param name="firstPass">Is this the first time this method has been called</param>
        /// <param name="messageData">Message data that is returned in the process</param>
        /// <param name="productFullname">Full name of new product type, if any</param>
        /// <returns>True if state change is possible, otherwise false</returns>
        private bool canChangeToActiveStateForRecipe(
            DataContext context, string requestedState, 
            bool firstPass, ref MessageDataDescriptor messageData, out string productFullname)
        {
            MessageType messageType = MessageType.Normal;
            productFullname = null;
            Product product = null;

            // Resolves the product recipe schema, despite the variable's name.
            RecipeSchema machineScalingSchema = GetRecipeSchema();

            if (machineScalingSchema != null)
            {                    
                string productName = getProductFromDataContext(context);

                if (!string.IsNullOrEmpty(productName))
                {
                    // the product will be a full name - BUT the search backs off to a relative name if
                    // it cannot find the full product name
                    product = Product.FindRunningProduct(this.Project, productName);
                }

                if (product != null)
                {
                    productFullname = product.FullName;
                    // Asks the schema for the recipe that belongs to the resolved product. A null
                    // result adds a warning naming the product and the schema.
                    RecipeItem recipeItem = machineScalingSchema.GetRecipeForItem(product);

                    if (recipeItem != null)
                    {
                        // Get the entire ordered collection of action items
                        RecipeDownloadAction actionItem = RecipeDownloadAction.GetRecipeDownloadAction(getActionsFolder(), true);
                        
                        if (firstPass)
                        {
                            // On the first pass the recipe item adds its active recipe to
                            // messageData and returns the message type of that step.
                            messageType = recipeItem.AddActiveRecipeForDownload(context, ref messageData, actionItem);
                        }
                        else
                        {
                            // On later passes the recipe item validates against messageData, and
                            // the overall message type of messageData decides the outcome.
                            recipeItem.ValidateForDownload(context, ref messageData, actionItem);
                            messageType = messageData.MessageType;
                        }
                    }
                    else
                    {
                        string msg = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.10") + productFullname + AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.11") + machineScalingSchema + AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.12");
                        messageData.Merge(new MessageDescriptor(msg, MessageType.Warning));
                    }
                }
				else
				{
					messageData.Merge(new MessageDescriptor(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.13"), MessageType.Warning));
				}
            }
            else
            {
                messageData.Merge(new MessageDescriptor(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.14") + RecipeSchema + AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.15"), MessageType.Warning));
            }

            // The result is true unless messageType ends as Caution or Warning.
            return (messageType != MessageType.Caution && messageType != MessageType.Warning);
		}

        /// <summary>
        /// Checks if a recipe schema has a machine scaling data needed to change the state to Active. Is also used to perform the Download when
        /// state is set to Active.
        /// </summary>
        /// <param name="context">DataContext of record whose state we wish to change</param>
        /// <param name="requestedState">New record state</param>
        /// <param name="firstPass">Is this the first time this method has been called</param>
        /// <param name="messageData">Message data that is returned in the process</param>
        /// <param name="productFullname">Full name of new product type, if any</param>
        /// <returns>True if state change is possible, otherwise false</returns>
        private bool canChangeToActiveStateForMachineRecipe(
            DataContext context, string requestedState, 
            bool firstPass, ref MessageDataDescriptor messageData, out string productFullname)
        {
            MessageType messageType = MessageType.Normal;
            productFullname = null;

            RecipeSchema machineScalingSchema = GetMachineRecipeSchema();

            if (machineScalingSchema != null)
            {
                // Machine recipes are not looked up per product. The point's single MachineRecipe
                // child is used.
                RecipeItem recipeItem = this.getMachineRecipe();

                if (recipeItem != null)
                {
                    // Get the entire ordered collection of action items
                    MachineRecipeDownloadAction actionItem = MachineRecipeDownloadAction.GetMachineRecipeDownloadAction(getActionsFolder(), true);

                    if (firstPass)
                    {
                        // Same two-pass handling as the product recipe, but with the machine
                        // download action.
                        messageType = recipeItem.AddActiveRecipeForDownload(context, ref messageData, actionItem);
                    }
                    else
                    {
                        recipeItem.ValidateForDownload(context, ref messageData, actionItem);
                        messageType = messageData.MessageType;
                    }
                }
                else
                {
                    string msg = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.45");
                    messageData.Merge(new MessageDescriptor(msg, MessageType.Warning));
                }
            }
            else
            {
                messageData.Merge(new MessageDescriptor(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.46") + MachineRecipeSchema + AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.47"), MessageType.Warning));
            }

            // The same rule as the product check: a Caution or Warning message type blocks the
            // change.
            return (messageType != MessageType.Caution && messageType != MessageType.Warning);
        }
        #endregion Private methods

        /// <summary>
        /// Fixed child names. getActionsFolder depends on "Actions", and every view table built
        /// here uses "StandardView".
        /// </summary>
        private const string actionFolderName = "Actions";
        private const string standardViewName = "StandardView";

        public static void AddStandardPlanningFieldDefinitions(ApplicationsItem fieldsFolder)
        {
			// In some cases (eg. UnitTests) the 'standard' fields folder only exist in the project until the field folder 
			// subitems are being initialized during load -- getting the standard planning fields folder to be used in
			// the for loop below would throw an exception in this case.  More detailed tests could be added to determine
			// whether to do this from the standard plant location (below) instead, but as we are currently only using this
			// for unit tests, the less complicated is better.
			if (UserSettings.UnitTesting || ((Item)fieldsFolder.Parent) == PlanningConfiguration.GetStandardItem(fieldsFolder.Project))
			{
				// In the other branch the base fields are linked to the standard planning item's
				// folder rather than created on their own.
				ReportingPoint.AddStandardFieldDefinitions(fieldsFolder);
			}
			else
			{
			    ReportingPoint.AddStandardFieldDefinitions(fieldsFolder,
			                                               PlanningConfiguration.GetStandardItem(fieldsFolder.Project) as
			                                               ApplicationsItem);
			}

            // Adds the twelve planning fields. Each helper builds a full definition only for the
            // standard planning item's folder, or under unit testing, and links to that item's
            // definition anywhere else.
            AddActivityIdFieldDefinition(fieldsFolder);
            AddPlannedStartDateTimeFieldDefinition(fieldsFolder);
            AddPlannedEndDateTimeFieldDefinition(fieldsFolder);
            AddActualStartDateTimeFieldDefinition(fieldsFolder);
            AddActualEndDateTimeFieldDefinition(fieldsFolder);
            AddStateFieldDefinition(fieldsFolder);
            AddStateChangedByFieldDefinition(fieldsFolder);
            AddStateChangedDateTimeFieldDefinition(fieldsFolder);
			AddObjectIdFieldDefinition(fieldsFolder);
			AddProductFieldDefinition(fieldsFolder);
            AddQuantityFieldDefinition(fieldsFolder);
            AddQuantityUnitsFieldDefinition(fieldsFolder);
        }

        internal static void AddActivityIdFieldDefinition(ApplicationsItem parent)
        {
            // The field is added as a system change. Within display group 3, indexes run
            // PlannedStart 20, PlannedEnd 30, ActualStart 40, ActualEnd 50, ObjectId 60,
            // ActivityId 70, State 80, Product 90, RequiredQuantity 100 and Units 110.
            PlanningFieldDefinition fd = parent.AddNew<PlanningFieldDefinition>("ActivityId", ChangeContext.System);

            if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
            {
                fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.ActivityId");

                fd.DataType = typeof(string);
                fd.ShowInGrid = true;
                fd.ShowInDetails = true;
                fd.AllowEdit = true;
                fd.DisplayOrderGroup = 3;
                fd.DisplayOrderIndex = 70;
                fd.TableType = TableType.PlanningItem;
                fd.FieldType = PlanningFieldType.ID;
                fd.PasteInGrid = false;
                fd.Filterable = true;
                fd.Visibility = PropertyVisibility.Normal;
            }
            else
            {
                // Links to the master definition by full name. For example, a standard item named
                // "Plant.Planning" gives "Plant.Planning.Standard Fields.ActivityId".
                fd.Definition =
                    parent.Project.AllItems[
                        PlanningConfiguration.GetStandardItem(parent.Project).FullName +
                                                                                ".Standard Fields.ActivityId"];
            }
        }

        internal static void AddStateFieldDefinition(ApplicationsItem parent)
        {
            // State cannot be edited by hand. It changes through RequestRecordStateChange and the
            // state check in updateSampleData.
            var fd = parent.AddNew<CaptureConditionFieldDefinition>("State", ChangeContext.System);

            if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
            {
                fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.State");

                fd.DataType = typeof(string);
                fd.ShowInGrid = true;
                fd.ShowInDetails = true;
                fd.AllowEdit = false;
                fd.DisplayOrderGroup = 3;
                fd.DisplayOrderIndex = 80;
                fd.TableType = TableType.PlanningItem;
                // The State usage type marks this field as the record state column, which
                // CanEditRecordForState and the record state manager read.
                fd.UsageType = FieldConstants.FieldUsageType.State;
                fd.PasteInGrid = false;
                fd.Filterable = true;
                fd.Visibility = PropertyVisibility.Normal;
            }
            else
            {
                // Outside the standard item, State links to the standard item's master State
                // definition.
                fd.Definition =
                    parent.Project.AllItems[PlanningConfiguration.GetStandardItem(parent.Project).FullName +
                                                                                ".Standard Fields.State"];
            }
        }

        internal static void AddQuantityFieldDefinition(ApplicationsItem parent)
        {
            // Unlike the system fields, this one is added without ChangeContext.System. It stores
            // a double with a minimum of 0 in the planning period table.
            var fd = parent.AddNew<CaptureConditionFieldDefinition>("RequiredQuantity");

            if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
            {
                fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.RequiredQuantity");

                fd.DataType = typeof(double);
                fd.ShowInGrid = true;
                fd.ShowInDetails = true;
                fd.AllowEdit = true;
                fd.TableType = TableType.PlanningPeriod;
                fd.DisplayOrderGroup = 3;
                fd.DisplayOrderIndex = 100;
                fd.Filterable = false;
                fd.UsageType = string.Empty;
                fd.PasteInGrid = false;
                fd.Minimum = 0;
                fd.Visibility = PropertyVisibility.Normal;
                // The category and sub-category come from the planning item defaults in every
                // project language.
                fd.SubCategory = FieldDefinition.GetDefaultSubCategory(TableType.PlanningItem, parent.Project.Languages);
                fd.Category = FieldDefinition.GetDefaultCategory(TableType.PlanningItem, parent.Project.Languages);
            }
            else
            {
                fd.Definition =
                    parent.Project.AllItems[
                        PlanningConfiguration.GetStandardItem(parent.Project).FullName +
                                                                                ".Standard Fields.RequiredQuantity"];
            }
        }

        internal static void AddQuantityUnitsFieldDefinition(ApplicationsItem parent)
        {
            // RequiredQuantityUnits cannot be edited. GetNewSampleDataSet fills it from the
            // resolved recipe schema's ScalingUnits.
            var fd = parent.AddNew<CaptureConditionFieldDefinition>("RequiredQuantityUnits");

            if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
            {
                fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.RequiredQuantityUnits");

                fd.DataType = typeof(string);
                fd.ShowInGrid = true;
                fd.AllowEdit = false;
                fd.ShowInDetails = true;
                fd.ShowInGrid = true;
                fd.TableType = TableType.PlanningPeriod;
                fd.DisplayOrderGroup = 3;
                fd.DisplayOrderIndex = 110;
                fd.Filterable = false;
                fd.UsageType = string.Empty;
                fd.PasteInGrid = false;
                fd.Visibility = PropertyVisibility.Normal;
                fd.SubCategory = FieldDefinition.GetDefaultSubCategory(TableType.PlanningItem, parent.Project.Languages);
                fd.Category = FieldDefinition.GetDefaultCategory(TableType.PlanningItem, parent.Project.Languages);
            }
            else
            {
                // Outside the standard item, the units field links to the master definition.
                fd.Definition =
                    parent.Project.AllItems[PlanningConfiguration.GetStandardItem(parent.Project).FullName +
                                                                                ".Standard Fields.RequiredQuantityUnits"];
            }
        }

        internal static void AddStateChangedByFieldDefinition(ApplicationsItem parent)
        {
            // StateChangedBy sits in display group 0 and is hidden from the grid, so it appears
            // only outside the main planning columns.
            var fd = parent.AddNew<CaptureConditionFieldDefinition>("StateChangedBy", ChangeContext.System);

            if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
            {
                fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.StateChangedBy");

                fd.DataType = typeof(string);
                fd.ShowInGrid = false;
                fd.DisplayOrderGroup = 0;
                fd.DisplayOrderIndex = 60;
                fd.TableType = TableType.PlanningItem;
                fd.PasteInGrid = false;
                fd.Visibility = PropertyVisibility.Normal;
            }
            else
            {
                fd.Definition =
                    parent.Project.AllItems[ PlanningConfiguration.GetStandardItem(parent.Project).FullName +
                                                                                ".Standard Fields.StateChangedBy"];
            }
        }

        internal static void AddStateChangedDateTimeFieldDefinition(ApplicationsItem parent)
        {
            // Holds when the state last changed. Like StateChangedBy, it is in group 0 and hidden
            // from the grid.
            var fd = parent.AddNew<CaptureConditionFieldDefinition>("StateChangedDateTime", ChangeContext.System);

            if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
            {
                fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.StateChangedDateTime");

                fd.DataType = typeof(DateTime);
                fd.ShowInGrid = false;
                fd.DisplayOrderGroup = 0;
                fd.DisplayOrderIndex = 70;
                fd.TableType = TableType.PlanningItem;
                fd.PasteInGrid = false;
                fd.Visibility = PropertyVisibility.Normal;
            }
            else
            {
                fd.Definition =
                    parent.Project.AllItems[PlanningConfiguration.GetStandardItem(parent.Project).FullName +
                                                                                ".Standard Fields.StateChangedDateTime"];
            }
        }

        internal static void AddObjectIdFieldDefinition(ApplicationsItem parent)
        {
			// The Location usage type on ObjectId marks it as the object column that
			// CanEditRecordForState passes to the permission check.
			var fd = parent.AddNew<CaptureConditionFieldDefinition>("ObjectId", ChangeContext.System);

			if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
			{
				fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.ObjectId");

				fd.DataType = typeof(string);
				fd.ShowInGrid = true;
				fd.TableType = TableType.PlanningItem;
				fd.DisplayOrderGroup = 3;
				fd.DisplayOrderIndex = 60;
                fd.Filterable = true;
                fd.UsageType = FieldConstants.FieldUsageType.Location;
				fd.PasteInGrid = false;
				fd.Visibility = PropertyVisibility.Normal;
			}
			else
			{
				fd.Definition =
					parent.Project.AllItems[PlanningConfiguration.GetStandardItem(parent.Project).FullName +
					                                                            ".Standard Fields.ObjectId"];
			}
		}

        internal static void AddPlannedStartDateTimeFieldDefinition(ApplicationsItem parent)
        {
            // The planned start is mandatory and counts rows as its summary. GetNewSampleDataSet
            // fills it in for new sets.
            var fd = parent.AddNew<CaptureConditionFieldDefinition>("PlannedStartDateTime", ChangeContext.System);

            if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
            {
                fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.PlannedStartDateTime");

                fd.DataType = typeof(DateTime);
                fd.ShowInGrid = true;
                fd.TableType = TableType.PlanningItem;
                fd.DisplayOrderGroup = 3;
                fd.DisplayOrderIndex = 20;
                fd.DisplayFormat = FieldConstants.DisplayFormats.DateTime;
                fd.SummaryType = FieldConstants.SummaryType.Count;
                fd.Filterable = true;
                fd.PasteInGrid = false;
                fd.Visibility = PropertyVisibility.Normal;
                fd.IsMandatory = true;
            }
            else
            {
                fd.Definition =
                    parent.Project.AllItems[PlanningConfiguration.GetStandardItem(parent.Project).FullName +
                                                                                ".Standard Fields.PlannedStartDateTime"];
            }
        }

        internal static void AddPlannedEndDateTimeFieldDefinition(ApplicationsItem parent)
        {
            // The planned end is mandatory. New sets get a value 8 hours after the planned start.
            var fd = parent.AddNew<CaptureConditionFieldDefinition>("PlannedEndDateTime", ChangeContext.System);

            if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
            {
                fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.PlannedEndDateTime");

                fd.DataType = typeof(DateTime);
                fd.ShowInGrid = true;
                fd.TableType = TableType.PlanningItem;
                fd.DisplayOrderGroup = 3;
                fd.DisplayOrderIndex = 30;
                fd.DisplayFormat = FieldConstants.DisplayFormats.DateTime;
                fd.Filterable = true;
                fd.PasteInGrid = false;
                fd.Visibility = PropertyVisibility.Normal;
                fd.IsMandatory = true;
            }
            else
            {
                fd.Definition =
                    parent.Project.AllItems[PlanningConfiguration.GetStandardItem(parent.Project).FullName +
                                                                                ".Standard Fields.PlannedEndDateTime"];
            }
        }

        internal static void AddActualStartDateTimeFieldDefinition(ApplicationsItem parent)
        {
            // The actual start is shown in the grid but not required.
            var fd = parent.AddNew<CaptureConditionFieldDefinition>("ActualStartDateTime", ChangeContext.System);

            if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
            {
                fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.ActualStartDateTime");

                fd.DataType = typeof(DateTime);
                fd.ShowInGrid = true;
                fd.TableType = TableType.PlanningItem;
                fd.DisplayOrderGroup = 3;
                fd.DisplayOrderIndex = 40;
                fd.DisplayFormat = FieldConstants.DisplayFormats.DateTime;
                fd.Filterable = true;
                fd.PasteInGrid = false;
                fd.Visibility = PropertyVisibility.Normal;
            }
            else
            {
                fd.Definition =
                    parent.Project.AllItems[PlanningConfiguration.GetStandardItem(parent.Project).FullName +
                                                                                ".Standard Fields.ActualStartDateTime"];
            }
        }

        internal static void AddActualEndDateTimeFieldDefinition(ApplicationsItem parent)
        {
            // The actual end is shown in the grid but not required.
            var fd = parent.AddNew<CaptureConditionFieldDefinition>("ActualEndDateTime", ChangeContext.System);

            if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
            {
                fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.ActualEndDateTime");

                fd.DataType = typeof(DateTime);
                fd.ShowInGrid = true;
                fd.TableType = TableType.PlanningItem;
                fd.DisplayOrderGroup = 3;
                fd.DisplayOrderIndex = 50;
                fd.DisplayFormat = FieldConstants.DisplayFormats.DateTime;
                fd.Filterable = true;
                fd.PasteInGrid = false;
                fd.Visibility = PropertyVisibility.Normal;
            }
            else
            {
                fd.Definition =
                    parent.Project.AllItems[ PlanningConfiguration.GetStandardItem(parent.Project).FullName +
                                                                                ".Standard Fields.ActualEndDateTime"];
            }
        }

        internal static void AddProductFieldDefinition(ApplicationsItem parent)
        {
            // Uses a product-specific definition type. The Product usage type and the "Product"
            // name are what getProductFromDataContext reads back.
            var fd = parent.AddNew<ProductFieldDefinition>("Product", ChangeContext.System);

			if (UserSettings.UnitTesting || ((Item)parent.Parent) == PlanningConfiguration.GetStandardItem(parent.Project))
			{
                fd.PropertyMaskSets = PropertyMaskSet.Add(
                    fd.PropertyMaskSets, "Planning.StandardField.Product");

				fd.DataType = typeof(string);
				fd.ShowInGrid = true;
				fd.SubCategory = FieldDefinition.GetDefaultSubCategory(TableType.PlanningItem, parent.Project.Languages);
				fd.Category = FieldDefinition.GetDefaultCategory(TableType.PlanningItem, parent.Project.Languages);
				fd.TableType = TableType.PlanningPeriod;
				fd.DisplayOrderGroup = 3;
				fd.DisplayOrderIndex = 90;
				fd.Filterable = true;
                fd.UsageType = FieldConstants.FieldUsageType.Product;
				fd.PasteInGrid = false;
				fd.Visibility = PropertyVisibility.Normal;
			}
			else
			{
				fd.Definition =
					parent.Project.AllItems[PlanningConfiguration.GetStandardItem(parent.Project).FullName +
					                                                            ".Standard Fields.Product"];
			}
		}

        internal static void InitializePropertyMaskSets()
        {
            // Most masks take their resources from the planning assembly. The ObjectId mask uses
            // the general assembly that contains ReportingPoint.
            Assembly generalAssembly = typeof(ReportingPoint).Assembly;
            Assembly planningAssembly = Assembly.GetExecutingAssembly();

            // Each mask's name matches the key passed to PropertyMaskSet.Add in the field helpers
            // above. A field only finds its mask once that mask has been registered here.
            PropertyMaskSet stateMask = new PropertyMaskSet("Planning.StandardField.State")
            {
                ResourcesAssembly = planningAssembly,
            };

            // System properties
            stateMask[PropertyFlags.CoreSystemProperty] = true;
            stateMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            stateMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            stateMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            stateMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            stateMask[PropertyFlags.RequiredProperty, "PasteInGrid"] = true;

            // Ignored properties
            stateMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            stateMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            stateMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            stateMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            stateMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            stateMask[PropertyFlags.IgnoredProperty, "HasTrendDirection"] = true;
            stateMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            stateMask[PropertyFlags.IgnoredProperty, "Expression"] = true;
            stateMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;

            // Every mask sets the same three system flags and requires TableType and DataType. The
            // ignored lists differ per field.
            Torleren.Vellelia.Framework.PropertyMaskSet.Register(stateMask);

            PropertyMaskSet stateChangedByMask = new PropertyMaskSet("Planning.StandardField.StateChangedBy")
            {
                ResourcesAssembly = planningAssembly,
            };

            // System properties
            stateChangedByMask[PropertyFlags.CoreSystemProperty] = true;
            stateChangedByMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            stateChangedByMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            stateChangedByMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            stateChangedByMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            stateChangedByMask[PropertyFlags.RequiredProperty, "PasteInGrid"] = true;

            // Ignored properties
            stateChangedByMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            stateChangedByMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            stateChangedByMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            stateChangedByMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            stateChangedByMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            stateChangedByMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            stateChangedByMask[PropertyFlags.IgnoredProperty, "Expression"] = true;
            stateChangedByMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;

            // Registers the StateChangedBy mask, built with the same system and required flags as
            // the State mask.
            Torleren.Vellelia.Framework.PropertyMaskSet.Register(stateChangedByMask);

            PropertyMaskSet stateChangedDateTimeMask = new PropertyMaskSet("Planning.StandardField.StateChangedDateTime")
            {
                ResourcesAssembly = planningAssembly,
            };

            // System properties
            stateChangedDateTimeMask[PropertyFlags.CoreSystemProperty] = true;
            stateChangedDateTimeMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            stateChangedDateTimeMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            stateChangedDateTimeMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            stateChangedDateTimeMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            stateChangedDateTimeMask[PropertyFlags.RequiredProperty, "PasteInGrid"] = true;

            // Ignored properties
            stateChangedDateTimeMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            stateChangedDateTimeMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            stateChangedDateTimeMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            stateChangedDateTimeMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            stateChangedDateTimeMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            stateChangedDateTimeMask[PropertyFlags.IgnoredProperty, "HasTrendDirection"] = true;
            stateChangedDateTimeMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            stateChangedDateTimeMask[PropertyFlags.IgnoredProperty, "Expression"] = true;
            stateChangedDateTimeMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;

            // Registers the StateChangedDateTime mask, which carries the same flags as the State
            // mask.
            Torleren.Vellelia.Framework.PropertyMaskSet.Register(stateChangedDateTimeMask);

            PropertyMaskSet plannedStartDateTimeMask = new PropertyMaskSet("Planning.StandardField.PlannedStartDateTime")
            {
                ResourcesAssembly = planningAssembly,
            };

            // System properties
            plannedStartDateTimeMask[PropertyFlags.CoreSystemProperty] = true;
            plannedStartDateTimeMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            plannedStartDateTimeMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            plannedStartDateTimeMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            plannedStartDateTimeMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            plannedStartDateTimeMask[PropertyFlags.RequiredProperty, "PasteInGrid"] = true;

            // Ignored properties
            plannedStartDateTimeMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            plannedStartDateTimeMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            plannedStartDateTimeMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            plannedStartDateTimeMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            plannedStartDateTimeMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            plannedStartDateTimeMask[PropertyFlags.IgnoredProperty, "HasTrendDirection"] = true;
            plannedStartDateTimeMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            // The date masks for planned and actual times also ignore IsDateTimeInUTC and
            // UTCOffset, so those settings are not offered for these fields.
            plannedStartDateTimeMask[PropertyFlags.IgnoredProperty, "IsDateTimeInUTC"] = true;
            plannedStartDateTimeMask[PropertyFlags.IgnoredProperty, "UTCOffset"] = true;
            plannedStartDateTimeMask[PropertyFlags.IgnoredProperty, "Expression"] = true;
            plannedStartDateTimeMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;

            Torleren.Vellelia.Framework.PropertyMaskSet.Register(plannedStartDateTimeMask);

            PropertyMaskSet plannedEndDateTimeMask = new PropertyMaskSet("Planning.StandardField.PlannedEndDateTime")
            {
                ResourcesAssembly = planningAssembly,
            };

            // System properties
            plannedEndDateTimeMask[PropertyFlags.CoreSystemProperty] = true;
            plannedEndDateTimeMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            plannedEndDateTimeMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            plannedEndDateTimeMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            plannedEndDateTimeMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            plannedEndDateTimeMask[PropertyFlags.RequiredProperty, "PasteInGrid"] = true;

            // Ignored properties
            plannedEndDateTimeMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            plannedEndDateTimeMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            plannedEndDateTimeMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            plannedEndDateTimeMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            plannedEndDateTimeMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            plannedEndDateTimeMask[PropertyFlags.IgnoredProperty, "HasTrendDirection"] = true;
            plannedEndDateTimeMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            plannedEndDateTimeMask[PropertyFlags.IgnoredProperty, "IsDateTimeInUTC"] = true;
            plannedEndDateTimeMask[PropertyFlags.IgnoredProperty, "UTCOffset"] = true;
            plannedEndDateTimeMask[PropertyFlags.IgnoredProperty, "Expression"] = true;
            plannedEndDateTimeMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;

            // Registers the PlannedEndDateTime mask, which matches the PlannedStartDateTime mask.
            Torleren.Vellelia.Framework.PropertyMaskSet.Register(plannedEndDateTimeMask);

            PropertyMaskSet actualStartDateTimeMask = new PropertyMaskSet("Planning.StandardField.ActualStartDateTime")
            {
                ResourcesAssembly = planningAssembly,
            };

            // System properties
            actualStartDateTimeMask[PropertyFlags.CoreSystemProperty] = true;
            actualStartDateTimeMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            actualStartDateTimeMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            actualStartDateTimeMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            actualStartDateTimeMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            actualStartDateTimeMask[PropertyFlags.RequiredProperty, "PasteInGrid"] = true;

            // Ignored properties
            actualStartDateTimeMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            actualStartDateTimeMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            actualStartDateTimeMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            actualStartDateTimeMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            actualStartDateTimeMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            actualStartDateTimeMask[PropertyFlags.IgnoredProperty, "HasTrendDirection"] = true;
            actualStartDateTimeMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            actualStartDateTimeMask[PropertyFlags.IgnoredProperty, "IsDateTimeInUTC"] = true;
            actualStartDateTimeMask[PropertyFlags.IgnoredProperty, "UTCOffset"] = true;
            actualStartDateTimeMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;

            // Registers the ActualStartDateTime mask, with the date-specific ignores.
            Torleren.Vellelia.Framework.PropertyMaskSet.Register(actualStartDateTimeMask);

            PropertyMaskSet actualEndDateTimeMask = new PropertyMaskSet("Planning.StandardField.ActualEndDateTime")
            {
                ResourcesAssembly = planningAssembly,
            };

            // System properties
            actualEndDateTimeMask[PropertyFlags.CoreSystemProperty] = true;
            actualEndDateTimeMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            actualEndDateTimeMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            actualEndDateTimeMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            actualEndDateTimeMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            actualEndDateTimeMask[PropertyFlags.RequiredProperty, "PasteInGrid"] = true;

            // Ignored properties
            actualEndDateTimeMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            actualEndDateTimeMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            actualEndDateTimeMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            actualEndDateTimeMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            actualEndDateTimeMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            actualEndDateTimeMask[PropertyFlags.IgnoredProperty, "HasTrendDirection"] = true;
            actualEndDateTimeMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            actualEndDateTimeMask[PropertyFlags.IgnoredProperty, "IsDateTimeInUTC"] = true;
            actualEndDateTimeMask[PropertyFlags.IgnoredProperty, "UTCOffset"] = true;
            actualEndDateTimeMask[PropertyFlags.IgnoredProperty, "Expression"] = true;
            actualEndDateTimeMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;

            // Registers the ActualEndDateTime mask, with the date-specific ignores.
            Torleren.Vellelia.Framework.PropertyMaskSet.Register(actualEndDateTimeMask);

            // ObjectId reads its resource strings under the general identifier, not under its own
            // mask name.
            PropertyMaskSet objectIdMask = new PropertyMaskSet("Planning.StandardField.ObjectId")
            {
                ResourcesAssembly = generalAssembly,
                ResourcesIdentifier = "General.StandardField.ObjectId",
            };

            // System properties
            objectIdMask[PropertyFlags.CoreSystemProperty] = true;
            objectIdMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            objectIdMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            objectIdMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            objectIdMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            // ObjectId also requires ColumnName and DisplayName on top of the common required
            // properties.
            objectIdMask[PropertyFlags.RequiredProperty, "ColumnName"] = true;
            objectIdMask[PropertyFlags.RequiredProperty, "DisplayName"] = true;
            objectIdMask[PropertyFlags.RequiredProperty, "PasteInGrid"] = true;

            // Ignored properties
            objectIdMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            objectIdMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            objectIdMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            objectIdMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            objectIdMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            objectIdMask[PropertyFlags.IgnoredProperty, "HasTrendDirection"] = true;
            objectIdMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            objectIdMask[PropertyFlags.IgnoredProperty, "Expression"] = true;
            objectIdMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;

            Torleren.Vellelia.Framework.PropertyMaskSet.Register(objectIdMask);

            PropertyMaskSet activityIdMask = new PropertyMaskSet("Planning.StandardField.ActivityId")
            {
                ResourcesAssembly = planningAssembly,
            };

            // System properties
            activityIdMask[PropertyFlags.CoreSystemProperty] = true;
            activityIdMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            activityIdMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            activityIdMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            activityIdMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            activityIdMask[PropertyFlags.RequiredProperty, "PasteInGrid"] = true;

            // Ignored properties
            activityIdMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            activityIdMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            activityIdMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            activityIdMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            activityIdMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            activityIdMask[PropertyFlags.IgnoredProperty, "HasTrendDirection"] = true;
            activityIdMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            activityIdMask[PropertyFlags.IgnoredProperty, "Expression"] = true;
            activityIdMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;
            // ActivityId additionally ignores AssociatedModel.
            activityIdMask[PropertyFlags.IgnoredProperty, "AssociatedModel"] = true;

            Torleren.Vellelia.Framework.PropertyMaskSet.Register(activityIdMask);

            PropertyMaskSet productMask = new PropertyMaskSet("Planning.StandardField.Product")
            {
                ResourcesAssembly = planningAssembly,
            };

            // System properties
            productMask[PropertyFlags.CoreSystemProperty] = true;
            productMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            productMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            productMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            productMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            productMask[PropertyFlags.RequiredProperty, "ColumnName"] = true;
            productMask[PropertyFlags.RequiredProperty, "DisplayName"] = true;
            productMask[PropertyFlags.RequiredProperty, "PasteInGrid"] = true;

            // Ignored properties
            productMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            productMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            productMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            // Product additionally ignores AllowedValues and AllowedValueTypes.
            productMask[PropertyFlags.IgnoredProperty, "AllowedValues"] = true;
            productMask[PropertyFlags.IgnoredProperty, "AllowedValueTypes"] = true;
            productMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            productMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            productMask[PropertyFlags.IgnoredProperty, "HasTrendDirection"] = true;
            productMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            productMask[PropertyFlags.IgnoredProperty, "Expression"] = true;
            productMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;

            // Registers the Product mask, which also requires ColumnName and DisplayName.
            Torleren.Vellelia.Framework.PropertyMaskSet.Register(productMask);

            PropertyMaskSet requiredQuantityMask = new PropertyMaskSet("Planning.StandardField.RequiredQuantity")
            {
                ResourcesAssembly = planningAssembly,
            };

            // System properties
            requiredQuantityMask[PropertyFlags.CoreSystemProperty] = true;
            requiredQuantityMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            requiredQuantityMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            requiredQuantityMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            requiredQuantityMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            requiredQuantityMask[PropertyFlags.RequiredProperty, "ColumnName"] = true;
            requiredQuantityMask[PropertyFlags.RequiredProperty, "DisplayName"] = true;
            // For RequiredQuantity, PasteInGrid is set with the ignored flag rather than the
            // required flag.
            requiredQuantityMask[PropertyFlags.IgnoredProperty, "PasteInGrid"] = true;

            // Ignored properties
            requiredQuantityMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            requiredQuantityMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            requiredQuantityMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            requiredQuantityMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            requiredQuantityMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            requiredQuantityMask[PropertyFlags.IgnoredProperty, "HasTrendDirection"] = true;
            requiredQuantityMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            requiredQuantityMask[PropertyFlags.IgnoredProperty, "Expression"] = true;
            requiredQuantityMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;

            // Registers the RequiredQuantity mask.
            Torleren.Vellelia.Framework.PropertyMaskSet.Register(requiredQuantityMask);

            PropertyMaskSet requiredQuantityUnitsMask = new PropertyMaskSet("Planning.StandardField.RequiredQuantityUnits")
            {
                ResourcesAssembly = planningAssembly,
            };

            // System properties
            requiredQuantityUnitsMask[PropertyFlags.CoreSystemProperty] = true;
            requiredQuantityUnitsMask[PropertyFlags.StandardSystemReadOnlyProperty] = true;
            requiredQuantityUnitsMask[PropertyFlags.StandardSystemProperty] = true;

            // Required properties
            requiredQuantityUnitsMask[PropertyFlags.RequiredProperty, "AllowEdit"] = true;
            requiredQuantityUnitsMask[PropertyFlags.RequiredProperty, "TableType"] = true;
            requiredQuantityUnitsMask[PropertyFlags.RequiredProperty, "DataType"] = true;
            requiredQuantityUnitsMask[PropertyFlags.RequiredProperty, "ColumnName"] = true;
            requiredQuantityUnitsMask[PropertyFlags.RequiredProperty, "DisplayName"] = true;
            requiredQuantityUnitsMask[PropertyFlags.IgnoredProperty, "PasteInGrid"] = true;

            // Ignored properties
            requiredQuantityUnitsMask[PropertyFlags.IgnoredProperty, "FieldType"] = true;
            requiredQuantityUnitsMask[PropertyFlags.IgnoredProperty, "Action"] = true;
            requiredQuantityUnitsMask[PropertyFlags.IgnoredProperty, "DataAvailabilityType"] = true;
            requiredQuantityUnitsMask[PropertyFlags.IgnoredProperty, "HasBudget"] = true;
            requiredQuantityUnitsMask[PropertyFlags.IgnoredProperty, "HasTarget"] = true;
            requiredQuantityUnitsMask[PropertyFlags.IgnoredProperty, "HasTrendDirection"] = true;
            requiredQuantityUnitsMask[PropertyFlags.IgnoredProperty, "RefreshValueOnCapture"] = true;
            requiredQuantityUnitsMask[PropertyFlags.IgnoredProperty, "Expression"] = true;
            requiredQuantityUnitsMask[PropertyFlags.IgnoredProperty, "CaptureDataWhen"] = true;

            // Registers the last of the twelve masks, one for each field that
            // AddStandardPlanningFieldDefinitions adds.
            Torleren.Vellelia.Framework.PropertyMaskSet.Register(requiredQuantityUnitsMask);
        }
	}
}
