using System;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// A tree bound to a data source. SelectionChanged is raised when a different node is selected;
	/// SelectionUpdated when the selected node itself changes.
	/// </summary>
	public interface IHierarchicalTreeView
	{
		/// <summary>
		/// Gets or sets the data source.
		/// </summary>
		/// <value>The data source.</value>
		IHierarchicalDataSource DataSource
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the selected tree node.
		/// </summary>
		/// <value>The selected tree node.</value>
		HierarchicalTreeNode SelectedTreeNode
		{
			get;
		}

		/// <summary>
		/// Occurs when [selection changed].
		/// </summary>
		event EventHandler<HierarchicalSelectionEventArgs> SelectionChanged;

		/// <summary>
		/// Occurs when [selection updated].
		/// </summary>
		event EventHandler<HierarchicalSelectionEventArgs> SelectionUpdated;
	}

	/// <summary>
	/// The presenter raises the same two selection events as its view, so consumers can subscribe
	/// to the presenter instead of the view.
	/// </summary>
	public interface IHierarchicalTreeViewPresenter : IPresenter<IHierarchicalTreeView>
	{
		/// <summary>
		/// Occurs when [selection updated].
		/// </summary>
		event EventHandler<HierarchicalSelectionEventArgs> SelectionUpdated;

		/// <summary>
		/// Occurs when [selection changed].
		/// </summary>
		event EventHandler<HierarchicalSelectionEventArgs> SelectionChanged;
	}
}
