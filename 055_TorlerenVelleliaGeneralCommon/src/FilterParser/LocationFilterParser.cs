using System;
using System.Linq;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.General.Common.FilterParser
{
	/// <summary>
	/// Reads a location filter: full names of items separated by the list separator.
	/// </summary>
	public static class LocationFilterParser
	{
		/// <summary>
		/// One location of a filter.
		/// </summary>
		public class LocationFilter
		{
			public LocationFilter(string location)
			{
				Location = location;
			}

			public string Location { get; private set; }
		}

		public static LocationFilter[] Parse(string filter, RegionalSettings regionalSettings)
		{
			return filter.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
				.Select(location => location.Trim()).Where(location => location.Length > 0)
				.Select(location => new LocationFilter(location)).ToArray();
		}
	}
}
