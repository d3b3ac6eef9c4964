using System.Linq;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Defines the standard action to perform when a menu item is invoked
	/// on a given item.
	/// </summary>
	public enum HierarchicalMenuAction
	{
		/// <summary>
		/// Inplace rename the text label for the selected item.
		/// </summary>
		Rename,
		/// <summary>
		/// Removes the selected item from the hierarchy.
		/// </summary>
		Delete,
		/// <summary>
		/// Accepts the current selection, copying the item for later paste operation.
		/// </summary>
		Copy,
		/// <summary>
		/// Accepts the current selection, pasting the previously copied item
		/// as a child item.
		/// </summary>
		Paste
	}
}
