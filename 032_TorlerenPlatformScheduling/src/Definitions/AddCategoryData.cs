/*
 * Request to add a special-day category; the name is cut at its first line break on construction,
 * and CategoryId is left settable to carry the new category's id.
 */
namespace Torleren.Platform.Scheduling.Definitions
{
	public class AddCategoryData : ActionData
	{
		public AddCategoryData(string name) : base(ActionData.ActionType.AddCategory)
		{
			Name = TrimNewLine(name);
		}

		public string Name
		{
			get;
			private set;
		}

		public int CategoryId
		{
			get;
			set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());

			sb.Append(", Name:");
			sb.Append(Name);

			sb.Append(", CategoryId:");
			sb.Append(CategoryId);
			return sb.ToString();
		}
	}
}
