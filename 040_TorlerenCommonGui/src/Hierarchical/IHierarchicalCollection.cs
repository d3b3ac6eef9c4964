using System;
using System.Collections.Generic;
using System.Collections;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// The enumerated items can be of any type; GetHierarchyData maps each one to its data, and
	/// HierarchicalViewFilter skips items that map to null.
	/// </summary>
	public interface IHierarchicalCollection : IEnumerable
	{
		/// <summary>
		/// Occurs when the Collection changed.
		/// </summary>
		event EventHandler<HierarchicalCollectionChangedEventArgs> CollectionChanged;

		/// <summary>
		/// Gets the hierarchy data.
		/// </summary>
		/// <param name="enumeratedItem">The enumerated item.</param>
		IHierarchyData GetHierarchyData(object enumeratedItem);
	}
}
