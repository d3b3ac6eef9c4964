using System.Drawing;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Provides icons for consumption by hierarchical elements.
	/// </summary>
	public interface IHierarchicalImageProvider
	{
		/// <summary>
		/// Resolves an image with the specified key.
		/// </summary>
		/// <param name="imageKey">The key to resolve.</param>
		Icon ResolveImage(string imageKey);
	}
}
