using System.ComponentModel;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Server;

namespace Torleren.Vellelia.Knowledge.Server
{
	/// <summary>
	/// Class to store the Knowledge configuration for the project.
	/// </summary>
	[ParentDeniedAttribute(typeof (KnowledgeConfiguration)), ParentAllowedAttribute(typeof (KnowledgeConfiguration)),
	 NoItemDisplay]
	public class KnowledgeConfiguration : ModuleConfiguration
	{
		#region Constructors

		/// <summary>
		/// Initialises a new instance of the KnowledgeConfiguration class.
		/// </summary>
		/// <param name="project">The project that this item will be associated with.</param>
		/// <param name="itemDataRow">The data row that stores the data for this Item.</param>
		protected KnowledgeConfiguration(Project project, ItemRow itemDataRow) : base(project, itemDataRow) {}

		#endregion

		#region Static Methods

		/// <summary>
		/// Determines whether the KnowledgeConfiguration standard item exists.
		/// </summary>
		/// <param name="project">The project whether to examine for the configuration.</param>
		/// <returns>The KnowledgeConfiguration standard item if found else null.</returns>
		public static KnowledgeConfiguration GetStandardItem(Project project)
		{
			// The standard configuration is looked up by the fixed name "Knowledge", which
			// OnAdding also enforces.
			return (KnowledgeConfiguration) GetModuleConfiguration(project, typeof (KnowledgeConfiguration), "Knowledge");
		}

		#endregion

		#region Override Methods

		/// <summary>
		/// Initialises the item prior to adding it to the parent's items list and saving to the database.
		/// </summary>
		protected override void OnCreated()
		{
			base.OnCreated();
			// Standard field definitions are skipped under unit testing, so test-created
			// configurations start with an empty Standard Fields folder.
			if (!UserSettings.UnitTesting)
			{
				// Add standard KnowledgeFieldDefinitions
				FieldsFolder standardFields = GetStandardFieldsFolder();
				KnowledgeReportingPoint.AddStandardKnowledgeFieldDefinitions(standardFields);
			}
		}

        // STATIC CONSTRUCTOR
        /// <summary>
        /// Initialises static variables for this reference.
        /// This will called before the first instance of this category is created or 
        /// any static members are accessed.
        /// Note: No risk in calling here early since no instances of KnowledgeConfiguration
        /// or KnowledgeReportingPoint will be created
        /// </summary>
        static KnowledgeConfiguration()
        {
            // Property mask sets must be in place before any Knowledge item is used, so they are
            // set up on first touch of this type.
            KnowledgeReportingPoint.InitializePropertyMaskSets();
        }
        /// <summary>
        /// Validates the Knowledge configuration. Do not allow adding multiple instances
        /// </summary>
        /// <param name="args">
        /// Provides arguments for a cancelable event. Set <paramref name="args"/>.Cancel to cancel the event.
        /// </param>
		protected override void OnAdding(CancelEventArgs args)
        {
            // Only an item named "Knowledge" may be added; any other name is cancelled so at most
            // the standard configuration exists.
            if (Name != "Knowledge")
            {
                // Return proper existing one if they try to create a second one
                GetStandardItem(Project);

                // Cancel the add
                args.Cancel = true;
            }

            base.OnAdding(args);
        }
        
        #endregion
	}
}
