/*
 * Holds process-wide static references to the task queue, server, transaction managers,
 * secure-write manager and peer driver communications. Each starts null and must be assigned
 * before any code that reaches it through the class name runs.
 */
using Torleren.PelnoVik.PlatformTran;
using Torleren.Platform.PSI.Server;
using Torleren.Platform.PSI.Server.Interfaces;
using Torleren.Platform.Tasks;
using System;

namespace Torleren.PelnoVik.DSServers
{
    public partial class IODataSource : BaseDataSource
    {
        public static ITaskQueue IODSTaskQueue = null;
        public static DSServer IODSServer = null;
        public static PlatformTranManager IOPlatformTranManager = null;
        public static ISecureWriteManager IOSecureWriteManager = null;
        public static PeerTranManager IOPeerTranManager = null;
        public static PeerDriverCommunications IOPeerDriverComms = null;
        public static ValueType IOServerProc = null;
    }
}
