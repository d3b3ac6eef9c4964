using PerformanceLogger = Torleren.Platform.Instrumentation.PerformanceCounters.PerformanceLogger;


using Torleren.Platform.PSI.Messages.V1;

using Torleren.Platform.Transport.Interfaces;
using Torleren.Platform.Transport;
using Torleren.Platform.Tasks;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// IOServer state changes that can occure for a particular yet yet not accessible IOServer region
    /// </summary>
    public enum IOServerStateChange
    {
        /// <summary>
        /// An IO Server was initially connected on cluster session open, or disconnected and then connected once again.
        /// IOServer related APIs become accessible, for example all tags on server around it can be access/refreshed/
        /// </summary>
        Connected,

        /// <summary>
        /// An IO Server was disconnected or when client closes connection to cluster.
        /// </summary>
        Disconnected,

        /// <summary>
        /// Notification of a configuration change reload on the IOServer (which causes all tags will be updated to wake
        /// up and re-read their datasources)
        /// </summary>
        Reloaded
    }

    /// <summary>
    /// A delegate invoked when an IOServer connected and all its subscriptions get setup or disconnects
    /// </summary>
    /// <param name="ioServerName">IOServer that changed</param>
    /// <param name="stateChange"></param>
    public delegate void ClientIOStateChangedHandler(string ioServerName, IOServerStateChange stateChange);
}
