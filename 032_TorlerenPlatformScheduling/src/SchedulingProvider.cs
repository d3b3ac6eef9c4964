using System;
using System.Collections.Generic;

using Torleren.Platform.ExtendedAttributes;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Enumerations;
using Torleren.Platform.PSI.Interfaces;
using Torleren.Platform.Transport.Interfaces;


namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// Event handler for a run state received from the peer server.
    /// </summary>
    public delegate void PeerStatusReceivedEventHandler(RunState state);
    
    /// <summary>
    /// Reasons for a redundancy connectivity failure.
    /// </summary>
    public enum RedundancyFailedReason { ConnectFailed, Disconnect, LegacyVersion }

    /// <summary>
    /// Redundancy connectivity failure event handler delegate.
    /// </summary>
    public delegate void RedundancyFailedEventHandler(RedundancyFailedReason failureReason);

    /// <summary>
    /// the event handler for when the resource mode changes
    /// </summary>
    public delegate void ResourceModeChangedEventHandler();
    
    /// <summary>
    /// the event handler for when the resource state changes
    /// </summary>
    public delegate void ResourceStateChangedEventHandler();
    
    /// <summary>
    /// the event handler for when the resource DR mode changes
    /// </summary>
    public delegate void ResourceDRModeChangedEventHandler();
    
    /// <summary>
    /// The event handler for when the currently actual schedules change
    /// </summary>
    public delegate void ResolvedEntriesChangedEventHandler(Dictionary<Resource, List<ResolvedScheduleEntry>> resolvedEntries);
    
    /// <summary>
    /// Resource information received delegate.
    /// </summary>
    public delegate void ResourceRuntimeInfoReceivedEventHandler(Tasks.ITask task, Dictionary<string, IConvertible> fields);
}
