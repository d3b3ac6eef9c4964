namespace Torleren.Vellelia.Planning.Server
{
	/// <summary>
	/// The type of a planning field.
	/// </summary>
	public enum PlanningFieldType
	{
		/// <summary>
		/// Numeric values are the stored configuration values and the default Other relies on 1;
		/// keep them fixed.
		/// </summary>
		ID = 0,
		Other = 1,
	}
}
