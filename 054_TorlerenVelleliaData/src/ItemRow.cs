using System;

namespace Torleren.Vellelia.Data
{
	/// <summary>
	/// The stored row of one project item: its id, name and type.
	/// </summary>
	[Serializable]
	public class ItemRow
	{
		/// <summary>
		/// Creates the row of a new item.
		/// </summary>
		public ItemRow(string name, Type itemType)
		{
			Id = Guid.NewGuid();
			Name = name;
			Reference = itemType.Assembly.GetName().Name;
			TypeName = itemType.FullName;
		}

		/// <summary>
		/// Gets the item's id.
		/// </summary>
		public Guid Id { get; private set; }

		/// <summary>
		/// Gets or sets the item's name.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets the name of the assembly that holds the item's type.
		/// </summary>
		public string Reference { get; private set; }

		/// <summary>
		/// Gets the full name of the item's type.
		/// </summary>
		public string TypeName { get; private set; }
	}
}
