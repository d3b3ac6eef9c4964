/*
 * Tests how the runtime manager's configuration is read from an ini file in a temporary project
 * folder. Components defines a client, an I/O server, an alarm server, a trend server assigned to
 * another computer, a data source server and a connector. The tests cover command-line switches
 * and settings, how components are grouped into processes in single and multi process mode, change
 * detection from published running processes and from the project setting, and the rejection of a
 * duplicate server.
 */
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torleren.PelnoVik.InterProcessComms;
using Torleren.PelnoVik.RuntimeConfiguration;
using Torleren.PelnoVik.RuntimeManager;
using Xunit;

namespace RuntimeManager.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Only the client (Cpu 1) and the I/O server (Cpu 2) set a Cpu. The other sections leave
        /// it unset, which the multi process test expects to read as 0.
        /// </summary>
        const string Components = "[Client]\nCpu=1\n[IOServer.Cluster1.IO1]\nCpu=2\n[Alarm.Cluster1.Alarm1]\n[Trend.Cluster1.Trend1]\nComputer=elsewhere\n[DataSource.Cluster1.Plant]\n[Connector.Cluster1.PSI]\n";

        [Fact]
        public void ProcessListAndSettingsComeFromTheIniNamedOnTheCommandLine()
        {
            using (var project = new Project(Components + "[RuntimeManager]\nNotRespondingRetries=1\nAutoRestartTrigger=-1\n[Debug]\nMenu=1\n"))
            {
                // The arguments are an ini switch with a quoted path, a hidden switch, a no-start
                // switch and a project path with an unquoted space.
                var configuration = new TorlerenConfiguration(new[] { "-i\"" + project.Ini + "\"", "/HIDDEN", "-n", "-pC:\\My Project" });
                Assert.Equal(project.Ini, configuration.INIPath);
                Assert.True(configuration.Hidden);
                Assert.False(configuration.StartProcesses);
                // Expected stored form: the hidden and no-start switches become empty strings, and
                // the project path comes back quoted.
                Assert.Equal(new[] { "-i\"" + project.Ini + "\"", "", "", "-p\"C:\\My Project\"" }, configuration.CommandLineArgs);
                Assert.Equal(project.Folder, configuration.BinPath);
                Assert.Equal("Demo", configuration.ProjectName);
                Assert.True(configuration.Compiled && configuration.AccessKernel && configuration.AccessShutdown);
                Assert.Equal(2, configuration.NotRespondingRetries);
                // The ini's AutoRestartTrigger of -1 is expected to read as TimeSpan.MinValue.
                Assert.Equal(System.TimeSpan.MinValue, configuration.AutoRestartTrigger);

                // single process mode: client, I/O and alarm server share one process; the data source
                // server has its own; the trend server of another computer and the connector run nowhere here
                var processes = configuration.ProcessDetails;
                Assert.Equal("Torleren32 DataSourceServer", string.Join(" ", processes.Select(p => p.ProcessType)));
                Assert.Equal("Client:Client,IOServer:Cluster1.IO1,Alarm:Cluster1.Alarm1", processes[0].ToString());
                // The shared process takes the client's Cpu of 1, not the I/O server's 2.
                Assert.Equal(1, processes[0].Cpu);
                Assert.Equal("DataSourceServer:Cluster1.Plant", processes[1].ToString());
                configuration.CheckDuplicateServer();
            }
        }

        [Fact]
        public void MultiProcessModeGivesEachComponentItsProcess()
        {
            using (var project = new Project(Components + "[General]\nMultiProcess=1\n"))
            {
                var configuration = new TorlerenConfiguration(new[] { "-i" + project.Ini });
                Assert.False(configuration.Hidden);
                Assert.True(configuration.MultiProcess);
                // Four processes in order: client 1, I/O 2, alarm 0 and data source 0. In this
                // mode the trend server and the connector are still absent.
                Assert.Equal(new[] { 1, 2, 0, 0 }, configuration.ProcessDetails.Select(p => p.Cpu));
                Assert.Equal(4, configuration.ProcessDetails.Count);
            }
        }

        [Fact]
        public void ChangesOfTheRunningProcessesOrOfTheProjectAreDetected()
        {
            using (var project = new Project(Components))
            {
                // The text of the systemfile element is expected back as ProjectTimestamp.
                File.WriteAllText(Path.Combine(project.Folder, "websignature.xml"), "<root>\n<systemfile>2026-01-02 10:00</systemfile>\n</root>\n");
                var configuration = new TorlerenConfiguration(new[] { "-i" + project.Ini });
                Assert.False(configuration.HasConfigurationChanged());
                Assert.False(configuration.HasProjectChanged());
                Assert.Equal("2026-01-02 10:00", configuration.ProjectTimestamp);

                // this process runs the configured data source server: it is found with its process id
                int self = Process.GetCurrentProcess().Id;
                Project.Publish(self, "DataSourceServer:Cluster1.Plant");
                configuration.ResetConfiguration(new[] { "-i" + project.Ini });
                // After the reset, the running data source server is matched to its configured
                // entry and takes this test process's id.
                Assert.Equal(self, configuration.ProcessDetails[1].ProcessId);
                Assert.False(configuration.HasConfigurationChanged());

                // found running at a reset: a component the configuration no longer has
                Project.Publish(self, "DataSourceServer:Cluster1.Removed");
                configuration.ResetConfiguration(new[] { "-i" + project.Ini });
                // A running component that the ini lacks marks the configuration as changed, and
                // the process list then holds only that component.
                Assert.True(configuration.HasConfigurationChanged());
                Assert.Equal("DataSourceServer:Cluster1.Removed", configuration.ProcessDetails.Single().ToString());

                // Pointing the CTEDIT RUN setting at another folder is expected to make the
                // project count as changed.
                TorlerenParameterWrapper.SetEnvStr("CTEDIT", "RUN", Path.Combine(project.Folder, "Other"));
                Assert.True(configuration.HasProjectChanged());
            }
        }

        [Fact]
        public void DuplicateServerIsAnInvalidConfiguration()
        {
            // The same I/O server section appears twice, so CheckDuplicateServer throws.
            using (var project = new Project("[IOServer.Cluster1.IO1]\n[IOServer.Cluster1.IO1]\n"))
            {
                var configuration = new TorlerenConfiguration(new[] { "-i" + project.Ini });
                Assert.Throws<InvalidConfigurationException>(() => configuration.CheckDuplicateServer());
            }
        }
    }
}
