using System;
using System.Windows.Forms;

namespace Torleren.Common.Gui
{
	/// <summary>
	/// The services a tree view relies on from its host: tree editing commands, menus, error
	/// display and logging, authorization and resource strings.
	/// </summary>
	public interface IViewInstrumentationProvider
	{
		// Instrumentation methods
		/// <summary>
		/// Deletes the project tree node.
		/// </summary>
		/// <param name="treeNode">The tree node.</param>
		void DeleteProjectTreeNode(TreeNode treeNode);

		/// <summary>
		/// Copies the project tree node.
		/// </summary>
		/// <param name="treeNode">The tree node.</param>
		void CopyProjectTreeNode(TreeNode treeNode);

		/// <summary>
		/// Pastes the project tree node.
		/// </summary>
		/// <param name="treeNode">The tree node.</param>
		void PasteProjectTreeNode(TreeNode treeNode);

		/// <summary>
		/// Renames the project tree node.
		/// </summary>
		void RenameProjectTreeNode();

		/// <summary>
		/// Gets or sets the editing context provider.
		/// </summary>
		/// <value>The editing context provider.</value>
		IEditingContextProvider EditingContextProvider { get; set; }

		/// <summary>
		/// Gets the content menu item.
		/// </summary>
		/// <value>The content menu item.</value>
		ToolStripMenuItem ContentMenuItem { get; }

		/// <summary>
		/// Gets the editing context menu.
		/// </summary>
		/// <value>The editing context menu.</value>
		ContextMenuStrip EditingContextMenu { get; }

		/// <summary>
		/// Refreshes the view context.
		/// </summary>
		void RefreshViewContext();

		/// <summary>
		/// Tries the save view.
		/// </summary>
		bool TrySaveView();

		/// <summary>
		/// Shows the error.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <param name="parameters">The parameters.</param>
		void ShowError(string format, params object[] parameters);

		/// <summary>
		/// Shows the error.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="format">The format.</param>
		/// <param name="parameters">The parameters.</param>
		void ShowError(Exception exception, string format, params object[] parameters);

		/// <summary>
		/// Creates the authorization context.
		/// </summary>
		/// <param name="enableCache">if set to <c>true</c> [enable cache].</param>
		IClientAuthorizationContext CreateAuthorizationContext(bool enableCache);

		/// <summary>
		/// Writes the error.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="format">The format.</param>
		/// <param name="parameters">The parameters.</param>
		void WriteError(Exception exception, string format, params object[] parameters);

		/// <summary>
		/// Writes the error.
		/// </summary>
		/// <param name="exception">The exception.</param>
		void WriteError(Exception exception);

		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <param name="resourceKey">The resource key.</param>
		string GetString(string resourceKey);
	}
}
