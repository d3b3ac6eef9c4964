using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Server;

namespace Torleren.Vellelia.Knowledge.Server
{
	/// <summary>
	/// Class to store the Fields for a Knowledge ReportingPoint.
	/// </summary>
	[ParentDeniedAttribute(typeof (KnowledgeFieldsFolder)), ParentAllowedAttribute(typeof (KnowledgeFieldsFolder)),
	 NoItemDisplay, ChildAllowedAttribute(typeof (KnowledgeFieldDefinition))]
	public class KnowledgeFieldsFolder : CaptureConditionFieldsFolder
	{
		#region Constructors

		/// <summary>
		/// Initialises an instance of the KnowledgeFieldsFolder class.
		/// </summary>
		/// <param name="project">The project that this item will be associated with.</param>
		/// <param name="itemDataRow">The data row that stores the data for this Item.</param>
		protected KnowledgeFieldsFolder(Project project, ItemRow itemDataRow) : base(project, itemDataRow){}

		#endregion

		#region Add Methods

		/// <summary>
		/// Adds field item to KnowledgeFieldsFolder.
		/// </summary>
		public void AddField()
		{
			// GetNewName picks an unused name based on "Field" so repeated adds do not collide
			// with existing items.
			base.AddNew<KnowledgeFieldDefinition>(Items.GetNewName("Field"));
		}

		#endregion
	}
}
