/*
 * Tests tran messaging between a kernel-side PlatformTranManager and a PlatformSessionProxyClient
 * over a loopback TCP connection. TranKernel finds a free port, builds a server with a TCP session
 * listener on it, and gives the manager open, close and message functions that record what they
 * receive in blocking collections. The open function returns 42, and that becomes the tran that
 * messages reaching the kernel carry. Each test builds a client session (plain or redundant)
 * toward that port, registers its callbacks, attaches, and connects once Enabled is set. Shutting
 * the manager down closes the trans and disconnects the client, which both tests check last.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Torleren.PelnoVik.Kernel;
using Torleren.PelnoVik.PlatformTran;
using Torleren.PelnoVik.User;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using Torleren.Platform.Transport;
using Task = Torleren.Platform.Tasks.Task;
using Xunit;
using static PelnoVikHost.Tests.Kernel;

namespace PelnoVikHost.Tests
{
    public unsafe class TranTests
    {
        private const MessageVersion Version = ProductVersion.VERSION_V830_REV_0;

        /// <summary>
        /// One callback's arguments, copied into managed strings and byte arrays so the test can
        /// inspect them after the callback returns.
        /// </summary>
        private sealed class Received
        {
            public short Tran, Type;
            public byte[] Data;
            public string User;
            public byte[] UserInfo;
        }

        /// <summary>
        /// Builds a message callback that adds a Received for each call. A null user name or user
        /// info stays null, and user info is read to the length given in its own size field.
        /// </summary>
        private static TranMessageFunction Receiver(BlockingCollection<Received> into)
        {
            return (hTran, type, data, length, userName, winUserInfo) => into.Add(new Received
            {
                Tran = hTran,
                Type = type,
                Data = Read(data, length),
                User = userName == null ? null : new string(userName),
                UserInfo = winUserInfo == null ? null : Read(winUserInfo, winUserInfo->size),
            });
        }

        static TranTests()
        {
            // The static constructor runs before the class is first used, so this retry time
            // applies to every transport built in these tests.
            TcpipTransportSettings.Default.ClientRetryTime = 300;
        }

        /// <summary>
        /// The kernel's side: a server on a kernel task queue with a Tran manager whose functions
        /// note what they are given.
        /// </summary>
        private sealed class TranKernel
        {
            public readonly int Port;
            public readonly KernelTaskQueue Queue = KernelTaskQueue.Initialise("tran");
            public readonly PlatformTranManager Manager;
            public readonly BlockingCollection<IntPtr> Opened = new BlockingCollection<IntPtr>();
            public readonly BlockingCollection<short> Closed = new BlockingCollection<short>();
            public readonly BlockingCollection<Received> Received = new BlockingCollection<Received>();

            public TranKernel()
            {
                // Port 0 lets the system pick a free loopback port. The listener is stopped so the
                // server's TcpipListener can bind that port itself.
                var listener = new TcpListener(IPAddress.Loopback, 0);
                listener.Start();
                Port = ((IPEndPoint)listener.LocalEndpoint).Port;
                listener.Stop();

                var diagnostics = new DiagnosticsHub(Queue);
                var server = new Server(Queue, "server", "cluster");
                var sessionListener = new SessionHostListener("tcp", Queue, TaskManager.Default, Version, diagnostics);
                sessionListener.AddTransportListener(new TcpipListener(Queue, TaskManager.Default, "127.0.0.1", Port, diagnostics, null));
                server.AddListener(sessionListener);
                // Four bytes of native memory give a distinct pointer that the open function
                // compares against.
                void* serviceInst = (void*)Marshal.AllocHGlobal(4);
                Manager = new PlatformTranManager(3, server, Queue, serviceInst, typeof(TorlerenUser),
                    Fn(new TranOpenFunction((service, hCluster, sessionInst) =>
                    {
                        // The manager hands back the service instance and cluster handle (3) given
                        // to its constructor.
                        Assert.True(service == serviceInst && hCluster == 3);
                        // sessionInst is a GCHandle as an IntPtr; the test later turns it back
                        // into the PlatformSessionProxyServer.
                        Opened.Add((IntPtr)sessionInst);
                        // The returned value becomes the session's tran: kernel-bound messages
                        // carry 42, and serverProxy.Tran reads 42.
                        return 42;
                    })),
                    Fn(new TranEventFunction(Closed.Add)), Fn(Receiver(Received)), IntPtr.Zero, IntPtr.Zero);
                // The server and then the manager are started, each run to completion on the
                // kernel before the constructor returns.
                Run(server.Startup());
                Run(Manager.Startup());
            }

            public void Shutdown()
            {
                // Shutting the manager down closes each session's tran (Closed gets 42) and
                // disconnects the client. The queue is released afterwards.
                Run(Manager.Shutdown());
                KernelTaskQueue.Release(Queue);
            }
        }

        [Fact]
        public void TranMessagesPassBothWaysThroughTheKernelsFunctions()
        {
            var kernel = new TranKernel();
            ITaskQueue clientQueue = TaskManager.Default.CreateQueue("tran client");
            var clientDiagnostics = new DiagnosticsHub(clientQueue);
            var session = new SessionHost("client", clientQueue, Version, clientDiagnostics);
            session.AddTransport(new TcpipTransport(clientQueue, "localhost", "127.0.0.1", kernel.Port, clientDiagnostics, null));
            var client = new PlatformSessionProxyClient(session, clientQueue);
            var connected = new BlockingCollection<short>();
            var disconnected = new BlockingCollection<short>();
            var clientReceived = new BlockingCollection<Received>();
            // The client's own tran handle. Replies and connection events reach the client's
            // callbacks with 7.
            client.SetTranHandle(7);
            client.SetTranCallbacks(Fn(Receiver(clientReceived)), IntPtr.Zero, IntPtr.Zero);
            client.SetConnectionCallbacks(Fn(new TranEventFunction(connected.Add)), Fn(new TranEventFunction(disconnected.Add)));
            client.Attach();
            byte* data = Bytes(1, 2, 3, 4);
            // Nothing goes out before the session is connected.
            Assert.Equal(0, client.SendTranMessage(5, data, 4));

            // Enabling starts the connection. The connected callback reports 7, and the kernel's
            // open function then yields the server proxy's handle.
            client.Enabled = true;
            Assert.Equal(7, Take(connected));
            var serverProxy = (PlatformSessionProxyServer)GCHandle.FromIntPtr(Take(kernel.Opened)).Target;

            // The block begins with its size, 12, which Receiver reads to copy the whole block.
            USERINFO_VAR* info = (USERINFO_VAR*)Bytes(12, 0, 0, 0, 9, 8, 7, 6, 5, 4, 3, 2);
            using (var alice = new TorlerenUser("alice", 2, info))
            {
                // A send with a user returns 1, and the kernel sees the user's name and a
                // byte-for-byte copy of its info.
                Assert.Equal(1, client.SendTranMessage(5, data, 4, alice));
                var message = Take(kernel.Received);
                Assert.Equal(42, message.Tran);
                Assert.Equal(5, message.Type);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, message.Data);
                Assert.Equal("alice", message.User);
                Assert.Equal(Read(info, 12), message.UserInfo);
            }

            Assert.Equal(42, serverProxy.Tran);
            // data + 1 with length 3 sends bytes 2, 3 and 4, as reply.Data shows. Replies carry no
            // user, so the client sees a null name.
            Assert.Equal(1, serverProxy.SendTranMessage(6, data + 1, 3));
            var reply = Take(clientReceived);
            Assert.Equal(7, reply.Tran);
            Assert.Equal(6, reply.Type);
            Assert.Equal(new byte[] { 2, 3, 4 }, reply.Data);
            Assert.Null(reply.User);

            // The manager's shutdown closes the tran of every session and ends them.
            kernel.Shutdown();
            Assert.Equal(42, Take(kernel.Closed));
            Assert.Equal(7, Take(disconnected));
            client.Enabled = false;
        }

        [Fact]
        public void ARedundantClientKnowsWhichOfItsServersAreConnected()
        {
            // Connects a redundant host with one sub-session and checks ServiceIsConnected by
            // cluster and server name before, during and after the connection.
            var kernel = new TranKernel();
            ITaskQueue clientQueue = TaskManager.Default.CreateQueue("redundant client");
            var diagnostics = new DiagnosticsHub(clientQueue);
            var redundant = new RedundantSessionHost("client", clientQueue);
            // The sub-session is named after its server and cluster.
            var primary = new SessionHost("serverAcluster1", clientQueue, Version, diagnostics);
            primary.AddTransport(new TcpipTransport(clientQueue, "localhost", "127.0.0.1", kernel.Port, diagnostics, null));
            redundant.AddSession(primary, 0);
            var client = new PlatformSessionProxyClient(redundant, clientQueue);
            var connected = new BlockingCollection<short>();
            var disconnected = new BlockingCollection<short>();
            client.SetConnectionCallbacks(Fn(new TranEventFunction(connected.Add)), Fn(new TranEventFunction(disconnected.Add)));
            client.Attach();
            // ANSI copies in native memory, since ServiceIsConnected takes sbyte pointers.
            sbyte* cluster = (sbyte*)Marshal.StringToHGlobalAnsi("cluster1");
            sbyte* server = (sbyte*)Marshal.StringToHGlobalAnsi("serverA");
            Assert.False(client.ServiceIsConnected(cluster, server));

            client.Enabled = true;
            // No SetTranHandle call was made on this client, and its connection callback receives
            // -1.
            Assert.Equal(-1, Take(connected));
            Take(kernel.Opened);
            // An empty task is run on the client queue so that the queue's earlier work is done
            // before the connected state is read.
            Run(new Task(clientQueue, t => { }));
            Assert.True(client.ServiceIsConnected(cluster, server));
            // Swapped arguments don't match: the cluster comes first, then the server.
            Assert.False(client.ServiceIsConnected(server, cluster));

            kernel.Shutdown();
            // After the disconnect, the empty task again lets the client queue catch up before the
            // state is checked.
            Take(disconnected);
            Run(new Task(clientQueue, t => { }));
            Assert.False(client.ServiceIsConnected(cluster, server));
            client.Enabled = false;
        }
    }
}
