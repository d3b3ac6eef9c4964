/*
 * Builds the on-disk fixture that the migration tests run against, in a temporary folder unique to
 * each test run. Create writes an ini naming the bin, user and data folders, plus a MASTER.DBF
 * that lists the three projects. It then writes one set of dBASE tables per project, and only
 * Plant gets the rows that the period, user, role and menu jobs act on. It ends by pointing
 * TorlerenIni at the new ini. Rows reads a table back through the same DbfConnection the program
 * uses, keyed by one field.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using SocialExplorer.IO.FastDBF;
using Torleren.PelnoVik.Dbf;
using Torleren.PelnoVik.Migration;

namespace Migration.Tests
{
    /// <summary>
    /// Writes a Torleren.ini, MASTER.DBF and three projects of dBASE files: Plant (the one migrated), Shared
    /// (an include project of Plant) and Include (a system project).
    /// </summary>
    public static class MigrationProject
    {
        /// <summary>
        /// The Guid suffix keeps concurrent test runs apart. All tests in one run share this
        /// folder, and Create replaces its contents each time.
        /// </summary>
        public static readonly string Root = Path.Combine(Path.GetTempPath(), "MigrationTests" + Guid.NewGuid().ToString("N"));
        public static string IniPath { get { return Path.Combine(Root, "Torleren.ini"); } }
        /// <summary>
        /// Folders end with a separator, so callers can append file names directly.
        /// </summary>
        public static string UserFolder { get { return Path.Combine(Root, "user") + "/"; } }
        public static string Folder(string project) { return Path.Combine(Root, project) + "/"; }

        /// <summary>Writes every file anew and initialises TorlerenIni from the ini.</summary>
        public static void Create(string binFolder)
        {
            // Deleting the whole tree first keeps edits made by an earlier test, such as tables
            // rewritten with Table, from reaching the next one.
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
            Directory.CreateDirectory(UserFolder);
            File.WriteAllText(IniPath, "[CtEdit]\nBIN=" + binFolder + "\nUSER=" + UserFolder + "\nDATA=" + Root + "\nLASTDATABASE=Plant\n");
            // PATH is 120 characters wide because a temporary folder path can be longer than the
            // default width of 32.
            Table(UserFolder, "MASTER", "NAME TITLE PATH:120", new[] { "Plant", "Plant", Folder("Plant") },
                new[] { "Shared", "Shared", Folder("Shared") }, new[] { "Include", "System include", Folder("Include") });

            foreach (string project in new[] { "Plant", "Shared", "Include" })
            {
                string folder = Folder(project);
                Directory.CreateDirectory(folder);
                // Only Plant lists an include project, Shared. The other projects get an empty
                // INCLUDE table.
                Table(folder, "INCLUDE", "NAME COMMENT", project == "Plant" ? new[] { new[] { "Shared", "" } } : new string[0][]);
                // Each project has three variables on the memory unit MEM1 and one on the field
                // unit PLC1, all prefixed with the project name.
                Table(folder, "VARIABLE", "NAME CLUSTER TYPE UNIT ADDR RAW_ZERO RAW_FULL ENG_ZERO ENG_FULL ENG_UNITS FORMAT COMMENT",
                    new[] { project + "_Level", "C1", "INT", "MEM1", "I1", "0", "4095", "0", "100", "%", "###", "tank level" },
                    new[] { project + "_Array", "C1", "INT", "MEM1", "I2[10]", "0", "100", "0", "100", "", "", "" },
                    new[] { project + "_Flag", "C1", "DIGITAL", "MEM1", "D1", "0", "1", "0", "5", "", "", "" },
                    new[] { project + "_Pump", "C1", "DIGITAL", "PLC1", "40001", "", "", "", "", "", "", "pump" });
                Table(folder, "LOCVAR", "NAME TYPE ASIZE ZERO FULL ENG_UNITS FORMAT COMMENT");
                bool main = project == "Plant";
                // These five tables share a NAME PERIOD layout. In Plant each gets two French
                // period strings and one time value.
                foreach (string table in new[] { "TREND", "SPC", "REPORTS", "EVENTS", "DEVICES" })
                    Table(folder, table, "NAME PERIOD", Some(main, new[] { table + "1", "1er Février" }, new[] { table + "2", "Mardi" },
                        new[] { table + "3", "10:00:00" }));
                Table(folder, "UNITS", "NAME SERVER NUMBER ADDR PROTOCOL PORT MEMORY PERSIST COMMENT PERIOD",
                    new[] { "MEM1", "IOServer", "1", "", "", "MEMORY", "", "", "memory device", "" },
                    new[] { "ALM1", "IOServer", "2", "", "ALARM", "ALARM", "", "", "alarm device", "" },
                    new[] { "PLC1", "IOServer", "3", "10.0.0.5", "MODBUS", "PORT1", "", "", "field device", "Lundi" });
                // USERS columns are NAME, FULL_NAME, PASSWORD, the 13 privilege columns, then TYPE
                // and ROLES, 18 in all, matching the 18 values in each row.
                Table(folder, "USERS", Privileges("NAME FULL_NAME PASSWORD", "TYPE ROLES"), Some(main,
                    new[] { "ann", "Ann A", "pw1", "1", "1", "1", "", "", "", "", "", "", "", "", "", "", "", "" },
                    new[] { "bob", "Bob B", "pw2", "1", "1", "1", "", "", "", "", "", "", "", "", "", "", "", "" },
                    new[] { "cid", "Cid C", "pw3", "2", "8", "8", "8", "", "", "", "", "", "", "Login", "", "", "", "" },
                    new[] { "dan", "Dan D", "pw4", "1", "1", "", "", "", "", "", "", "", "", "", "", "", "", "Engineers" }));
                Table(folder, "ROLES", Privileges("NAME GROUP_NAME", ""),
                    Some(main, new[] { "Supervisors", "", "2", "8", "8", "8", "", "", "", "", "", "", "login", "", "" }));
                Table(folder, "MENU", "PAGE MENUNAME MENUITEM SUBMENU ACTION:60 PRIVILEGE DISABLED CHECKED BTNWIDTH", Some(main,
                    new[] { "Main", "File", "Open", "", "Overview", "1", "", "", "40" },
                    new[] { "", "", "Run", "", "?Start pump1, fast", "2", "", "", "" },
                    new[] { "generic", "Help", "About", "", "?About", "", "", "", "" }));
                // Left empty, so the menu job has somewhere to copy into.
                Table(folder, "PAGEMENU", "PAGE LEVEL1 LEVEL2 LEVEL3 COMMAND:120 DISABLED DISSTYLE PRIVILEGE AREA CHECKED WIDTH ORDER");
            }
            TorlerenIni.Initialize(IniPath);
        }

        private static string[][] Some(bool main, params string[][] rows) { return main ? rows : new string[0][]; }

        private static string Privileges(string before, string after)
        {
            // Trim drops the trailing space left when after is empty, as it is for ROLES.
            return (before + " ACCESS PRIV_G PRIV_1 PRIV_2 PRIV_3 PRIV_4 PRIV_5 PRIV_6 PRIV_7 PRIV_8 ENTRY_FUNC EXIT_FUNC COMMENT " + after).Trim();
        }

        /// <summary>Writes a dBASE III table of character fields ("NAME" is 32 wide, "NAME:60" 60) in the ANSI code page.</summary>
        public static void Table(string folder, string name, string columns, params string[][] rows)
        {
            // Code page 1252 writes each accented character, such as the "é" in "Février", as a
            // single byte.
            DbfFile file = new DbfFile(Encoding.GetEncoding(1252));
            // Project tables get lower-case file names: the program asks for them in upper case.
            file.Open(Path.Combine(folder, name == "MASTER" ? "MASTER.DBF" : name.ToLowerInvariant() + ".dbf"), FileMode.Create);
            foreach (string column in columns.Split(' '))
            {
                string[] parts = column.Split(':');
                // "NAME:60" gives a width of 60 and a bare name gives 32. All columns are
                // character fields with no decimals.
                file.Header.AddColumn(new DbfColumn(parts[0], DbfColumn.DbfColumnType.Character, parts.Length > 1 ? int.Parse(parts[1]) : 32, 0));
            }
            foreach (string[] row in rows)
            {
                DbfRecord record = new DbfRecord(file.Header);
                // Only the given values are set, so a row with fewer values than columns leaves
                // the rest unset.
                for (int i = 0; i < row.Length; i++)
                    record[i] = row[i];
                file.Write(record);
            }
            file.Close();
        }

        /// <summary>The records of a table as the program reads them, by the value of the key field.</summary>
        public static Dictionary<string, DataRow> Rows(string project, string table, string key = "NAME")
        {
            var rows = new Dictionary<string, DataRow>();
            // Dictionary.Add throws on a repeated key, so the key field must be unique in the
            // table.
            foreach (DataRow row in new DbfConnection(Folder(project)).GetTable(table).Tables[0].Rows)
                rows.Add((string)row[key], row);
            return rows;
        }
    }
}
