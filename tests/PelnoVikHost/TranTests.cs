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
using Xunit;
using static PelnoVikHost.Tests.Kernel;

namespace PelnoVikHost.Tests
{
    public unsafe class TranTests
    {
        private const MessageVersion Version = ProductVersion.VERSION_V830_REV_0;

        private sealed class Received
        {
            public short Tran, Type;
            public byte[] Data;
            public string User;
            public byte[] UserInfo;
        }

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
            TcpipTransportSettings.Default.ClientRetryTime = 300;
        }

        [Fact]
        public void TranMessagesPassBothWaysThroughTheKernelsFunctions()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            KernelTaskQueue kernelQueue = KernelTaskQueue.Initialise("tran");
            var serverDiagnostics = new DiagnosticsHub(kernelQueue);
            var server = new Server(kernelQueue, "server", "cluster");
            var sessionListener = new SessionHostListener("tcp", kernelQueue, TaskManager.Default, Version, serverDiagnostics);
            sessionListener.AddTransportListener(new TcpipListener(kernelQueue, TaskManager.Default, "127.0.0.1", port, serverDiagnostics, null));
            server.AddListener(sessionListener);

            var opened = new BlockingCollection<IntPtr>();
            var closed = new BlockingCollection<short>();
            var serverReceived = new BlockingCollection<Received>();
            void* serviceInst = (void*)Marshal.AllocHGlobal(4);
            var manager = new PlatformTranManager(3, server, kernelQueue, serviceInst, typeof(TorlerenUser),
                Fn(new TranOpenFunction((service, hCluster, sessionInst) =>
                {
                    Assert.True(service == serviceInst && hCluster == 3);
                    opened.Add((IntPtr)sessionInst);
                    return 42;
                })),
                Fn(new TranEventFunction(closed.Add)), Fn(Receiver(serverReceived)), IntPtr.Zero, IntPtr.Zero);
            Run(server.Startup());
            Run(manager.Startup());

            ITaskQueue clientQueue = TaskManager.Default.CreateQueue("tran client");
            var clientDiagnostics = new DiagnosticsHub(clientQueue);
            var session = new SessionHost("client", clientQueue, Version, clientDiagnostics);
            session.AddTransport(new TcpipTransport(clientQueue, "localhost", "127.0.0.1", port, clientDiagnostics, null));
            var client = new PlatformSessionProxyClient(session, clientQueue);
            var connected = new BlockingCollection<short>();
            var disconnected = new BlockingCollection<short>();
            var clientReceived = new BlockingCollection<Received>();
            client.SetTranHandle(7);
            client.SetTranCallbacks(Fn(Receiver(clientReceived)), IntPtr.Zero, IntPtr.Zero);
            client.SetConnectionCallbacks(Fn(new TranEventFunction(connected.Add)), Fn(new TranEventFunction(disconnected.Add)));
            client.Attach();
            byte* data = Bytes(1, 2, 3, 4);
            // Nothing goes out before the session is connected.
            Assert.Equal(0, client.SendTranMessage(5, data, 4));

            client.Enabled = true;
            Assert.Equal(7, Take(connected));
            var serverProxy = (PlatformSessionProxyServer)GCHandle.FromIntPtr(Take(opened)).Target;
            Assert.Equal(42, serverProxy.Tran);

            USERINFO_VAR* info = (USERINFO_VAR*)Bytes(12, 0, 0, 0, 9, 8, 7, 6, 5, 4, 3, 2);
            using (var alice = new TorlerenUser("alice", 2, info))
            {
                Assert.Equal(1, client.SendTranMessage(5, data, 4, alice));
                var message = Take(serverReceived);
                Assert.Equal(42, message.Tran);
                Assert.Equal(5, message.Type);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, message.Data);
                Assert.Equal("alice", message.User);
                Assert.Equal(Read(info, 12), message.UserInfo);
            }

            Assert.Equal(1, serverProxy.SendTranMessage(6, data + 1, 3));
            var reply = Take(clientReceived);
            Assert.Equal(7, reply.Tran);
            Assert.Equal(6, reply.Type);
            Assert.Equal(new byte[] { 2, 3, 4 }, reply.Data);
            Assert.Null(reply.User);

            // The manager's shutdown closes the tran of every session and ends them.
            Run(manager.Shutdown());
            Assert.Equal(42, Take(closed));
            Assert.Equal(7, Take(disconnected));
            client.Enabled = false;
            KernelTaskQueue.Release(kernelQueue);
        }
    }
}
