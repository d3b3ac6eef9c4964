namespace Torleren.Vellelia.Data
{
	/// <summary>
	/// Specifies which subscribers are told of an update of project data.
	/// </summary>
	public enum UpdateMode
	{
		/// <summary>
		/// Every subscriber is told.
		/// </summary>
		NotifyAll = 0,

		/// <summary>
		/// Every subscriber but the host that sent the update is told.
		/// </summary>
		NotifyOthers = 1,

		/// <summary>
		/// No subscriber is told.
		/// </summary>
		None = 2
	}
}
