using System;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Represents a standard menu item provided by the menu builder.
	/// </summary>
	public interface IStandardMenuItem : IHierarchicalMenuItem
	{
		/// <summary>
		/// Gets the action to perform when this item is invoked.
		/// </summary>
		HierarchicalMenuAction Action { get; }
	}
}
