using System;
using System.Linq;
using System.ComponentModel;
using System.Globalization;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Base class representing hierarchical data.
	/// Derived classes should override this to provide the desired information.
	/// </summary>
	public abstract class HierarchyData : IHierarchyData, INotifyPropertyChanged, IDisposable
	{
		/// <summary>
		/// The name of the <see cref="Name"/> property.
		/// </summary>
		public const string NameProperty = "Name";

		/// <summary>
		/// The name of the <see cref="HasChanged"/> property.
		/// </summary>
		public const string HasChangedProperty = "HasChanged";

		/// <summary>
		/// The name of the <see cref="ImageKey"/> property.
		/// </summary>
		internal const string ImageKeyProperty = "ImageKey";

		/// <summary>
		/// The name of the <see cref="SelectedImageKey"/> property.
		/// </summary>
		internal const string SelectedImageKeyProperty = "SelectedImageKey";

		#region IHierarchyData properties

		public abstract string Name { get; }

		public virtual string Key
		{
			get { return null; }
		}

		public virtual IHierarchicalCollection Children
		{
			get { return null; }
		}

		public virtual IHierarchyData Parent
		{
			get { return null; }
		}

		public virtual bool HasChildren
		{
			get { return false; }
		}

		/// <summary>
		/// By default the data object stands for itself, so Type reports the derived class's name.
		/// </summary>
		public virtual object Item
		{
			get { return this; }
		}

		/// <summary>
		/// Built recursively from the parents and joined with dots, e.g. "Root.Settings.Colors". A
		/// name that contains a dot gives a path that HierarchicalViewFilter cannot follow back to
		/// it.
		/// </summary>
		public virtual string Path
		{
			get
			{
				IHierarchyData data = this.Parent;

				if (data != null)
				{
					return string.Format(CultureInfo.InvariantCulture, "{0}.{1}", data.Path, this.Name);
				}

				return this.Name;
			}
		}

		public virtual string Type
		{
			get
			{
				// Uses the full type name of the item, which can change when the item's class is
				// renamed or moved to another namespace.
				return (this.Item != null) ? this.Item.GetType().ToString() : this.GetType().ToString();
			}
		}

		/// <remarks>
		/// The default is null.
		/// </remarks>
		public virtual string ImageKey
		{
			get { return null; }
		}

		/// <remarks>
		/// The default is null.
		/// </remarks>
		public virtual string SelectedImageKey
		{
			get { return null; }
		}

		/// <remarks>
		/// The default is null.
		/// </remarks>
		public virtual IHierarchicalImageProvider ImageProvider
		{
			get { return null; }
		}

		/// <remarks>
		/// The default is false.
		/// </remarks>
		public virtual bool HasChanged
		{
			get { return false; }
		}

		/// <remarks>
		/// The default is false.
		/// </remarks>
		public virtual bool AutoExpand
		{
			get { return false; }
		}

		/// <remarks>
		/// The default is null.
		/// </remarks>
		public virtual IHierarchicalActionProvider ActionProvider
		{
			get { return null; }
		}

		/// <remarks>
		/// The default is false.
		/// </remarks>
		public virtual bool IsSelectable
		{
			get { return false; }
		}

		#endregion

		#region Change Tracking

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Disposal

		/// <summary>
		/// Releases the resources of an instance.
		/// </summary>
		/// <remarks>
		/// This will call <see cref="Dispose(bool)"/> with<c>true</c> to
		/// indicate a full release of resources.
		/// </remarks>
		public void Dispose()
		{
			Dispose(true);
			// There is no finalizer here, so this only matters for a derived class that adds one.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases the resources of an instance.
		/// </summary>
		/// <param name="disposing">True to indicate a full release of resources.</param>
		/// <remarks>
		/// If the <paramref name="disposing"/> parameter is false then the method
		/// has been called by the runtime from within the finalizer. In this 
		/// situation other instances that this one may reference should not be accessed
		/// as they may already have been finalized. The method should do a minimal
		/// release of any resources.
		/// </remarks>
		protected virtual void Dispose(bool disposing)
		{
		}

		#endregion

		/// <summary>
		/// Notifies clients that a property value has changed.
		/// </summary>
		/// <param name="e">The <see cref="PropertyChangedEventArgs"/> for this event.</param>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// Reads the field twice, so a handler removed on another thread between the check and
			// the call could cause a NullReferenceException.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}
	}
}
