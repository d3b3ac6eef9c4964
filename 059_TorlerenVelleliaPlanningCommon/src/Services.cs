using System;
using Torleren.Vellelia.General.Common;

namespace Torleren.Vellelia.Planning.Common
{
	/// <summary>
	/// The planning module's service for clients.
	/// </summary>
	public interface IPlanningService
	{
		/// <summary>
		/// Updates the records of a planning point from a data set.
		/// </summary>
		void UpdateSampleData(Guid sessionGuid, string objectId, DataSetString data);
	}

	/// <summary>
	/// The recipe module's service for clients.
	/// </summary>
	public interface IRecipeService
	{
	}
}
