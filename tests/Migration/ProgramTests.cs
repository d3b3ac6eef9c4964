using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Torleren.PelnoVik.Migration;
using Xunit;

namespace Migration.Tests
{
    /// <summary>Silent runs of the program, started as a user starts it.</summary>
    public class ProgramTests
    {
        public ProgramTests()
        {
            MigrationProject.Create(Path.GetDirectoryName(typeof(MigrationConfig).Assembly.Location));
        }

        /// <summary>Starts the program in the project's folder and returns its log once it has ended.</summary>
        private static string[] Run(params string[] args)
        {
            // A path that begins with '/' reads as a switch, so the ini is named relative to the folder.
            var start = new ProcessStartInfo("mono", "\"" + typeof(MigrationConfig).Assembly.Location + "\" Torleren.ini " + string.Join(" ", args))
            {
                WorkingDirectory = MigrationProject.Root,
                UseShellExecute = false
            };
            using (Process program = Process.Start(start))
            {
                Assert.True(program.WaitForExit(60000));
            }
            return File.ReadAllLines(MigrationProject.UserFolder + "Torleren.PelnoVik.Migration.log");
        }

        [Fact]
        public void SilentRunsMigrateTheNamedProjectAndAppendToOneLog()
        {
            Run("/silent", "/project:Plant");
            string[] log = Run("/silent", "/append_to_log", "/project:Plant");

            Assert.Single(log, line => line.StartsWith("Project\tTable"));
            Assert.Equal(2, log.Count(line => line.EndsWith("\tMigration succeeded")));
            Assert.Contains("Plant\tLocal variables\tReindexing\tResult: 0", log);
            Assert.Equal(3, MigrationProject.Rows("Plant", "LOCVAR").Count);
            Assert.Empty(MigrationProject.Rows("Shared", "LOCVAR"));
            Assert.Equal(3, MigrationProject.Rows("Plant", "UNITS").Count);
        }

        [Fact]
        public void SystemProjectsAreNotInTheProjectList()
        {
            string[] log = Run("/silent", "/project:Include");

            Assert.Contains("\t\tError\tInvalid project name: \"Include\"", log);
            Assert.Empty(MigrationProject.Rows("Include", "LOCVAR"));
        }
    }
}
