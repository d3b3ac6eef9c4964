using Torleren.Common.Globalization;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// A menu item for one of the standard actions, with the label and icon of this library. The
	/// tree view carries out the action on the node that the menu was opened for.
	/// </summary>
	public class StandardMenuItem : HierarchicalMenuItem, IStandardMenuItem
	{
		/// <summary>
		/// Initialises a new instance of StandardMenuItem for the action.
		/// </summary>
		/// <param name="action">The action to perform when this item is invoked.</param>
		public StandardMenuItem(HierarchicalMenuAction action)
			: base(AssemblyResources.GetString("StandardMenuItem." + action), action.ToString(), CommonImageProvider.Instance)
		{
			Action = action;
		}

		/// <summary>
		/// Gets the action to perform when this item is invoked.
		/// </summary>
		public HierarchicalMenuAction Action { get; private set; }
	}
}
