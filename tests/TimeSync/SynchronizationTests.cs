/*
 * Runs the time synchronizer against time sources on the loopback interface and checks the local
 * clock, the stored LastSyncTime and the event log. One test starts the service program as a
 * separate process and lets the periodic sync correct a clock set two days back. The others run a
 * TimeServer in this process and cover sources that do not answer and a settings file that cannot
 * be read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Torleren.PelnoVik.TimeSynchronization.Configuration;
using Torleren.PelnoVik.TimeSynchronization.Networking;
using Torleren.PelnoVik.TimeSynchronization.Service;
using Torleren.Platform.Tasks;
using Xunit;

namespace TimeSync.Tests
{
    public class SynchronizationTests
    {
        /// <summary>
        /// The time source is the service program started as a user starts it (mono-service); this
        /// process's clock stand-in is two days behind until the synchronizer sets it.
        /// </summary>
        [Fact]
        public void The_periodic_sync_sets_the_local_clock_from_the_time_source()
        {
            int port = TestHost.FreePort();
            TestHost.Configure(port, false);
            string folder = Path.GetDirectoryName(typeof(TimeSyncService).Assembly.Location);
            // --no-daemon keeps the service in the foreground as a child process this test can
            // kill, and -l puts its lock file in the test folder.
            var start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(TestHost.Folder, "service.lock")
                + " Torleren.PelnoVik.TimeSynchronization.Service.exe") { WorkingDirectory = folder, UseShellExecute = false };

            using (Process timeSource = Process.Start(start))
            {
                try
                {
                    // The service counts as ready once a TCP connection to its port succeeds,
                    // waiting at most 15 s.
                    Assert.True(TestHost.WaitFor(() => Answers(port), 15000), "the service does not listen");
                    // The clock goes two days back so that a sync is unmistakable; the next line
                    // checks that the change took effect.
                    TestHost.LocalClock = DateTime.Now.AddDays(-2);
                    Assert.True(TestHost.LocalClock < DateTime.Now.AddDays(-1));
                    ServiceSettings settings = TestHost.Configure(port, true, "127.0.0.1");

                    using (var synchronizer = new TimeSynchronizer(TaskManager.Default, TaskManager.Default.CreateQueue("TimeClient"), settings))
                    {
                        synchronizer.Start();
                        // This passes once the local clock is within one second of the real time,
                        // waiting at most 10 s.
                        Assert.True(TestHost.WaitFor(() => Math.Abs((TestHost.LocalClock - DateTime.Now).TotalSeconds) < 1, 10000));
                    }
                }
                finally
                {
                    // kill sends its default TERM signal so the service can shut down, then the
                    // test waits up to 10 s for it to exit.
                    Process.Start("kill", timeSource.Id.ToString()).WaitForExit();
                    timeSource.WaitForExit(10000);
                }
            }
        }

        [Fact]
        public void A_sync_skips_this_computer_and_a_time_source_that_does_not_answer()
        {
            int port = TestHost.FreePort();
            // Both sources use the same port, and no server listens there yet, so the first read
            // must not synchronize.
            ServiceSettings settings = TestHost.Configure(port, true, "localhost", "127.0.0.1");
            ITaskQueue queue = TaskManager.Default.CreateQueue("TimeClient");
            DateTime since = DateTime.Now;

            using (var synchronizer = new TimeSynchronizer(TaskManager.Default, queue, settings))
            {
                // ReadServiceConfig still returns true when no source answers, and LastSyncTime
                // stays at file time 0.
                Assert.True(synchronizer.ReadServiceConfig(true));
                Assert.Equal(DateTime.FromFileTime(0), TestHost.LoadSettings().LastSyncTime);

                using (var server = new TimeServer(TaskManager.Default, queue, port))
                {
                    server.Start();
                    // With the server up, this call synchronizes, so LastSyncTime falls between
                    // since and now.
                    Assert.True(synchronizer.ReadServiceConfig(true));
                }
            }

            Assert.InRange(TestHost.LoadSettings().LastSyncTime, since, DateTime.Now);
            Assert.Equal(new long[] { 8, 7, 8, 6 }, TestHost.Events(since).Select(entry => entry.InstanceId).ToArray());
        }

        [Fact]
        public void A_bad_settings_file_is_logged_and_stops_the_time_client()
        {
            int port = TestHost.FreePort();
            ServiceSettings settings = TestHost.Configure(port, true, "127.0.0.1");
            File.WriteAllText(settings.ConfigFilePath, "<TimeSyncSettings><PollTimeMinutes>soon</PollTimeMinutes></TimeSyncSettings>");
            DateTime since = DateTime.Now;

            var loaded = new ServiceSettings();
            Assert.Throws<LoadSettingsException>(() => loaded.LoadFileSettings(settings.ConfigFilePath));

            using (var server = new TimeServer(TaskManager.Default, TaskManager.Default.CreateQueue("TimeServer"), port))
            using (var synchronizer = new TimeSynchronizer(TaskManager.Default, TaskManager.Default.CreateQueue("TimeClient"), settings))
            {
                server.Start();
                // ReadServiceConfig returns true even here, but no sync is stored and an error
                // with id 9 naming the file is logged.
                Assert.True(synchronizer.ReadServiceConfig(true));
            }

            Assert.Equal(DateTime.FromFileTime(0), TestHost.LoadSettings().LastSyncTime);
            EventLogEntry error = TestHost.Events(since).Single(entry => entry.InstanceId == 9);
            Assert.Equal(EventLogEntryType.Error, error.EntryType);
            Assert.Contains(settings.ConfigFilePath, error.Message);
        }

        /// <summary>
        /// Returns true if a TCP connection to the port on loopback succeeds, and false if the
        /// connect throws a SocketException.
        /// </summary>
        private static bool Answers(int port)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
