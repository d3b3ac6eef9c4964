using System.Linq;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Represents a menu item that can be converted into a system menu item.
	/// </summary>
	public interface IHierarchicalMenuItem
	{
		/// <summary>
		/// Gets the menu item text.
		/// </summary>
		string Text { get; }

		/// <summary>
		/// Gets the image key for this item.
		/// </summary>
		string ImageKey { get; }

		/// <summary>
		/// Gets the image provider to query the image from.
		/// </summary>
		IHierarchicalImageProvider ImageProvider { get; }

		/// <summary>
		/// Gets whether this item marks the beginning of a group.
		/// </summary>
		bool StartGroup { get; }

		/// <summary>
		/// Gets whether this item marks the end of a group.
		/// </summary>
		bool EndGroup { get; }
	}
}
