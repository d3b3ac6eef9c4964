using System;
using System.ComponentModel;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Represents hierarchical data.
	/// </summary>
	public interface IHierarchyData : INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// Gets the name of this hierarchical element.
		/// </summary>
		string Name
		{
			get;
		}

		/// <summary>
		/// Gets the  unique key of this hierarchical element
		/// </summary>
		string Key
		{
			get;
		}

		/// <summary>
		/// Gets the child collection that contains all items parented by this one.
		/// </summary>
		IHierarchicalCollection Children
		{
			get;
		}

		/// <summary>
		/// Gets the parent element for this item.
		/// </summary>
		IHierarchyData Parent
		{
			get;
		}

		/// <summary>
		/// Indicates whether or not the item has any children.
		/// </summary>
		bool HasChildren
		{
			get;
		}

		/// <summary>
		/// Gets the data item that this represents.
		/// </summary>
		object Item
		{
			get;
		}

		/// <summary>
		/// Gets the path to this item in the hierarchy.
		/// </summary>
		string Path
		{
			get;
		}

		/// <summary>
		/// Gets the type of this hierarchical element.
		/// </summary>
		string Type
		{
			get;
		}

		/// <summary>
		/// Gets the image key for the image representing this element.
		/// </summary>
		string ImageKey
		{
			get;
		}

		/// <summary>
		/// Gets the image key for the image representing this element
		/// when selected.
		/// </summary>
		string SelectedImageKey
		{
			get;
		}

		/// <summary>
		/// Gets the image provider for resolving any images using this
		/// elements image keys.
		/// </summary>
		IHierarchicalImageProvider ImageProvider
		{
			get;
		}

		/// <summary>
		/// Indicates whether or not this element has changed.
		/// </summary>
		bool HasChanged
		{
			get;
		}

		/// <summary>
		/// Indicates whether or not this element should be auto-expanded
		/// in any view that supports that feature.
		/// </summary>
		bool AutoExpand
		{
			get;
		}

		/// <summary>
		/// Gets the action provicer for this hierarchical element.
		/// </summary>
		IHierarchicalActionProvider ActionProvider
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is selectable.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is selectable; otherwise, <c>false</c>.
		/// </value>
		bool IsSelectable
		{
			get;
		}
	}
}
