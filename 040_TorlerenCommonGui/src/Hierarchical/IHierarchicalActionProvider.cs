using System.Collections.ObjectModel;

namespace Torleren.Common.Gui.Hierarchical
{
	/// <summary>
	/// Supplies the menu items for a node and carries out the standard actions named by
	/// HierarchicalMenuAction.
	/// </summary>
	public interface IHierarchicalActionProvider
	{
		/// <summary>
		/// Gets the menu items.
		/// </summary>
		/// <param name="data">The data.</param>
		Collection<IHierarchicalMenuItem> GetMenuItems(IHierarchyData data);

		/// <summary>
		/// Determines whether this instance can rename the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can rename the specified data; otherwise, <c>false</c>.
		/// </returns>
		bool CanRename(IHierarchyData data);

		/// <summary>
		/// Determines whether this instance can delete the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can delete the specified data; otherwise, <c>false</c>.
		/// </returns>
		bool CanDelete(IHierarchyData data);

		/// <summary>
		/// Determines whether this instance can copy the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can copy the specified data; otherwise, <c>false</c>.
		/// </returns>
		bool CanCopy(IHierarchyData data);

		/// <summary>
		/// Determines whether this instance can paste the specified parent.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can paste the specified parent; otherwise, <c>false</c>.
		/// </returns>
		bool CanPaste(IHierarchyData parent);

		/// <summary>
		/// Renames the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <param name="name">The name.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can rename the specified data; otherwise, <c>false</c>.
		/// </returns>
		bool Rename(IHierarchyData data, string name);

		/// <summary>
		/// Deletes the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns>
		/// 	<c>true</c> if this instance can delete the specified data; otherwise, <c>false</c>.
		/// </returns>
		bool Delete(IHierarchyData data);

		/// <summary>
		/// Copies the specified data.
		/// </summary>
		/// <param name="data">The data.</param>
		void Copy(IHierarchyData data);

		/// <summary>
		/// Pastes the specified parent.
		/// </summary>
		/// <param name="parent">The parent.</param>
		void Paste(IHierarchyData parent);
	}
}
