/*
 * Launches and supervises the runtime processes that the configuration describes. RuntimeManager
 * builds one TorlerenProcess per process details entry and starts or stops them together. It
 * routes each incoming message to the TorlerenProcess named in it, except a Stop request, which
 * stops all. Each TorlerenProcess either starts Torleren.exe from the bin folder or attaches to a
 * running process by id, and reports its life as status messages through InstanceMessageReceived,
 * tagged with the last known process id. Both the Exited event and Stop notice a process's end,
 * which is reported once and may schedule a delayed restart.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Torleren.PelnoVik.InterProcessComms;
using Torleren.PelnoVik.RuntimeManager.Resources;

namespace Torleren.PelnoVik.RuntimeManager
{
    /// <summary>
    /// The Runtime Manager: holds the runtime processes of the configuration, starts and stops them, and
    /// hands the messages they send to the process they come from.
    /// </summary>
    public class RuntimeManager
    {
        /// <summary>
        /// How a runtime process was shut down (IntField of a Stopped message).
        /// </summary>
        public enum ShutdownModes
        {
            /// <summary>
            /// Normal (0) when the process ended on its own or after being asked; SysAbort (2) when
            /// Stop had to kill it.
            /// </summary>
            Normal = 0,
            SysAbort = 2
        }

        public RuntimeManager(ITorlerenConfiguration configuration, ICommunication communication, ManagerEventLog eventLog)
        {
            Configuration = configuration;
            Communication = communication;
            EventLog = eventLog;
            TorlerenProcesses = new TorlerenProcessCollection();
            // The static Instance refers to the most recently constructed manager.
            Instance = this;
            communication.MessageReceived += messageReceived;
        }

        public static RuntimeManager Instance { get; private set; }

        public ITorlerenConfiguration Configuration { get; private set; }

        public ICommunication Communication { get; private set; }

        public ManagerEventLog EventLog { get; private set; }

        public TorlerenProcessCollection TorlerenProcesses { get; private set; }

        /// <summary>
        /// Seconds a stopping process is given to end before it is killed.
        /// </summary>
        public int StopTimeout { get; set; } = 10;

        /// <summary>
        /// True from StopAll until the next StartAll.
        /// </summary>
        public bool ShuttingDown { get; private set; }

        /// <summary>
        /// Raised after StopAll has stopped every process.
        /// </summary>
        public event EventHandler AllStopped;

        /// <summary>
        /// Builds the process list from the configuration (processes already running are attached to).
        /// </summary>
        public void LoadProcesses()
        {
            // Old TorlerenProcess objects are dropped without being stopped; the form stops them
            // itself before calling this.
            TorlerenProcesses.Clear();
            foreach (TorlerenProcessDetails details in Configuration.ProcessDetails)
                TorlerenProcesses.Add(new TorlerenProcess(this, details));
        }

        public void StartAll()
        {
            // Cleared first, so that exits after this start may schedule auto restarts again.
            ShuttingDown = false;
            // Loads only when the list is empty, so a StartAll after StopAll starts the same
            // objects again.
            if (TorlerenProcesses.Count == 0)
                LoadProcesses();
            // ToArray iterates a copy, so a change to the list during the loop does not break it;
            // running processes, such as attached ones, are left alone.
            foreach (ITorlerenProcess process in TorlerenProcesses.ToArray())
                if (!process.ProcessRunning)
                    process.Start();
        }

        public void StopAll()
        {
            // Set before the first Stop, so no exit during shutdown schedules an auto restart and
            // restart timers already waiting skip their Start.
            ShuttingDown = true;
            // Each Stop blocks until its process has ended; one that takes the request but does
            // not end waits StopTimeout seconds before the kill, so three such processes take
            // about 30 s with the default of 10.
            foreach (ITorlerenProcess process in TorlerenProcesses.ToArray())
                process.Stop();
            AllStopped?.Invoke(this, EventArgs.Empty);
        }

        private void messageReceived(object sender, MessageReceivedEventArgs e)
        {
            // A Stop message from any process shuts all of them down.
            if (e.Message.MsgType == CommunicationMessageTypeEnum.Stop)
            {
                EventLog.Information(String.Format("Shutdown requested by process {0}", e.Message.ProcessID));
                StopAll();
            }
            else
                (e.Message.ID as TorlerenProcess)?.Receive(e.Message);
        }
    }

    /// <summary>
    /// The runtime processes of the Runtime Manager.
    /// </summary>
    public class TorlerenProcessCollection : List<ITorlerenProcess>
    {
        /// <summary>
        /// The process with this process id (current or last), or null.
        /// </summary>
        public ITorlerenProcess FindMatchProcess(int processId)
        {
            // Current ids are searched before last ids, so a running process wins over one that
            // once had this id; ProcessID is 0 when not running, so an id of 0 matches the first
            // such process.
            return this.ToArray().FirstOrDefault(p => p.ProcessID == processId) ?? this.ToArray().FirstOrDefault(p => p.SavedProcessID == processId);
        }
    }

    /// <summary>
    /// A runtime process: the program Torleren.exe of the bin folder, given the command line of the
    /// Runtime Manager and its components as -c"Type:Name,...".
    /// </summary>
    public class TorlerenProcess : ITorlerenProcess
    {
        private readonly RuntimeManager manager;
        private readonly TorlerenProcessDetails details;
        /// <summary>
        /// The running or attached process, or null; exited clears it once.
        /// </summary>
        private Process process;
        /// <summary>
        /// Last id seen, kept after the end so status messages and log lines still name it.
        /// </summary>
        private int savedProcessId;
        /// <summary>
        /// Set when Stop had to kill the process; chooses the shutdown mode of the Stopped message.
        /// </summary>
        private bool aborted;
        /// <summary>
        /// One-shot timer of a pending auto restart, disposed by Stop.
        /// </summary>
        private Timer restartTimer;

        public TorlerenProcess(RuntimeManager manager, TorlerenProcessDetails details)
        {
            this.manager = manager;
            this.details = details;
            ProcessStatus = new ProcessStatus(this);
            // A nonzero id names a process to attach to; GetProcessById throws ArgumentException
            // when none with that id runs, and this process then stays not running.
            if (details.ProcessId != 0)
            {
                try
                {
                    attach(Process.GetProcessById(details.ProcessId));
                    AttachedProcess = true;
                    raise(CommunicationMessageTypeEnum.Started, 0);
                }
                catch (ArgumentException)
                {
                }
            }
        }

        public event MessageReceivedEventHandler InstanceMessageReceived;

        public ProcessStatus ProcessStatus { get; private set; }

        public object Identity { get { return details; } }

        public int ProcessID { get { return ProcessRunning ? process.Id : 0; } }

        public string ProcessIDString { get { return ProcessRunning ? process.Id.ToString() : String.Empty; } }

        public int SavedProcessID { get { return savedProcessId; } }

        public int CPU { get { return details.Cpu; } }

        public bool ProcessRunning { get { return process != null && !process.HasExited; } }

        public bool AttachedProcess { get; private set; }

        public string ProjectName { get; private set; }

        public DateTime CompileTime { get; private set; }

        public DateTime StartTime { get; private set; }

        public string TypeString
        {
            get
            {
                // A data source server is named by its process type whatever its components;
                // otherwise the distinct types decide: two Clients give Client, a Client and an
                // Alarm give Mixed, and no components also give Mixed.
                if (details.ProcessType == TorlerenProcessType.DataSourceServer)
                    return UIResources.strDataSourceServer;
                var types = details.Components.Select(c => c.Type).Distinct().ToArray();
                if (types.Length != 1)
                    return UIResources.strMixed;
                switch (types[0])
                {
                    case TorlerenComponentEnum.Client: return UIResources.strClient;
                    case TorlerenComponentEnum.Alarm: return UIResources.strAlarm;
                    case TorlerenComponentEnum.Trend: return UIResources.strTrend;
                    case TorlerenComponentEnum.Report: return UIResources.strReport;
                    case TorlerenComponentEnum.IOServer: return UIResources.strIOServer;
                    // A single type not listed here is shown as a data source server.
                    default: return UIResources.strDataSourceServer;
                }
            }
        }

        public TorlerenComponent[] Components { get { return details.Components.ToArray(); } }

        public string ComponentString { get { return String.Join(", ", details.Components.Select(c => c.Name)); } }

        public bool RestartFlag { get; set; }

        /// <summary>
        /// A process that ended abnormally or with an exception is started again after the configured
        /// AutoRestartTrigger, unless the trigger is negative.
        /// </summary>
        public bool ShouldAutoRestart
        {
            get
            {
                // The trigger turns auto restart off only when it equals TimeSpan.MinValue.
                return (ProcessStatus.AbnormalExit || ProcessStatus.ExceptionExit)
                    && manager.Configuration.AutoRestartTrigger != TimeSpan.MinValue;
            }
        }

        public void Start()
        {
            // Does nothing while the process runs, so StartAll and a restart timer never launch it
            // twice.
            if (ProcessRunning)
                return;
            var configuration = manager.Configuration;
            string program = Path.Combine(configuration.BinPath, "Torleren.exe");
            // The manager's own arguments with empty ones dropped, then -c with the details in
            // quotes: arguments "-x", "" and "y" give -x y followed by the -c part.
            string arguments = String.Join(" ", configuration.CommandLineArgs.Where(a => a.Length > 0)
                .Concat(new[] { "-c\"" + details + "\"" }));
            // Reset so an earlier kill does not mark this run's end as SysAbort.
            aborted = false;
            try
            {
                attach(Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, WorkingDirectory = configuration.BinPath }));
            }
            catch (Exception e)
            {
                // A start failure, such as a missing file, is only logged; the process stays not
                // running.
                manager.EventLog.Error(UIResources.strTorlerenNotFound + " (" + program + ": " + e.Message + ")");
                return;
            }
            AttachedProcess = false;
            ProjectName = configuration.ProjectName;
            // The project folder's last write time, or DateTime.MinValue when the folder does not
            // exist.
            CompileTime = Directory.Exists(configuration.ProjectPath) ? Directory.GetLastWriteTime(configuration.ProjectPath) : DateTime.MinValue;
            manager.EventLog.Information(String.Format("{0} {1} ({2}): {3}", UIResources.strStarting, ComponentString, process.Id, arguments));
            raise(CommunicationMessageTypeEnum.Starting, 0);
        }

        /// <summary>
        /// Asks the process to stop (when it has told its window) and kills it when it has not ended
        /// within the manager's StopTimeout.
        /// </summary>
        public void Stop()
        {
            // Cancels a pending auto restart first, also when the process is not running, so it
            // cannot start the process after an explicit stop.
            restartTimer?.Dispose();
            if (!ProcessRunning)
                return;
            // Kept locally because exited may clear the field from the Exited event at any moment.
            Process running = process;
            bool asked = false;
            try
            {
                // SendMessage reports whether the process took the request;
                // ArgumentOutOfRangeException means it has no window to ask.
                asked = manager.Communication.SendMessage(new CommunicationMessage(this, running.Id, CommunicationMessageTypeEnum.Stop, (int)StopTypeEnum.Exit, String.Empty));
            }
            catch (ArgumentOutOfRangeException)
            {
                // the process has no window to ask
            }
            raise(CommunicationMessageTypeEnum.Stop, 0);
            // Not asked means killed at once; asked means up to StopTimeout seconds, 10 by
            // default, before the kill.
            if (!asked || !running.WaitForExit(manager.StopTimeout * 1000))
            {
                aborted = true;
                try
                {
                    running.Kill();
                }
                catch (InvalidOperationException)
                {
                    // it has just ended
                }
            }
            // Waits without limit, then reports the end here in case the Exited handler has not
            // run yet; exited reports only the first of the two calls.
            running.WaitForExit();
            exited(running);
        }

        public void Restart()
        {
            // The flag keeps exited from scheduling an auto restart for this stop; Start follows
            // on the same thread.
            RestartFlag = true;
            Stop();
            Start();
            RestartFlag = false;
        }

        public bool Contains(TorlerenComponent[] components)
        {
            // True when any given component belongs to this process; an empty array gives false.
            return components.Any(details.Components.Contains);
        }

        public void ShowKernel()
        {
            try
            {
                // Sent to ProcessID, which is 0 when the process is not running;
                // ArgumentOutOfRangeException is shown as an error.
                manager.Communication.SendMessage(new CommunicationMessage(this, ProcessID, CommunicationMessageTypeEnum.Kernel, 1, String.Empty));
            }
            catch (ArgumentOutOfRangeException)
            {
                manager.EventLog.ShowError(UIResources.strShowKernelErr);
            }
        }

        /// <summary>
        /// Asks the process to reload its runtime databases; it is Reloading until it answers with the result.
        /// </summary>
        public void ReloadRDB()
        {
            try
            {
                // The Reloading status is raised only when the message was delivered.
                if (manager.Communication.SendMessage(new CommunicationMessage(this, ProcessID, CommunicationMessageTypeEnum.ReloadRDB, 0, String.Empty)))
                    raise(CommunicationMessageTypeEnum.ReloadRDB, 0);
            }
            catch (ArgumentOutOfRangeException)
            {
                manager.EventLog.ShowError(UIResources.strRDBReloadFailure);
            }
        }

        /// <summary>
        /// Turns a message of the process into the status message it means.
        /// </summary>
        internal void Receive(CommunicationMessage message)
        {
            // Message types not listed here are ignored.
            switch (message.MsgType)
            {
                case CommunicationMessageTypeEnum.Starting:
                case CommunicationMessageTypeEnum.Started:
                case CommunicationMessageTypeEnum.Exception:
                case CommunicationMessageTypeEnum.ReloadRDBError:
                    raise(message.MsgType, message.IntField, message.StringField);
                    break;
                case CommunicationMessageTypeEnum.Stopping:
                    raise(CommunicationMessageTypeEnum.Stop, 0);
                    break;
                case CommunicationMessageTypeEnum.VerboseMsg:
                    raise(CommunicationMessageTypeEnum.Message, 0, message.StringField);
                    break;
                case CommunicationMessageTypeEnum.VerboseErrMsg:
                    manager.EventLog.Warning(ComponentString + ": " + message.StringField);
                    // Error texts are logged as warnings and shown once.
                    raise(CommunicationMessageTypeEnum.MessageOneShot, 0, message.StringField);
                    break;
                case CommunicationMessageTypeEnum.VerboseGas:
                    raise(CommunicationMessageTypeEnum.Gas, message.IntField);
                    break;
                case CommunicationMessageTypeEnum.ExceptionCompleted:
                    manager.EventLog.Error(ComponentString + ": " + UIResources.strBalloonTipExceptionCompleted);
                    raise(CommunicationMessageTypeEnum.ExceptionDump, message.IntField);
                    break;
                case CommunicationMessageTypeEnum.RestartProcess:
                    // Restart runs on a pool thread because its Stop blocks until the process
                    // ends, which would hold up the caller of Receive.
                    ThreadPool.QueueUserWorkItem(state => Restart());
                    break;
            }
        }

        private void attach(Process started)
        {
            process = started;
            // The id also goes into the details, which the constructor reads to attach to a
            // running process.
            savedProcessId = started.Id;
            details.ProcessId = started.Id;
            StartTime = DateTime.Now;
            // Without EnableRaisingEvents the Exited event is not raised.
            started.EnableRaisingEvents = true;
            // The handler captures this Process, so a late Exited of an earlier process fails the
            // check in exited.
            started.Exited += (sender, e) => exited(started);
        }

        /// <summary>
        /// Reports the end of the process once, and restarts it when it should.
        /// </summary>
        private void exited(Process ended)
        {
            // Compare and clear under one lock: exited can run from the Exited event and from Stop
            // at once, and only the call that still finds its process reports the end.
            lock (this)
            {
                if (ended != process)
                    return;
                process = null;
            }
            details.ProcessId = 0;
            raise(CommunicationMessageTypeEnum.Stopped, (int)(aborted ? RuntimeManager.ShutdownModes.SysAbort : RuntimeManager.ShutdownModes.Normal));
            if (ProcessStatus.AbnormalExit || ProcessStatus.ExceptionExit)
                manager.EventLog.Warning(String.Format("{0} ({1}): {2}", ComponentString, savedProcessId, UIResources.strBalloonTipStopped));
            else
                manager.EventLog.Information(String.Format("{0} {1} ({2})", UIResources.strStopped, ComponentString, savedProcessId));
            // Scheduled only for an exit outside Restart and outside a shutdown; the timer fires
            // once after AutoRestartTrigger and checks ShuttingDown again, since StopAll may have
            // begun while it waited.
            if (ShouldAutoRestart && !RestartFlag && !manager.ShuttingDown)
                restartTimer = new Timer(state => { if (!manager.ShuttingDown) Start(); }, null, manager.Configuration.AutoRestartTrigger, Timeout.InfiniteTimeSpan);
        }

        private void raise(CommunicationMessageTypeEnum type, int intField, string text = "")
        {
            // Every status message carries savedProcessId, so messages after the end still show
            // the last id.
            InstanceMessageReceived?.Invoke(this, new MessageReceivedEventArgs(new CommunicationMessage(this, savedProcessId, type, intField, text)));
        }
    }
}
