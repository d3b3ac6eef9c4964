using System.Collections.ObjectModel;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Represents a custom menu item provided by a composite element.
	/// </summary>
	public interface ICustomMenuItem : IHierarchicalMenuItem
	{
		/// <summary>
		/// Gets whether this menu item supports invocation.
		/// </summary>
		bool Enabled { get; }

		/// <summary>
		/// Gets a list of menu items to add to this item.
		/// </summary>
		Collection<IHierarchicalMenuItem> MenuItems { get; }

		/// <summary>
		/// Invokes this menu item.
		/// </summary>
		void Invoke(InvokedEventArgs e);
	}
}
