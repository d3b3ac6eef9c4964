/*
 * Drives the time sync service through its handlers via TestHost.Scm, as the service control
 * manager would. The tests check the settings the service keeps in the registry and the entries it
 * writes to the event log. Other tests check that settings round-trip through the registry and the
 * settings file, and that the installer sets up and removes the service's registry defaults and
 * event source. Each test first writes the settings it needs with TestHost.Configure.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using Microsoft.Win32;
using Torleren.PelnoVik.TimeSynchronization.Configuration;
using Torleren.PelnoVik.TimeSynchronization.Service;
using Xunit;

namespace TimeSync.Tests
{
    public class ServiceTests
    {
        [Fact]
        public void SyncNow_synchronizes_at_once_and_ConfigChanged_only_when_the_settings_changed()
        {
            int port = TestHost.FreePort();
            TestHost.Configure(port, false, "127.0.0.1");
            var service = new TimeSyncService();
            TestHost.Scm(service, "OnStart", new object[] { new string[0] });
            try
            {
                // With the time client disabled, ConfigChanged leaves LastSyncTime at its default
                // of file time 0.
                TestHost.Scm(service, "OnCustomCommand", (int)ServiceCommand.ConfigChanged);
                Assert.Equal(DateTime.FromFileTime(0), TestHost.LoadSettings().LastSyncTime);

                TestHost.Configure(port, true, "127.0.0.1");
                // Enabling the client changes the settings, so this ConfigChanged synchronizes and
                // stores a LastSyncTime within the last ten seconds.
                TestHost.Scm(service, "OnCustomCommand", (int)ServiceCommand.ConfigChanged);
                DateTime synchronized = TestHost.LoadSettings().LastSyncTime;
                Assert.InRange(synchronized, DateTime.Now.AddSeconds(-10), DateTime.Now);

                // The settings are unchanged, so this ConfigChanged must not synchronize again.
                TestHost.Scm(service, "OnCustomCommand", (int)ServiceCommand.ConfigChanged);
                Assert.Equal(synchronized, TestHost.LoadSettings().LastSyncTime);

                // SyncNow synchronizes even though nothing changed, so the stored time moves
                // forward.
                TestHost.Scm(service, "OnCustomCommand", (int)ServiceCommand.SyncNow);
                Assert.True(TestHost.LoadSettings().LastSyncTime > synchronized);

                DateTime since = DateTime.Now;
                // The service does not handle this command code; the last event logged after it
                // must be an error with id 4.
                TestHost.Scm(service, "OnCustomCommand", 200);
                EventLogEntry unknown = TestHost.Events(since).Last();
                Assert.Equal(4, unknown.InstanceId);
                Assert.Equal(EventLogEntryType.Error, unknown.EntryType);
            }
            finally
            {
                // The service is stopped in finally, so a failed assert does not leave it running
                // for later tests.
                TestHost.Scm(service, "OnStop");
            }
        }

        [Fact]
        public void A_bad_registry_setting_keeps_the_service_from_starting()
        {
            TestHost.Configure(TestHost.FreePort(), false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceSettings.RegistryKeyName))
            {
                // A word is stored where the port number is read, so loading the settings must
                // fail.
                key.SetValue("ServicePort", "twenty", RegistryValueKind.String);
            }

            DateTime since = DateTime.Now;
            using (var service = new TimeSyncService())
            {
                // Scm rethrows the handler's inner exception, so the LoadSettingsException appears
                // here instead of a TargetInvocationException.
                Assert.Throws<LoadSettingsException>(() => TestHost.Scm(service, "OnStart", new object[] { new string[0] }));
            }

            EventLogEntry warning = TestHost.Events(since).Single();
            Assert.Equal(2, warning.InstanceId);
            Assert.Equal(EventLogEntryType.Warning, warning.EntryType);
        }

        [Fact]
        public void Settings_saved_to_the_registry_load_back_with_those_of_the_settings_file()
        {
            ServiceSettings saved = TestHost.Configure(3000, true, "timesource2", "timesource1");
            // Milliseconds are set too, so the later equality check shows that the registry keeps
            // them.
            saved.LastSyncTime = new DateTime(2026, 3, 4, 5, 6, 7, 8);
            saved.SaveRegistrySettings();

            ServiceSettings loaded = TestHost.LoadSettings();
            // The registry gives only the file path; PollTimeMinutes and TimeSources come from the
            // file that Configure wrote.
            loaded.LoadFileSettings(loaded.ConfigFilePath);

            Assert.Equal(saved.ConfigFilePath, loaded.ConfigFilePath);
            Assert.True(loaded.LogInformationEvents);
            Assert.Equal(saved.LastSyncTime, loaded.LastSyncTime);
            Assert.True(loaded.TimeClientEnabled);
            Assert.Equal(3000, loaded.ServicePort);
            Assert.Equal(60, loaded.PollTimeMinutes);
            Assert.Equal(new[] { "timesource2", "timesource1" }, loaded.TimeSources);
        }

        /// <summary>
        /// Mono does not implement the installers of services and event sources, so the test takes their
        /// place: it removes them and creates the service's registry key as the service control manager does.
        /// </summary>
        [Fact]
        public void The_installer_registers_the_service_its_event_source_and_the_registry_defaults()
        {
            var installer = new TimeSyncServiceInstaller();
            var service = installer.Installers.OfType<ServiceInstaller>().Single();
            Assert.Equal("TimeSyncService", service.ServiceName);
            Assert.Equal(ServiceStartMode.Manual, service.StartType);
            Assert.Equal("TimeSyncService", installer.Installers.OfType<EventLogInstaller>().Single().Source);

            // With the child installers cleared, Install and Uninstall run only this installer's
            // own steps.
            installer.Installers.Clear();
            Registry.LocalMachine.DeleteSubKeyTree(@"System\CurrentControlSet\Services\TimeSyncService", false);
            // The service key must exist before Install, as it would after the service control
            // manager had registered the service.
            Registry.LocalMachine.CreateSubKey(@"System\CurrentControlSet\Services\TimeSyncService").Close();
            installer.Install(new Hashtable());

            ServiceSettings settings = TestHost.LoadSettings();
            Assert.Equal(String.Empty, settings.ConfigFilePath);
            Assert.False(settings.LogInformationEvents);
            Assert.Equal(DateTime.FromFileTime(0), settings.LastSyncTime);
            Assert.False(settings.TimeClientEnabled);
            Assert.Equal(2088, settings.ServicePort);

            // The event source is created here so that Uninstall has one to remove, which the last
            // assert then confirms.
            if (!EventLog.SourceExists("TimeSyncService"))
            {
                EventLog.CreateEventSource("TimeSyncService", "Application");
            }

            installer.Uninstall(new Hashtable());
            Assert.Null(Registry.LocalMachine.OpenSubKey(ServiceSettings.RegistryKeyName));
            Assert.False(EventLog.SourceExists("TimeSyncService"));
        }
    }
}
