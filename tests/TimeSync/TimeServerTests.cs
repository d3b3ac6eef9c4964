/*
 * Exercises a time server and a time client over loopback TCP, with both on one task queue. Each
 * test picks a free port and starts a server. It connects a client by enqueuing its connect task
 * and waiting, then waits on a time request task whose Prop1 carries the answer. The tests cover a
 * normal answer, a request made after the server has gone, and a server facing a connection that
 * sends something other than a time message.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Torleren.PelnoVik.TimeSynchronization.Networking;
using Torleren.Platform.Tasks;
using Xunit;

namespace TimeSync.Tests
{
    public class TimeServerTests
    {
        [Fact]
        public void A_time_server_answers_a_remote_time_request_with_its_local_time()
        {
            int port = TestHost.FreePort();
            // The clock is set three hours ahead so the assertion below can tell an answer from
            // this clock apart from one read from the real clock.
            TestHost.LocalClock = DateTime.Now.AddHours(3);
            ITaskQueue queue = TaskManager.Default.CreateQueue("TimeServerTests");

            using (var server = new TimeServer(TaskManager.Default, queue, port))
            using (var client = new TimeClient(TaskManager.Default, queue, "127.0.0.1", port))
            {
                server.Start();
                Assert.True(((Task)client.Connect()).EnqueueAndWait(5000));
                Assert.True(client.Connected);

                Task<SystemTime?> request = client.RequestRemoteTime();
                Assert.True(request.EnqueueAndWait(5000));

                SystemTime remote = request.Prop1.Value;
                var remoteTime = new DateTime(remote.Year, remote.Month, remote.Day, remote.Hour, remote.Minute, remote.Second, remote.Milliseconds);
                // The accepted window runs from two seconds before to one second after the real
                // time plus three hours, read after the reply arrived, which leaves room for the
                // time the request took.
                Assert.InRange(remoteTime, DateTime.Now.AddHours(3).AddSeconds(-2), DateTime.Now.AddHours(3).AddSeconds(1));
            }
        }

        [Fact]
        public void A_request_to_a_time_server_that_has_stopped_completes_without_a_time()
        {
            int port = TestHost.FreePort();
            ITaskQueue queue = TaskManager.Default.CreateQueue("TimeServerTests");

            using (var client = new TimeClient(TaskManager.Default, queue, "127.0.0.1", port))
            {
                var server = new TimeServer(TaskManager.Default, queue, port);
                server.Start();
                ((Task)client.Connect()).EnqueueAndWait(5000);
                // A first request succeeds, showing the connection worked before the server goes
                // away.
                Assert.True(client.RequestRemoteTime().EnqueueAndWait(5000));
                server.Dispose();

                Task<SystemTime?> request = client.RequestRemoteTime();
                // The request still completes within two seconds, but with Prop1 null instead of a
                // time; the client's Connected flag only drops afterwards, so it is polled.
                Assert.True(request.EnqueueAndWait(2000));
                Assert.Null(request.Prop1);
                Assert.True(TestHost.WaitFor(() => !client.Connected, 2000));
            }
        }

        [Fact]
        public void A_time_server_drops_a_connection_that_sends_no_time_message_and_answers_others()
        {
            int port = TestHost.FreePort();
            ITaskQueue queue = TaskManager.Default.CreateQueue("TimeServerTests");

            using (var server = new TimeServer(TaskManager.Default, queue, port))
            using (var stranger = new TcpClient())
            using (var client = new TimeClient(TaskManager.Default, queue, "127.0.0.1", port))
            {
                server.Start();
                stranger.Connect("127.0.0.1", port);
                byte[] request = Encoding.ASCII.GetBytes("GET / HTTP/1.0\r\n\r\n");
                stranger.GetStream().Write(request, 0, request.Length);
                // The read timeout turns a server that never closes the connection into a failed
                // read instead of a hung test.
                stranger.ReceiveTimeout = 5000;
                // Read returns 0 only at end of stream, so this asserts that the server closed the
                // stranger's connection without replying.
                Assert.Equal(0, stranger.GetStream().Read(new byte[64], 0, 64));

                ((Task)client.Connect()).EnqueueAndWait(5000);
                Task<SystemTime?> timeRequest = client.RequestRemoteTime();
                // A real client that connects afterwards still gets a time, so dropping the
                // stranger left the server answering.
                Assert.True(timeRequest.EnqueueAndWait(5000));
                Assert.NotNull(timeRequest.Prop1);
            }
        }
    }
}
