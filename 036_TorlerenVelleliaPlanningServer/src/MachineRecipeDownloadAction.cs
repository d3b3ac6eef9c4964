using System;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Planning.Recipe.Server;
using Torleren.Common.Globalization;
using ItemSorter=Torleren.Vellelia.General.Server.Helper.ItemSorter;

namespace Torleren.Vellelia.Planning.Server
{
	/// <summary>
	/// This item represents a download action that writes machine recipe data to tags in a discrete manner.
	/// </summary>
    [NoItemDisplay]
    [ChildAllowed(typeof(StatusTag))]
	[ParentAllowed(typeof(MachineRecipeDownloadAction))]
	[ParentDenied(typeof(MachineRecipeDownloadAction))]
	public class MachineRecipeDownloadAction : RecipeDownloadAction
	{
		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="MachineRecipeDownloadAction"/> class.
		/// </summary>
		/// <param name="project">The <see cref="Project">project</see> that the item belongs to.</param>
		/// <param name="itemDataRow">The data row that represents the item to create.</param>
		protected MachineRecipeDownloadAction(Project project, ItemRow itemDataRow)
			: base(project, itemDataRow)
		{
		}
		#endregion
		
		#region Methods

        /// <summary>
        /// Gets the <see cref="RecipeSchema"/> being used to download values.
        /// </summary>
        /// <returns>The recipe schema that provides the parameters to download.</returns>
        public override RecipeSchema GetRecipeSchema()
        {
            // Same lookup as the base class, but it uses the machine recipe schema, so all of the
            // inherited population and validation runs against that schema instead. This throws
            // when PlanningPoint is null.
            return PlanningPoint.GetMachineRecipeSchema();
        }

        /// <summary>
        /// Gets the <see cref="MachineRecipeDownloadAction"/> within the specified <paramref name="actionsFolder"/>.
        /// </summary>
        /// <example>
        /// <code language="C#">
        /// // Gets the machine recipe download action from the <paramref name="actionsFolder"/>.
        /// <see cref="MachineRecipeDownloadAction"/> action = GetMachineRecipeDownloadAction(actionsFolder, true);
        /// </code>
        /// </example>
        /// <param name="actionsFolder">The <see cref="PlanningActionsFolder"/> to get the action from.</param>
        /// <param name="createIfMissing">Indicates whether to create the action if it does not exist.</param>
        /// <returns>The <see cref="MachineRecipeDownloadAction"/>.</returns>
        public static MachineRecipeDownloadAction GetMachineRecipeDownloadAction(PlanningActionsFolder actionsFolder,
            bool createIfMissing)
        {
            if (actionsFolder == null)
            {
                throw new ArgumentNullException("actionsFolder");
            }

            MachineRecipeDownloadAction action = null;
            ItemCollectionBase existingActions = actionsFolder.GetItemsByType(typeof(MachineRecipeDownloadAction));

            bool create = false;

            // Same rule as RecipeDownloadAction: an action is created only when none exists, and
            // with several actions the first after sorting wins.
            switch (existingActions.Count)
            {
                case 0:
                    create = createIfMissing;
                    break;
                case 1:
                    action = existingActions[0] as MachineRecipeDownloadAction;
                    break;
                default:

                    action = ItemSorter.Sort(existingActions)[0] as MachineRecipeDownloadAction;

                    break;
            }
                
            // create download action
            if (create)
            {
                // The default name sets this action apart from the "Recipe Download" action when
                // both share the same folder.
                action = actionsFolder.AddNew<MachineRecipeDownloadAction>("Machine Recipe Download");
            }

            return action;
        }

        /// <summary>
        /// Checks that the machine recipe schema can be found.
        /// </summary>
        /// <param name="messageData">Message containing any validation errors.</param>
        /// <returns>True if no errors are found; otherwise False.</returns>
        protected override bool ValidateRecipeSchema(ref MessageDataDescriptor messageData)
        {
            bool valid = true;

            // Overridden so that a missing machine recipe gives its own message rather than the
            // message for a plain recipe.
            if (GetRecipeSchema() == null)
            {
                string message = AssemblyResources.GetString("MachineRecipeDownloadAction.NoRecipeSpecified.ValidationMessage", FullName);
                messageData.Merge(message, MessageType.Error);

                valid = false;
            }

            return valid;
        }
		#endregion
	}
}
