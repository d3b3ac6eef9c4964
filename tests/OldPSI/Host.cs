using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Discovery;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;
using Xunit;

namespace OldPSI
{
    /// <summary>
    /// Runs a job in an application domain of its own, whose configuration file names the
    /// session manager, a discovery service, the PSI connector, a datasource and the cluster
    /// manager, as the runtime's configuration does. The host environment points the connector
    /// at its listening node.
    /// </summary>
    internal static class Host
    {
        internal const string ConnectorNode = "Scope/Cluster1/PSIConnector/Host1";

        internal static void Run(CrossAppDomainDelegate job)
        {
            string entry = "    <add name=\"{0}\" interface=\"{1}\" assemblyName=\"{2}\" loadingStyle=\"OnDemand\"/>\n";
            string xml = "<?xml version=\"1.0\"?>\n<configuration>\n  <configSections>\n"
                + "    <section name=\"pluginStaticConfiguration\" type=\"Torleren.Platform.PluginFramework.PluginStaticConfiguration, Torleren.Platform.PluginFramework\"/>\n"
                + "  </configSections>\n  <pluginStaticConfiguration>\n"
                + string.Format(entry, "SessionManager", typeof(ISessionManager).FullName, typeof(Torleren.Platform.Net.Session.SessionBase).Assembly.FullName)
                + string.Format(entry, "Discovery", typeof(IDiscovery).FullName, typeof(Host).Assembly.FullName)
                + string.Format(entry, "Connector", typeof(IConnector).FullName, typeof(PsiConnector).Assembly.FullName)
                + string.Format(entry, "Plant", typeof(IDatasource).FullName, typeof(Host).Assembly.FullName)
                + string.Format(entry, "ClusterManager", typeof(IClusterManager).FullName, typeof(ClusterManager).Assembly.FullName)
                + "  </pluginStaticConfiguration>\n</configuration>\n";
            string config = Path.Combine(Path.GetTempPath(), "oldpsi-" + Guid.NewGuid().ToString("N") + ".config");
            File.WriteAllText(config, xml);

            AppDomainSetup setup = new AppDomainSetup();
            setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
            setup.ConfigurationFile = config;
            AppDomain domain = AppDomain.CreateDomain("host", null, setup);
            try
            {
                domain.SetData("job", job);
                domain.DoCallBack(RunJob);
                string error = (string)domain.GetData("error");
                if (error != null)
                    throw new Xunit.Sdk.XunitException(error);
            }
            finally
            {
                AppDomain.Unload(domain);
                File.Delete(config);
            }
        }

        private static void RunJob()
        {
            try
            {
                TreeDiscovery.Tree = Tree(FreePort(), FreePort());
                PluginHost.Instance.HostEnvironment["Connector"] = ConnectorNode;
                ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("job"))();
            }
            catch (Exception e)
            {
                AppDomain.CurrentDomain.SetData("error", e.ToString());
            }
        }

        private static DiscoveryItem Node(string tag, string name, params DiscoveryItem[] children)
        {
            DiscoveryItem node = new DiscoveryItem(tag, name, null);
            foreach (DiscoveryItem child in children)
                node.Add(child);
            return node;
        }

        /// <summary>
        /// Two clusters, each with a connector host on a loopback port.
        /// </summary>
        private static DiscoveryItem Tree(int port1, int port2)
        {
            return Node("MyScope", "Scope",
                Node("Cluster", "Cluster1", Node("Server", "PSIConnector", Node("Host", "Host1", Endpoint("Tcp1", port1)))),
                Node("Cluster", "Cluster2", Node("Server", "PSIConnector", Node("Host", "Host2", Endpoint("Tcp2", port2)))));
        }

        private static DiscoveryItem Endpoint(string name, int port)
        {
            DiscoveryItem endpoint = Node("Endpoint", name);
            endpoint.Properties.Add("type", "tcpip");
            endpoint.Properties.Add("address", "127.0.0.1");
            endpoint.Properties.Add("port", port.ToString());
            return endpoint;
        }

        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static void WaitFor(Func<bool> condition)
        {
            DateTime end = DateTime.Now + TimeSpan.FromSeconds(10);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(10);
            Assert.True(condition(), "timed out");
        }
    }

    /// <summary>
    /// A discovery service over the tree of the job.
    /// </summary>
    [ServiceImplementer, ImplementsService(typeof(IDiscovery))]
    public class TreeDiscovery : ServiceProviderDescriptor, IDiscovery
    {
        internal static DiscoveryItem Tree;

        public ICacheItem Lookup(string serviceName)
        {
            return Lookup(Tree, serviceName);
        }

        private static ICacheItem Lookup(ICacheItem node, string name)
        {
            if (string.Equals(node.FullName, name, StringComparison.InvariantCultureIgnoreCase))
                return node;
            foreach (ICacheItem child in node.Children)
            {
                ICacheItem found = Lookup(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }

        public void Advertise(string serviceName) { }
        public ICacheItem TryGetValue(string pathName) { return Lookup(pathName); }
        public ICacheItem Root { get { return Tree; } }
        public string Scope { get { return Tree.Tag; } }
        public int StoreId { get { return 1; } }
        public ICacheItem CreateItem(string tagName, string nodeName) { return new DiscoveryItem(tagName, nodeName, this); }
        public event EventHandler<CacheEventArgs> NodeAddedEventHandler { add { } remove { } }
        public event EventHandler<CacheEventArgs> NodeRemovedEventHandler { add { } remove { } }
        public void InitialiseService() { }
        public void FinaliseService() { }
        public ServiceState ServiceState { get { return ServiceState.Running; } }
        public void Dispose() { }
    }

    [Plugin]
    [ProvidesService(typeof(IDiscovery))]
    [ProvidesService(typeof(IDatasource))]
    public class TestPlugin : DefaultPlugin
    {
    }
}
