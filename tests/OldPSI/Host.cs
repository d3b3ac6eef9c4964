using System;
using NetSession;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Discovery;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;
using static NetSession.Host;

namespace OldPSI
{
    /// <summary>
    /// Runs a job in a domain whose configuration names the session manager, the discovery service
    /// of the NetSession tests, the PSI connector, a datasource and the cluster manager, as the
    /// runtime's configuration does. The host environment points the connector at its listening
    /// node.
    /// </summary>
    internal static class Host
    {
        internal const string ConnectorNode = "Scope/Cluster1/PSIConnector/Host1";

        internal static void Run(CrossAppDomainDelegate job)
        {
            Domain.Run(Start, new[]
            {
                Domain.Entry("SessionManager", typeof(ISessionManager), "Torleren.Platform.Net.Session.dll"),
                Domain.Entry("Discovery", typeof(IDiscovery), "OldPSI.Tests.dll"),
                Domain.Entry("Connector", typeof(IConnector), "Torleren.Platform.PSI.PSIConnector.dll"),
                Domain.Entry("Plant", typeof(IDatasource), "OldPSI.Tests.dll"),
                Domain.Entry("ClusterManager", typeof(IClusterManager), "Torleren.Platform.PSI.ClusterManager.dll"),
            }, domain => domain.SetData("test", job));
        }

        /// <summary>
        /// Two clusters, each with a connector host on a loopback port; then the test's job.
        /// </summary>
        private static void Start()
        {
            TreeDiscovery.Tree = Node("MyScope", "Scope",
                Node("Cluster", "Cluster1", Node("Server", "PSIConnector", Node("Host", "Host1", Endpoint("Tcp1", "tcpip", FreePort())))),
                Node("Cluster", "Cluster2", Node("Server", "PSIConnector", Node("Host", "Host2", Endpoint("Tcp2", "tcpip", FreePort())))));
            PluginHost.Instance.HostEnvironment["Connector"] = ConnectorNode;
            ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("test"))();
        }

        internal static void WaitFor(Func<bool> condition)
        {
            NetSession.Host.WaitFor(condition);
        }
    }

    [Plugin]
    [ProvidesService(typeof(IDatasource))]
    public class TestPlugin : DefaultPlugin
    {
    }
}
