using Torleren.Common.Gui.Hierarchical;

namespace Torleren.Common.Gui
{
	/// <summary>
	/// Describes the edit operations for the current view. The Can* properties are expected to
	/// decide whether Copy, Paste, Rename and Delete are offered.
	/// </summary>
	public interface IEditingContextProvider
	{
		/// <summary>
		/// Gets a value indicating whether this instance can be copied.
		/// </summary>
		/// <value><c>true</c> if this instance can be copied; otherwise, <c>false</c>.</value>
		bool CanCopy
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance can be paste.
		/// </summary>
		/// <value><c>true</c> if this instance can be paste; otherwise, <c>false</c>.</value>
		bool CanPaste
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance can be renamed.
		/// </summary>
		/// <value><c>true</c> if this instance can be renamed; otherwise, <c>false</c>.</value>
		bool CanRename
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether this instance can be deleted.
		/// </summary>
		/// <value><c>true</c> if this instance can be deleted; otherwise, <c>false</c>.</value>
		bool CanDelete
		{
			get;
		}

		/// <summary>
		/// Gets a value indicating whether [enable project context menu].
		/// </summary>
		/// <value>
		/// 	<c>true</c> if [enable project context menu]; otherwise, <c>false</c>.
		/// </value>
		bool EnableProjectContextMenu
		{
			get;
		}

		/// <summary>
		/// Refreshes the status of the editing menu.
		/// </summary>
		/// <param name="enabled">if set to <c>true</c> [enabled].</param>
		void RefreshEditingMenuStatus(bool enabled);

		/// <summary>
		/// Clears the editing menu.
		/// </summary>
		void ClearEditingMenu();

		/// <summary>
		/// Deletes this instance.
		/// </summary>
		void Delete();

		/// <summary>
		/// Copies this instance.
		/// </summary>
		void Copy();

		/// <summary>
		/// Pastes this instance.
		/// </summary>
		void Paste();

		/// <summary>
		/// Renames this instance.
		/// </summary>
		void Rename();
	}
}
