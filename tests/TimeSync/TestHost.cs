using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using System.Threading;
using Torleren.PelnoVik.TimeSynchronization.Configuration;
using Torleren.PelnoVik.TimeSynchronization.Networking;
using Xunit;

// The tests share the process's registry, event log, clock and default task manager.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TimeSync.Tests
{
    /// <summary>
    /// Points Mono's emulated registry and event log at a folder of this test run, and gives the tests
    /// the service's settings, the clock stand-in and the event log.
    /// </summary>
    internal static class TestHost
    {
        public static readonly string Folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TimeSyncScratch");

        static TestHost()
        {
            if (Directory.Exists(Folder))
            {
                Directory.Delete(Folder, true);
            }

            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Folder, "registry"));
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Folder, "eventlog"));
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Writes the service's registry values and its settings file, as the configuration program would.
        /// </summary>
        public static ServiceSettings Configure(int port, bool timeClientEnabled, params string[] timeSources)
        {
            string file = Path.Combine(Folder, "TimeSyncSettings.xml");
            File.WriteAllText(file, "<TimeSyncSettings><PollTimeMinutes>60</PollTimeMinutes>"
                + String.Concat(timeSources.Select(source => "<TimeSource>" + source + "</TimeSource>")) + "</TimeSyncSettings>");
            var settings = new ServiceSettings
            {
                ConfigFilePath = file,
                LogInformationEvents = true,
                TimeClientEnabled = timeClientEnabled,
                ServicePort = port
            };
            settings.SaveRegistrySettings();
            return settings;
        }

        public static ServiceSettings LoadSettings()
        {
            var settings = new ServiceSettings();
            settings.LoadRegistrySettings();
            return settings;
        }

        /// <summary>
        /// The local clock as the service reads and sets it (the clock stand-in of this process).
        /// </summary>
        public static DateTime LocalClock
        {
            get
            {
                SystemTime time = CommonTimeMethods.GetLocalSystemTime();
                return new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second, time.Milliseconds);
            }
            set
            {
                CommonTimeMethods.SetLocalSystemTime(new SystemTime
                {
                    Year = (ushort)value.Year, Month = (ushort)value.Month, Day = (ushort)value.Day,
                    Hour = (ushort)value.Hour, Minute = (ushort)value.Minute, Second = (ushort)value.Second,
                    Milliseconds = (ushort)value.Millisecond
                });
            }
        }

        public static EventLogEntry[] Events(DateTime since)
        {
            // Mono's file event log fails a read that meets an entry the service is still writing; it is read again.
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    using (var log = new EventLog("Application"))
                    {
                        return log.Entries.Cast<EventLogEntry>()
                            .Where(entry => entry.Source == "TimeSyncService" && entry.TimeGenerated.Ticks >= since.Ticks - since.Ticks % TimeSpan.TicksPerMillisecond).ToArray();
                    }
                }
                catch (NullReferenceException) when (attempt < 20)
                {
                    Thread.Sleep(50);
                }
            }
        }

        public static bool WaitFor(Func<bool> condition, int milliseconds)
        {
            for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < milliseconds; Thread.Sleep(50))
            {
                if (condition())
                {
                    return true;
                }
            }

            return condition();
        }

        /// <summary>
        /// Calls a handler of the service as the service control manager does.
        /// </summary>
        public static void Scm(ServiceBase service, string handler, params object[] args)
        {
            try
            {
                service.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }
}
