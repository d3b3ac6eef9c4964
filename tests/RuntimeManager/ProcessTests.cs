/*
 * Tests that RuntimeManager starts one runtime process per configured component from the project's
 * Torleren.exe script. A process that ends by itself is started again, and StopAll kills processes
 * that do not stop in time. A second test checks that a missing program is logged as an error. The
 * script appends "pid args" to started.txt on each start, and the tests compare those lines with
 * the manager's processes. After the run, the tests read the log file and the event log.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torleren.PelnoVik.RuntimeManager;
using Xunit;

namespace RuntimeManager.Tests
{
    public class ProcessTests
    {
        [Fact]
        public void ProcessesAreStartedRestartedAfterAnAbnormalEndAndStopped()
        {
            // Gives two processes, a Client and one I/O server, with AutoRestartTrigger=1 under
            // [RuntimeManager].
            using (var project = new Project("[General]\nMultiProcess=1\n[Client]\n[IOServer.Cluster1.IO1]\nCpu=1\n[RuntimeManager]\nAutoRestartTrigger=1\n"))
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(project.Folder, "events"));
                var configuration = new TorlerenConfiguration(new[] { "-i" + project.Ini, "-hidden" });
                var eventLog = new ManagerEventLog();
                var manager = new Torleren.PelnoVik.RuntimeManager.RuntimeManager(configuration, new WindowMessageCommunication(), eventLog) { StopTimeout = 1 };
                // Declared outside the try so the log check after the finally can use the killed
                // pid.
                int first = 0;
                try
                {
                manager.StartAll();
                var processes = manager.TorlerenProcesses.ToArray();
                Assert.True(Project.WaitFor(() => project.Started.Length == 2));
                // Each line must read "pid -i<ini> -c<first component>"; both sides are sorted so
                // start order does not matter.
                Assert.Equal(processes.Select(p => p.ProcessID + " -i" + project.Ini + " -c" + p.Components[0]).OrderBy(l => l), project.Started.OrderBy(l => l));
                // The script never reports back, so both stay in Starting.
                Assert.All(processes, p => Assert.Equal(InstanceStateEnum.Starting, p.ProcessStatus.State));
                Assert.Equal(new[] { "Client", "I/O Server" }, processes.Select(p => p.TypeString));
                // FindMatchProcess finds a process object by its pid.
                Assert.Same(processes[1], manager.TorlerenProcesses.FindMatchProcess(processes[1].ProcessID));

                // a runtime process that ends by itself has stopped abnormally and is started again
                var io = processes[1];
                first = io.ProcessID;
                // Killed from outside, so the manager sees an end it did not ask for.
                Process.GetProcessById(first).Kill();
                Assert.True(Project.WaitFor(() => io.ProcessStatus.State == InstanceStateEnum.Stopped));
                Assert.True(io.ProcessStatus.AbnormalExit);
                Assert.True(io.ShouldAutoRestart);
                // The old pid still finds the same object after the process has ended.
                Assert.Same(io, manager.TorlerenProcesses.FindMatchProcess(first));
                // The restart adds a third line to started.txt and gives the object a new pid.
                Assert.True(Project.WaitFor(() => io.ProcessRunning && project.Started.Length == 3));
                Assert.NotEqual(first, io.ProcessID);

                // stopped by the manager: killed when they do not end in time, which is no abnormal end
                manager.StopAll();
                Assert.All(processes, p => Assert.False(p.ProcessRunning));
                Assert.All(processes, p => Assert.Equal(InstanceStateEnum.Stopped, p.ProcessStatus.State));
                // The script ignores stop requests and is killed, which counts as SysAbort and not
                // as an abnormal end.
                Assert.All(processes, p => Assert.True(p.ProcessStatus.SysAbortExit && !p.ProcessStatus.AbnormalExit));
                System.Threading.Thread.Sleep(1500);
                // After a 1.5 second wait, still three starts: a process stopped by the manager is
                // not started again.
                Assert.Equal(3, project.Started.Length);
                }
                finally
                {
                    manager.StopAll();
                    eventLog.Dispose();
                }

                // Read after the finally, once the event log has been disposed.
                string log = project.Log;
                // The kill is logged as a warning naming the component and its old pid.
                Assert.Contains("Warning: Cluster1.IO1 (" + first + "): Process shutdown", log);
                Assert.Contains("Info: Starting Client", log);
                Assert.Contains("Info: Stopped Cluster1.IO1", log);
            }
        }

        [Fact]
        public void ProcessThatCannotBeStartedIsLoggedAsAnError()
        {
            using (var project = new Project("[Client]\n"))
            {
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(project.Folder, "events"));
                // Without the program, starting the client fails.
                File.Delete(Path.Combine(project.Folder, "Torleren.exe"));
                var configuration = new TorlerenConfiguration(new[] { "-i" + project.Ini });
                var eventLog = new ManagerEventLog();
                var manager = new Torleren.PelnoVik.RuntimeManager.RuntimeManager(configuration, new WindowMessageCommunication(), eventLog);
                manager.StartAll();
                var client = manager.TorlerenProcesses.Single();
                Assert.False(client.ProcessRunning);
                Assert.Equal(InstanceStateEnum.Stopped, client.ProcessStatus.State);
                // Disposed before the entries are read back.
                eventLog.Dispose();

                // The last Application entry, in the event log redirected by MONO_EVENTLOG_TYPE.
                var entry = new EventLog("Application").Entries.Cast<EventLogEntry>().Last();
                Assert.Equal(EventLogEntryType.Error, entry.EntryType);
                Assert.StartsWith("Cannot start Project with default TORLEREN.EXE.", entry.Message);
                Assert.Contains("Error: Cannot start Project", project.Log);
            }
        }
    }
}
