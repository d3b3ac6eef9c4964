namespace Torleren.Vellelia.General.Common.Enums
{
	/// <summary>The kind of an ID field.</summary>
	public enum FieldIDType
	{
		Text,
		Number
	}
}
