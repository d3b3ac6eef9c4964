/*
 * Shared fixture for the server tests: it runs servers that serve in-memory data sources on
 * loopback ports and connects client sessions to them. A test picks a port with FreePort, builds a
 * TestServer, adds MemoryDataSource instances and calls Start, then connects a Client whose Start
 * blocks until the session reports itself connected. Every wait goes through Run, Take or
 * Eventually, which fail the test through xunit asserts once Timeout passes instead of hanging.
 * Parallel test execution is disabled for the assembly, so tests sharing TaskManager.Default run
 * one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using Torleren.Platform.Transport;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torleren.Platform.PSI.Server.Tests
{
    /// <summary>
    /// The host's part (the IO server host is not built): a data source with an in-memory tag
    /// model, a server listening on loopback, and client sessions that speak the V1 messages.
    /// </summary>
    internal static class Host
    {
        /// <summary>
        /// Given to every listener and session built here, so both ends of each connection use the
        /// same message version.
        /// </summary>
        public const MessageVersion Current = ProductVersion.VERSION_V830_REV_0;
        /// <summary>
        /// Bounds every wait in Run, Take and Eventually; ten seconds is 10000 when Run passes it
        /// as milliseconds.
        /// </summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// The static constructor runs before any member of Host is used, so the retry times are
        /// set before any transport is created.
        /// </summary>
        static Host()
        {
            TcpipTransportSettings.Default.ClientRetryTime = 300;
            TcpipTransportSettings.Default.ListenerRetryTime = 300;
        }

        /// <summary>
        /// Binding to port 0 lets the operating system choose an unused port; the listener is
        /// stopped at once so a server can bind that port next.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static void Run(ITask task)
        {
            // EnqueueAndWait returns false if the task is not done in time; the cast requires
            // every task passed here to be a BaseTask.
            Assert.True(((BaseTask)task).EnqueueAndWait((int)Timeout.TotalMilliseconds), "task timed out");
            // A task that finished but failed still fails the test here.
            Assert.Null(task.Exception);
        }

        public static T Take<T>(BlockingCollection<T> items)
        {
            T item;
            // Waits for the next item of the collection, failing the test after Timeout.
            Assert.True(items.TryTake(out item, Timeout), "nothing arrived in time");
            return item;
        }

        /// <summary>
        /// Polls the condition every 20 ms; it is evaluated at least once, and the test fails once
        /// it is still false after Timeout.
        /// </summary>
        public static void Eventually(Func<bool> condition)
        {
            var until = DateTime.UtcNow + Timeout;
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "condition not met in time");
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// A data source whose field device is memory: writes succeed and reads return the field value.
        /// </summary>
        public sealed class MemoryDataSource : FieldDataSource
        {
            /// <summary>
            /// Each tag is created as a double with a Units property of bar and a TagIODevice
            /// property holding the data source name, which is where the browse test's iodev field
            /// value comes from.
            /// </summary>
            public MemoryDataSource(int id, string name, params string[] tags)
                : base(TaskManager.Default.CreateQueue(name), new DelayedEnqueueManager(), id, name)
            {
                foreach (string tag in tags)
                {
                    var properties = new[] { new TagProperty(PropertyId.Units, new PSIValue<string>("bar")), new TagProperty(PropertyId.TagIODevice, new PSIValue<string>(name)) };
                    AddTagInstance(new MockTag(tag, this, "Double", properties, null));
                }
            }

            /// <summary>
            /// Reports memory mode, so the source works without a field device.
            /// </summary>
            public override bool IsMemoryMode
            {
                get { return true; }
            }

            /// <summary>
            /// Lets a test read an element value directly from the data source, bypassing any
            /// client session.
            /// </summary>
            public TagValue Value(string tag, string element)
            {
                bool created;
                return GetTag(tag).GetElement(element, out created).Value;
            }

            protected override void Start(Task<IDataSource, List<string>> task)
            {
                base.Start(task);
                // After the base start, the source reports a status change; the serve test then
                // expects the resolve reply to show the data source online.
                OnStatusChanged(true, 1);
            }

            protected override void ReadTag(Task<ReadTagData, TagValue> task)
            {
                Tag tag = GetTag(task.Prop1.TagName);
                bool created;
                // The element is resolved by name and stored on the request before the tag handles
                // the read.
                task.Prop1.TagElement = tag.GetElement(task.Prop1.ElementName, out created);
                // The reply value is set from the element only when the tag's read handling
                // returns true.
                if (tag.ReadReceivedFromClient(task))
                    task.Prop2 = task.Prop1.TagElement.Value;
            }

            protected override void WriteTag(Task<WriteTagData, TagWriteStatus> task)
            {
                GetTag(task.Prop1.TagName).WriteReceivedFromClient(task);
            }

            protected override void StandbyWriteReceived(Task<WriteTagData, TagWriteStatus> task)
            {
                GetTag(task.Prop1.TagName).StandbyWriteReceived(task);
            }

            public override void WriteToDevice(Task<WriteTagData, TagWriteStatus> task)
            {
                // Every write to the device succeeds with an int value of 0, so no write is
                // refused at this level.
                task.Prop2 = new TagWriteStatus(OperationStatus.Succeeded, new PSIValue<int>(0), true);
            }

            public override void ReadFromDevice(Task<ReadTagData, TagValue> task)
            {
                // Device reads return the value of the tag's field element.
                task.Prop2 = GetTag(task.Prop1.TagName).FieldTagElement.Value;
            }
        }

        /// <summary>
        /// A data source server as the host starts it; its sessions are signed in at the level
        /// the host's sign-in would give them (peer servers of a redundant pair sign in as such).
        /// </summary>
        public sealed class TestServer : DSServer, IDisposable
        {
            /// <summary>
            /// Read when each session is added; PeerRedundancyTests sets it to PeerServer before
            /// Start.
            /// </summary>
            public SessionAuthenticationLevel SignInLevel = SessionAuthenticationLevel.Authenticated;

            /// <summary>
            /// Every server here belongs to cluster Cluster1, which the browse test sees in the
            /// cluster field as Cluster1.Pump3.
            /// </summary>
            public TestServer(string name, int port, int replicationPeriod = 0)
                : base(TaskManager.Default.CreateQueue(name), name, "Cluster1", replicationPeriod)
            {
                ITaskQueue queue = TaskManager.Default.CreateQueue(name + "-listener");
                var diagnostics = new DiagnosticsHub(queue);
                var listener = new SessionHostListener("tcp", queue, TaskManager.Default, Current, diagnostics);
                listener.AddTransportListener(new TcpipListener(queue, TaskManager.Default, "127.0.0.1", port, diagnostics, null));
                AddListener(listener);
            }

            protected override void HandleSessionAddedEvent(ISession session)
            {
                // The level is set before the base handling, so the server sees the session
                // already signed in.
                session.AuthenticationLevel = SignInLevel;
                base.HandleSessionAddedEvent(session);
            }

            /// <summary>
            /// Startup must finish before listening starts; each step is run to completion.
            /// </summary>
            public TestServer Start()
            {
                Run(Startup());
                Run(StartListening());
                return this;
            }

            /// <summary>
            /// Only stops listening; a test that needs the data sources stopped runs Shutdown as
            /// well, as XmlCacheTests does.
            /// </summary>
            public void Dispose()
            {
                Run(StopListening());
            }
        }

        public static ISession Session(string name, int port)
        {
            ITaskQueue queue = TaskManager.Default.CreateQueue(name);
            var diagnostics = new DiagnosticsHub(queue);
            var session = new SessionHost(name, queue, Current, diagnostics);
            session.AddTransport(new TcpipTransport(queue, "localhost", "127.0.0.1", port, diagnostics, null));
            return session;
        }

        /// <summary>
        /// A PSI client session; each reply type it receives lands in its own collection.
        /// </summary>
        public sealed class Client
        {
            /// <summary>
            /// Exposed so tests can send messages that expect no reply, such as an unsubscribe.
            /// </summary>
            public readonly SessionProxy Proxy;
            private readonly ISession _session;
            /// <summary>
            /// Holds one collection per reply type, so each handler is registered once, on first
            /// use of that type.
            /// </summary>
            private readonly Dictionary<Type, object> _received = new Dictionary<Type, object>();

            public Client(int port)
            {
                _session = Session("client", port);
                Proxy = new SessionProxy(_session, TaskManager.Default.CreateQueue("client-proxy"));
            }

            public BlockingCollection<T> Received<T>() where T : IMessage
            {
                object items;
                if (!_received.TryGetValue(typeof(T), out items))
                {
                    var collection = new BlockingCollection<T>();
                    // Every message of type T received from then on is added to the collection,
                    // including ones no test asks for.
                    Proxy.RegisterReceivedMessageHandler(typeof(T), (sender, message, task) => collection.Add((T)message));
                    _received[typeof(T)] = items = collection;
                }
                return (BlockingCollection<T>)items;
            }

            public Client Start()
            {
                var connected = new BlockingCollection<SessionProxy>();
                // The Connected handler is attached before the session starts, so a connection
                // made quickly is not missed.
                Proxy.Connected += p => connected.Add(p);
                Proxy.Attach();
                _session.Start().Enqueue();
                // Blocks until the proxy reports connected or Timeout passes.
                Take(connected);
                return this;
            }

            public T Ask<T>(IMessage request) where T : IMessage
            {
                // The collection is fetched before sending, so the handler is registered before
                // the reply can arrive; the first unread message of type T is returned, which is
                // the reply only if no earlier one is still queued.
                BlockingCollection<T> replies = Received<T>();
                Proxy.Send(request);
                return Take(replies);
            }

            /// <summary>
            /// Returns the tag hash that later read, write and subscribe requests use to address
            /// the tag.
            /// </summary>
            public long Resolve(string tag)
            {
                return Ask<ResolveTagReplyMessage>(new ResolveTagRequestMessage(new TagReference(tag))).TagHash;
            }

            public void Stop()
            {
                Run(_session.Stop());
            }
        }
    }
}
