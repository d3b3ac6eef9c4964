/*
 * Stands in for the native IO server in these tests. Native device calls create an IO device, add
 * its tags and read its values, and Start builds a task queue and sets the module's static task
 * queue, secure write manager and peer driver comms. Sessions that open on a server are registered
 * with the module through a managed open callback. Start must run before DataSource and OpenTrans,
 * because both read the statics it sets. Every callback handed to native code goes through Fn, so
 * its delegate stays reachable for the life of the process.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using NativeInterop;
using Torleren.PelnoVik.DSServers;
using Torleren.PelnoVik.PlatformTran;
using Torleren.PelnoVik.User;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace DSServers.Tests
{
    /// <summary>
    /// Plays the native IO server: it makes an IO device (stubs/native/IODevice) with its tags, sets
    /// the module's statics, opens a tran for each session of its server and registers the session
    /// with the module, and hands the module function pointers of delegates it keeps alive.
    /// </summary>
    internal static unsafe class IOServer
    {
        /// <summary>
        /// Holds every delegate passed to Fn, and nothing is ever removed, so the garbage collector
        /// cannot reclaim a delegate whose function pointer native code still holds.
        /// </summary>
        private static readonly ConcurrentBag<Delegate> _kept = new ConcurrentBag<Delegate>();
        /// <summary>
        /// Last tran handle given out by the open callback in OpenTrans; the pre-increment there
        /// makes the first handle 1, the second 2, and so on for the process.
        /// </summary>
        private static short _lastTran;

        [DllImport("IODevice.dll")]
        private static extern IIODevice* IODeviceCreate(int backgroundPolled);

        [DllImport("IODevice.dll")]
        private static extern ITagDefinition* IODeviceAddTag(IIODevice* device, ITagDefinition* definition, string value);

        [DllImport("IODevice.dll")]
        public static extern int IODeviceSetValue(IIODevice* device, string name, string value);

        [DllImport("IODevice.dll")]
        private static extern int IODeviceGetValue(IIODevice* device, string name, StringBuilder buffer, int size);

        static IOServer()
        {
            // The product's installer step makes the PSI client's counter category first.
            new Torleren.Platform.Instrumentation.PerfCounterInstaller().Install(new System.Collections.Hashtable());
        }

        public static IntPtr Fn(Delegate function)
        {
            // The delegate is kept before its pointer is taken, so it is rooted before native code
            // can receive the pointer.
            _kept.Add(function);
            return Marshal.GetFunctionPointerForDelegate(function);
        }

        public static IIODevice* Device()
        {
            return IODeviceCreate(0);
        }

        public static void AddTag(IIODevice* device, string name, ITagDefinition.DataType type, string value,
            double rawZero = 0, double rawFull = 0, double engZero = 0, double engFull = 0, bool alarmed = false, bool trended = false)
        {
            // The definition carries a raw char pointer, so the name is copied to unmanaged memory
            // as ANSI and freed only after IODeviceAddTag returns; that pointer, like the
            // stack-held definition, is valid just for that call.
            IntPtr text = Marshal.StringToHGlobalAnsi(name);
            ITagDefinition definition = new ITagDefinition
            {
                name = (sbyte*)text, dataType = type, rawZero = rawZero, rawFull = rawFull, engZero = engZero, engFull = engFull,
                isAlarmed = (byte)(alarmed ? 1 : 0), isTrended = (byte)(trended ? 1 : 0),
            };
            IODeviceAddTag(device, &definition, value);
            Marshal.FreeHGlobal(text);
        }

        public static string Value(IIODevice* device, string name)
        {
            // The native side gets the builder's capacity of 256 as its size, and its return code
            // is not checked.
            StringBuilder value = new StringBuilder(256);
            IODeviceGetValue(device, name, value, value.Capacity);
            return value.ToString();
        }

        /// <summary>The module's statics, as the IO server sets them when it starts.</summary>
        public static ITaskQueue Start(string name, bool securityCheck)
        {
            // The queue is stored first because the secure write manager is built on it, and
            // DataSource and OpenTrans later take it from IODSTaskQueue.
            ITaskQueue queue = TaskManager.Default.CreateQueue(name);
            IODataSource.IODSTaskQueue = queue;
            IODataSource.IOSecureWriteManager = new SecureWriteManager(queue, securityCheck);
            IODataSource.IOPeerDriverComms = new PeerDriverCommunications();
            return queue;
        }

        public static IODataSource DataSource(IIODevice* device, string name)
        {
            // Each data source gets a new delayed enqueue manager and the statics from Start, so
            // Start must have run first; its cluster is fixed to Cluster1.
            return new IODataSource(IODataSource.IODSTaskQueue, new DelayedEnqueueManager(), 1, name, "Cluster1", device, IODataSource.IOSecureWriteManager);
        }

        /// <summary>
        /// The kernel's trans: each session of the server gets one and is registered with the module
        /// (the server listens as the test server starts it).
        /// </summary>
        public static BlockingCollection<PlatformSessionProxyServer> OpenTrans(IServer server)
        {
            var opened = new BlockingCollection<PlatformSessionProxyServer>();
            // The open callback registers the native session instance with the module, turns it
            // back into its managed proxy through its GCHandle and queues it for the caller, then
            // returns the next tran handle; the event callback ignores every event.
            new PlatformTranManager(1, server, IODataSource.IODSTaskQueue, null, typeof(TorlerenUser),
                Fn(new TranOpenFunction((service, hCluster, sessionInst) =>
                {
                    Module1.RegisterIoSessionProxy(sessionInst);
                    opened.Add((PlatformSessionProxyServer)GCHandle.FromIntPtr((IntPtr)sessionInst).Target);
                    return ++_lastTran;
                })),
                Fn(new TranEventFunction(hTran => { })), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            // Callers take proxies from this collection as sessions open; calling OpenTrans before
            // the server starts puts the callback in place for the first session.
            return opened;
        }

        public static TagValue Read(DataSource dataSource, string tag, ScalingMode mode = ScalingMode.Scaled)
        {
            // Reads and writes both pass an empty second argument and the single attribute from
            // Scaling, and the result is taken from Prop2 once Run has returned.
            var read = dataSource.ReadTag(tag, "", Scaling(mode));
            Run(read);
            return read.Prop2;
        }

        public static TagWriteStatus Write(DataSource dataSource, string tag, IPSIValue value, ScalingMode mode = ScalingMode.Scaled)
        {
            var write = dataSource.WriteTag(tag, "", value, null, Scaling(mode), null);
            Run(write);
            return write.Prop2;
        }

        private static IList<PSIAttribute> Scaling(ScalingMode mode)
        {
            return new List<PSIAttribute> { new PSIAttribute(AttributeId.ScalingMode, new PSIValue<byte>((byte)mode), false) };
        }
    }
}
