namespace Torleren.Vellelia.Framework.ItemReplication
{
	/// <summary>
	/// An item whose settings may come from another item, its definition.
	/// </summary>
	public interface IReplicableItem
	{
		Item Definition { get; set; }
	}
}
