/*
 * Carries peer driver traffic between two IO servers in one process. The process plays IO server
 * 2, with a test server whose sessions are registered through OpenTrans and with driver hooks for
 * messages and validations. It also plays IO server 1, with its own PeerDriverCommunications
 * reaching server 2 over a client session. IO server 1 sends one message and one validation, and
 * the test checks that the message arrives as text and that the validation's acknowledgement comes
 * back.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;
using NativeInterop;
using Torleren.PelnoVik.DSServers;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using Xunit;
using static DSServers.Tests.IOServer;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace DSServers.Tests
{
    public unsafe class PeerDriverTests
    {
        [Fact]
        public void PeerDriverMessagesAndValidationsPassBetweenTwoIOServers()
        {
            // IO server 2 is the one this process plays; its driver hooks its functions in.
            ITaskQueue queue = Start("IOServer2", false);
            int port = FreePort();
            using (var server = new TestServer("IOServer2", port))
            {
                var sessions = OpenTrans(server);
                server.Start();
                var messages = new BlockingCollection<string>();
                // The hook copies length bytes from the native buffer and records "from>to text";
                // unit 1 sending "hello" to unit 2 gives "1>2 hello".
                Run(new PeerHookPeerMessagesTask(queue, null, Fn(new PeerMessageCallback((user, from, to, data, length) =>
                {
                    byte[] bytes = new byte[length];
                    Marshal.Copy((System.IntPtr)data, bytes, 0, length);
                    messages.Add(from->NetworkNumber + ">" + to->NetworkNumber + " " + Encoding.ASCII.GetString(bytes));
                }))));
                // Validation succeeds only for driver MODBUS on device PLC1, and both names are
                // compared case-sensitively.
                Run(new PeerHookPeerValidationTask(queue, null,
                    Fn(new PeerValidationCallback((user, unit, driverName, ioDeviceName) => (byte)(new string(driverName) == "MODBUS" && new string(ioDeviceName) == "PLC1" ? 1 : 0))),
                    Fn(new PeerValidationAckCallback((user, unit, success) => { }))));

                // IO server 1's driver reaches it over its peer session.
                ITaskQueue peerQueue = TaskManager.Default.CreateQueue("IOServer1");
                var peerComms = new PeerDriverCommunications();
                var acks = new BlockingCollection<bool>();
                // IO server 1's own validator rejects everything, and its ack callback records
                // true only for an ack about unit 1 that reports success.
                peerComms.RegisterPeerValidatorHandler(null, Fn(new PeerValidationCallback((user, unit, driverName, ioDeviceName) => 0)),
                    Fn(new PeerValidationAckCallback((user, unit, success) => acks.Add(unit->NetworkNumber == 1 && success != 0))));
                ISession session = Session("IOServer1", port);
                var proxy = new SessionProxy(session, peerQueue);
                // The proxy is registered with the comms before it attaches and before the session
                // starts.
                peerComms.RegisterSessionProxy(proxy);
                proxy.Attach();
                session.Start().Enqueue();
                // Takes the proxy that IO server 2's open callback queued for this session.
                Take(sessions);
                proxy.AuthenticationLevel = SessionAuthenticationLevel.SystemAuthenticated;
                Eventually(() => proxy.State == ConnectionState.Connected && proxy.AuthenticationLevel == SessionAuthenticationLevel.SystemAuthenticated);
                var peerTrans = new PeerTranManager(1, "Cluster1");
                // Tran 4 maps the name IOServer2 to this session, so GetPeerSession can find it
                // below.
                peerTrans.AddPeerTran(4, "IOServer2", session);

                _LogicalUnitID from = new _LogicalUnitID { NetworkNumber = 1 }, to = new _LogicalUnitID { NetworkNumber = 2 };
                peerComms.SendPeerMessage(peerTrans.GetPeerSession("IOServer2"), &from, &to, Encoding.ASCII.GetBytes("hello"));
                Assert.Equal("1>2 hello", Take(messages));
                // The strings are pinned so the wide buffers' pointers stay valid while
                // SendPeerValidation runs; the buffers must not be used after this block.
                fixed (char* driverName = "MODBUS")
                fixed (char* ioDeviceName = "PLC1")
                {
                    StdWideBuffer driver = new StdWideBuffer { text = driverName }, ioDevice = new StdWideBuffer { text = ioDeviceName };
                    peerComms.SendPeerValidation(session, &from, &driver, &ioDevice);
                }
                Assert.True(Take(acks));
                Run(session.Stop());
            }
        }
    }
}
