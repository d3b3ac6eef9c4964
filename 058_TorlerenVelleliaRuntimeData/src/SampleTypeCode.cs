namespace Torleren.Vellelia.Runtime.Data
{
	/// <summary>
	/// The type of a sample's value.
	/// </summary>
	public enum SampleTypeCode
	{
		None = 0,
		Boolean,
		Char,
		Byte,
		Int16,
		Int32,
		Int64,
		Single,
		Double,
		Decimal,
		DateTime,
		String
	}

	/// <summary>
	/// The quality of a sample's value.
	/// </summary>
	public enum Quality
	{
		GoodNonspecific,
		BadNonspecific,
		NotAvailable
	}
}
