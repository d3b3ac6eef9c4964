/*
 * Runs two schedulers as a redundant pair over loopback TCP and checks their synchronisation. Each
 * Peer sets up a scheduler with one resource and two states whose commands count their runs. It
 * also sets up a server listening on its own port and a session aimed at the other peer's port,
 * and Start hands both to the scheduler. The first test checks that the standby copies the
 * primary's setup, that only the primary runs state commands, and that later changes flow both
 * ways. The second stops the primary's listener, so the standby runs its Idle command itself while
 * sync stays pending.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torleren.Platform.Scheduling;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Scheduling.Interfaces;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using Torleren.Platform.Transport;
using Xunit;
using static Scheduling.Tests.SchedulerHost;

namespace Scheduling.Tests
{
    public class RedundancyTests : IDisposable
    {

        /// <summary>
        /// One server of a redundant pair, as its host sets it up: the scheduler, a server that the
        /// peer connects to, and a session to the peer's server.
        /// </summary>
        sealed class Peer : IDisposable
        {
            public readonly SchedulerHost Host = new SchedulerHost();
            public readonly IScheduler Scheduler;
            public readonly Server Server;
            public readonly ISession Session;
            /// <summary>
            /// These count how often the scheduler runs the Idle and Run state commands, which
            /// shows which peer does the switching.
            /// </summary>
            public readonly CountingCommand Idle, Running;
            readonly bool _primary;
            /// <summary>
            /// Records whether the server still listens, so Dispose does not stop a listener that
            /// StopListening already stopped.
            /// </summary>
            bool _listening = true;

            public Peer(bool primary, int ownPort, int peerPort)
            {
                _primary = primary;
                Idle = new CountingCommand(Host.Queue);
                Running = new CountingCommand(Host.Queue);
                Scheduler = Host.Create("plant.sch", primary);
                // The resource and both states are added before Initialise. The resource starts in
                // Idle, so Idle's command is the one run first.
                Run(Scheduler.AddResource("Plant.Line1", "line one", "Idle"));
                Run(Scheduler.AddState("Plant.Line1", "Idle", "", "stopped", 0, Idle, null, 0, 0, 0));
                Run(Scheduler.AddState("Plant.Line1", "Run", "", "running", 0, Running, null, 0, 0, 0));
                Run(Scheduler.Initialise());

                // One queue serves this peer's server, listener, TCP transport and outgoing
                // session.
                ITaskQueue transport = Host.Manager.CreateQueue("transport");
                var diagnostics = new DiagnosticsHub(transport);
                // The server name tells the two peers apart, while both share the cluster name.
                Server = new Server(transport, primary ? "primary" : "standby", "cluster");
                var listener = new SessionHostListener("peers", transport, Host.Manager, ProductVersion.VERSION_V830_REV_0, diagnostics);
                listener.AddTransportListener(new TcpipListener(transport, Host.Manager, "127.0.0.1", ownPort, diagnostics));
                Server.AddListener(listener);
                Run(Server.Startup());
                Run(Server.StartListening());

                Session = new SessionHost("peer", transport, ProductVersion.VERSION_V830_REV_0, diagnostics);
                // The session connects out to the other peer's port, the counterpart of this
                // peer's own listener.
                Session.AddTransport(new TcpipTransport(transport, "localhost", "127.0.0.1", peerPort, diagnostics));
            }

            public void Start()
            {
                // The host authenticates its peer server; the scheduler only talks to a peer.
                Session.AuthenticationLevel = SessionAuthenticationLevel.Peer;
                // Synchronisation is given this peer's server and its session to the peer, so it
                // can only start once both exist.
                Run(Scheduler.StartSynchronisation(Server, Session, _primary));
                // The session start is only enqueued, not passed to Run like the other calls, so
                // Start does not wait for the peer connection.
                Session.Start().Enqueue();
            }

            public void StopListening()
            {
                Run(Server.StopListening());
                _listening = false;
            }

            public RedundancyManager Redundancy => ((Scheduler)Scheduler).RedundancyManager;

            public void Dispose()
            {
                // Synchronisation is stopped before the session and listener it uses, and the host
                // is disposed last.
                Run(Scheduler.StopSynchronisation());
                Run(Session.Stop());
                if (_listening)
                {
                    Run(Server.StopListening());
                }
                Host.Dispose();
            }
        }

        readonly Peer _primary, _standby;

        public RedundancyTests()
        {
            // Both ports are chosen first because each peer needs the other's port when it is
            // built.
            int primaryPort = FreePort(), standbyPort = FreePort();
            _primary = new Peer(true, primaryPort, standbyPort);
            _standby = new Peer(false, standbyPort, primaryPort);
        }

        public void Dispose()
        {
            // The peers are disposed in the reverse order of construction.
            _standby.Dispose();
            _primary.Dispose();
        }

        /// <summary>
        /// The OS picks a free port, which is released at once so that the peer can bind it.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Polls every 50 ms for up to 15 seconds and fails the test with the description if the
        /// condition never holds.
        /// </summary>
        static void Eventually(Func<bool> condition, string what)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(15);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < until, what + " did not happen in time");
                Thread.Sleep(50);
            }
        }

        static string[] Schedules(Peer peer)
        {
            // Maps each entry to a state-and-description string such as Run day shift, sorted so
            // that lists from both peers compare in a fixed order.
            return Run(peer.Scheduler.GetSchedules(ScheduleEntryType.Config, true, "Plant.Line1", At(Day), At(Day.AddDays(1)))).Prop1.ScheduleEntries
                .Select(e => e.GetfieldData("state") + " " + e.GetfieldData("desc")).OrderBy(s => s).ToArray();
        }

        [Fact]
        public void TheStandbyTakesThePrimarysConfigurationAndLeavesTheSwitchingToIt()
        {
            // The schedule and special day are added on the primary before either peer starts, so
            // only the initial synchronisation can carry them to the standby.
            Run(_primary.Scheduler.AddSchedule("Plant.Line1", "Run", At(Day.AddHours(8)), At(Day.AddHours(16)), "day shift"));
            var category = Run(_primary.Scheduler.AddCategory("Holidays")).Prop1;
            Run(_primary.Scheduler.AddSpecialDay(category.CategoryId, "Founders day", At(Day.AddDays(1))));

            _primary.Start();
            _standby.Start();
            // Both sides must reach SyncCompleted before the standby's copy is inspected.
            Eventually(() => _primary.Redundancy.SynchronisationStatus == RedundancyManager.SynchronisationStages.SyncCompleted
                          && _standby.Redundancy.SynchronisationStatus == RedundancyManager.SynchronisationStages.SyncCompleted, "synchronisation");

            Assert.Equal(new[] { "Run day shift" }, Schedules(_standby));
            IFields day = Assert.Single(Run(_standby.Scheduler.GetSpecialDays(true)).Prop1.SpecialDays);
            Assert.Equal("Founders day", day.GetfieldData("name"));
            Assert.Equal("Holidays", day.GetfieldData("groupname"));

            // Only the primary switches; the standby asks it for the live state.
            Assert.Single(_primary.Idle.WaitForRuns(1));
            // WaitForRuns returns once the primary has run its Idle command, the resource's
            // initial state; the standby still reports Idle for the resource.
            Assert.Equal("Idle", Run(_standby.Scheduler.GetResourceProperty("Plant.Line1", "state")).Prop1.FieldValue);
            // Checked after the standby has answered, so it had its chance to run the command and
            // did not.
            Assert.Empty(_standby.Idle.Runs);

            // Changes made afterwards reach the peer as they are made.
            Run(_standby.Scheduler.AddSchedule("Plant.Line1", "Idle", At(Day.AddHours(18)), At(Day.AddHours(20)), "evening"));
            // One change is made on each side: a schedule on the standby and mode 2 on the
            // primary.
            Run(_primary.Scheduler.SetResourceProperty("Plant.Line1", "mode", "2"));
            // The evening schedule is awaited as a second entry; once sorted, Idle evening comes
            // before Run day shift.
            Eventually(() => Schedules(_primary).Length == 2, "the evening schedule on the primary");
            Assert.Equal(new[] { "Idle evening", "Run day shift" }, Schedules(_primary));
            Eventually(() => Run(_standby.Scheduler.GetResourceProperty("Plant.Line1", "mode")).Prop1.FieldValue == "2", "manual mode on the standby");
        }

        [Fact]
        public void AStandbyThatCannotReachItsPeerSwitchesOnItsOwn()
        {
            // With the primary not listening and never started, the standby's session has nothing
            // to connect to.
            _primary.StopListening();
            _standby.Start();

            // With no reachable peer, the standby runs the initial state's Idle command itself.
            Assert.Single(_standby.Idle.WaitForRuns(1));
            Assert.Equal("Idle", Run(_standby.Scheduler.GetResourceProperty("Plant.Line1", "state")).Prop1.FieldValue);
            // Synchronisation never completed, so the status stays at SyncPending.
            Assert.Equal(RedundancyManager.SynchronisationStages.SyncPending, _standby.Redundancy.SynchronisationStatus);
        }
    }
}
