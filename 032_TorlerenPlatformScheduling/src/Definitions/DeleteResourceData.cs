/*
 * Request to delete the piece of equipment with the given name, which ToString appends after the
 * action and result.
 */
namespace Torleren.Platform.Scheduling.Definitions
{
	public class DeleteResourceData : ActionData
	{
		public DeleteResourceData(string name) :
			base(ActionData.ActionType.DeleteEquipment)
		{
			Name = name;
		}

		public string Name
		{
			get;
			private set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
 
			sb.Append(", Name:");
			sb.Append(Name);

			return sb.ToString();
		}	}
}
