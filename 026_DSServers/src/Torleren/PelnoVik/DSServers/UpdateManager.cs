/*
 * Keeps one shared UpdateManager reached through static members, with a reference count that
 * DestroyInstance counts down and ForceDestroyInstance ignores. For an IODataSource it builds a
 * DriSubscriptionProxy for each alarmed or trended tag and keeps them in m_eventSubs, which
 * Unsubscribe and ForceUpdateEventTags both walk. Static AlarmTranProc and TrendTranProc receive
 * transport callbacks, find the shared instance, and either record a connection handle or pass the
 * call on to TranProc. The alarm and trend connections each carry a TRAN_SERVER_STATE, which
 * OpenAllTranConnections moves between WAITING and INCONTACT.
 */
namespace Torleren.PelnoVik.DSServers
{
    using Torleren.PelnoVik.EquipmentDSServer;
    using Torleren.PelnoVik.Kernel;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    public partial class UpdateManager : IDisposable
    {
        [NonSerialized]
        private uint m_maxEventsQueued;
        [NonSerialized]
        private uint m_maxEventsDrop;
        [NonSerialized]
        private uint m_maxTimeInQueueMs;
        [NonSerialized]
        private uint m_defaultPollRate;
        [NonSerialized]
        private unsafe HINSTANCE__* m_clientHandle;
        /// <summary>
        /// Set by AlarmTranProc when it receives callback type 0x13.
        /// </summary>
        [NonSerialized]
        private short m_alarmTranHandle;
        /// <summary>
        /// Only WAITING lets OpenAllTranConnections try to open the alarm connection.
        /// </summary>
        [NonSerialized]
        private TRAN_SERVER_STATE m_alarmTranState;
        [NonSerialized]
        private short m_trendTranHandle;
        [NonSerialized]
        private TRAN_SERVER_STATE m_trendTranState;
        [NonSerialized]
        private short m_eventsKernelTask;
        [NonSerialized]
        private unsafe HINSTANCE__* m_driHandle;
        [NonSerialized]
        private string m_runPath;
        [NonSerialized]
        private string m_copyPath;
        [NonSerialized]
        private string m_backupPath;
        [NonSerialized]
        private short m_hCluster;
        [NonSerialized]
        private string m_cluster;
        [NonSerialized]
        private string m_primaryAlarmServer;
        [NonSerialized]
        private string m_standbyAlarmServer;
        [NonSerialized]
        private string m_primaryTrendServer;
        [NonSerialized]
        private string m_standbyTrendServer;
        /// <summary>
        /// One proxy per alarmed or trended tag added by AddTags; nothing here removes them, and
        /// Unsubscribe leaves them in place.
        /// </summary>
        [NonSerialized]
        private IList<DriSubscriptionProxy> m_eventSubs;
        /// <summary>
        /// Shared by every caller of the static lifetime methods; DestroyInstance lowers it and
        /// ForceDestroyInstance resets it to zero.
        /// </summary>
        private static int m_refCount = 0;
        private static UpdateManager m_instance = null;

        /// <summary>
        /// Decrements the count first and disposes only when it reaches exactly zero while an
        /// instance exists. With a count of 2, the first call leaves 1 and returns; the second
        /// reaches 0, disposes the instance and clears it.
        /// </summary>
        public static void DestroyInstance()
        {
            m_refCount--;
            if ((m_instance == null) || (m_refCount != 0))
            {
                return;
            }
            UpdateManager instance = UpdateManager.m_instance;
            if (instance != null)
            {
                ((IDisposable)instance).Dispose();
            }
            UpdateManager.m_instance = null;
        }

        /// <summary>
        /// Disposes and clears the instance whatever the count is, then resets the count to 0
        /// whether or not an instance existed.
        /// </summary>
        public static void ForceDestroyInstance()
        {
            if (m_instance != null)
            {
                UpdateManager instance = UpdateManager.m_instance;
                if (instance != null)
                {
                    ((IDisposable)instance).Dispose();
                }
                UpdateManager.m_instance = null;
            }
            m_refCount = 0;
        }

        /// <summary>
        /// Returns null when no instance is set; the static callbacks check for that before using
        /// it.
        /// </summary>
        public static UpdateManager GetInstance()
        {
            return m_instance;
        }

        /// <summary>
        /// Reads each tag's alarm, trend and event-data flags once and creates a proxy only when
        /// the tag is alarmed or trended, so event data alone is not enough. Calling this twice for
        /// the same source appends a second proxy per tag, because nothing checks for duplicates.
        /// </summary>
        public void AddTags(IODataSource dataSource, Torleren.Platform.Tasks.ITaskQueue taskQueue)
        {
            bool alarm;
            bool trend;
            foreach (Torleren.Platform.PSI.Server.Tag tag in dataSource.TagCollection)
            {
                alarm = this.GetIsAlarmed(tag);
                trend = this.GetIsTrended(tag);
                bool hasEventData = this.GetHasEventData(tag);
                if (alarm || trend)
                {
                    DriSubscriptionProxy item = new DriSubscriptionProxy(dataSource, tag, hasEventData, alarm, trend);
                    this.m_eventSubs.Add(item);
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Asks each proxy to unsubscribe but keeps the list, so ForceUpdateEventTags still walks
        /// the same proxies afterwards.
        /// </summary>
        public void Unsubscribe()
        {
            using (IEnumerator<DriSubscriptionProxy> enumerator = this.m_eventSubs.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    enumerator.Current.Unsubscribe();
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Copies a null-terminated ANSI string into a managed string; a null pointer yields null.
        /// </summary>
        public static unsafe string MarshalStringToMan(sbyte* unMan)
        {
            return Marshal.PtrToStringAnsi((IntPtr) unMan);
        }

        /// <summary>
        /// Callback entry for the alarm connection; with no shared instance the call is ignored.
        /// Type 0x13 only stores hTran as the alarm handle, and every other type goes to TranProc
        /// unchanged.
        /// </summary>
        public static unsafe void AlarmTranProc(short hTran, short type, void* pData, int length, void* pInst)
        {
            UpdateManager instance = GetInstance();
            if (instance != null)
            {
                if (type == 0x13)
                {
                    instance.m_alarmTranHandle = hTran;
                }
                else
                {
                    instance.TranProc(hTran, type, pData, length, pInst);
                }
            }
        }

        /// <summary>
        /// Same routing as AlarmTranProc, except that type 0x13 stores the trend handle.
        /// </summary>
        public static unsafe void TrendTranProc(short hTran, short type, void* pData, int length, void* pInst)
        {
            UpdateManager instance = GetInstance();
            if (instance != null)
            {
                if (type == 0x13)
                {
                    instance.m_trendTranHandle = hTran;
                }
                else
                {
                    instance.TranProc(hTran, type, pData, length, pInst);
                }
            }
        }

        /// <summary>
        /// Returns false only when all four alarm and trend server names equal the empty string;
        /// any single name that differs makes it true.
        /// </summary>
        private bool ServersExist()
        {
            bool serversExist;
            if (((this.m_primaryAlarmServer == "") && (this.m_standbyAlarmServer == "")) && ((this.m_primaryTrendServer == "") && (this.m_standbyTrendServer == "")))
            {
                serversExist = false;
            }
            else
            {
                serversExist = true;
            }
            GC.KeepAlive(this);
            return serversExist;
        }

        /// <summary>
        /// Each service moves to INCONTACT before the open attempt and back to WAITING if
        /// OpenTranConnections returns false, so a later call retries it. A service in any other
        /// state is skipped, so a connection already in contact is not reopened.
        /// </summary>
        private void OpenAllTranConnections()
        {
            if (this.m_alarmTranState == TRAN_SERVER_STATE.WAITING)
            {
                this.m_alarmTranState = TRAN_SERVER_STATE.INCONTACT;
                if (!this.OpenTranConnections(ClusterServiceType.Alarm))
                {
                    this.m_alarmTranState = TRAN_SERVER_STATE.WAITING;
                }
            }
            if (this.m_trendTranState == TRAN_SERVER_STATE.WAITING)
            {
                this.m_trendTranState = TRAN_SERVER_STATE.INCONTACT;
                if (!this.OpenTranConnections(ClusterServiceType.Trend))
                {
                    this.m_trendTranState = TRAN_SERVER_STATE.WAITING;
                }
            }
        }

        /// <summary>
        /// Forces a field read only for proxies that carry event data; the cast throws
        /// InvalidCastException if such a proxy's Tag is not a FieldTag.
        /// </summary>
        private void ForceUpdateEventTags()
        {
            using (IEnumerator<DriSubscriptionProxy> enumerator = this.m_eventSubs.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    DriSubscriptionProxy current = enumerator.Current;
                    if (current.HasEventData)
                    {
                        ((Torleren.Platform.PSI.Server.FieldTag) current.Tag).ForceUpdateFromField();
                    }
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// ReleaseResources runs only on the disposing path, which DestroyInstance and
        /// ForceDestroyInstance reach through Dispose().
        /// </summary>
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
    }
}
