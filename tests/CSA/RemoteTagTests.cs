/*
 * Serves a fake data source holding "Flow" over TCP loopback under the cluster name "Site". A
 * client session is connected to that port and handed to the module as a session of that cluster.
 * The test then polls the subscription until the server's first value arrives, and again after the
 * value is updated on the server side.
 */
using System.Runtime.InteropServices;
using System.Threading;
using Torleren.Platform.PSI.Client.Tests;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using Torleren.Platform.Transport;
using Xunit;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace CSA.Tests
{
    /// <summary>Cluster tags served over loopback by a PSI server's side (017 sessions, 043 messages).</summary>
    public unsafe class RemoteTagTests
    {
        [Fact]
        public void SubscribedClusterTagReceivesTheServersValues()
        {
            Kernel.Start();
            FakeDataSource dataSource = new FakeDataSource();
            dataSource.Add("Flow", 12.5);
            int port = FreePort();
            Server server = PsiLoopback.Serve(dataSource, "Site", port);

            ITaskQueue queue = TaskManager.Default.CreateQueue("kernel-session");
            // The session runs on its own task queue, apart from the "CSA" queue Kernel.Start
            // gives the module.
            SessionHost session = new SessionHost("kernel", queue, Current, new DiagnosticsHub(queue));
            session.AddTransport(new TcpipTransport(queue, "localhost", "127.0.0.1", port, new DiagnosticsHub(queue), null));
            // The GCHandle keeps the proxy alive while the module holds it as a raw pointer, and
            // is freed only after the last read.
            GCHandle handle = GCHandle.Alloc(new SessionProxy(session, queue));
            short error = -1;
            int hSubs;
            fixed (sbyte* cluster = Kernel.Ansi("Site"))
            fixed (sbyte* tag = Kernel.Ansi("Flow"))
            {
                // The cluster must exist before a session is added to it, and is enabled only once
                // it has its session.
                Assert.Equal(0, Module1.CSAClusterAdd(cluster));
                Assert.Equal(0, Module1.CSAClusterAddSession(cluster, GCHandle.ToIntPtr(handle).ToPointer()));
                Assert.Equal(0, Module1.CSAClusterEnable(cluster));
                hSubs = Module1.CSASubscribe(cluster, tag, null, 100, 0, ScaleMode.Scaled, &error, 1, 0, 0, 0);
            }
            Assert.Equal(0, error);
            double value = 0;
            // Values arrive asynchronously, so reads repeat every 50 ms up to 200 times, about 10
            // seconds, stopping as soon as the expected value is seen.
            for (int i = 0; i < 200 && value != 12.5; i++)
            {
                Thread.Sleep(50);
                value = Module1.CSASubscriptionGetValueAsDouble(hSubs, 0, &error);
            }
            Assert.Equal(12.5, value);
            // The update on the server side must reach the subscription without any new call from
            // the test.
            dataSource.Update("Flow", 20);
            for (int i = 0; i < 200 && value != 20; i++)
            {
                Thread.Sleep(50);
                value = Module1.CSASubscriptionGetValueAsDouble(hSubs, 0, &error);
            }
            Assert.Equal(20, value);
            Assert.Equal(0, error);
            handle.Free();
            Run(server.StopListening());
        }
    }
}
