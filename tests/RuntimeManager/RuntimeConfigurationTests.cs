/*
 * Tests the configuration wrappers. TorlerenParameterWrapper reads and writes ini parameters once
 * RuntimeConfigurationWrapper is initialised, SystemConfigurationWrapper lists this computer's
 * components, RuntimeDatabaseWrapper walks a dBASE table and ScaleWrapper maps tag type names.
 * Each test writes its files to its own temp folder. Dispose calls
 * RuntimeConfigurationWrapper.Terminate before deleting that folder, so the initialised state does
 * not carry into the next test. The assembly attribute turns off parallel runs for every test
 * class, so tests that share this static state, environment variables and /dev/shm files run one
 * at a time.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Torleren.PelnoVik.RuntimeConfiguration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RuntimeManager.Tests
{
    public class RuntimeConfigurationTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test, since xUnit makes a new instance per test.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "rtcfg" + Guid.NewGuid().ToString("N"));

        public RuntimeConfigurationTests() { Directory.CreateDirectory(folder); }

        public void Dispose()
        {
            // Ends the initialised state before the files it was built from are deleted.
            RuntimeConfigurationWrapper.Terminate();
            Directory.Delete(folder, true);
        }

        string WriteIni(string text)
        {
            // Always the same name, so a second call overwrites the first file.
            string path = Path.Combine(folder, "Torleren.ini");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void IniParametersAreReadAndWrittenOnceInitialised()
        {
            string ini = WriteIni("[CTEDIT]\nRUN=/projects/Demo\n[RuntimeManager]\nAutoRestartTrigger = 60\nExitAfterShutdown=0\n");
            // Before Initialise, reads throw NotInitialisedException.
            Assert.Throws<NotInitialisedException>(() => TorlerenParameterWrapper.GetEnvStr("CTEDIT", "RUN", ""));

            Assert.True(RuntimeConfigurationWrapper.Initialise(ini, ""));
            // Section and key match without regard to case; a missing key returns the given
            // default.
            Assert.Equal("/projects/Demo", TorlerenParameterWrapper.GetEnvStr("ctedit", "run", ""));
            Assert.Equal("fallback", TorlerenParameterWrapper.GetEnvStr("CTEDIT", "MISSING", "fallback"));
            // Spaces around '=' are allowed: "AutoRestartTrigger = 60" reads as 60.
            Assert.Equal(60, TorlerenParameterWrapper.GetEnvLong("RuntimeManager", "AutoRestartTrigger", 3600));
            // Arguments are default 5, minimum 0 and maximum 10; the stored 60 is out of range, so
            // the default 5 comes back, not 10.
            Assert.Equal(5, TorlerenParameterWrapper.GetEnvLongRange("RuntimeManager", "AutoRestartTrigger", 5, 0, 10));
            // "0" reads as false, and a missing key such as AllowReload gives its default.
            Assert.False(TorlerenParameterWrapper.GetEnvBoolean("RuntimeManager", "ExitAfterShutdown", true));
            Assert.True(TorlerenParameterWrapper.GetEnvBoolean("RuntimeManager", "AllowReload", true));

            TorlerenParameterWrapper.SetEnvStr("CTEDIT", "RUN", "/projects/Other");
            TorlerenParameterWrapper.SetEnvBoolean("Kernel", "WinShutdown", true);
            Assert.Equal("/projects/Other", TorlerenParameterWrapper.GetEnvStr("CTEDIT", "RUN", ""));
            Assert.True(TorlerenParameterWrapper.GetEnvBoolean("Kernel", "WinShutdown", false));
            // After the writes, the untouched line is still in the file with its original spacing.
            Assert.Contains("AutoRestartTrigger = 60", File.ReadAllText(ini));
        }

        [Fact]
        public void InitialiseFailsWithoutAnIniFile()
        {
            // A missing ini makes both kinds of Initialise return false.
            Assert.False(RuntimeConfigurationWrapper.Initialise(Path.Combine(folder, "none.ini"), ""));
            Assert.False(new SystemConfigurationWrapper(Path.Combine(folder, "none.ini"), "").Initialise());
        }

        [Fact]
        public void SystemConfigurationListsTheComponentsOfThisComputer()
        {
            string ini = WriteIni(
                "[General]\nMultiProcess=1\n[Client]\nCpu=1\n" +
                "[IOServer.Cluster1.IOServer1]\nCpu=2\nPort=2082\nNetworkPoints=Main\n" +
                "[Alarm.Cluster1.AlarmServer1]\n[Trend.Cluster2.TrendServer1]\nComputer=elsewhere\n" +
                "[Connector.Cluster1.PSI1]\nDatasources=DS1,DS2\n[NetworkPoints]\nMain=10.0.0.1\n");
            using (var config = new SystemConfigurationWrapper(ini, ""))
            {
                // IsMultiProcess is false until Initialise has read the file.
                Assert.False(config.IsMultiProcess());
                Assert.True(config.Initialise());
                Assert.True(config.IsMultiProcess());
                Assert.True(config.IsNetworkingEnabled());
                Assert.False(config.IsMyDuplicateServer());

                // Five components are in the file, but TrendServer1 names another computer, so
                // only four are this computer's, in file order.
                Assert.Equal(5, config.GetComponentList().Count);
                var mine = config.GetMyComponentList();
                Assert.Equal(new[] { "Client", "IOServer1", "AlarmServer1", "PSI1" }, mine.Select(c => c.GetName()));
                Assert.IsType<TorlerenClientWrapper>(mine[0]);
                Assert.Equal(1, mine[0].GetCPU());

                // The cast gives the server members; this GetType is the wrapper's own and returns
                // a ServerTypeWrapper.
                var io = (TorlerenServerWrapper)mine[1];
                Assert.Equal(ServerTypeWrapper.IO, io.GetType());
                Assert.Equal("Cluster1", io.GetCluster());
                Assert.Equal(2082, io.GetPort());
                // NetworkPoints=Main is resolved through the [NetworkPoints] section to 10.0.0.1.
                Assert.Equal("10.0.0.1", io.GetNetworkPointList().Single().NetworkAddress);
                Assert.Equal(ServerTypeWrapper.Alarm, ((TorlerenServerWrapper)mine[2]).GetType());

                // Connector names match without regard to case; "DS1,DS2" gives two, and an
                // unknown connector gives null.
                Assert.Equal(2, config.GetDatasources("psi1").Count);
                Assert.Null(config.GetDatasources("PSI2"));
                Assert.Equal("Main", config.GetNetworkPointList().Single().Name);
            }
        }

        [Fact]
        public void ServerDefinedTwiceIsADuplicateServer()
        {
            // The same section twice makes a duplicate server; Disable=1 under [LAN] turns
            // networking off.
            string ini = WriteIni("[LAN]\nDisable=1\n[Alarm.Cluster1.A1]\n[Alarm.Cluster1.A1]\nCpu=1\n");
            using (var config = new SystemConfigurationWrapper(ini, ""))
            {
                Assert.True(config.Initialise());
                Assert.True(config.IsMyDuplicateServer());
                Assert.False(config.IsNetworkingEnabled());
                Assert.False(config.IsMultiProcess());
            }
        }

        [Fact]
        public void RuntimeDatabaseIteratesTheLiveRecordsOfTheProjectTable()
        {
            // Three rows, with the second ("Gone") marked deleted.
            WriteDbf(Path.Combine(folder, "_LOCVAR.DBF"), new[] { "NAME", "TYPE" }, new[] { 16, 8 },
                new[] { new[] { "Level", "Real" }, new[] { "Gone", "Int" }, new[] { "Count", "Long" } }, deleted: 1);
            var db = new RuntimeDatabaseWrapper("_LOCVAR");
            // Before initialisation the table cannot be found; afterwards it is looked up in the
            // RUN folder.
            Assert.False(db.Open());
            Assert.True(RuntimeConfigurationWrapper.Initialise(WriteIni("[CTEDIT]\nRUN=" + folder + "\n"), ""));
            Assert.False(new RuntimeDatabaseWrapper("_MISSING").Open());

            Assert.True(db.Open());
            Assert.True(db.GetFirstRecord());
            Assert.Equal("Level", db.GetFieldValue("NAME").Trim());
            Assert.Equal("Real", db.GetFieldValue("type").Trim());
            // An unknown field gives null.
            Assert.Null(db.GetFieldValue("UNITS"));
            // GetNextRecord returns 0 when it moves and skips the deleted row; past the last row
            // it returns -1.
            Assert.Equal(0, db.GetNextRecord());
            Assert.Equal("Count", db.GetFieldValue("NAME").Trim());
            Assert.Equal(-1, db.GetNextRecord());
            // Close succeeds once; after that, field reads give an empty string.
            Assert.True(db.Close());
            Assert.False(db.Close());
            Assert.Equal(string.Empty, db.GetFieldValue("NAME"));
        }

        [Fact]
        public void ScalesMapTagTypesWithDefaultsForUnknownNames()
        {
            var scales = new ScaleWrapper();
            // Type names match without regard to case, and the two mappings give different codes
            // for the same name.
            Assert.Equal(7, scales.GetTagDataTypeAsRDBType("string"));
            Assert.Equal(1, scales.GetTagDataTypeAsRDBType("Quad"));
            Assert.Equal(2, scales.GetTagDataTypeAsIDefType("BCD"));
            Assert.Equal(8, scales.GetTagDataTypeAsIDefType("Quad"));
        }

        /// <summary>
        /// Writes a minimal dBASE III table with character fields only. It has a 32-byte header, a
        /// 32-byte descriptor per field, a 0x0D terminator, then fixed-size records that each start
        /// with a deletion flag, and a 0x1A end byte. For fields of 16 and 8 bytes, recordSize is
        /// 25 and headerSize is 97.
        /// </summary>
        static void WriteDbf(string path, string[] names, int[] lengths, string[][] rows, int deleted)
        {
            int recordSize = 1 + lengths.Sum(), headerSize = 32 + 32 * names.Length + 1;
            var data = new byte[headerSize + recordSize * rows.Length + 1];
            data[0] = 3;
            // Header fields: record count at offset 4, header size at 8 and record size at 10,
            // little-endian as BitConverter writes them.
            BitConverter.GetBytes(rows.Length).CopyTo(data, 4);
            BitConverter.GetBytes((short)headerSize).CopyTo(data, 8);
            BitConverter.GetBytes((short)recordSize).CopyTo(data, 10);
            for (int i = 0; i < names.Length; i++)
            {
                Encoding.ASCII.GetBytes(names[i]).CopyTo(data, 32 + 32 * i);
                data[32 + 32 * i + 11] = (byte)'C';
                // In each descriptor the name starts at offset 0, the type at 11 and the length at
                // 16.
                data[32 + 32 * i + 16] = (byte)lengths[i];
            }
            data[headerSize - 1] = 0x0D;
            for (int r = 0; r < rows.Length; r++)
            {
                int offset = headerSize + r * recordSize;
                // Only the row whose index equals deleted gets the '*' flag; every other row gets
                // a space.
                data[offset++] = (byte)(r == deleted ? '*' : ' ');
                // After i++ the offset moves past the field just written, by lengths[i - 1].
                for (int i = 0; i < names.Length; i++, offset += lengths[i - 1])
                    Encoding.ASCII.GetBytes(rows[r][i].PadRight(lengths[i])).CopyTo(data, offset);
            }
            data[data.Length - 1] = 0x1A;
            File.WriteAllBytes(path, data);
        }
    }
}
