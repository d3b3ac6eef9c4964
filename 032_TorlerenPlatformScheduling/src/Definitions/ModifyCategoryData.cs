/*
 * Request to rename the special-day category with the given id; the new name is cut at its first
 * line break, so "A\nB" becomes "A".
 */
namespace Torleren.Platform.Scheduling.Definitions
{
	public class ModifyCategoryData : ActionData
	{
		public ModifyCategoryData(int id, string newName) : base(ActionData.ActionType.ModifyCategory)
		{
			Id = id;
			NewName = TrimNewLine(newName);
		}

		public int Id
		{
			get;
			private set;
		}

		public string NewName
		{
			get;
			private set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());

			sb.Append(", Id:");
			sb.Append(Id);

			sb.Append(", NewName:");
			sb.Append(NewName);
			return sb.ToString();
		}
	}
}
