namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// The outcome of one validation check of an item.
	/// </summary>
	public class ValidateDiagnosticMessage
	{
		public ValidateDiagnosticMessage(bool isValid, Item item, string message)
		{
			IsValid = isValid;
			Item = item;
			Message = message;
		}

		public bool IsValid { get; private set; }
		public Item Item { get; private set; }
		public string Message { get; private set; }

		public override string ToString()
		{
			return (Item == null ? "" : Item.FullName + ": ") + Message;
		}
	}

}

namespace Torleren.Vellelia.Framework.Validation
{
	/// <summary>
	/// Validates items of one type.
	/// </summary>
	public abstract class ItemTypeValidator
	{
		/// <summary>
		/// Checks the item, writes a message for each failure and returns whether it is valid.
		/// </summary>
		public abstract bool Validate(Item item);
	}
}
