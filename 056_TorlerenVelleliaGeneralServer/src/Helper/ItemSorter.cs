using System;
using System.Collections;
using System.Linq;
using Torleren.Vellelia.Framework;

namespace Torleren.Vellelia.General.Server.Helper
{
	/// <summary>
	/// Puts items in display order: by their display order value, then by name.
	/// </summary>
	public static class ItemSorter
	{
		public static Item[] Sort(IEnumerable items)
		{
			return items.Cast<Item>().OrderBy(item => item.DisplayOrderPersistenceValue).ThenBy(order).ThenBy(item => item.Name, StringComparer.Ordinal).ToArray();
		}

		static int order(Item item)
		{
			ApplicationsItem applicationsItem = item as ApplicationsItem;
			return applicationsItem == null ? 0 : applicationsItem.DisplayOrderGroup * 1000 + applicationsItem.DisplayOrderIndex;
		}
	}
}
