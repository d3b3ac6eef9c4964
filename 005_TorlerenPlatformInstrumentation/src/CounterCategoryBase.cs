using System;
using System.Diagnostics;
using System.Reflection;

namespace Torleren.Platform.Instrumentation
{
	/// <summary>
	/// A performance counter category with one shared instance per derived type. Its counters are the
	/// ones the derived type's public static GetCounters() returns; a type without that method, or a
	/// category that is not installed, has no counters, and updates then do nothing.
	/// </summary>
	public abstract class CounterCategoryBase<T> where T : CounterCategoryBase<T>, new()
	{
		static readonly Lazy<T> _instance = new Lazy<T>( () => new T() );

		readonly Lazy<PerformanceCounter[]> _counters = new Lazy<PerformanceCounter[]>( OpenCounters );

		public static T Instance
		{
			get { return _instance.Value; }
		}

		public abstract string CategoryName { get; }

		public void Increment( string counterName, long value )
		{
			PerformanceCounter counter = Find( counterName );
			if ( counter != null )
				counter.IncrementBy( value );
		}

		public void SetCounterValue( string counterName, long value )
		{
			PerformanceCounter counter = Find( counterName );
			if ( counter != null )
				counter.RawValue = value;
		}

		PerformanceCounter Find( string counterName )
		{
			return Array.Find( _counters.Value, counter => counter.CounterName == counterName );
		}

		static PerformanceCounter[] OpenCounters()
		{
			MethodInfo getCounters = typeof( T ).GetMethod( "GetCounters", BindingFlags.Public | BindingFlags.Static, null, Type.EmptyTypes, null );
			try
			{
				return getCounters == null ? new PerformanceCounter[0] : (PerformanceCounter[])getCounters.Invoke( null, null );
			}
			catch ( TargetInvocationException )
			{
				// The category is not installed (see PerfCounterInstaller).
				return new PerformanceCounter[0];
			}
		}
	}
}
