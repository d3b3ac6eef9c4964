/*
 * Checks how MigrationConfig reads command-line arguments. The first non-switch argument becomes
 * the ini path. Switches match regardless of case and set their flags, /project: names the
 * project, and /all turns on five options but not Silent or period upgrading. A bare slash, an
 * unknown switch, or a /project with no name changes nothing.
 */
using Torleren.PelnoVik.Migration;
using Xunit;

namespace Migration.Tests
{
    public class MigrationConfigTests
    {
        [Fact]
        public void CommandLineSetsIniPathProjectAndSwitches()
        {
            // "second.ini" is a later non-switch argument and does not replace the ini path.
            var config = new MigrationConfig(new[] { @"C:\Config\Torleren.ini", "/SILENT", "/project:Plant1", "/remove_obsolete",
                "/upgrade_period", "/copy_xp", "second.ini" });

            Assert.Equal(@"C:\Config\Torleren.ini", config.IniPath);
            Assert.Equal("Plant1", config.Project);
            Assert.True(config.Silent);
            Assert.True(config.RemoveObsoleteDevices);
            Assert.True(config.UpgradePeriodStrings);
            Assert.True(config.CopyXPStyleMenu);
            Assert.False(config.AppendToLogFile);
            Assert.False(config.CreateRolesFromUserInfo);
            Assert.False(config.MigrateIncludedProjects);
        }

        [Fact]
        public void AllSetsEveryOptionButSilentAndPeriods()
        {
            var config = new MigrationConfig(new[] { "/all" });

            Assert.True(config.AppendToLogFile && config.CreateRolesFromUserInfo && config.CopyXPStyleMenu
                && config.MigrateIncludedProjects && config.RemoveObsoleteDevices);
            Assert.False(config.Silent);
            Assert.False(config.UpgradePeriodStrings);
            Assert.Equal("", config.IniPath);
        }

        [Fact]
        public void BareSlashUnknownSwitchAndEmptyProjectAreIgnored()
        {
            // The empty "/project:" and "/project" leave the earlier Plant1 in place.
            var config = new MigrationConfig(new[] { "/project:Plant1", "/", "/verbose", "/project:", "/project" });

            Assert.Equal("Plant1", config.Project);
            Assert.False(config.Silent);
            Assert.Equal("", config.IniPath);
        }
    }
}
