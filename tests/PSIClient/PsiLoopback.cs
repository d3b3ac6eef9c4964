/*
 * Sets up a client and a server that talk over TCP on loopback for the client tests. The server
 * hands each new session's requests to a FakeDataSource. Its handlers keep tags by name, give each
 * a hash from its place in the name list, and answer exists, resolve, read, write, property,
 * subscribe and browse requests. The client is a ClientBase with one enabled cluster whose session
 * connects to the server's port. Disposing the loopback shuts the client down and then stops the
 * server listening.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using Torleren.Platform.Transport;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace Torleren.Platform.PSI.Client.Tests
{
    /// <summary>
    /// Plays the host's part (022 builds the client, 044 answers it): a client with one cluster
    /// session over loopback to a server whose session proxy answers with the V1 messages. Its
    /// waits are those of the PSI server tests' host.
    /// </summary>
    internal sealed class PsiLoopback : IDisposable
    {
        /// <summary>
        /// Queue on which the client and its session run.
        /// </summary>
        public readonly ITaskQueue ClientQueue = TaskManager.Default.CreateQueue("psi-client");
        /// <summary>
        /// Queue for the tag and subscription proxies that tests create, kept apart from the
        /// client's queue.
        /// </summary>
        public readonly ITaskQueue UserQueue = TaskManager.Default.CreateQueue("psi-user");
        /// <summary>
        /// Shared with the server, whose sessions it answers; tests add and change tags in it
        /// directly.
        /// </summary>
        public readonly FakeDataSource DataSource = new FakeDataSource();
        public readonly ClientBase Client;
        private readonly Transport.Server _server;

        /// <summary>
        /// A static constructor runs once per application domain, so the counter category is
        /// installed once, before the first loopback is built.
        /// </summary>
        static PsiLoopback()
        {
            // The product's installer step makes the client's counter category first.
            new Torleren.Platform.Instrumentation.PerfCounterInstaller().Install(new System.Collections.Hashtable());
        }

        public PsiLoopback()
        {
            // Takes a port from the host helper, so each loopback gets its own server.
            int port = FreePort();
            // Starts the server and has it listening before the client is set up to connect.
            _server = Serve(DataSource, "plant", port);

            Client = new ClientBase(ClientQueue, new DelayedEnqueueManager());
            var clientSession = new SessionHost("client", ClientQueue, Current, new DiagnosticsHub(ClientQueue));
            clientSession.AddTransport(new TcpipTransport(ClientQueue, "localhost", "127.0.0.1", port, new DiagnosticsHub(ClientQueue), null));
            Client.AddCluster("plant");
            Client.AddSession("plant", clientSession);
            Client.ClusterEnable("plant");
        }

        /// <summary>
        /// A server of the cluster on the port, listening, whose sessions the data source answers.
        /// </summary>
        public static Transport.Server Serve(FakeDataSource dataSource, string cluster, int port)
        {
            // Each server gets its own queue, which its listener and session proxies use.
            ITaskQueue queue = TaskManager.Default.CreateQueue("psi-server");
            var diagnostics = new DiagnosticsHub(queue);
            var server = new Transport.Server(queue, "server", cluster);
            var listener = new SessionHostListener("tcp", queue, TaskManager.Default, Current, diagnostics);
            listener.AddTransportListener(new TcpipListener(queue, TaskManager.Default, "127.0.0.1", port, diagnostics, null));
            server.AddListener(listener);
            // Every session the server accepts gets a proxy, and the dispatcher passes that
            // proxy's messages to the data source.
            server.SessionAdded += session =>
            {
                var proxy = new SessionProxy(session, queue);
                proxy.RegisterMessageDispatcher(dataSource, new MessageDispatcher<FakeDataSource>());
                proxy.Attach();
            };
            // Run waits for startup to finish before listening starts, so Serve returns only once
            // the server is listening.
            Run(server.Startup());
            Run(server.StartListening());
            return server;
        }

        /// <summary>
        /// A proxy of a cluster tag, once the client has resolved it, as the host waits for it.
        /// </summary>
        public RemoteTagProxy Resolved(string name)
        {
            return Resolved(UserQueue, Client, new TagReference("plant", name));
        }

        public static RemoteTagProxy Resolved(ITaskQueue queue, ClientBase client, TagReference reference)
        {
            var statuses = new BlockingCollection<RemoteTagStatus>();
            var tag = new RemoteTagProxy(queue, reference, client);
            // StatusChanged is hooked before Resolve so that no status change is missed, and the
            // loop drops statuses until ResolvedOnline arrives.
            tag.StatusChanged += t => statuses.Add(t.Status);
            tag.Resolve();
            while (Take(statuses) != RemoteTagStatus.ResolvedOnline) { }
            return tag;
        }

        /// <summary>A client whose cluster Cluster1 has one session to the data source server on the port.</summary>
        public static ClientBase ClientOf(ITaskQueue queue, int port)
        {
            // Same setup as the loopback's own client, but on the given queue and with cluster
            // Cluster1, using a session built by the host's Session helper.
            var client = new ClientBase(queue, new DelayedEnqueueManager());
            client.AddCluster("Cluster1");
            client.AddSession("Cluster1", Session("client-session", port));
            client.ClusterEnable("Cluster1");
            return client;
        }

        /// <summary>
        /// Lets StopServer run twice without stopping the listening twice, since a test may stop
        /// the server before Dispose does.
        /// </summary>
        private bool _serverStopped;

        public void StopServer()
        {
            if (!_serverStopped)
                Run(_server.StopListening());
            _serverStopped = true;
        }

        public void Dispose()
        {
            // The client is shut down while the server is still listening. StopServer then does
            // nothing if a test already stopped the server.
            Client.Shutdown(ClientShutdownMode.DiscardAllNotifications);
            StopServer();
        }
    }

    /// <summary>
    /// The server's side of one datasource: tags by name, answered as a PSI server does.
    /// </summary>
    internal sealed class FakeDataSource
    {
        /// <summary>
        /// A tag's position in Names gives its hash, which is that position plus one.
        /// </summary>
        public readonly List<string> Names = new List<string>();
        public readonly Dictionary<string, TagValue> Values = new Dictionary<string, TagValue>();
        public readonly Dictionary<string, IList<TagProperty>> Properties = new Dictionary<string, IList<TagProperty>>();
        /// <summary>
        /// Each subscription is stored as the session that asked, the subscription hash and the tag
        /// hash; entries are only ever added.
        /// </summary>
        private readonly List<Tuple<SessionProxy, long, long>> _subscriptions = new List<Tuple<SessionProxy, long, long>>();

        public void Add(string name, double value, params TagProperty[] properties)
        {
            // Locks the instance because tests call Add and Update on their own thread while the
            // handlers run on the server's queue.
            lock (this)
            {
                Names.Add(name);
                Values[name] = new TagValue(new PSIValue<double>(value), Quality.GoodGeneral, DateTime.UtcNow.ToFileTime());
                // The params array is stored as given, so a tag added without properties has an
                // empty list for resolve and property reads.
                Properties[name] = properties;
            }
        }

        /// <summary>
        /// Sets a tag's value and notifies its subscribers, as a datasource does on a change.
        /// </summary>
        public void Update(string name, double value)
        {
            lock (this)
            {
                Values[name] = new TagValue(new PSIValue<double>(value), Quality.GoodGeneral, DateTime.UtcNow.ToFileTime());
                // Matches subscriptions by tag hash and sends each one the new value under its own
                // subscription hash.
                foreach (var s in _subscriptions.FindAll(s => s.Item3 == Hash(name)))
                {
                    s.Item1.Send(new SubscriptionNotifyMessage(s.Item2, Values[name]));
                }
            }
        }

        /// <summary>
        /// The server's end of the session that last asked for a tag.
        /// </summary>
        public SessionProxy LastSession;

        /// <summary>
        /// The first tag added gets hash 1, the next 2, and so on. A name missing from the list
        /// gives 0, which Name cannot turn back into a name.
        /// </summary>
        private long Hash(string name) { return Names.IndexOf(name) + 1; }
        private string Name(long hash) { return Names[(int)hash - 1]; }

        [MessageHandler(typeof(TagExistsRequestMessage))]
        private void OnExists(SessionProxy sender, IMessage message, ITask task)
        {
            var reference = ((TagExistsRequestMessage)message).Reference;
            lock (this)
            {
                // Kept so tests can send messages to the client on the session that last asked
                // whether a tag exists.
                LastSession = sender;
                if (Names.Contains(reference.TagName))
                    sender.Send(new TagExistsReplyMessage(reference, 1, 7, true, PeerDataSourceState.Synchronized));
                else
                    sender.Send(new TagNotExistReplyMessage(reference));
            }
        }

        [MessageHandler(typeof(ResolveTagRequestMessage))]
        private void OnResolve(SessionProxy sender, IMessage message, ITask task)
        {
            var reference = ((ResolveTagRequestMessage)message).Reference;
            lock (this)
            {
                // The reply gives the tag's hash, the Double type and the ids of its stored
                // properties. Later requests carry this hash, and Name turns it back into the
                // tag's name.
                sender.Send(new ResolveTagReplyMessage(reference, Hash(reference.TagName), 1, 7, true, PeerDataSourceState.Synchronized, "ds",
                    new TypeDescriptor(TypeCode.Double, 1), new List<TagProperty>(Properties[reference.TagName]).ConvertAll(p => p.Id), -1));
            }
        }

        /// <summary>
        /// While set, reads are taken in here and not answered.
        /// </summary>
        public BlockingCollection<TagReadRequestMessage> UnansweredReads;

        [MessageHandler(typeof(TagReadRequestMessage))]
        private void OnRead(SessionProxy sender, IMessage message, ITask task)
        {
            var request = (TagReadRequestMessage)message;
            // This check runs outside the lock. A captured read gets no reply, which lets a test
            // keep a request open.
            if (UnansweredReads != null)
            {
                UnansweredReads.Add(request);
                return;
            }
            lock (this) sender.Send(new TagReadReplyMessage(request.TaskId, Values[Name(request.TagHash)]));
        }

        [MessageHandler(typeof(TagWriteRequestMessage))]
        private void OnWrite(SessionProxy sender, IMessage message, ITask task)
        {
            var request = (TagWriteRequestMessage)message;
            // Stores the written value with good quality and the current time; the reply is sent
            // after the lock is released.
            lock (this) Values[Name(request.TagHash)] = new TagValue(request.Value, Quality.GoodGeneral, DateTime.UtcNow.ToFileTime());
            sender.Send(new TagWriteReplyMessage(request.TaskId, new TagWriteStatus(OperationStatus.Succeeded)));
        }

        [MessageHandler(typeof(ReadPropertiesRequestMessage))]
        private void OnReadProperties(SessionProxy sender, IMessage message, ITask task)
        {
            var request = (ReadPropertiesRequestMessage)message;
            lock (this)
            {
                var all = Properties[Name(request.TagHash)];
                // Returns only those stored properties whose ids were asked for.
                sender.Send(new ReadPropertiesReplyMessage(request.TaskId, new List<TagProperty>(all).FindAll(p => request.PropertyIds.Contains(p.Id))));
            }
        }

        [MessageHandler(typeof(SubscribeRequestMessage))]
        private void OnSubscribe(SessionProxy sender, IMessage message, ITask task)
        {
            var request = (SubscribeRequestMessage)message;
            lock (this)
            {
                // Recorded so that Update can notify this subscription. The reply carries the
                // current value with Subscribed quality.
                _subscriptions.Add(Tuple.Create(sender, request.SubscriptionHash, request.TagHash));
                sender.Send(new SubscribeReplyMessage(request.SubscriptionHash, Values[Name(request.TagHash)],
                    new SubscriptionQuality(SubscriptionQualityGeneral.Subscribed, 0)));
            }
        }

        [MessageHandler(typeof(TagBrowseSessionOpenRequestMessage))]
        private void OnBrowseOpen(SessionProxy sender, IMessage message, ITask task)
        {
            var request = (TagBrowseSessionOpenRequestMessage)message;
            lock (this)
            {
                // A single data source entry whose count is the number of tags.
                var data = new List<Tuple<DataSourceInfo, int>> { Tuple.Create(new DataSourceInfo("ds", 7, true, PeerDataSourceState.Synchronized, 1), Names.Count) };
                sender.Send(new TagBrowseSessionOpenReplyMessage(request.TaskId, request.ClientHandle, 1, request.ClientTaskID, data, TagBrowseError.None));
                // Only one browse handle is kept, so the later batch and close replies all use the
                // handle of the last browse opened.
                _browseHandle = request.ClientHandle;
            }
        }

        private long _browseHandle;

        /// <summary>
        /// Hands out every tag in one batch, marked as the last.
        /// </summary>
        [MessageHandler(typeof(TagBrowseSessionNextBatchRequestMessage))]
        private void OnBrowseNextBatch(SessionProxy sender, IMessage message, ITask task)
        {
            var request = (TagBrowseSessionNextBatchRequestMessage)message;
            lock (this)
            {
                // Each tag becomes one entry holding only its TagName field.
                var entries = Names.ConvertAll(name => new TagBrowseEntry(name, "ds", 7, new Dictionary<TagBrowseFieldId, IPSIValue> { { TagBrowseFieldId.TagName, new PSIValue<string>(name) } }));
                sender.Send(new TagBrowseSessionNextBatchReplyMessage(request.TaskId, _browseHandle, request.ClientTaskID, entries, TagBrowseError.LastBatch));
            }
        }

        [MessageHandler(typeof(TagBrowseSessionCloseRequestMessage))]
        private void OnBrowseClose(SessionProxy sender, IMessage message, ITask task)
        {
            var request = (TagBrowseSessionCloseRequestMessage)message;
            // Replies with the handle stored when the browse was opened.
            sender.Send(new TagBrowseSessionCloseReplyMessage(request.TaskId, _browseHandle, request.ClientTaskID, TagBrowseError.None));
        }
    }
}
