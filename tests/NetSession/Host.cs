/*
 * Helps the NetSession tests run a job in its own application domain, set up with two services:
 * SessionManager from the session assembly and Discovery from this test assembly. Inside the job,
 * SessionManager stores a discovery tree in TreeDiscovery.Tree and then fetches the session
 * manager service. Node, Tree and Endpoint build that tree, FreePort picks a loopback port, and
 * WaitFor polls until a condition holds. TextMessage is a message type that writes its id, then
 * its text.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Discovery;
using Torleren.Platform.PluginFramework;
using Xunit;

namespace NetSession
{
    /// <summary>
    /// Runs a job in a domain whose configuration names the "SessionManager" service and the
    /// "Discovery" service below. The OldPSI tests compile this file too.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// Any properties given are added as attributes of the SessionManager entry.
        /// </summary>
        internal static void Run(CrossAppDomainDelegate job, string sessionManagerProperties = "")
        {
            Domain.Run(job, new[]
            {
                Domain.Entry("SessionManager", typeof(ISessionManager), "Torleren.Platform.Net.Session.dll", sessionManagerProperties),
                Domain.Entry("Discovery", typeof(IDiscovery), typeof(Host).Assembly.ManifestModule.Name),
            });
        }

        internal static ISessionManager SessionManager(DiscoveryItem tree)
        {
            // Statics are per application domain, so this must run inside the job's domain and
            // before any lookup reaches TreeDiscovery.
            TreeDiscovery.Tree = tree;
            return PluginHost.Instance.GetServiceByName<ISessionManager>("SessionManager");
        }

        internal static DiscoveryItem Node(string tag, string name, params DiscoveryItem[] children)
        {
            DiscoveryItem node = new DiscoveryItem(tag, name, null);
            foreach (DiscoveryItem child in children)
                node.Add(child);
            return node;
        }

        /// <summary>
        /// Scope/Cluster1/Server/Host1 over the endpoints given.
        /// </summary>
        internal static DiscoveryItem Tree(params DiscoveryItem[] endpoints)
        {
            return Node("MyScope", "Scope", Node("Cluster", "Cluster1", Node("Server", "Server", Node("Host", "Host1", endpoints))));
        }

        /// <summary>
        /// The path of the Host1 node in the tree that Tree builds.
        /// </summary>
        internal const string HostName = "Scope/Cluster1/Server/Host1";

        internal static DiscoveryItem Endpoint(string name, string type, int port = 0)
        {
            DiscoveryItem endpoint = Node("Endpoint", name);
            endpoint.Properties.Add("type", type);
            // With port 0 the endpoint gets only a type, and no address or port properties.
            if (port != 0)
            {
                endpoint.Properties.Add("address", "127.0.0.1");
                endpoint.Properties.Add("port", port.ToString());
            }
            return endpoint;
        }

        internal static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port, which is read back and released
            // by stopping the listener.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        internal static void WaitFor(Func<bool> condition)
        {
            // Polls every 10 ms for up to 10 seconds. The condition is checked once more after the
            // loop, so one that turns true at the deadline still passes.
            DateTime end = DateTime.Now + TimeSpan.FromSeconds(10);
            while (!condition() && DateTime.Now < end)
                Thread.Sleep(10);
            Assert.True(condition(), "timed out");
        }
    }

    /// <summary>
    /// A discovery service over the tree that the job gives.
    /// </summary>
    [ServiceImplementer, ImplementsService(typeof(IDiscovery))]
    public class TreeDiscovery : ServiceProviderDescriptor, IDiscovery
    {
        /// <summary>
        /// Set by Host.SessionManager inside the domain and read by every member below.
        /// </summary>
        internal static DiscoveryItem Tree;

        public ICacheItem Lookup(string serviceName)
        {
            return Lookup(Tree, serviceName);
        }

        private static ICacheItem Lookup(ICacheItem node, string name)
        {
            // A depth-first search with a case-insensitive name match. The first match found is
            // returned, or null if no node matches.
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

        public void Advertise(string serviceName) { throw new DiscoveryException("Invalid Operation"); }
        /// <summary>
        /// Answers like Lookup, by searching the tree for a full name.
        /// </summary>
        public ICacheItem TryGetValue(string pathName) { return Lookup(pathName); }
        public ICacheItem Root { get { return Tree; } }
        public string Scope { get { return Tree.Tag; } }
        public int StoreId { get { return 1; } }
        public ICacheItem CreateItem(string tagName, string nodeName) { return new DiscoveryItem(tagName, nodeName, this); }
        /// <summary>
        /// The accessors are empty, so handlers added here are discarded.
        /// </summary>
        public event EventHandler<CacheEventArgs> NodeAddedEventHandler { add { } remove { } }
        public event EventHandler<CacheEventArgs> NodeRemovedEventHandler { add { } remove { } }
        public void InitialiseService() { }
        public void FinaliseService() { }
        public ServiceState ServiceState { get { return ServiceState.Running; } }
        public void Dispose() { }
    }

    [Plugin]
    [ProvidesService(typeof(IDiscovery))]
    public class TreeDiscoveryPlugin : DefaultPlugin
    {
    }

    /// <summary>
    /// A message of the old session layer: an id and a text.
    /// </summary>
    public class TextMessage : IMessage
    {
        public TextMessage(int id, string text)
        {
            MessageId = id;
            Text = text;
        }

        public int MessageId { get; private set; }

        public string Text { get; private set; }

        public int Priority
        {
            get { return 0; }
        }

        public short Version
        {
            get { return 1; }
        }

        public int Serialize(BinaryWriter bw)
        {
            // BinaryWriter writes the id as four bytes, then the text with a length prefix.
            // Deserialize reads them back in the same order, and both return 0.
            bw.Write(MessageId);
            bw.Write(Text);
            return 0;
        }

        public int Deserialize(BinaryReader br)
        {
            MessageId = br.ReadInt32();
            Text = br.ReadString();
            return 0;
        }
    }
}
