using System;
using System.Collections.ObjectModel;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Represents a custom menu item provided by a composite element.
	/// </summary>
	public class CustomMenuItem : HierarchicalMenuItem, ICustomMenuItem
	{
		#region Constructors

		/// <summary>
		/// Initialises a new instance of CustomMenuItem using the default values.
		/// </summary>
		public CustomMenuItem()
		{
		}

		/// <summary>
		/// Initialises a new instance of CustomMenuItem using a fixed label
		/// and no icon.
		/// </summary>
		/// <param name="text">The fixed label for this menu item.</param>
		public CustomMenuItem(string text)
			: base(text)
		{
		}

		/// <summary>
		/// Initialises a new instance of CustomMenuItem using a fixed label,
		/// a fixed handler, and no icon.
		/// </summary>
		/// <param name="text">The fixed label for this menu item.</param>
		/// <param name="handler">The fixed handler for this menu item.</param>
		public CustomMenuItem(string text, EventHandler<InvokedEventArgs> handler)
			: base(text)
		{
			// A null handler is skipped, so passing null gives an item that does nothing when
			// invoked.
			if (handler != null)
			{
				this.Invoked += handler;
			}
		}

		/// <summary>
		/// Initialises a new instance of CustomMenuItem using a fixed label, a fixed icon
		/// loaded via the specified image provider.
		/// </summary>
		/// <param name="text">The fixed label for this menu item.</param>
		/// <param name="imageKey">The image key of the icon to load for this menu item.</param>
		/// <param name="imageProvider">The source of the icon corresponding to the image key.</param>
		public CustomMenuItem(string text, string imageKey, IHierarchicalImageProvider imageProvider)
			: base(text, imageKey, imageProvider)
		{
		}

		/// <summary>
		/// Initialises a new instance of CustomMenuItem using a fixed label, a fixed icon
		/// loaded via the specified image provider, and a fixed handler.
		/// </summary>
		/// <param name="text">The fixed label for this menu item.</param>
		/// <param name="imageKey">The image key of the icon to load for this menu item.</param>
		/// <param name="imageProvider">The source of the icon corresponding to the image key.</param>
		/// <param name="handler">The fixed handler for this menu item.</param>
		public CustomMenuItem(string text,
			string imageKey, IHierarchicalImageProvider imageProvider, EventHandler<InvokedEventArgs> handler)
			: base(text, imageKey, imageProvider)
		{
			if (handler != null)
			{
				this.Invoked += handler;
			}
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// The child list is created once and never replaced; callers add to it in place.
		/// </summary>
		private readonly Collection<IHierarchicalMenuItem> _menuItems
			= new Collection<IHierarchicalMenuItem>();

		/// <summary>
		/// Items start enabled; Enabled only records the state and Invoke does not check it.
		/// </summary>
		private bool _enabled = true;

		/// <summary>
		/// Gets whether this menu item is enabled.
		/// </summary>
		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		/// <summary>
		/// Gets a list of child menu items to add to this item.
		/// </summary>
		public Collection<IHierarchicalMenuItem> MenuItems
		{
			get { return _menuItems; }
		}

		#endregion

		#region Invocation

		/// <summary>
		/// Occurs when this menu item is invoked.
		/// </summary>
		public event EventHandler<InvokedEventArgs> Invoked;

		/// <summary>
		/// Invokes this menu item.
		/// </summary>
		public void Invoke(InvokedEventArgs e)
		{
			// With no subscribers, Invoke does nothing. The null check and the call read the field
			// twice, so a handler removed on another thread in between could cause a
			// NullReferenceException.
			if (Invoked != null)
			{
				Invoked(this, e);
			}
		}

		#endregion
	}
}
