/*
 * Checks registry and environment fallbacks when nothing is configured, connection-string and SQL
 * Server name conversions, GO-based script splitting, and the text that describes a command.
 * Several expectations depend on the machine having no Vellelia registry values and no local SQL
 * instances.
 */
using System;
using System.Data.SqlClient;
using Torleren.Common;
using Torleren.Common.ConfigurationFileManagement;
using Torleren.Common.DatabaseManagement;
using Xunit;

namespace Torleren.Common.Tests
{
    public class EnvironmentAndSqlTests
    {
        [Fact]
        public void RegistrySettingsFallBackToDefaults()
        {
            // No InstanceName value is expected in the registry, so null comes back.
            Assert.Null(RegistrySettings.GetVelleliaValue("InstanceName"));
            Assert.Equal("fallback", RegistrySettings.GetVelleliaValue("NoSuchValue", "fallback"));
            Assert.Equal(VelleliaEnvironment.DefaultInstallPath, VelleliaEnvironment.InstallPath);
            Assert.False(VelleliaEnvironment.MultilanguageSupport);
            Assert.Equal(Environment.MachineName, new ApplicationConfig("absent.config").AppSettings.SqlServerName);
        }

        [Fact]
        public void ConnectionStringsAndInstanceNames()
        {
            // A null server becomes the machine name. The other arguments are expected to yield
            // the database name, no pooling and a 7-second timeout, with integrated security and
            // "Vellelia" as the application name.
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(MSSqlHelper.CreateConnectionString(null, "Plant", false, 7));
            Assert.Equal(Environment.MachineName, builder.DataSource);
            Assert.Equal("Plant", builder.InitialCatalog);
            Assert.True(builder.IntegratedSecurity);
            Assert.False(builder.Pooling);
            Assert.Equal(7, builder.ConnectTimeout);
            Assert.Equal("Vellelia", builder.ApplicationName);
            Assert.Throws<ArgumentEmptyStringException>(() => MSSqlHelper.CreateConnectionString("server", ""));

            // A named instance maps to "MSSQL$" plus the upper-cased instance, and a bare host
            // maps to the default service "MSSQLSERVER".
            Assert.Equal("MSSQL$PLANT", MSSqlHelper.ServerNameToServiceName(@"box\plant"));
            Assert.Equal("MSSQLSERVER", MSSqlHelper.ServerNameToServiceName("box"));
            Assert.Equal("PLANT", MSSqlHelper.ServiceNameToInstanceName("MSSQL$PLANT"));
            Assert.Equal(Environment.MachineName + @"\PLANT", MSSqlHelper.InstanceNameToServerName("plant"));
            // The default instance name is dropped, leaving just the host.
            Assert.Equal("box", MSSqlHelper.BuildServerName("box", "mssqlserver"));
            // A name with two backslashes has no valid instance part.
            Assert.Throws<ArgumentException>(() => MSSqlHelper.ServerNameToInstanceName(@"a\b\c"));
            Assert.Empty(MSSqlHelper.GetLocalInstances());
        }

        [Fact]
        public void ScriptsAreSplitOnGoLinesAndCommandsAreDescribed()
        {
            using (SqlConnection closed = new SqlConnection(MSSqlHelper.CreateConnectionString("nowhere", "Plant")))
            {
                // "GO" alone leaves nothing to run, so the closed connection is never used.
                SqlDatabaseHelper.ExecuteScript("GO", closed);
                // 'GOOGLE' holds GO inside a line. The first batch reaches the closed connection
                // and throws.
                Assert.Throws<InvalidOperationException>(() => SqlDatabaseHelper.ExecuteScript("SELECT 'GOOGLE'\nGO\nSELECT 2", closed));

                SqlCommand command = new SqlCommand("dbo.GetItems", closed) { CommandType = System.Data.CommandType.StoredProcedure };
                command.Parameters.AddWithValue("@name", "pump");
                command.Parameters.Add(new SqlParameter("@count", 0) { Direction = System.Data.ParameterDirection.Output });
                string message = SqlDatabaseHelper.FormatCommandMessage(command);
                Assert.Contains("Command Type: StoredProcedure", message);
                Assert.Contains("Parameter [@name]: pump", message);
                // The output parameter @count is left out of the message.
                Assert.DoesNotContain("@count", message);
                Assert.Contains("Command Text: dbo.GetItems", message);
            }
        }
    }
}
