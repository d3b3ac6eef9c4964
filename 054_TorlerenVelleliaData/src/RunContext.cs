namespace Torleren.Vellelia.Data
{
	/// <summary>
	/// The context in which a project runs the items that can run in different contexts.
	/// </summary>
	public enum RunContext
	{
		/// <summary>
		/// Items run against the plant.
		/// </summary>
		Normal = 0,

		/// <summary>
		/// Items run in simulation.
		/// </summary>
		Simulation = 1
	}
}
