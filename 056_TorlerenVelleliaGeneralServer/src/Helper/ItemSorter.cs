using System.Collections.Generic;
using System.Linq;
using Torleren.Vellelia.Framework;

namespace Torleren.Vellelia.General.Server.Helper
{
	/// <summary>
	/// Puts items in display order: by their display order value, then by name.
	/// </summary>
	public static class ItemSorter
	{
		public static IEnumerable<Item> Sort(ChildItemsCollection items)
		{
			return items.Cast<Item>().OrderBy(item => item.DisplayOrderPersistenceValue).ThenBy(item => item.Name).ToList();
		}
	}
}
