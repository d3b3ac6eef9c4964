namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Base class of the menu items that a hierarchical view turns into system menu items.
	/// </summary>
	public abstract class HierarchicalMenuItem : IHierarchicalMenuItem
	{
		/// <summary>
		/// Initialises a new instance of HierarchicalMenuItem with no label and no icon.
		/// </summary>
		protected HierarchicalMenuItem()
		{
		}

		/// <summary>
		/// Initialises a new instance of HierarchicalMenuItem with a label and no icon.
		/// </summary>
		/// <param name="text">The label.</param>
		protected HierarchicalMenuItem(string text)
		{
			Text = text;
		}

		/// <summary>
		/// Initialises a new instance of HierarchicalMenuItem with a label and an icon loaded via the image provider.
		/// </summary>
		/// <param name="text">The label.</param>
		/// <param name="imageKey">The image key of the icon.</param>
		/// <param name="imageProvider">The source of the icon.</param>
		protected HierarchicalMenuItem(string text, string imageKey, IHierarchicalImageProvider imageProvider)
		{
			Text = text;
			ImageKey = imageKey;
			ImageProvider = imageProvider;
		}

		/// <summary>
		/// Gets or sets the menu item text.
		/// </summary>
		public string Text { get; set; }

		/// <summary>
		/// Gets or sets the image key for this item.
		/// </summary>
		public string ImageKey { get; set; }

		/// <summary>
		/// Gets or sets the image provider to query the image from.
		/// </summary>
		public IHierarchicalImageProvider ImageProvider { get; set; }

		/// <summary>
		/// Gets or sets whether this item marks the beginning of a group.
		/// </summary>
		public bool StartGroup { get; set; }

		/// <summary>
		/// Gets or sets whether this item marks the end of a group.
		/// </summary>
		public bool EndGroup { get; set; }
	}
}
