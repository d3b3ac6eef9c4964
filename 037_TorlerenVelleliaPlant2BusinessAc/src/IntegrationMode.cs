namespace Torleren.Vellelia.Plant2Business.Activities
{
	/// <summary>
	/// Used with the workflow activity designer to get which mode the designer is currently on.
	/// </summary>
	public enum IntegrationMode
	{
		/// <summary>
		/// Read property, used with files and webservice designers to get whether using original URL or specified integration activity.
		/// </summary>
		Default,

		/// <summary>
		/// The data integration mode of the designer.
		/// </summary>
		DataIntegration,

		/// <summary>
		/// The health check integration mode of the designer.
		/// </summary>
		HealthCheck,

		/// <summary>
		/// Used by the designer to notify that the web service option is in use.
		/// </summary>
		WebService
	}
}
