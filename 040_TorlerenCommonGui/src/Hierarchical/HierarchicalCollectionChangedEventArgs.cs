using System;
using System.Collections;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// The event data of IHierarchicalCollection.CollectionChanged: the items added are
	/// IHierarchyData in NewItems, the items removed in OldItems.
	/// </summary>
	public class HierarchicalCollectionChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the HierarchicalCollectionChangedEventArgs class.
		/// </summary>
		/// <param name="action">The kind of change.</param>
		/// <param name="newItems">The items added, or null.</param>
		/// <param name="oldItems">The items removed, or null.</param>
		public HierarchicalCollectionChangedEventArgs(HierarchicalCollectionChangedAction action, IList newItems, IList oldItems)
		{
			Action = action;
			NewItems = newItems;
			OldItems = oldItems;
		}

		/// <summary>
		/// Gets the kind of change.
		/// </summary>
		public HierarchicalCollectionChangedAction Action { get; private set; }

		/// <summary>
		/// Gets the items added.
		/// </summary>
		public IList NewItems { get; private set; }

		/// <summary>
		/// Gets the items removed.
		/// </summary>
		public IList OldItems { get; private set; }
	}
}
