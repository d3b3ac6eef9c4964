using Torleren.Vellelia.Data;
using Torleren.Common;

namespace Torleren.Vellelia.Runtime.Remoting
{
	/// <summary>
	/// The project data server provides remote clients with project data services.
	/// </summary>
	public interface IServerProjectData
	{
		#region --- Subscriptions ---
		/// <summary>
		/// Subscribes to the event that occurs when the data in this project is updated.
		/// </summary>
		void Subscribe(System.Guid id, ProjectDataUpdatedEventHandler handler);

		/// <summary>
		/// Unsubscribes from the event that occurs when the data in this project is updated.
		/// </summary>
		void Unsubscribe(System.Guid id);
		#endregion

		#region --- Project Data ---
		/// <summary>
		/// Reads all the data in the project.
		/// </summary>
		/// <returns>Data set populated with project data.</returns>
		ProjectDataSet Read();

		/// <summary>
		/// Updates the project data from the specified host with data from the specified data set.
		/// </summary>
		/// <param name="hostID">The id of the host sending the data.</param>
		/// <param name="rowChanges">Project data set containing the updated data</param>
		/// <param name="persistenceMode">The persistence mode for the update</param>
		/// <param name="updateMode">The update mode for the update.</param>
		void Update(System.Guid hostID, RowChange[] rowChanges, PersistenceMode persistenceMode, UpdateMode updateMode);

		#endregion

		#region --- Project Properties ---

		/// <summary>
		/// Provides access to values in the project's configuration file.
		/// </summary>
		/// <param name="propertyName">Property name.</param>
		/// <returns>Project property value.</returns>
		string ReadProperty(string propertyName);

		/// <summary>
		/// Updates the value of the named project data property for the specified vellelia item.
		/// </summary>
		/// <param name="propertyName">Fully qualified name of the named project data property.</param>
		/// <param name="value">New value for the named project data property.</param>
		void UpdateProperty(string propertyName, string value);

		#endregion

		#region --- Historical Data ---

		/// <summary>
		/// Gets the time period for historical values that should be cached.
		/// </summary>
		/// <remarks>Used by the client to optimise historical queries.</remarks>
		TimePeriod GetHistoricalCachePeriod();
		#endregion
	}
}
