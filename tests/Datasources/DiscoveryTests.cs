/*
 * Checks the tree the runtime discovery plug-in builds from an ini file written to the test
 * folder. The root takes the configured scope, clusters hold their servers by kind, and each
 * server holds endpoints for its network points. One test resolves every component, and the other
 * asks only for this computer's.
 */
using System.Linq;
using NetSession;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Discovery;
using Torleren.Platform.PluginFramework;
using Xunit;

namespace Datasources
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Cluster1's connector and IO server name network points Main and Backup, and the IO
        /// server entry named PSI1 shares the connector's name. Cluster2's trend server names
        /// another computer.
        /// </summary>
        private const string Ini =
            "[General]\nMultiProcess=0\n"
            + "[Connector.Cluster1.PSI1]\nPort=2090\nNetworkPoints=Main\n"
            + "[IOServer.Cluster1.IOServer1]\nPort=2082\nNetworkPoints=Main,Backup\n"
            + "[IOServer.Cluster1.PSI1]\nPort=2083\n"
            + "[Trend.Cluster2.Trend1]\nComputer=elsewhere\nPort=2085\nNetworkPoints=Backup\n"
            + "[NetworkPoints]\nMain=10.0.0.1\nBackup=10.0.0.2\n";

        private static string Entry(string properties)
        {
            // The ini path, written under the test folder, goes in with the scope first, and the
            // properties argument adds further settings after them.
            return Domain.Entry("Discovery", typeof(IDiscovery), "Torleren.PelnoVik.RuntimeConfiguration.RuntimeDiscovery.dll",
                "scope=\"Plant\" TorlerenIni=\"" + Host.WriteFile("Torleren.ini", Ini) + "\" " + properties);
        }

        [Fact]
        public void BuildsTheTreeFromTheSystemConfigurationAndLooksUpNodes()
        {
            Host.Run(BuildTree, Entry(""));
        }

        private static void BuildTree()
        {
            IDiscovery discovery = PluginHost.Instance.GetServiceByName<IDiscovery>("Discovery");
            Assert.Equal(ServiceState.Operational, discovery.ServiceState);
            Assert.Equal("Plant", discovery.Root.Tag);

            // The connector of this computer in single-process mode takes null sessions too.
            ICacheItem psi = discovery.Lookup("scope/cluster1/PSIConnector/PSI1");
            // This path is lowercase where the others are capitalised, so lookups match either
            // case; the endpoints come in the order Default, then Main.
            Assert.Equal(new[] { "Default:null", "Main:tcpip" }, psi.Children.Select(e => e.Name + ":" + e.Properties["type"]));
            Assert.Equal("10.0.0.1", psi.Children[1].Properties["address"]);
            Assert.Equal("2090", psi.Children[1].Properties["port"]);

            // A server named as a connector of its cluster is left out.
            Assert.Equal(new[] { "IOServer1" }, discovery.Lookup("Scope/Cluster1/IOServer").Children.Select(h => h.Name));
            ICacheItem backup = discovery.Lookup("Scope/Cluster1/IOServer/IOServer1/Backup");
            Assert.Equal("10.0.0.2", backup.Properties["address"]);
            Assert.Equal("2082", backup.Properties["port"]);

            Assert.Equal("Endpoint", discovery.Lookup("Scope/Cluster2/Trends/Trend1/Backup").Tag);
            Assert.Null(discovery.Lookup("Scope/Cluster3"));
            Assert.Null(discovery.TryGetValue("Scope/Cluster1"));
            Assert.Throws<DiscoveryException>(() => discovery.Advertise("Scope/Cluster1/New"));
        }

        [Fact]
        public void ResolvesOnlyThisComputersComponentsWhenAsked()
        {
            Host.Run(BuildOwnTree, Entry("resolveAllComponents=\"false\""));
        }

        private static void BuildOwnTree()
        {
            IDiscovery discovery = PluginHost.Instance.GetServiceByName<IDiscovery>("Discovery");
            // Cluster2's only server names another computer, so only Cluster1 is resolved.
            Assert.Equal(new[] { "Cluster1" }, discovery.Root.Children.Select(c => c.Name));
            Assert.NotNull(discovery.Lookup("Scope/Cluster1/IOServer/IOServer1/Main"));
        }
    }
}
