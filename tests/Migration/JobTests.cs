/*
 * Runs each migration job of ProjectRoot against the dBASE project that MigrationProject.Create
 * rewrites in the constructor. xUnit constructs the class once per test, so every test starts from
 * unchanged files. A test calls one Process method, checks the count it returns, then reads the
 * changed tables back with MigrationProject.Rows. With true as the second constructor argument,
 * the results also show changes in the Shared include project.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Torleren.PelnoVik.Migration;
using Xunit;

namespace Migration.Tests
{
    /// <summary>The jobs of the Migration tool, each run the way MainForm.Migrate runs it, on the written project.</summary>
    public class JobTests
    {
        public JobTests()
        {
            MigrationProject.Create(Path.GetDirectoryName(typeof(MigrationConfig).Assembly.Location));
        }

        [Fact]
        public void MemoryVariablesOfTheProjectAndItsIncludesBecomeLocalVariables()
        {
            var root = new ProjectRoot("Plant", true);

            // Six variables: the Level, Array and Flag variables of Plant and of Shared, all on
            // the memory unit MEM1. Plant_Pump, on PLC1, stays in VARIABLE.
            Assert.Equal(6, root.ProcessVariables());

            var locVars = MigrationProject.Rows("Plant", "LOCVAR");
            Assert.Equal(new[] { "Plant_Array", "Plant_Flag", "Plant_Level" }, locVars.Keys.OrderBy(k => k));
            // The scaled INT Level becomes REAL with FULL taken from ENG_FULL, and the I2[10]
            // address yields ASIZE 10.
            Assert.Equal("REAL", locVars["Plant_Level"]["TYPE"]);
            Assert.Equal("100", locVars["Plant_Level"]["FULL"]);
            Assert.Equal("INT", locVars["Plant_Array"]["TYPE"]);
            Assert.Equal("10", locVars["Plant_Array"]["ASIZE"]);
            Assert.Equal("DIGITAL", locVars["Plant_Flag"]["TYPE"]);
            Assert.Equal(new[] { "Plant_Pump" }, MigrationProject.Rows("Plant", "VARIABLE").Keys);
            Assert.Equal(3, MigrationProject.Rows("Shared", "LOCVAR").Count);
        }

        [Fact]
        public void RemovingAMemoryUnitKeepsTheVariablesOfOtherUnits()
        {
            // An underscore in a unit name is an ordinary character, not a wild card.
            string plant = MigrationProject.Folder("Plant");
            // With a LIKE-style match, MEM_1 would also match MEMA1 and drop Pump. Level is the
            // only variable on MEM_1.
            MigrationProject.Table(plant, "UNITS", "NAME SERVER NUMBER ADDR PROTOCOL PORT MEMORY PERSIST COMMENT PERIOD",
                new[] { "MEM_1", "IOServer", "1", "", "", "MEMORY", "", "", "", "" },
                new[] { "MEMA1", "IOServer", "2", "10.0.0.5", "MODBUS", "PORT1", "", "", "", "" });
            MigrationProject.Table(plant, "VARIABLE", "NAME CLUSTER TYPE UNIT ADDR RAW_ZERO RAW_FULL ENG_ZERO ENG_FULL ENG_UNITS FORMAT COMMENT",
                new[] { "Level", "C1", "INT", "MEM_1", "I1", "", "", "", "", "", "", "" },
                new[] { "Pump", "C1", "DIGITAL", "MEMA1", "40001", "", "", "", "", "", "", "" });

            // Only Level moves, so the count is 1.
            Assert.Equal(1, new ProjectRoot("Plant", false).ProcessVariables());

            Assert.Equal(new[] { "Pump" }, MigrationProject.Rows("Plant", "VARIABLE").Keys);
        }

        [Fact]
        public void AbortLeavesTheTablesAsTheyWere()
        {
            // Abort is set before the job starts. No variable moves, and all four VARIABLE rows
            // remain.
            var root = new ProjectRoot("Plant", false) { Abort = true };

            Assert.Equal(0, root.ProcessVariables());

            Assert.Empty(MigrationProject.Rows("Plant", "LOCVAR"));
            Assert.Equal(4, MigrationProject.Rows("Plant", "VARIABLE").Count);
        }

        [Fact]
        public void ObsoleteMemoryAndAlarmUnitsAreRemoved()
        {
            var root = new ProjectRoot("Plant", true);

            // Four units go: MEM1 and ALM1 in Plant and in Shared. PLC1 is left in both.
            Assert.Equal(4, root.ProcessUnits());

            Assert.Equal(new[] { "PLC1" }, MigrationProject.Rows("Plant", "UNITS").Keys);
            Assert.Equal(new[] { "PLC1" }, MigrationProject.Rows("Shared", "UNITS").Keys);
        }

        [Fact]
        public void FrenchPeriodsAreWrittenInEnglish()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Under fr-FR the job reads the French period strings. The original culture is
            // restored in finally.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                // Eleven changes: TREND, SPC, REPORTS, EVENTS and DEVICES each have "1er Février"
                // and "Mardi", which makes 10, plus PLC1's "Lundi". The time value "10:00:00" is
                // left as it is.
                Assert.Equal(11, new ProjectRoot("Plant", false).ProcessPeriods());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            var trend = MigrationProject.Rows("Plant", "TREND");
            Assert.Equal("1st February", trend["TREND1"]["PERIOD"]);
            Assert.Equal("Tuesday", trend["TREND2"]["PERIOD"]);
            Assert.Equal("10:00:00", trend["TREND3"]["PERIOD"]);
            Assert.Equal("Monday", MigrationProject.Rows("Plant", "UNITS")["PLC1"]["PERIOD"]);
        }

        [Fact]
        public void UsersWithoutRolesGetARoleWithTheirPrivileges()
        {
            // Three users change. Ann and Bob have the same privileges, so they share one new
            // role. Cid's privileges match the Supervisors row except for the case of the entry
            // function. Dan already has a role, so he keeps Engineers.
            Assert.Equal(3, new ProjectRoot("Plant", false).ProcessUsers());

            var users = MigrationProject.Rows("Plant", "USERS");
            var roles = MigrationProject.Rows("Plant", "ROLES");
            string created = (string)users["ann"]["ROLES"];
            Assert.Matches(@"^P\d+_Role1$", created);
            Assert.Equal(created, users["bob"]["ROLES"]);
            Assert.Equal("Supervisors", users["cid"]["ROLES"]);
            Assert.Equal("Engineers", users["dan"]["ROLES"]);
            // Two roles: Supervisors and the one role created.
            Assert.Equal(2, roles.Count);
            Assert.Equal("1", roles[created]["PRIV_1"]);
            Assert.Equal("Members: {USERS}", roles[created]["COMMENT"]);
        }

        [Fact]
        public void MenusAreCopiedOnceIntoAnEmptyPageMenu()
        {
            // Three MENU rows are copied. The second run finds PAGEMENU no longer empty and copies
            // none.
            Assert.Equal(3, new ProjectRoot("Plant", false).ProcessMenuConfigs());
            Assert.Equal(0, new ProjectRoot("Plant", false).ProcessMenuConfigs());

            // The menu items end up in LEVEL2, so the rows are keyed by that field.
            var pageMenu = MigrationProject.Rows("Plant", "PAGEMENU", "LEVEL2");
            Assert.Equal(3, pageMenu.Count);
            Assert.Equal("PageDisplay(\"Overview\")", pageMenu["Open"]["COMMAND"]);
            // A "?" action becomes a function call with quoted arguments. Run's empty PAGE and
            // MENUNAME take Main and File from the row above it, and the generic page of About
            // becomes Main.
            Assert.Equal("Start(\"pump1\",\"\",\"fast\")", pageMenu["Run"]["COMMAND"]);
            Assert.Equal("Main", pageMenu["Run"]["PAGE"]);
            Assert.Equal("File", pageMenu["Run"]["LEVEL1"]);
            Assert.Equal("Main", pageMenu["About"]["PAGE"]);
            Assert.Equal("About()", pageMenu["About"]["COMMAND"]);
        }
    }
}
