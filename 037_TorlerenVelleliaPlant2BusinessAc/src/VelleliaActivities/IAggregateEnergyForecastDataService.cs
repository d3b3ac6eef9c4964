using System.Data;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
	/// <summary>
	/// Service for aggregating energy forecast data.
	/// </summary>
	public interface IAggregateEnergyForecastDataService
	{
		/// <summary>
		/// Aggregates the energy forecast data into hourly values.
		/// </summary>
		/// <param name="forecastDataTable">Input data.</param>
		/// <returns>aggregated data</returns>
		DataTable AggregateEnergyForecastData(DataTable forecastDataTable);
	}
}
