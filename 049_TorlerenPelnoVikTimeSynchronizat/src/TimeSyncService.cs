/*
 * Hosts the time synchronization work as a Windows service. On start it loads settings from the
 * registry, creates two queues on the shared TaskManager.Default, and starts a time server on the
 * configured port and then a synchronizer. Stop and shutdown both tear these down through
 * Dispose(true). Custom control codes are mapped to ServiceCommand values and forwarded to the
 * synchronizer as configuration rereads. Each step writes its own Event Log entry, with IDs taken
 * from the nested EventLogID enum.
 */
#region Using Directives

using System;
using System.Diagnostics;
using System.Globalization;
using System.ServiceProcess;
using Torleren.PelnoVik.TimeSynchronization.Configuration;
using Torleren.PelnoVik.TimeSynchronization.Networking;
using Torleren.Platform.Tasks;

#endregion

namespace Torleren.PelnoVik.TimeSynchronization.Service {
    /// <summary>
    /// Implements the Windows Service.
    /// Starting this service will cause the time synchronisation service
    /// to start.
    /// </summary>
    internal class TimeSyncService : ServiceBase {
        // Time synchronizer responsible for defining the behaviour of
        // TimeSyncService
        private TimeSynchronizer _timeSynchronizer;

        // Time server responsible for making the local time available to other
        // clients.
        private TimeServer _timeServer;

        /// <summary>
        /// Set once the owned objects have been released, so repeated Dispose calls skip releasing
        /// them again; base.Dispose still runs on every call.
        /// </summary>
        private bool _disposed;

        private System.ComponentModel.IContainer components;

        public TimeSyncService() {
            // With AutoLog off, ServiceBase writes no start or stop entries of its own; the log
            // entries come from the ServiceProgram.WriteLog calls in this class.
            this.AutoLog = false;
            this.InitializeComponent();
        }

        #region IDisposable Implementation

        /// <summary>
        /// Finalizer path: passes false, so only the flag is set and no managed objects are
        /// touched.
        /// </summary>
        ~TimeSyncService() {
            this.Dispose(false);
        }

        /// <summary>
        /// Releases in a fixed order: synchronizer, then server, then the container, then
        /// TaskManager.Default, which made the queues both workers were given in OnStart, so it
        /// goes last. Fields are nulled so the command handlers treat the workers as absent
        /// afterwards.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(!this._disposed) {
                if(disposing) {
                    if(this._timeSynchronizer != null) {
                        this._timeSynchronizer.Dispose();
                        this._timeSynchronizer = null;
                    }

                    if(this._timeServer != null) {
                        this._timeServer.Dispose();
                        this._timeServer = null;
                    }

                    if(this.components != null) {
                        this.components.Dispose();
                        this.components = null;
                    }

                    // The default task manager is shared state rather than a field of this class;
                    // it is disposed only on the disposing path.
                    TaskManager.Default.Dispose();
                }

                this._disposed = true;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Event Handlers

        protected override void OnStart(string[] args) {
            //Note: Our exception handler won't catch any exceptions that
            //occur during OnStart! In these cases we must provide our own.
            var settings = new ServiceSettings();

            // The server is started before the synchronizer. If anything in this block throws,
            // whatever was already created stays in its field and is released later by Dispose.
            try {
                settings.LoadRegistrySettings();
                // Create and start the time server
                var serverQueue = TaskManager.Default.CreateQueue("TimeServer");
                this._timeServer = new TimeServer(TaskManager.Default,
                    serverQueue, settings.ServicePort);
                this._timeServer.Start();

                // Create and start the synchronizer
                var syncQueue = TaskManager.Default.CreateQueue("TimeClient");
                this._timeSynchronizer = new TimeSynchronizer(TaskManager.Default, syncQueue, settings);
                this._timeSynchronizer.Start();

                ServiceProgram.WriteLog(ConfigProgram.GetLocalizedString("ServiceStarted"), EventLogEntryType.Information, (int)EventLogID.ID_SERVICE_STARTED);
            }
            catch (Exception ex) {
                // Logs the failure as a warning with the exception message, then rethrows so the
                // start request fails instead of the service being reported as running.
                ServiceProgram.WriteLog(String.Format(CultureInfo.CurrentCulture, ConfigProgram.GetLocalizedString("ServiceNotStarted"), ex.Message), EventLogEntryType.Warning, (int)EventLogID.ID_SERVICE_NOT_STARTED);
                throw;
            }
        }

        protected override void OnStop() {
            StopService();
        }

        protected override void OnShutdown() {
            StopService();
        }

        /// <summary>
        /// Every command is logged first, including unknown ones. Known codes go to their handlers;
        /// any other code is logged again as an error and otherwise ignored.
        /// </summary>
        protected override void OnCustomCommand(int command) {
            String description = GetCommandDescription(command);

            ServiceProgram.WriteLog(String.Format(CultureInfo.CurrentCulture, "{0} '{1}'...", ConfigProgram.GetLocalizedString("ReceivedCommand"), description), EventLogEntryType.Information, (int)EventLogID.ID_SERVICE_COMMAND_RECEIVED);

            switch(command) {
                case (int)ServiceCommand.SyncNow:
                    RunSyncNowCommand();
                    break;

                case (int)ServiceCommand.ConfigChanged:
                    RunConfigChangedCommand();
                    break;

                default:
                    ServiceProgram.WriteLog(String.Format(CultureInfo.CurrentCulture, "{0} '{1}'...",
                        ConfigProgram.GetLocalizedString("IgnoringUnknownCommand"), description),
                        EventLogEntryType.Error, (int)EventLogID.ID_SERVICE_COMMAND_UNKNOWN);
                    break;
            }
        }

        /// <summary>
        /// Shared by stop and shutdown; Dispose(true) releases both workers and the task manager
        /// between the two log entries.
        /// </summary>
        private void StopService() {
            ServiceProgram.WriteLog(ConfigProgram.GetLocalizedString("StoppingService"), EventLogEntryType.Information, (int)EventLogID.ID_SERVICE_COMMAND_IN_PROGRESS);

            this.Dispose(true);

            ServiceProgram.WriteLog(ConfigProgram.GetLocalizedString("ServiceStopped"), EventLogEntryType.Information, (int)EventLogID.ID_SERVICE_STOPPED);
        }

        /// <summary>
        /// Does nothing when there is no synchronizer, as after a failed start or after stopping. A
        /// false return from ReadServiceConfig means the synchronizer did not act on the request,
        /// which is logged as a warning naming the command. This handler and the config-changed
        /// handler differ only in the flag passed and the command named.
        /// </summary>
        private void RunSyncNowCommand() {
            if(this._timeSynchronizer != null) {
                bool execContinue = this._timeSynchronizer.ReadServiceConfig(true);

                if(!execContinue) {
                    ServiceProgram.WriteLog(String.Format(CultureInfo.CurrentCulture, "{0} '{1}' {2}.", ConfigProgram.GetLocalizedString("IgnoringCommandMessage1"),
                        GetCommandDescription((int)(ServiceCommand.SyncNow)), ConfigProgram.GetLocalizedString("IgnoringCommandMessage3")),
                        EventLogEntryType.Warning, (int)EventLogID.ID_SERVICE_COMMAND_IN_PROGRESS);
                }
            }
        }

        private void RunConfigChangedCommand() {
            if(this._timeSynchronizer != null) {
                bool execContinue = this._timeSynchronizer.ReadServiceConfig(false);

                if(!execContinue) {
                    ServiceProgram.WriteLog(String.Format(CultureInfo.CurrentCulture, "{0} '{1}' {2}.", ConfigProgram.GetLocalizedString("IgnoringCommandMessage1"),
                        GetCommandDescription((int)(ServiceCommand.ConfigChanged)), ConfigProgram.GetLocalizedString("IgnoringCommandMessage3")),
                        EventLogEntryType.Warning, (int)EventLogID.ID_SERVICE_COMMAND_IN_PROGRESS);
                }
            }
        }

        /// <summary>
        /// Enum.GetName returns null for a code with no ServiceCommand member, so an unknown code
        /// gives a null description, which String.Format prints as an empty string inside the
        /// quotes of the log text.
        /// </summary>
        private static String GetCommandDescription(int command) {
            String description;
            var serviceCommand = (ServiceCommand)command;

            try {
                description = Enum.GetName(typeof(ServiceCommand), serviceCommand);
            }
            catch(ArgumentException) {
                description = String.Empty;
            }

            return description;
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// ServiceName here is the same string the installer registers as the service name and as
        /// the event source.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "TimeSyncService";
        }
        #endregion

        #region Nested Types: EventLogID

        /// <summary>
        /// List of core event types used to filter events being stored in the Event Log. 
        /// </summary>
        public enum EventLogID {
            /// <summary>
            /// Members are numbered from 0 in declaration order and cast to int as event IDs, so
            /// ID_SERVICE_STARTED is 0 and ID_SERVICE_POLLTIME_OVERFLOW is 15; inserting or
            /// reordering members changes the IDs written to the log.
            /// </summary>
            ID_SERVICE_STARTED,
            ID_SERVICE_STOPPED,
            ID_SERVICE_NOT_STARTED,
            ID_SERVICE_COMMAND_RECEIVED,
            ID_SERVICE_COMMAND_UNKNOWN,
            ID_SERVICE_COMMAND_IN_PROGRESS,
            ID_SERVICE_SYNC_SUCCESSFUL,
            ID_SERVICE_SYNC_FAILED_NO_RESPONSE,
            ID_SERVICE_SYNC_FAILED_LOCALHOST,
            ID_SERVICE_CONFIG_LOAD_FAILED,
            ID_SERVICE_CONFIG_CHECK_EVENT_TRIGGERED,
            ID_SERVICE_CONFIG_CHECK_EVENT_IGNORED,
            ID_SERVICE_SYNC_EVENT_TRIGGERED,
            ID_SERVICE_SYNC_EVENT_IGNORED,
            ID_SERVICE_DEP_NOT_ENABLED,
            ID_SERVICE_POLLTIME_OVERFLOW
        }

        #endregion
    }
}
