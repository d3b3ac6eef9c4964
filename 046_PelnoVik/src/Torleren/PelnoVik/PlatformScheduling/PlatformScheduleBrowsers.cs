/*
 * Four browsers take the result of a finished load task and hand one collection from it to the
 * base class's OnOpen. The configuration and runtime browsers pass schedule entries to
 * PlatformScheduleBrowser, while the special group and special item browsers pass categories or
 * special days to PlatformSchedulerBrowser. Each Dispose forwards the disposing flag unchanged to
 * the base.
 */
using Torleren.Platform.Tasks;
using Torleren.Platform.Logging;
using Torleren.PelnoVik.PlatformScheduling;
using Torleren.Platform.Scheduling;
using Torleren.Platform.Scheduling.Definitions;

namespace Torleren.PelnoVik.PlatformScheduling
{ 
	public partial class PlatformScheduleConfigBrowser : PlatformScheduleBrowser
        { 
	    void OnOpen(ITask task)
	    {
		// The explicit cast throws InvalidCastException if the task is not a
		// Task<GetScheduleData>.
		Task<GetScheduleData> openTask = (Task<GetScheduleData>) task;
		base.OnOpen( openTask.Prop1.ScheduleEntries );
	    }

	    protected override void Dispose(bool disposing)
	    {
		if( disposing )
		{
		    try
		    {
		    }
		    finally
		    {
			// Placing the base call in finally makes it run even if anything in the try block
			// throws.
			base.Dispose(true);
		    }
		}
		else
		{
		    base.Dispose(false);
		}
	    }
	}
	
	
	public partial class PlatformScheduleRuntimeBrowser : PlatformScheduleBrowser
        { 
	    void OnOpen(ITask task)
	    {
		// As in the configuration browser, a task of any other result type fails at the cast.
		Task<GetScheduleData> openTask = (Task<GetScheduleData>) task;
		base.OnOpen( openTask.Prop1.ScheduleEntries );
	    }

	    protected override void Dispose(bool disposing)
	    {
		if( disposing )
		{
		    try
		    {
		    }
		    finally
		    {
			base.Dispose(true);
		    }
		}
		else
		{
		    base.Dispose(false);
		}
	    }
	}
	
	public partial class PlatformScheduleSpecialGroupBrowser : PlatformSchedulerBrowser
	{
	    void OnOpen(ITask task)
	    {
		// Only a Task<GetCategoryData> passes this cast.
		Task<GetCategoryData> openTask = (Task<GetCategoryData>) task;
		base.OnOpen( openTask.Prop1.Categories );		
	    }

	    protected override void Dispose(bool disposing)
	    {
		if( disposing )
		{
		    try
		    {
		    }
		    finally
		    {
			base.Dispose(true);
		    }
		}
		else
		{
		    base.Dispose(false);
		}
	    }
	}
	
	public partial class PlatformScheduleSpecialItemBrowser : PlatformSchedulerBrowser
	{
	    void OnOpen(ITask task)
	    {
		// Only a Task<GetSpecialDayData> passes this cast.
		Task<GetSpecialDayData> openTask = (Task<GetSpecialDayData>) task;	
                base.OnOpen( openTask.Prop1.SpecialDays );
	    }

	    protected override void Dispose(bool disposing)
	    {
		if( disposing )
		{
		    try
		    {
		    }
		    finally
		    {
			base.Dispose(true);
		    }
		}
		else
		{
		    // The finalizer path skips the try block and disposes only the base.
		    base.Dispose(false);
		}
	    }
	}
}
