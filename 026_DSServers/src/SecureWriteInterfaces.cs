using Torleren.PelnoVik.DSServers;
using Torleren.PelnoVik.PlatformTran;

namespace Torleren.Platform.PSI.Server.Interfaces
{
	/// <summary>What a data source asks of the secure write manager: writes held per session.</summary>
	public interface ISecureWriteManager
	{
		void PerformSecureWrite(SecureWriteTask secureWriteTask);
		void RegisterSessionProxy(PlatformSessionProxyServer sessionProxy);
		void UnregisterSessionProxy(PlatformSessionProxyServer sessionProxy);
	}
}

namespace Torleren.PelnoVik.DSServers
{
	/// <summary>The Tran manager of the alarm server's sessions.</summary>
	public unsafe class PlatformAlarmTranManager : PlatformTranManager
	{
		public PlatformAlarmTranManager(short hCluster, Torleren.Platform.Transport.IServer server, Torleren.Platform.Tasks.ITaskQueue taskQueue, void* serviceInst, System.Type userType,
			System.IntPtr openFunc, System.IntPtr closeFunc, System.IntPtr msgRecFunc, System.IntPtr highWaterMarkFn, System.IntPtr lowWaterMarkFn)
			: base(hCluster, server, taskQueue, serviceInst, userType, openFunc, closeFunc, msgRecFunc, highWaterMarkFn, lowWaterMarkFn)
		{
		}
	}
}
