/*
 * Declares the connector's performance counter category, supplying only a fixed category name to a
 * generic base class that takes this class as its own type argument.
 */
using System.Collections.Concurrent;
using Torleren.Platform.Collections;
using Torleren.Platform.Collections.Generic;
using Torleren.Platform.Instrumentation;
using Torleren.Platform.Instrumentation.PerformanceCounters;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI.Settings;
using Torleren.Platform.Threading;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI
{
	internal class PSIConnectorCounters : CounterCategoryBase<PSIConnectorCounters>
	{
		#region Constants
		/// <summary>
		/// Returned by CategoryName on every call; the value never changes at run time.
		/// </summary>
		private const string _categoryName = "Torleren.Platform.PSI.PSIConnector";
		#endregion

		#region CounterCategoryBase Members

		public override string CategoryName
		{
			get
			{
				return _categoryName;
			}
		}

		#endregion
	}
}
