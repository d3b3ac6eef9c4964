/*
 * Bridges native alarm property-tag notifications into the data source. Each call receives a
 * UTF-16 tag name pointer and copies it to a managed string. It then adds the tag, or starts the
 * tag's removal if the tag is known. The static fields hold shared objects for the alarm side and
 * start out null.
 */
using System;
using System.Runtime.InteropServices;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;
using Torleren.Platform.PSI.Server.Interfaces;
using Torleren.Platform.Tasks;
using NativeInterop;

namespace Torleren.PelnoVik.DSServers
{
    using Torleren.PelnoVik.PlatformTran;

    public unsafe partial class AlarmDataSource : BaseDataSource
    {
        public static ITaskQueue AlarmDSTaskQueue = null;
        public static DSServer AlarmDSServer = null;
        public static PlatformAlarmTranManager AlarmPlatformTranManager = null;
        public static SecureWriteManager AlarmSecureWriteManager = null;
        public static AlarmDataSource AlarmDatasource = null;

        public void AddAlarmPropertyTag(char* sPropertyTag)
        {
            // PtrToStringUni copies characters up to the terminating null, and a null pointer
            // gives a null name.
            string newTag = Marshal.PtrToStringUni(new IntPtr(sPropertyTag));

            OnTagAdded(newTag);
            GC.KeepAlive(this);
        }

        public void DeleteAlarmPropertyTag(char* sPropertyTag)
        {
            string tagName = Marshal.PtrToStringUni(new IntPtr(sPropertyTag));

            // Unknown names are ignored; Unsubscribe finishes a removal with EndRemoveTag once the
            // tag has no subscriptions.
            if (GetTag(tagName) != null)
            {
                BeginRemoveTag(tagName);
            }
        }

        public AlarmDataSource(ITaskQueue taskQueue, DelayedEnqueueManager delayedEnqueueManager, int id, string name, string cluster, IIODevice* device, SecureWriteManager secureWriteManager)
            : base(taskQueue, delayedEnqueueManager, id, name, cluster, device, secureWriteManager)
        {

        }
    }
}
