/*
 * Same three fields as AddResourceData, name, description and default state, but tagged
 * ModifyEquipment; the values are kept as passed, with no line-break trimming, and ToString prints
 * them in that order.
 */
namespace Torleren.Platform.Scheduling.Definitions
{
	public class ModifyResourceData : ActionData
	{
		public ModifyResourceData(string name, string description, string defaultState) :
			base(ActionData.ActionType.ModifyEquipment)
		{
			Name = name;
			Description = description;
			DefaultState = defaultState;
		}

		public string Name
		{
			get;
			private set;
		}

		public string Description
		{
			get;
			private set;
		}

		public string DefaultState
		{
			get;
			private set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
 
			sb.Append(", Name:");
			sb.Append(Name);

			sb.Append(", Description:");
			sb.Append(Description);

			sb.Append(", DefaultState:");
			sb.Append(DefaultState);

			return sb.ToString();
		}
	}
}
