// Stand-in for System.Diagnostics.PerformanceCounterInstaller (System.Configuration.Install.dll)
// on Mono, whose Install throws NotImplementedException. Compiled into the assembly that uses it;
// it creates the category through PerformanceCounterCategory, which Mono implements.
using System.Collections;
using System.Configuration.Install;

namespace System.Diagnostics
{
	public class PerformanceCounterInstaller : Installer
	{
		public string CategoryName { get; set; }

		public string CategoryHelp { get; set; }

		public PerformanceCounterCategoryType CategoryType { get; set; }

		public CounterCreationDataCollection Counters { get; } = new CounterCreationDataCollection();

		/// <summary>
		/// Creates the category with its counters, unless it exists already.
		/// </summary>
		public override void Install( IDictionary stateSaver )
		{
			base.Install( stateSaver );
			if ( !PerformanceCounterCategory.Exists( CategoryName ) )
				PerformanceCounterCategory.Create( CategoryName, CategoryHelp, CategoryType, Counters );
		}
	}
}
