/*
 * Request to delete the special-day category with the given id; unlike most inputs in these
 * requests, CategoryId keeps a public setter.
 */
using Torleren.Platform.Scheduling.Interfaces;

namespace Torleren.Platform.Scheduling.Definitions
{
	public class DeleteCategoryData : ActionData
	{
		public DeleteCategoryData(int categoryId) : base(ActionData.ActionType.DeleteCategory)
		{
			CategoryId = categoryId;
		}

		public int CategoryId
		{
			get;
			set;
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());

			sb.Append(", CategoryId:");
			sb.Append(CategoryId);
			return sb.ToString();
		}
	}
}
