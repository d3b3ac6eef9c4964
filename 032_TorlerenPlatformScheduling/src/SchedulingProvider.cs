using System;
using System.Collections.Generic;

using Torleren.Platform.Logging;
using Torleren.Platform.PSI;
using Torleren.Platform.Transport.Interfaces;


namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// The event handler for when the currently actual schedules change
    /// </summary>
    public delegate void ResolvedEntriesChangedEventHandler(Dictionary<Resource, List<ResolvedScheduleEntry>> resolvedEntries);
}
