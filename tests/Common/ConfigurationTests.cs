/*
 * Checks that ApplicationConfig falls back to built-in defaults when its file is absent and takes
 * appSettings and security keys from a file when one exists. It also reads the test process's own
 * configuration and round-trips per-user options through a fresh OptionsManager.
 */
using System;
using System.IO;
using Torleren.Common;
using Torleren.Common.ConfigurationFileManagement;
using Xunit;

namespace Torleren.Common.Tests
{
    public class ConfigurationTests
    {
        [Fact]
        public void ApplicationConfigGivesDefaultsAndTheFileOverridesThem()
        {
            ApplicationConfig defaults = new ApplicationConfig("absent.config");
            Assert.Equal("VelleliaProject", defaults.AppSettings.DatabaseName);
            Assert.Equal(TimeSpan.FromSeconds(10), defaults.AppSettings.HeartbeatPeriod);
            Assert.True(defaults.Security.Enabled);
            Assert.Equal("packetPrivacy", defaults.Security.AuthenticationLevel);
            Assert.Equal(OptimizationScheme.Memory, defaults.AppSettings.OptimizationScheme);

            // The file is written into the application base directory, where the bare name
            // "overrides.config" is then given to ApplicationConfig.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "overrides.config"),
                "<configuration><appSettings><add key='DatabaseName' value='Plant' /><add key='HeartbeatPeriod' value='00:00:30' />" +
                "<add key='OptimizationScheme' value='None' /></appSettings>" +
                "<security><add key='Enabled' value='false' /><add key='AuthenticationLevel' value='connect' /></security></configuration>");
            ApplicationConfig config = new ApplicationConfig("overrides.config");
            Assert.Equal("Plant", config.AppSettings.DatabaseName);
            // HeartbeatPeriod is written as "00:00:30" and read as 30 seconds.
            Assert.Equal(TimeSpan.FromSeconds(30), config.AppSettings.HeartbeatPeriod);
            Assert.Equal(OptimizationScheme.None, config.AppSettings.OptimizationScheme);
            Assert.False(config.Security.Enabled);
            Assert.Equal("connect", config.Security.AuthenticationLevel);
        }

        [Fact]
        public void TheProcessConfigurationFileIsRead()
        {
            // The expected 2 depends on the configuration the test process runs with.
            Assert.Equal(2, PlatformConfiguration.ApplicationConfig.AppSettings.ManagedThreadPoolMaxThreadsPerProcessor);
        }

        [Fact]
        public void PerUserOptionsFileIsSavedAndReadBack()
        {
            // A unique name keeps this file apart from real options files. The finally block
            // removes it.
            string fileName = "CommonTests." + Guid.NewGuid().ToString("N") + ".options.config";
            string path = Path.Combine(VelleliaEnvironment.UserApplicationData, fileName);
            try
            {
                OptionsManager manager = new OptionsManager(fileName, OptionsType.User);
                VisualizationOptions options = new VisualizationOptions(manager);
                options.ShowAdvancedFeatures = true;
                options.TimeZoneDisplayOption = TimeZoneDisplayOption.Utc;
                manager.SaveSettings();
                Assert.True(File.Exists(path));

                // A second manager reads only what SaveSettings wrote, so these values prove the
                // round trip.
                OptionsManager reopened = new OptionsManager(fileName, OptionsType.User);
                VisualizationOptions reread = new VisualizationOptions(reopened);
                Assert.True(reread.ShowAdvancedFeatures);
                Assert.Equal(TimeZoneDisplayOption.Utc, reread.TimeZoneDisplayOption);
                // The options file is expected to carry the version of the assembly that defines
                // OptionsManager.
                Assert.Equal(typeof(OptionsManager).Assembly.GetName().Version, reopened.Version);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
