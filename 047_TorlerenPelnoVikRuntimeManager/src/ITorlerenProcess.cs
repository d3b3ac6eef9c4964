using Torleren.PelnoVik.InterProcessComms;
using System;
using System.Linq;

namespace Torleren.PelnoVik.RuntimeManager
{
    /// <summary>
    /// Enumeration of Runtime Manager Instance states
    /// </summary>
    public enum InstanceStateEnum
    {
        /// <summary>
        /// Process (or processes) stopped
        /// </summary>
        Stopped     = 0x0,
        /// <summary>
        /// Process (or processes) starting
        /// </summary>
        Starting    = 0x1,
        /// <summary>
        /// Process (or processes) running
        /// </summary>
        Running     = 0x2,
        /// <summary>
        /// Process (or processes) stopping
        /// </summary>
        Stopping    = 0x3,
        /// <summary>
        /// Process (or processes) reloading RDB
        /// </summary>
        Reloading   = 0x4,
        /// <summary>
        /// Process (or processes) unresponsive
        /// </summary>
        Hanging     = 0x5,
        /// <summary>
        /// Process (or processes) in an exception condition
        /// </summary>
        Exception   = 0x6
    }

    /// <summary>
    /// Enumeration of Return RDB Reload states
    /// </summary>
    public enum RDBReloadReturnStateEnum
    {
        /// <summary>
        /// Success is pinned to 0, so default(RDBReloadReturnStateEnum), an unassigned field or a
        /// zero read back from elsewhere all mean success. A caller that needs to tell "no result
        /// yet" apart from success has to track that itself.
        /// </summary>
        Success = 0,
        /// <summary>
        /// The reload request was refused because a reload is already in progress. This value is
        /// numbered implicitly as 1, following Success.
        /// </summary>
        Error_RDBReloadBusy,
        /// <summary>
        /// The reload was attempted but did not complete. This value is numbered implicitly as 2.
        /// </summary>
        Error_RDBReloadFailure,
        /// <summary>
        /// Reloading is switched off, so the request was not acted on. This value is numbered
        /// implicitly as 3. Because the error values take their numbers from their position,
        /// inserting or reordering members renumbers every later one. New members should be
        /// appended at the end so any integer already sent or saved keeps its meaning.
        /// </summary>
        Error_RDBReloadDisabled
    } ;

    /// <summary>
    /// Torleren Process interface
    /// </summary>
    public interface ITorlerenProcess
    {
        /// <summary>
        /// Process Message Received events from Torleren Instance
        /// </summary>
        event MessageReceivedEventHandler InstanceMessageReceived;
      
        /// <summary>
        /// The current status of the process
        /// </summary>
        ProcessStatus ProcessStatus { get; }
        /// <summary>
        /// The identity of this process
        /// </summary>
        object Identity { get; }
        /// <summary>
        /// Torleren process ID
        /// </summary>
        int ProcessID { get; }
        /// <summary>
        /// Process ID as a string (in case of none integer ID type)
        /// </summary>
        string ProcessIDString { get; }
        /// <summary>
        /// Saved Process Id
        /// </summary>
        int SavedProcessID { get; }
        /// <summary>
        /// Process CPU usage
        /// </summary>
        int CPU { get; }
        /// <summary>
        /// Indicator that this Torleren process is running
        /// </summary>
        bool ProcessRunning { get; }
        /// <summary>
        /// Indicator that this process is attached to on initialisation
        /// </summary>
        bool AttachedProcess { get; } 
        /// <summary>
        /// Project Name that this process is running
        /// </summary>
        string ProjectName { get; }
        /// <summary>
        /// Project compile time
        /// </summary>
        DateTime CompileTime { get; }
        /// <summary>
        /// Torleren process start time
        /// </summary>
        DateTime StartTime { get; }
        /// <summary>
        /// A string representation of the type of process this is
        /// </summary>
        String TypeString { get; }
        /// <summary>
        /// The components running within this process
        /// </summary>
        TorlerenComponent[] Components { get; }
        /// <summary>
        /// A string representation of the components running in this process
        /// </summary>
        String ComponentString { get; }
        /// <summary>
        /// Request to restart (suspend monitoring).
        /// </summary>
        bool RestartFlag { get; set; }
        /// <summary>
        /// Torleren process auto restart flag
        /// </summary>
        bool ShouldAutoRestart { get; }
        /// <summary>
        /// Restart the Torleren process
        /// </summary>
        void Restart();
        /// <summary>
        /// Start the Torleren process
        /// </summary>
        void Start();
        /// <summary>
        /// Stop the Torleren process
        /// </summary>
        void Stop();
        /// <summary>
        /// Indicator that this process contains one of these components
        /// </summary>
        /// <param name="components"></param>
        /// <returns></returns>
        bool Contains(TorlerenComponent[] components);
        /// <summary>
        /// Show the Torleren Kernel console 
        /// </summary>
        void ShowKernel();

        /// <summary>
        /// Tell process to reload RDBs 
        /// </summary>
        void ReloadRDB();
    }
}
