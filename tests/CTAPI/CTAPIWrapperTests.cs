/*
 * Tests the CTAPI background worker against a Runtime fixture. Each call builds a task that
 * _runtime.Run completes, and the test reads Result, Error, Table or ResultString from it.
 * Started() must run before table reads or Cicode calls. The refused-connection test instead
 * points CTAPI_RUNTIME at the runtime's path with ".missing" appended, so the start fails.
 */
using System.Linq;
using System.Text;
using JaldeMex.CTAPIWrapper;
using Xunit;

namespace CTAPI.Tests
{
    public class CTAPIWrapperTests : System.IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance per test, so each test gets its own Runtime, disposed in
        /// Dispose.
        /// </summary>
        readonly Runtime _runtime = new Runtime();

        public void Dispose()
        {
            _runtime.Dispose();
        }

        CTAPIBackgroundWorker Started()
        {
            // Starting has to succeed, or the test stops here.
            Assert.True(_runtime.Run(_runtime.Worker.Start(null, null, null, TorlerenDisplayMode.TorlerenMode_PelnoVik_DisplayClient)).Result);
            return _runtime.Worker;
        }

        [Fact]
        public void ReadsTheRecordsOfARuntimeTableThatMatchFilterAndCluster()
        {
            // Filter, cluster and field names follow the table name, and each record's Columns
            // come back in the field order given.
            var task = _runtime.Run(Started().GetTable("EQUIP", "SCHEDULED=1", "Cluster1", "STATE", "NAME"));

            Assert.True(task.Result);
            Assert.Equal(0, task.Error);
            // Columns are joined with '|' to compare records in order, for example
            // "Off|Site.Line1.Pump1".
            Assert.Equal(new[] { "Off|Site.Line1.Pump1", "On|Site.Line1.Pump2", "On|Site.Line1" }, task.Table.Select(r => string.Join("|", r.Columns)));
        }
    
        string Call(CicodeFunctionDefinition function)
        {
            // The result buffer holds up to 255 characters, and a failure puts the function and
            // its error code in the assertion message.
            var task = _runtime.Run(_runtime.Worker.ExecuteCicode(function, 0, new StringBuilder(255), 255));
            Assert.True(task.Result, function + " failed with " + task.Error);
            return task.ResultString.ToString();
        }

        [Fact]
        public void RunsTheEquipmentScheduleAndServerFunctionsAndGetsTheirResults()
        {
            Started();
            // The disk time is read before any change, so it can be compared with the value after
            // the writes.
            long diskTime = long.Parse(Call(new ServersCicodeFunctionDefinition("Cluster1", "Report", "SchedulingDiskTime")));

            Assert.Equal("1", Call(new EquipsCicodeFunctionDefinition("Cluster1", "Site.Line1.Pump2", "Mode", 0)));
            // The write's result is not checked here; the read that follows proves Mode became
            // "2".
            Call(new EquipsCicodeFunctionDefinition("Cluster1", "Site.Line1.Pump2", "Mode", "2"));
            Assert.Equal("2", Call(new EquipsCicodeFunctionDefinition("Cluster1", "Site.Line1.Pump2", "Mode", 0)));

            // The start is one day after Monday8, read as a file time, so it falls on the Tuesday.
            var start = System.DateTime.FromFileTimeUtc(Runtime.Monday8 + Runtime.Day);
            string id = Call(new SchedulesCicodeFunctionDefinition("Cluster1", "Site.Line1.Pump2", "On", start, start.AddHours(1), "the \"big\" run"));
            Assert.Equal("3", id);
            // 2|8 gives the mask 10 that the schedule table reports for id 3, with frequency 5.
            Call(new SchedulesCicodeFunctionDefinition("Cluster1", 3, 5, 1, 0, 2 | 8, null, null, null, null, null, 0, ""));
            Call(new SchedulesCicodeFunctionDefinition("Cluster1", 1));
            Assert.True(long.Parse(Call(new ServersCicodeFunctionDefinition("Cluster1", "Report", "SchedulingDiskTime"))) >= diskTime);
            // The value must only fall in this range; nothing else is checked about it.
            Assert.InRange(long.Parse(Call(new ServersCicodeFunctionDefinition("Cluster1", "Report", "RDBMemTime"))), 1700000000, 4000000000);

            // Weekly on Monday and Wednesday from the Tuesday: the first occurrence in the week is Wednesday.
            var schedule = _runtime.Run(_runtime.Worker.GetTable("\"SCHEDULE\",\"Config\",\"" + Runtime.Monday8 + "\",\"604800\"", "", "Cluster1", "id", "equipment", "occurrencestart", "desc", "freq", "weekdaymask"));
            // The fourth argument, 604800, is 7 × 24 × 3600 seconds, one week from Monday8. Row 2
            // starts 4 hours after Monday8, and row 3 starts 2 days after it, which is the
            // Wednesday.
            Assert.Equal(new[] { "2|Site.Line1|" + (Runtime.Monday8 + 4 * Runtime.Hour) + "|line check|0|0", "3|Site.Line1.Pump2|" + (Runtime.Monday8 + 2 * Runtime.Day) + "|the \"big\" run|5|10" },
                schedule.Table.Select(r => string.Join("|", r.Columns)));
            // The escaped quotes of the description must reach the runtime's file as written.
            Assert.Contains("the \"big\" run", System.IO.File.ReadAllText(_runtime.Path));
        }

        [Fact]
        public void AnEmptyResultIsNoRecordsAndAnUnknownFieldStopsTheRead()
        {
            Started();
            // Cluster3 has no matching equipment, so the read fails and its error maps to the
            // no-records code rather than yielding an empty success.
            var none = _runtime.Run(_runtime.Worker.GetTable("EQUIP", "SCHEDULED=1", "Cluster3", "NAME"));
            var badField = _runtime.Run(_runtime.Worker.GetTable("EQUIP", "", "Cluster1", "NAME", "NOSUCHFIELD"));

            Assert.False(none.Result);
            Assert.Equal(CTAPIErrors.CT_API_ERROR.CT_ERROR_NO_RECORDS_OR_TABLES, CTAPIErrors.Win32ToCtError(none.Error));
            Assert.False(badField.Result);
            Assert.NotEqual(0, badField.Error);
            // A bad field fails the whole read, and no partial records are kept.
            Assert.Empty(badField.Table);
        }

        [Fact]
        public void ARefusedConnectionFailsTheStartAndTheCallsAfterIt()
        {
            System.Environment.SetEnvironmentVariable("CTAPI_RUNTIME", _runtime.Path + ".missing");
            var start = _runtime.Run(_runtime.Worker.Start(null, null, null, TorlerenDisplayMode.TorlerenMode_PelnoVik_DisplayClient));
            // The table read after the failed start must also fail.
            var table = _runtime.Run(_runtime.Worker.GetTable("CLUSTER", null, null, "NAME"));

            Assert.False(start.Result);
            // 1225 is the error code the test expects for the refused connection.
            Assert.Equal(1225, start.Error);
            Assert.False(table.Result);
            Assert.NotEqual(0, table.Error);
        }

        [Fact]
        public void AnUnknownFunctionOrEquipmentFailsTheCall()
        {
            Started();
            var unknownFunction = _runtime.Run(_runtime.Worker.ExecuteCicode(new CicodeFunctionDefinition("NoSuchFunction", 1), 0, new StringBuilder(10), 10));
            var unknownEquipment = _runtime.Run(_runtime.Worker.ExecuteCicode(new EquipsCicodeFunctionDefinition("Cluster1", "Site.Nothing", "Mode", 0), 0, new StringBuilder(10), 10));
            // Pump2 exists in Cluster1, so asking for it in Cluster2 must fail.
            var wrongCluster = _runtime.Run(_runtime.Worker.ExecuteCicode(new EquipsCicodeFunctionDefinition("Cluster2", "Site.Line1.Pump2", "Mode", 0), 0, new StringBuilder(10), 10));

            Assert.False(unknownFunction.Result);
            Assert.NotEqual(0, unknownFunction.Error);
            Assert.False(unknownEquipment.Result);
            Assert.Equal(CTAPIErrors.CT_API_ERROR.CT_ERROR_OBJECT_NOT_FOUND, CTAPIErrors.Win32ToCtError(unknownEquipment.Error));
            Assert.False(wrongCluster.Result);
        }
    }
}
