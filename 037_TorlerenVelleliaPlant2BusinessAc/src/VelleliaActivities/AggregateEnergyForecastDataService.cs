/*
 * Turns a forecast table into hourly totals. Rows are grouped by the date and hour read from their
 * first column, and the "value" column is summed per group. Only totals that differ from the
 * previous written one become rows. A null input gives an empty table with no columns.
 */
using System;
using System.Data;
using System.Linq;
using Torleren.Common;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
	/// <summary>
	/// The service to aggregate energy forecast data.
	/// </summary>
	public class AggregateEnergyForecastDataService : IAggregateEnergyForecastDataService
	{
		private const string timestampColumnName = "TimeStamp";
		private const string valueColumnName = "Value";

		/// <summary>
		/// Aggregates the energy forecast data that would be submitted to the Vellelia web service as runtime data.
		/// </summary>
		/// <param name="forecastDataTable">Input data.</param>
		/// <returns>aggregated data</returns>
		public DataTable AggregateEnergyForecastData(DataTable forecastDataTable)
		{
			DataTable aggregatedForecastDataTable = new DataTable();

			if (forecastDataTable != null)
			{
				aggregatedForecastDataTable.Columns.Add(timestampColumnName, typeof(DateTime));
				aggregatedForecastDataTable.Columns.Add(valueColumnName, typeof(int));

				// Rows are ordered by date only, so within one day the hourly groups come out in
				// the order their first row appears. For example, rows at 10:15 with 2 and 10:45
				// with 3 form one group with total 5.
				var preProcessedData = from forecastDataRow in forecastDataTable.AsEnumerable().OrderBy(forecastDataRow => Convert.ToDateTime(forecastDataRow.ItemArray[0]).Date)
									   group forecastDataRow by
									   new
									   {
										   Date = Convert.ToDateTime(forecastDataRow.ItemArray[0]).Date,
										   Hour = Convert.ToDateTime(forecastDataRow.ItemArray[0]).Hour
									   }
									   into forecastDataGroup
									   select new
									   {
										   // The hour start is built with an unspecified kind, so
										   // ToUniversalTime treats it as local time.
										   TimeStamp = new DateTime(forecastDataGroup.Key.Date.Year,
																	forecastDataGroup.Key.Date.Month,
																	forecastDataGroup.Key.Date.Day,
																	forecastDataGroup.Key.Hour,
																	0,
																	0).ToUniversalTime(),
										   Value = forecastDataGroup.Sum(row => Convert.ToDouble(row["value"]))
									   };

				// Starting at 0 means a first total of 0 is dropped, and a repeated total is
				// skipped; totals 5, 5, 7, 0 give rows 5, 7, 0.
				double lastValue = 0;
				foreach (var forecastData in preProcessedData)
				{
					if (lastValue != forecastData.Value)
					{
						aggregatedForecastDataTable.Rows.Add(forecastData.TimeStamp, forecastData.Value);
						lastValue = forecastData.Value;
					}
				}
			}
			return aggregatedForecastDataTable;
		}
	}
}
