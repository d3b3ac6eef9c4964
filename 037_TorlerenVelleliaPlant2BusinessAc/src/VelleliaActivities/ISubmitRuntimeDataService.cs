using System.Data;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.WebServiceClients.RuntimeData;
using System;
using Torleren.Vellelia.Plant2Business.Common.Interfaces;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
	/// <summary>
	/// Service for submitting runtime data.
	/// </summary>
	public interface ISubmitRuntimeDataService
	{
		/// <summary>
		/// Submit runtime data to Vellelia.
		/// </summary>
		/// <param name="samplesToWrite">runtime data.</param>
		void SubmitRuntimeData(WriteSamplesRequest samplesToWrite);

		/// <summary>
		/// Generate a WriteSamplesRequest.
		/// </summary>
        /// <param name="username">username</param>
        /// <param name="password">password</param>
        /// <param name="inputDataTable">input data table</param>
        /// <param name="fieldMappings">field mappings</param>
        /// <param name="databaseTimeHorizonUtc">database retention date in utc time</param>
        /// <param name="sampleStream">sample stream</param>
		/// <returns>The generated WriteSamplesRequest.</returns>
        WriteSamplesRequest GenerateWriteSamples(string username, string password, DataTable inputDataTable, IRuntimeDataFieldMappings fieldMappings, DateTime databaseTimeHorizonUtc, ISampleStream sampleStream);
	}
}
