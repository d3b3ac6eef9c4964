using System;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Filters a hierarchical collection by a dot-separated view path.
	/// </summary>
	public static class HierarchicalViewFilter
	{
		/// <summary>
		/// Traverses down the parent-child hierarchy, returning the first matching
		/// item based on the view path.
		/// </summary>
		/// <param name="viewPath">The dot-separated list of types in the collection.</param>
		/// <param name="collection">The collection.</param>
		/// <returns>The first matching item.</returns>
		public static IHierarchyData ApplyFilter(string viewPath, IHierarchicalCollection collection)
		{
			// viewPath must not be null. An empty string splits into one empty segment, which only
			// matches an item whose Name is empty. For example, "Root.Settings" finds the item
			// named Root, then its child named Settings.
			return applyFilter(collection, viewPath.Split('.'), 0);
		}

		private static IHierarchyData applyFilter(IHierarchicalCollection enumerable, string[] names, int index)
		{
			foreach (object item in enumerable)
			{
				IHierarchyData data = enumerable.GetHierarchyData(item);

				// Names are compared by exact ordinal text. Only the first match at each level is
				// followed, so a duplicate name lower in the list is never searched.
				if (data != null && data.Name == names[index])
				{
					// A matched item whose Children is null has no next level, so no match is found.
					return (index + 1 < names.Length) ? (data.Children != null ? applyFilter(data.Children, names, index + 1) : null) : data;
				}
			}

			// Reached when no item at this level matches the current segment.
			return null;
		}
	}
}
