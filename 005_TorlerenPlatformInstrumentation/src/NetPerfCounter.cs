using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torleren.Platform.Instrumentation
{
	/// <summary>
	/// The counters of the "Torleren.Platform.Net" category (PerfCounterInstaller.NetPerfCounterData)
	/// for one instance, addressed by counter name. When the category is not installed nothing is
	/// counted.
	/// </summary>
	public class NetPerfCounter
	{
		const string _categoryName = "Torleren.Platform.Net";

		readonly Dictionary<string, PerformanceCounter> _counters = new Dictionary<string, PerformanceCounter>();

		NetPerfCounter( string instanceName )
		{
			try
			{
				foreach ( CounterCreationData data in PerfCounterInstaller.NetPerfCounterData )
					_counters[data.CounterName] = new PerformanceCounter( _categoryName, data.CounterName, instanceName, false );
			}
			catch ( InvalidOperationException )
			{
				_counters.Clear();
			}
		}

		public static NetPerfCounter CreateInstance( string instanceName )
		{
			return new NetPerfCounter( instanceName );
		}

		public void Increment( string counterName )
		{
			Increment( counterName, 1 );
		}

		public void Increment( string counterName, long value )
		{
			PerformanceCounter counter;
			if ( _counters.TryGetValue( counterName, out counter ) )
				counter.IncrementBy( value );
		}
	}
}
