using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.General.Server;

namespace Torleren.Vellelia.Planning.Server
{
	/// <summary>
	/// Description of PlanningFieldsFolder.
	/// </summary>
	[ParentAllowed(typeof(PlanningFieldsFolder))]
	[ParentDenied(typeof(PlanningFieldsFolder))]
	[ChildAllowed(typeof(PlanningFieldDefinition))]
	[NoItemDisplay]
	public class PlanningFieldsFolder : FieldsFolder
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PlanningFieldsFolder"/> class.
		/// </summary>
		/// <param name="project">The project.</param>
		/// <param name="itemDataRow">The item data row.</param>
		protected PlanningFieldsFolder(Project project, ItemRow itemDataRow) : base(project, itemDataRow)
		{
		}

		/// <summary>
		/// Called when user right click on the item and choose 'AddField' menu item.
		/// </summary>
		public void AddField()
		{
			// Create a new PlanningFieldDefinition item
			AddNew<PlanningFieldDefinition>(Items.GetNewName("Field"));
		}
	}
}
