using System;
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Win32;
using Torleren.PelnoVik.TimeSynchronization.Configuration;

namespace Torleren.PelnoVik.TimeSynchronization.Service {
    /// <summary>
    /// Starts the time synchronization service and writes its event log entries.
    /// </summary>
    internal static class ServiceProgram {
        public const String EventSource = "TimeSyncService";

        /// <summary>
        /// Runs the service under the service control manager (on Mono: mono-service).
        /// </summary>
        static void Main() {
            ServiceBase.Run(new TimeSyncService());
        }

        /// <summary>
        /// Writes an entry to the Application log under the service's source. Information entries are
        /// written only while the LogInformationEvents setting is on.
        /// </summary>
        public static void WriteLog(String message, EventLogEntryType type, int eventId) {
            if(type == EventLogEntryType.Information) {
                using(RegistryKey key = Registry.LocalMachine.OpenSubKey(ServiceSettings.RegistryKeyName)) {
                    if(key == null || Equals(key.GetValue("LogInformationEvents", 0), 0)) {
                        return;
                    }
                }
            }

            EventLog.WriteEntry(EventSource, message, type, eventId);
        }
    }
}
