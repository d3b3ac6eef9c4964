using System;
using System.Collections;
using System.ComponentModel;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.General.Server.Helper;
using Torleren.Vellelia.Planning.Recipe.Server;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Planning.Server
{
    /// <summary>
    /// This item represents a download action that writes recipe data to tags in a discrete manner.
    /// </summary>
    [NoItemDisplay]
    [ChildAllowed(typeof(StatusTag))]
    [ParentAllowed(typeof(RecipeDownloadAction))]
    [ParentDenied(typeof(RecipeDownloadAction))]
    public class RecipeDownloadAction : TagDownloadAction, IFieldMapInformer
    {

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="RecipeDownloadAction"/> class.
        /// </summary>
        /// <param name="project">The <see cref="Project">project</see> that the item belongs to.</param>
        /// <param name="itemDataRow">The data row that represents the item to create.</param>
        protected RecipeDownloadAction(Project project, ItemRow itemDataRow)
            : base(project, itemDataRow)
        {
        }
        #endregion

        #region Internal Properties

        /// <summary>
        /// The PlanningReportingPoint in which this item was created.
        /// </summary>
        protected PlanningReportingPoint PlanningPoint
        {
            // The action sits inside a folder that sits inside the planning point, so the point is
            // two levels up; null is returned when either level is missing or the grandparent is
            // not a PlanningReportingPoint.
            get
            {
                if (Parent != null)
                {
                    if (Parent.Parent != null)
                    {
                        return Parent.Parent as PlanningReportingPoint;
                    }
                }

                return null;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get a value indicating whether this <see cref="RecipeDownloadAction"/> is able to be renamed.
        /// </summary>
        [Browsable(false)]
        public override bool CanRename
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Gets the <see cref="RecipeSchema"/> being used to download values.
        /// </summary>
        /// <returns>The recipe schema that provides the parameters to download.</returns>
        public virtual RecipeSchema GetRecipeSchema()
        {
            // Throws a NullReferenceException when PlanningPoint is null; Validate checks
            // PlanningPoint before calling the schema checks, but other callers must ensure it
            // themselves.
            return PlanningPoint.GetRecipeSchema();
        }

        /// <summary>
        /// Gets the <see cref="RecipeDownloadAction"/> within the specified <paramref name="actionsFolder"/>.
        /// </summary>
        /// <example>
        /// <code language="C#">
        /// // Gets the recipe download action from the <paramref name="actionsFolder"/>.
        /// <see cref="RecipeDownloadAction"/> action = GetRecipeDownloadAction(actionsFolder, true);
        /// </code>
        /// </example>
        /// <param name="actionsFolder">The <see cref="PlanningActionsFolder"/> to get the action from.</param>
        /// <param name="createIfMissing">Indicates whether to create the action if it does not exist.</param>
        /// <returns>The <see cref="RecipeDownloadAction"/>.</returns>
        public static RecipeDownloadAction GetRecipeDownloadAction(PlanningActionsFolder actionsFolder,
            bool createIfMissing)
        {
            if (actionsFolder == null)
            {
                throw new ArgumentNullException("actionsFolder");
            }

            RecipeDownloadAction action = null;
            ItemCollectionBase existingActions = actionsFolder.GetItemsByType(typeof(RecipeDownloadAction));

            bool create = false;

            // With more than one matching action, the first one after sorting is returned and the
            // others are left in place, so repeated calls give the same action.
            switch (existingActions.Count)
            {
                case 0:
                    // Nothing is created unless the folder has no action of this type, so an
                    // existing action is never replaced.
                    create = createIfMissing;
                    break;
                case 1:
                    action = existingActions[0] as RecipeDownloadAction;
                    break;
                default:

                    action = ItemSorter.Sort(existingActions)[0] as RecipeDownloadAction;

                    break;
            }

            // create download action
            if (create)
            {
                action = actionsFolder.AddNew<RecipeDownloadAction>("Recipe Download");
            }

            return action;
        }

         /// <summary>
        /// Populate any missing group and parameter download children based on a recipe.
        /// </summary>
        /// <param name="recipeSchema">The recipe to populate this download action from.</param>
        public void PopulateParameters(RecipeSchema recipeSchema)
        {
            // A null schema leaves the existing children unchanged.
            if (recipeSchema != null)
            {
                foreach (RecipeParameterGroup recipeParameterGroup in recipeSchema.GetParameterGroups(true))
                {
                    RecipeDownloadGroupMapper downloadGroup =
                        Items[recipeParameterGroup.Name] as RecipeDownloadGroupMapper;

                    // Groups are matched by name, so running this again reuses an existing group
                    // instead of adding a duplicate.
                    if (downloadGroup == null)
                    {
                        downloadGroup = AddNew<RecipeDownloadGroupMapper>(recipeParameterGroup.Name);
                    }

                    // Display order is refreshed from the recipe on every run, including on groups
                    // that already existed.
                    downloadGroup.DisplayOrderGroup = recipeParameterGroup.DisplayOrderGroup;
                    downloadGroup.DisplayOrderIndex = recipeParameterGroup.DisplayOrderIndex;

                    foreach (string fullName in recipeParameterGroup.GetParameterFullNames())
                    {
                        RecipeParameter recipeParameter = Project[fullName] as RecipeParameter;

                        // Names that do not resolve to a RecipeParameter in the project are
                        // skipped without any error.
                        if (recipeParameter != null)
                        {
                            RecipeDownloadFieldMapper downloadField
                                = downloadGroup.Items[recipeParameter.Name] as RecipeDownloadFieldMapper;

                            // Source and display order are set only on a newly created field, so
                            // edits made to existing fields survive a rebuild.
                            if (downloadField == null)
                            {
                                downloadField = downloadGroup.AddNew<RecipeDownloadFieldMapper>(recipeParameter.Name);
                                downloadField.Source = recipeParameter.ParameterName;
                                downloadField.DisplayOrderGroup = recipeParameter.DisplayOrderGroup;
                                downloadField.DisplayOrderIndex = recipeParameter.DisplayOrderIndex;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Validates the sub tree of the parent <see cref="Item"/> of this type.
        /// </summary>
        /// <param name="messageData">Message containing any validation errors.</param>
        /// <returns>True if no errors are found; otherwise False.</returns>
        public override bool Validate(ref MessageDataDescriptor messageData)
        {
            // Each check uses &= so every check runs and reports its messages, even after an
            // earlier one has failed.
            bool valid = base.Validate(ref messageData);

            // Without a planning point there is no schema to check against, and GetRecipeSchema
            // would throw, so only the base validation applies.
            if (PlanningPoint != null)
            {
                valid &= ValidateRecipeSchema(ref messageData);
                valid &= ValidateRecipeParameterGroups(ref messageData);
                valid &= ValidateRecipeParameters(ref messageData);
            }

            return valid;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Get a collection of <see cref="Item"/>s that map values from <see cref="RecipeParameter"/>s to target tags.
        /// </summary>
        /// <returns>The <see cref="Item"/>s that map recipe values to target tags.</returns>
        protected override ArrayList GetFieldMappers()
        {
            ArrayList mappers = new ArrayList();

            foreach (Item item in this.Items)
            {
                RecipeDownloadGroupMapper rdgmItem = item as RecipeDownloadGroupMapper;

                if (rdgmItem != null)
                {
                    // Only field mappers nested one level down inside group mappers are collected;
                    // field mappers placed directly under the action are ignored.
                    mappers.AddRange(rdgmItem.GetItemsByType(typeof(RecipeDownloadFieldMapper)));
                }
            }

            return mappers;
        }

        /// <summary>
        /// Checks that at least one recipe download field mapper exists.
        /// </summary>
        /// <param name="messageData">Message containing any validation errors.</param>
        /// <returns>True if no errors are found; otherwise False.</returns>
        protected override bool ValidateMappersExist(ref MessageDataDescriptor messageData)
        {
            bool present = false;
            Item child;

            foreach (Item item in Items)
            {
                child = item as RecipeDownloadGroupMapper;

                if (child != null)
                {
                    foreach (Item _item in child.Items)
                    {
                        if (_item is RecipeDownloadFieldMapper)
                        {
                            present = true;
                            // This break leaves only the inner loop; the outer loop keeps going,
                            // but the result is already decided.
                            break;
                        }
                    }
                }
            }

            if (!present)
            {
                messageData.Merge(AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.20"), MessageType.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks that the recipe schema can be found.
        /// </summary>
        /// <param name="messageData">Message containing any validation errors.</param>
        /// <returns>True if no errors are found; otherwise False.</returns>
        protected virtual bool ValidateRecipeSchema(ref MessageDataDescriptor messageData)
        {
            bool valid = true;

            if (GetRecipeSchema() == null)
            {
                string message = AssemblyResources.GetString("RecipeDownloadAction.NoRecipeSpecified.ValidationMessage", FullName);
                messageData.Merge(message, MessageType.Error);

                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Checks that all the groups are correct.
        /// </summary>
        /// <param name="messageData">Message containing any validation errors.</param>
        /// <returns>True if no errors are found; otherwise False.</returns>
        protected virtual bool ValidateRecipeParameterGroups(ref MessageDataDescriptor messageData)
        {
            bool valid = true;

            RecipeSchema recipeSchema = GetRecipeSchema();

            if (recipeSchema != null)
            {
                // Working copy of the schema's group names: each matched group is removed, so the
                // names left over at the end are groups with no mapper.
                ArrayList parameterGroups = new ArrayList(recipeSchema.GetParameterGroupNames(true));

                foreach (Item child in Items)
                {
                    if (child is RecipeDownloadGroupMapper)
                    {
                        if (parameterGroups.Contains(child.Name))
                        {
                            parameterGroups.Remove(child.Name);
                        }
                        else
                        {
                            string message = AssemblyResources.GetString("RecipeDownloadAction.ParameterGroupNotInRecipe.ValidationMessage",
                                FullName,
                                child,
                                recipeSchema.FullName);
                            messageData.Merge(message, MessageType.Error);

                            valid = false;
                        }
                    }
                    else if (!(child is StatusTag))
                    {
                        string message = AssemblyResources.GetString("RecipeDownloadAction.InvalidChildType.ValidationMessage",
                            FullName,
                            child.GetType().FullName,
                            child);
                        messageData.Merge(message, MessageType.Error);

                        valid = false;
                    }
                }

                foreach (string group in parameterGroups)
                {
                    string message = AssemblyResources.GetString("RecipeDownloadAction.ParameterGroupNotListed.ValidationMessage",
                        FullName,
                        group);
                    messageData.Merge(message, MessageType.Error);

                    valid = false;
                }
            }
            
            return valid;
        }

        /// <summary>
        /// Checks that all the recipe parameters are contained within the mappers.
        /// </summary>
        /// <param name="messageData">Message containing any validation errors.</param>
        /// <returns>True if no errors are found; otherwise False.</returns>
        protected virtual bool ValidateRecipeParameters(ref MessageDataDescriptor messageData)
        {
            bool valid = true;

            RecipeSchema recipeSchema = GetRecipeSchema();

            if (recipeSchema != null)
            {
                // parameters tracks which schema parameters have a mapper named "Group.Parameter".
                // parameterCopy and duplicateTags track how often each source has been used.
                ArrayList parameters = new ArrayList(recipeSchema.GetParameterNames(true));

                ArrayList parameterCopy = new ArrayList(parameters);
                ArrayList duplicateTags = new ArrayList();

                Item[] children = getParameters();

                foreach (Item child in children)
                {
                    FieldMapper parameter = child as FieldMapper;

                    if (parameter != null)
                    {
                        string parameterName
                            = String.Format(DisplayFormatInfo.InvariantDisplayFormat,
                                "{0}.{1}",
                                parameter.Parent.Name,
                                parameter.Name);

                        // This removal is by name only and does not depend on whether the source
                        // checks below pass.
                        if (parameters.Contains(parameterName))
                        {
                            parameters.Remove(parameterName);
                        }

                        string source = parameter.Source;

                        if (String.IsNullOrEmpty(source))
                        {
                            string message = AssemblyResources.GetString("RecipeDownloadAction.NoSourceSpecified.ValidationMessage",
                                FullName);
                            messageData.Merge(message, MessageType.Error);

                            valid = false;
                        }
                        else if (parameterCopy.Contains(source))
                        {
                            parameterCopy.Remove(source);
                            duplicateTags.Add(source);
                        }
                        else if (duplicateTags.Contains(source))
                        {
                            string message = AssemblyResources.GetString("RecipeDownloadAction.DuplicateParameter.ValidationMessage",
                                FullName,
                                source,
                                recipeSchema.FullName);
                            messageData.Merge(message, MessageType.Error);

                            valid = false;
                        }
                        else
                        {
                            string message = AssemblyResources.GetString("RecipeDownloadAction.SourceNotInRecipe.ValidationMessage",
                                FullName,
                                source,
                                recipeSchema.FullName);
                            messageData.Merge(message, MessageType.Error);

                            valid = false;
                        }
                    }
                }

                foreach (string parameter in parameters)
                {

                    string message = AssemblyResources.GetString("RecipeDownloadAction.ParameterNotListed.ValidationMessage",
                        FullName,
                        parameter);
                    messageData.Merge(message, MessageType.Error);

                    valid = false;
                }
            }
            
            return valid;
        }

        Item[] getParameters()
        {
            ArrayList items = new ArrayList();

            // Groups and their fields are both sorted, so duplicate and missing-source errors are
            // reported in a stable order.
            Item[] children = ItemSorter.Sort(this.Items);

            foreach (Item child in children)
            {
                if (child is RecipeDownloadGroupMapper)
                {
                    items.AddRange(ItemSorter.Sort(child.Items));
                }
            }

            return (Item[])items.ToArray(typeof(Item));
        }

        #endregion

        #region Menu Methods

        /// <summary>
        /// Adds any missing groups and parameters from the selected <see cref="RecipeSchema"/>.
        /// </summary>
        [MenuCommand("Rebuild Parameters")]
        protected void RebuildParameters()
        {
            PopulateParameters(GetRecipeSchema());
        }

        /// <summary>
        /// Gets a value indicating whether the "Rebuild Parameters" menu command is enabled.
        /// </summary>
        /// <returns><see langword="true"/> if the "Rebuild Parameters" menu is enabled; otherwise <see langword="false"/>.</returns>
        protected bool RebuildParametersEnabled()
        {
            RecipeSchema recipeSchema = GetRecipeSchema();
            // Only enabled when rebuilding could add something: a schema exists and it has at
            // least one parameter.
            return recipeSchema != null && (recipeSchema.GetParameterNames(true).Length > 0);
        }

        #endregion

        #region IFieldMapInformer Members

        object IFieldMapInformer.GetMinimum(string source)
        {
            // The source is treated as a path relative to this action, for example "Group.Param",
            // and resolved through the project; if no download field mapper is found there, null
            // is returned.
            string fieldName = FullName + "." + source;
            RecipeDownloadFieldMapper mapper = Project[fieldName] as RecipeDownloadFieldMapper;

            if (mapper != null)
                return mapper.Minimum;

            return null;
        }

        object IFieldMapInformer.GetMaximum(string source)
        {
            string fieldName = FullName + "." + source;
            RecipeDownloadFieldMapper mapper = Project[fieldName] as RecipeDownloadFieldMapper;

            if (mapper != null)
                return mapper.Maximum;

            return null;
        }

        #endregion
    }
}
