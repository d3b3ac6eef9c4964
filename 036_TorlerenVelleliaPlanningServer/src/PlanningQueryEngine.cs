using Torleren.Vellelia.Framework;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.FilterParser;
using Torleren.Vellelia.General.Server;
using System.Data;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Planning.Server
{
	/// <summary>
	/// A query engine that answers queries on a single location from the reporting point's view.
	/// </summary>
	public class PlanningQueryEngine : StandardQueryEngine
	{
		/// <summary>
		/// The module descriptor is passed straight to the standard engine.
		/// </summary>
		public PlanningQueryEngine(ModuleDescriptor module)
			: base(module)
		{
		}
		/// <summary>
		/// A query whose location filter names exactly one planning reporting point is answered by
		/// that point's view. Anything else falls back to the standard engine.
		/// </summary>
		public override DataSet Query(Project project, ViewDescriptor viewDescriptor, FilterValues filterEntries, QueryFlags flags)
		{
			// If the query is on the location field, then use it to find an item which defines the ViewDescriptor for this query.
			// This will allow the system the see the correct item meta data for the query-in-progress,
			// and also be used later on to fill the data.
			string locationFilter = filterEntries[Torleren.Vellelia.General.Common.Constants.FieldConstants.InvariantDisplayName.Location];

			if (locationFilter != null)
			{
				LocationFilterParser.LocationFilter[] filters = LocationFilterParser.Parse(locationFilter, RegionalSettings.InvariantRegionalSettings);

				if (filters.Length == 1)
				{
					PlanningReportingPoint reportingPoint = project.AllItems[filters[0].Location] as PlanningReportingPoint;

					// A NoData query also falls back to the standard engine, so metadata-only
					// requests never reach the view.
					if (reportingPoint != null && ((flags & QueryFlags.NoData) != QueryFlags.NoData))
					{
						return reportingPoint.View.Query(flags, filterEntries);
					}
				}
			}

			return base.Query(project, viewDescriptor, filterEntries, flags);
		}

		/// <summary>
		/// Override to add filter fields from the View class.
		/// </summary>
		public override void FillFieldDescriptors(Item item, FieldDescriptorCollection descriptors)
		{
			// Items that are not planning reporting points add no field descriptors here.
			PlanningReportingPoint reportingPoint = item as PlanningReportingPoint;

			if (reportingPoint != null)
			{
				descriptors.AddRange(reportingPoint.View.FieldDescriptors.Values);
			}
		}
	}
}
