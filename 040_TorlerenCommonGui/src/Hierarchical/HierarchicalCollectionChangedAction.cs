/*
 * Defines four change kinds: add, remove, replace and reset.
 */
namespace Torleren.Common.Gui.Hierarchical
{
	public enum HierarchicalCollectionChangedAction
	{
		Add,
		Remove,
		Replace,
		Reset
	}
}
