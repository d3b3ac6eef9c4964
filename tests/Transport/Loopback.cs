/*
 * Test support for the Transport tests. It builds a server with a TCP session listener and client
 * sessions from the Transport's classes over loopback, each on its own task queue, and bridges
 * their callbacks to the test thread through blocking collections. Helpers wait on tasks,
 * collections and conditions with one 30-second limit and fail the test through an assertion
 * instead of hanging. A static constructor shortens retry and heartbeat times before any helper is
 * used, and all tests in the assembly run one at a time.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Torleren.PelnoVik.PlatformMessages;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using Torleren.Platform.Transport;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torleren.Transport.Tests
{
    /// <summary>
    /// Plays the host's part: builds servers and client sessions from the Transport's own classes
    /// over loopback, and waits for what they report.
    /// </summary>
    internal static class Loopback
    {
        /// <summary>
        /// The version clients use unless a test asks for an older one; Host listeners are built
        /// with it too.
        /// </summary>
        public const MessageVersion Current = ProductVersion.VERSION_V830_REV_0;
        /// <summary>
        /// One limit shared by Run, Take and Eventually.
        /// </summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);

        static Loopback()
        {
            // Short retry and heartbeat times keep reconnects and heartbeat checks quick.
            TcpipTransportSettings.Default.ClientRetryTime = 300;
            TcpipTransportSettings.Default.ListenerRetryTime = 300;
            // The heartbeat period is shorter than the heartbeat timeout, so a live peer sends
            // several heartbeats within each timeout: 1000 / 200 = 5 at these values.
            PacketAdapterSettings.Default.HeartBeatPeriod = 200;
            PacketAdapterSettings.Default.HeartBeatTimeout = 1000;
        }

        public static ITaskQueue Queue(string name)
        {
            return TaskManager.Default.CreateQueue(name);
        }

        public static int FreePort()
        {
            // Binds port 0 so the OS assigns a free port, reads it back, and releases it for the
            // test's server to bind.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static void Run(ITask task)
        {
            // Enqueues the task and blocks until it finishes; the cast requires every task passed
            // in to be a BaseTask.
            Assert.True(((BaseTask)task).EnqueueAndWait((int)Timeout.TotalMilliseconds), "task timed out");
        }

        public static T Take<T>(BlockingCollection<T> items)
        {
            T item;
            // TryTake blocks for up to Timeout; on expiry the assertion fails the test.
            Assert.True(items.TryTake(out item, Timeout), "nothing arrived in time");
            return item;
        }

        public static void Eventually(Func<bool> condition)
        {
            var until = DateTime.UtcNow + Timeout;
            // Checks the condition, fails once 30 seconds have passed without it holding, and
            // otherwise sleeps 20 ms, giving roughly 1500 checks at most.
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, "condition not met in time");
                System.Threading.Thread.Sleep(20);
            }
        }

        /// <summary>
        /// A server with one session listener; the proxies of its sessions land in Proxies.
        /// </summary>
        public sealed class Host : IDisposable
        {
            /// <summary>
            /// All server work runs on this one queue, which the diagnostics hub, the server, the
            /// listener and every server-side proxy share.
            /// </summary>
            public readonly ITaskQueue TaskQueue = Queue("server");
            public readonly DiagnosticsHub Diagnostics;
            public readonly Server Server;
            public readonly SessionListener Listener;
            public readonly BlockingCollection<SessionProxy> Proxies = new BlockingCollection<SessionProxy>();
            /// <summary>
            /// Set before Start. It runs for each new server-side proxy before the Connected
            /// handler is added and before the proxy is attached, so handlers a test registers here
            /// are in place from the start.
            /// </summary>
            public Action<SessionProxy> Prepare = p => { };

            public Host(Func<ITaskQueue, IDiagnosticService, SessionListener> listener)
            {
                Diagnostics = new DiagnosticsHub(TaskQueue);
                Server = new Server(TaskQueue, "server", "cluster");
                Listener = listener(TaskQueue, Diagnostics);
                Server.AddListener(Listener);
                // Each session the server adds gets its own proxy, which lands in Proxies only
                // once it reports Connected, so Take(Proxies) waits until the server side of a
                // connection is up.
                Server.SessionAdded += session =>
                {
                    var proxy = new SessionProxy(session, TaskQueue);
                    Prepare(proxy);
                    proxy.Connected += p => Proxies.Add(p);
                    proxy.Attach();
                };
            }

            public static Host Tcp(int port, ISecureStreamConfigurationFactory factory = null)
            {
                return new Host((q, d) =>
                {
                    var l = new SessionHostListener("tcp", q, TaskManager.Default, Current, d);
                    l.AddTransportListener(new TcpipListener(q, TaskManager.Default, "127.0.0.1", port, d, factory));
                    return l;
                });
            }

            public Host Start()
            {
                // Startup must finish before listening starts; either wait fails the test after
                // the timeout.
                Run(Server.Startup());
                Run(Server.StartListening());
                return this;
            }

            public void Dispose()
            {
                // Only stops listening; the server itself is not shut down.
                Run(Server.StopListening());
            }
        }

        /// <summary>
        /// A client session with its proxy; received messages land in Received.
        /// </summary>
        public sealed class Client
        {
            public readonly ITaskQueue TaskQueue;
            public readonly DiagnosticsHub Diagnostics;
            public readonly ISession Session;
            public readonly SessionProxy Proxy;
            public readonly BlockingCollection<SessionProxy> Connected = new BlockingCollection<SessionProxy>();
            public readonly BlockingCollection<SessionProxy> Disconnected = new BlockingCollection<SessionProxy>();

            public Client(Func<ITaskQueue, IDiagnosticService, ISession> session, string name = "client")
            {
                // Each client gets its own queue under the given name, separate from the server's.
                TaskQueue = Queue(name);
                Diagnostics = new DiagnosticsHub(TaskQueue);
                Session = session(TaskQueue, Diagnostics);
                Proxy = new SessionProxy(Session, TaskQueue);
                Proxy.Connected += p => Connected.Add(p);
                Proxy.Disconnected += p => Disconnected.Add(p);
            }

            /// <summary>
            /// The version parameter lets a test connect as a peer of an older release; the server
            /// proxy then reports that version as its MessageVersion.
            /// </summary>
            public static Client Tcp(int port, MessageVersion version = Current, ISecureStreamConfigurationFactory factory = null)
            {
                return new Client((q, d) =>
                {
                    var s = new SessionHost("client", q, version, d);
                    s.AddTransport(new TcpipTransport(q, "localhost", "127.0.0.1", port, d, factory));
                    return s;
                });
            }

            public Client Start()
            {
                Proxy.Attach();
                // Attach comes first and Start is enqueued without waiting. The wait is on
                // Connected instead, so Start returns only once the session is connected, or fails
                // after the timeout.
                Session.Start().Enqueue();
                Take(Connected);
                return this;
            }

            public void Stop()
            {
                Run(Session.Stop());
            }
        }

        /// <summary>
        /// Registers a handler that collects the messages of one type a proxy receives.
        /// </summary>
        public static BlockingCollection<T> Collect<T>(SessionProxy proxy) where T : IMessage
        {
            var items = new BlockingCollection<T>();
            // The handler casts every message it gets to T, so it must be registered for T alone,
            // as it is here.
            proxy.RegisterReceivedMessageHandler(typeof(T), (sender, message, task) => items.Add((T)message));
            return items;
        }

        public static PeerValidation Validation(string driver)
        {
            // Tests check the fixed unit priority 2 and device name IODev1 on the receiving side.
            return new PeerValidation(new LogicalUnitID { NetworkNumber = 1, Priority = 2 }, driver, "IODev1");
        }
    }

    /// <summary>
    /// A request and its reply, correlated by the task id, as a consumer's messages are.
    /// </summary>
    public class EchoRequest : IAsyncMessage
    {
        public long TaskId { get; set; }
        public string Text { get; set; }

        public int Serialize(BinaryWriter bw, MessageVersion version) { bw.Write(TaskId); bw.Write(Text); return Size(version); }
        public int Deserialize(BinaryReader br, MessageVersion version) { TaskId = br.ReadInt64(); Text = br.ReadString(); return Size(version); }
        /// <summary>
        /// Counts eight bytes for the 64-bit task id plus the byte count that SerializationHelper
        /// reports for Text in UTF-8. Serialize and Deserialize both return this value, not a count
        /// of the bytes they moved.
        /// </summary>
        public int Size(MessageVersion version) { return 8 + SerializationHelper.GetByteCount(Text, System.Text.Encoding.UTF8); }
    }

    /// <summary>
    /// Adds nothing to EchoRequest but is a distinct type, so handlers and dispatchers can tell a
    /// reply from a request.
    /// </summary>
    public class EchoReply : EchoRequest
    {
    }
}
