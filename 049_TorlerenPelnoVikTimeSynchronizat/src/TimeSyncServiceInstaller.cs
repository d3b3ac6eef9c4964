/*
 * Registers the time synchronization service with Windows when run by the installer tooling. The
 * constructor adds a service installer, a LocalSystem process installer and an Application
 * event-log source to Installers. Install lets those run and then seeds a Config registry key
 * under the service's key with default values. Uninstall removes that key and the event source
 * before the base uninstall removes the service. Registry and security failures in either step are
 * printed in red to the console instead of failing the operation.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.Security;
using System.ServiceProcess;
using Microsoft.Win32;

namespace Torleren.PelnoVik.TimeSynchronization.Service {
    /// <summary>
    /// Install the Time Sync service.
    /// </summary>
    [RunInstaller(true)]
    public class TimeSyncServiceInstaller: Installer {
        /// <summary>
        /// Written as the initial ServicePort value in the Config key.
        /// </summary>
        const int DefaultPort = 2088;

        EventLogInstaller _eventLogInstaller;
        ServiceInstaller _serviceInstaller;
        ServiceProcessInstaller _serviceProcessInstaller;

        public TimeSyncServiceInstaller() {
            // Instantiate service installers
            this._serviceInstaller = new ServiceInstaller();
            this._serviceProcessInstaller = new ServiceProcessInstaller();

            // Configure properties of service installers
            this._serviceInstaller.ServiceName = "TimeSyncService";
            this._serviceInstaller.DisplayName = "Torleren Time Synchronization Service";
            this._serviceInstaller.Description =
                "Synchronizes the local computer's clock against a specified " +
                "time source, or acts as a time source.";
            // Manual start: the service does not start with Windows until an administrator starts
            // it or changes the start type.
            this._serviceInstaller.StartType = ServiceStartMode.Manual;

            // Add service installers to installer collection
            Installers.Add(this._serviceInstaller);

            #region Windows 7 Compatibility Settings

            // Set this to Local system and leave the password and username set to null
            this._serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            // With the LocalSystem account these credentials are not used.
            this._serviceProcessInstaller.Username = null;
            this._serviceProcessInstaller.Password = null;

            #endregion

            Installers.Add(this._serviceProcessInstaller);

            this._eventLogInstaller = new EventLogInstaller();
            this._eventLogInstaller.Source = "TimeSyncService";
            this._eventLogInstaller.Log = "Application";
            Installers.Add(this._eventLogInstaller);
        }

        /// <summary>
        /// base.Install runs first because the service key opened below exists only once the
        /// service is registered. The Config values are defaults: an empty config file path,
        /// information events off, last sync time 0, time client disabled and port 2088.
        /// </summary>
        public override void Install(IDictionary stateSaver) {
            base.Install(stateSaver);

            Exception ex = null;

            try {
                RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" +
                    this._serviceInstaller.ServiceName, true);

                RegistryKey configKey = serviceKey.CreateSubKey("Config");
                configKey.SetValue("ConfigFilePath", String.Empty, RegistryValueKind.String);
                configKey.SetValue("LogInformationEvents", 0, RegistryValueKind.DWord);
                configKey.SetValue("LastSyncTime", (long)0, RegistryValueKind.QWord);
                configKey.SetValue("TimeClientEnabled", 0, RegistryValueKind.DWord);
                configKey.SetValue("ServicePort", DefaultPort, RegistryValueKind.DWord);
            }
            catch(ObjectDisposedException caught) {
                ex = caught;
            }
            catch(SecurityException caught) {
                ex = caught;
            }

            if(ex != null) {
                // Prints the error in red and then restores the previous console colour.
                ConsoleColor old = Console.ForegroundColor;

                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(ex.Message);
                Console.Write(ex.StackTrace);
                Console.ForegroundColor = old;
            }
        }

        /// <summary>
        /// Opposite of install - remove the Time Sync service instaler.
        /// </summary>
        /// <param name="savedState">OS Collection.</param>
        public override void Uninstall(IDictionary savedState) {
            // Cleanup runs before base.Uninstall because the Config key sits under the service's
            // own key, which goes away with the service. If deleting the key throws,
            // DeleteEventSource is skipped; a caught error is only printed, so the uninstall still
            // proceeds.
            Exception ex = null;

            try {
                RegistryKey serviceKey = Registry.LocalMachine.OpenSubKey(@"System\CurrentControlSet\Services\" +
                    this._serviceInstaller.ServiceName, true);
                serviceKey.DeleteSubKey("Config");

                EventLog.DeleteEventSource("TimeSyncService");
            }
            catch(ObjectDisposedException caught) {
                ex = caught;
            }
            catch(SecurityException caught) {
                ex = caught;
            }
            catch(InvalidOperationException caught) {
                ex = caught;
            }
            catch(UnauthorizedAccessException caught) {
                ex = caught;
            }

            if(ex != null) {
                ConsoleColor old = Console.ForegroundColor;

                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine(ex.Message);
                Console.Write(ex.StackTrace);
                Console.ForegroundColor = old;
            }

            base.Uninstall(savedState);
        }

    }
}
