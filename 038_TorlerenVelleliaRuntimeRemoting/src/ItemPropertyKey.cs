using System;

using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// Uniquely identifies an <see cref="ItemProperty"/> across the entire network.
	/// </summary>
	[Serializable()]
	public sealed class ItemPropertyKey
	{
		readonly Guid itemID;
		readonly string propertyName;

		/// <summary>
		/// An empty Guid and a null or empty property name are rejected, so every key names a real
		/// item and property.
		/// </summary>
		public ItemPropertyKey(Guid itemID, string propertyName)
		{
			ArgumentCheck.IsNotEmpty(itemID, "itemID");
			ArgumentCheck.IsNotNullOrEmpty(propertyName, "propertyName");

			this.itemID = itemID;
			this.propertyName = propertyName;
		}

		/// <summary>
		/// The unique ID of the item.
		/// </summary>
		public Guid ItemID
		{
			get { return itemID; }
		}

		/// <summary>
		/// The fully qualified name of the property within the item.
		/// </summary>
		public string PropertyName
		{
			get { return propertyName; }
		}

		#region --- Member Overrides ---

		/// <summary>
		/// Equals
		/// </summary>
		public override bool Equals(object obj)
		{
			ItemPropertyKey key = obj as ItemPropertyKey;
			return equals(key);
		}

		/// <summary>
		/// Returns the hashcode for this <see cref="ItemPropertyKey"/> instance.
		/// </summary>
		public override int GetHashCode()
		{
			// This is consistent with equals, which compares the same two fields with ordinal
			// string equality.
			return itemID.GetHashCode() ^ propertyName.GetHashCode();
		}

		#endregion

		#region --- Operator ==, != ---

		/// <summary>
		/// Compares the specified <see cref="ItemPropertyKey"/>s for equality.
		/// </summary>
		/// <param name="keyA">Key to compare.</param>
		/// <param name="keyB">Key to compare.</param>
		/// <returns>True if key item ID and name encapsulated by the specified objects are equal.</returns>
		public static bool operator ==(ItemPropertyKey keyA, ItemPropertyKey keyB)
		{
			// Reference checks are used here because calling == on the operands would recurse into
			// this operator.
			if (Object.ReferenceEquals(keyA, null))
			{
				if (Object.ReferenceEquals(keyB, null)) return true;
				return false;
			}
			return keyA.equals(keyB);
		}

		/// <summary>
		/// Compares the specified <see cref="ItemPropertyKey"/>s for inequality.
		/// </summary>
		/// <param name="keyA">Key to compare.</param>
		/// <param name="keyB">Key to compare.</param>
		/// <returns>True if key item ID and name encapsulated by the specified objects are not equal.</returns>
		public static bool operator !=(ItemPropertyKey keyA, ItemPropertyKey keyB)
		{
			return !(keyA == keyB);
		}

		#endregion

		#region --- Privates ---

		/// <summary>
		/// Determines whether the specified <see cref="ItemPropertyKey"/> is equal
		/// to the current <see cref="ItemPropertyKey"/>.
		/// </summary>
		/// <param name="key">The <see cref="ItemPropertyKey"/> to compare with the
		/// current <see cref="Object"/>.</param>
		/// <returns>True if the specified <see cref="ItemPropertyKey"/> is equal to the
		/// current <see cref="ItemProperty"/>; otherwise, false.</returns>
		private bool equals(ItemPropertyKey key)
		{
			// A null key is never equal, and property names are compared case-sensitively.
			return !Object.ReferenceEquals(key, null)
				&& key.itemID == itemID
				&& key.propertyName == propertyName;
		}

		#endregion
	}
}
