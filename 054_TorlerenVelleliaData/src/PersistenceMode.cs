namespace Torleren.Vellelia.Data
{
	/// <summary>
	/// Specifies whether an update of project data is saved with the project.
	/// </summary>
	public enum PersistenceMode
	{
		/// <summary>
		/// The update is saved with the project.
		/// </summary>
		Persisted = 0,

		/// <summary>
		/// The update is held in memory only.
		/// </summary>
		Transient = 1
	}
}
