/*
 * Sends two messages through a pair of AsyncFormatter instances joined by a loopback TCP
 * connection. It checks that the receiver decodes them in order and that the sender reports each
 * one as serialized with no exception. The formatters' events are handed to the test thread
 * through blocking collections and read with Loopback.Take, which fails the test after its
 * timeout.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Torleren.Platform.Net.Message;
using Torleren.Platform.Net.Session;
using Xunit;
using static Torleren.Transport.Tests.Loopback;

namespace Torleren.Transport.Tests
{
    /// <summary>
    /// The old-generation framed formatter over a loopback TCP connection.
    /// </summary>
    public class AsyncFormatterTests
    {
        public class TextMessage : Torleren.Platform.Net.IMessage
        {
            public string Text;
            public int Priority { get { return 0; } }
            public int MessageId { get { return 0; } }
            public short Version { get { return 1; } }
            /// <summary>
            /// Returns the character count of Text as the reported size.
            /// </summary>
            public int Serialize(BinaryWriter bw) { bw.Write(Text); return Text.Length; }
            public int Deserialize(BinaryReader br) { Text = br.ReadString(); return Text.Length; }
        }

        /// <summary>
        /// Port 0 lets the OS choose a free port. The listener is stopped once its one connection
        /// is accepted, which leaves the accepted socket open, and the server-side stream owns that
        /// socket.
        /// </summary>
        private static void Connect(out NetworkStream a, out NetworkStream b)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var client = new TcpClient();
            client.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
            b = new NetworkStream(listener.AcceptSocket(), true);
            a = client.GetStream();
            listener.Stop();
        }

        [Fact]
        public void MessagesArriveInOrderAndTheSenderLearnsOfTheirAcknowledgement()
        {
            NetworkStream a, b;
            Connect(out a, out b);
            var sent = new BlockingCollection<SessionEventArgs>();
            var received = new BlockingCollection<SessionEventArgs>();
            using (var sender = new AsyncFormatter(a))
            using (var receiver = new AsyncFormatter(b))
            {
                sender.SerializedEventHandler += (s, e) => sent.Add(e);
                receiver.DeserializedEventHandler += (s, e) => received.Add(e);
                // Each formatter reads from its own end of the connection.
                sender.BeginDeserialize(a);
                receiver.BeginDeserialize(b);

                Assert.True(sender.BeginSerialize(new TextMessage { Text = "one" }));
                Assert.True(sender.BeginSerialize(new TextMessage { Text = "two" }));

                Assert.Equal("one", ((TextMessage)Take(received).Message).Text);
                Assert.Equal("two", ((TextMessage)Take(received).Message).Text);
                // The first serialized event carries the first message, so the sender's events
                // come back in sending order.
                var acknowledged = Take(sent);
                Assert.Null(acknowledged.Exception);
                Assert.Equal("one", ((TextMessage)acknowledged.Message).Text);
                Assert.Null(Take(sent).Exception);
            }
        }
    }
}
