using System;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// BeginUpdate and EndUpdate are raised around a batch of changes so a view can hold its redraw
	/// until the batch ends.
	/// </summary>
	public interface IHierarchicalDataSource : IDisposable
	{
		/// <summary>
		/// Occurs when [begin update].
		/// </summary>
		event EventHandler BeginUpdate;

		/// <summary>
		/// Occurs when [end update].
		/// </summary>
		event EventHandler EndUpdate;

		/// <summary>
		/// Gets the hierarchical view.
		/// </summary>
		/// <param name="viewPath">The view path.</param>
		IHierarchicalDataSourceView GetHierarchicalView(string viewPath);
	}

	public interface IHierarchicalDataSourceView : IDisposable
	{
		/// <summary>
		/// Selects this instance.
		/// </summary>
		IHierarchicalCollection Select();
	}
}
