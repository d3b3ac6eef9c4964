// The native half of the update manager (C++ in the product, not in the tree), written from its
// callers: the IO server's one update manager subscribes the alarmed and trended tags of its IO data
// sources and hands each changed value to the cluster's alarm and trend servers over the kernel's
// trans (TranOpen, TranSend, TranClose). The host runs EventsKernelTask as a kernel task: it keeps
// the trans open and sends the queued changes; the kernel calls AlarmTranProc and TrendTranProc
// with what arrives on them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Torleren.PelnoVik.EquipmentDSServer;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.DSServers
{
    /// <summary>The servers of a cluster that the update manager keeps a tran to.</summary>
    public enum ClusterServiceType
    {
        Alarm,
        Trend,
    }

    /// <summary>The kernel's tran function: what arrived on a tran, and the instance it was opened for.</summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void TranCallback(short hTran, short type, void* pData, int length, void* pInst);

    public partial class UpdateManager
    {
        /// <summary>The kernel closed the tran.</summary>
        public const short TranDisconnected = 0x14;

        /// <summary>A changed value going out: an EVENT_ITEM.</summary>
        public const short TranEventItem = 0x20;

        /// <summary>A server asks for the values of the event tags again.</summary>
        public const short TranRefreshRequest = 0x21;

        [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe short TranOpen(sbyte* cluster, sbyte* server, TranCallback callback, void* pInst);

        [DllImport("DSServers.dll", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe int TranSend(short hTran, short type, void* pData, int length);

        private static readonly unsafe TranCallback _alarmTranCallback = Module1.AlarmTranCallback;
        private static readonly unsafe TranCallback _trendTranCallback = Module1.TrendTranCallback;

        private readonly Queue<EVENT_ITEM> m_events = new Queue<EVENT_ITEM>();

        private UpdateManager(string cluster, string primaryAlarmServer, string standbyAlarmServer, string primaryTrendServer, string standbyTrendServer, uint defaultPollRate)
        {
            m_cluster = cluster;
            m_primaryAlarmServer = primaryAlarmServer;
            m_standbyAlarmServer = standbyAlarmServer;
            m_primaryTrendServer = primaryTrendServer;
            m_standbyTrendServer = standbyTrendServer;
            m_defaultPollRate = defaultPollRate;
            m_alarmTranHandle = -1;
            m_trendTranHandle = -1;
            m_eventsKernelTask = -1;
            m_eventSubs = new List<DriSubscriptionProxy>();
        }

        /// <summary>
        /// The IO server's update manager, made on the first call; each call must be matched by a
        /// DestroyInstance. A server name may be empty.
        /// </summary>
        public static UpdateManager CreateInstance(string cluster, string primaryAlarmServer, string standbyAlarmServer, string primaryTrendServer, string standbyTrendServer, uint defaultPollRate)
        {
            if (m_instance == null)
            {
                m_instance = new UpdateManager(cluster, primaryAlarmServer, standbyAlarmServer, primaryTrendServer, standbyTrendServer, defaultPollRate);
            }
            m_refCount++;
            return m_instance;
        }

        /// <summary>Subscribes the added tags, on the task queue of their data source.</summary>
        public void Subscribe()
        {
            foreach (DriSubscriptionProxy subscription in m_eventSubs)
            {
                subscription.Subscribe(m_defaultPollRate);
            }
        }

        private static BaseTag DefinedTag(Tag tag)
        {
            return tag as BaseTag;
        }

        private unsafe bool GetIsAlarmed(Tag tag)
        {
            return DefinedTag(tag) != null && DefinedTag(tag).TagDefinition->isAlarmed != 0;
        }

        private unsafe bool GetIsTrended(Tag tag)
        {
            return DefinedTag(tag) != null && DefinedTag(tag).TagDefinition->isTrended != 0;
        }

        private unsafe bool GetHasEventData(Tag tag)
        {
            return DefinedTag(tag) != null && DefinedTag(tag).TagDefinition->hasEventData != 0;
        }

        public static unsafe void MarshalStringToUnMan(string text, sbyte* unMan, int size)
        {
            byte[] bytes = Encoding.Default.GetBytes(text);
            int length = Math.Min(bytes.Length, size - 1);
            Marshal.Copy(bytes, 0, (IntPtr)unMan, length);
            unMan[length] = 0;
        }

        internal void QueueEvent(EVENT_ITEM item)
        {
            lock (m_events)
            {
                m_events.Enqueue(item);
                Monitor.Pulse(m_events);
            }
        }

        /// <summary>
        /// The kernel task: while the manager lives, opens the trans that are not in contact and
        /// sends each queued change to the alarm server if the tag is alarmed and to the trend
        /// server if it is trended. Changes for a server out of contact are dropped: it asks for
        /// the values again once it is back.
        /// </summary>
        public static unsafe void EventsKernelTask(short task)
        {
            UpdateManager instance = GetInstance();
            if (instance == null)
            {
                return;
            }
            instance.m_eventsKernelTask = task;
            while (GetInstance() == instance)
            {
                if (instance.ServersExist())
                {
                    instance.OpenAllTranConnections();
                }
                EVENT_ITEM item;
                lock (instance.m_events)
                {
                    if (instance.m_events.Count == 0)
                    {
                        Monitor.Wait(instance.m_events, 500);
                        continue;
                    }
                    item = instance.m_events.Dequeue();
                }
                if (item.isAlarmed != 0 && instance.m_alarmTranState == TRAN_SERVER_STATE.INCONTACT)
                {
                    TranSend(instance.m_alarmTranHandle, TranEventItem, &item, sizeof(EVENT_ITEM));
                }
                if (item.isTrended != 0 && instance.m_trendTranState == TRAN_SERVER_STATE.INCONTACT)
                {
                    TranSend(instance.m_trendTranHandle, TranEventItem, &item, sizeof(EVENT_ITEM));
                }
            }
        }

        /// <summary>Opens a tran to the primary server of the kind, else to its standby.</summary>
        private unsafe bool OpenTranConnections(ClusterServiceType type)
        {
            bool alarm = type == ClusterServiceType.Alarm;
            foreach (string server in alarm ? new[] { m_primaryAlarmServer, m_standbyAlarmServer } : new[] { m_primaryTrendServer, m_standbyTrendServer })
            {
                if (!String.IsNullOrEmpty(server))
                {
                    IntPtr cluster = Marshal.StringToHGlobalAnsi(m_cluster);
                    IntPtr name = Marshal.StringToHGlobalAnsi(server);
                    short hTran = TranOpen((sbyte*)cluster, (sbyte*)name, alarm ? _alarmTranCallback : _trendTranCallback, null);
                    Marshal.FreeHGlobal(cluster);
                    Marshal.FreeHGlobal(name);
                    if (hTran >= 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>What arrived on the alarm or trend tran, once it is open.</summary>
        private unsafe void TranProc(short hTran, short type, void* pData, int length, void* pInst)
        {
            if (type == TranDisconnected)
            {
                if (hTran == m_alarmTranHandle)
                {
                    m_alarmTranHandle = -1;
                    m_alarmTranState = TRAN_SERVER_STATE.WAITING;
                }
                if (hTran == m_trendTranHandle)
                {
                    m_trendTranHandle = -1;
                    m_trendTranState = TRAN_SERVER_STATE.WAITING;
                }
            }
            else if (type == TranRefreshRequest)
            {
                new Task(IODataSource.IODSTaskQueue, t => ForceUpdateEventTags()).Enqueue();
            }
        }

        private void ReleaseResources()
        {
            foreach (DriSubscriptionProxy subscription in m_eventSubs)
            {
                subscription.Dispose();
            }
            m_eventSubs.Clear();
            if (m_alarmTranHandle >= 0)
            {
                Module1.TranClose(m_alarmTranHandle);
                m_alarmTranHandle = -1;
            }
            if (m_trendTranHandle >= 0)
            {
                Module1.TranClose(m_trendTranHandle);
                m_trendTranHandle = -1;
            }
            lock (m_events)
            {
                m_events.Clear();
                Monitor.PulseAll(m_events);
            }
        }
    }

    public unsafe partial class DriSubscriptionProxy
    {
        private SubscriptionProxy m_proxy;

        /// <summary>A change of the tag's value goes to the update manager as an event.</summary>
        private void HandleValueChangedEvent(SubscriptionProxy proxy, bool qualityChanged, bool lightweightTagValue)
        {
            UpdateManager manager = UpdateManager.GetInstance();
            TagValue value = proxy.Value;
            if (manager == null)
            {
                return;
            }
            EVENT_ITEM item = new EVENT_ITEM();
            Buffer.MemoryCopy(m_tagName, item.tagName, 255, 255);
            UpdateManager.MarshalStringToUnMan(value.Value == null ? "" : value.Value.GetAsString(0, CultureInfo.InvariantCulture), item.value, 255);
            item.quality = value.Quality.QualityValue;
            item.timestamp = value.Timestamp;
            item.isAlarmed = (byte)(m_isAlarmed ? 1 : 0);
            item.isTrended = (byte)(m_isTrended ? 1 : 0);
            manager.QueueEvent(item);
        }
    }
}
