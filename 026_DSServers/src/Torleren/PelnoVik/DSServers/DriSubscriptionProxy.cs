/*
 * Subscribes to a tag through an internal SubscriptionProxy and records flags for alarm, trend and
 * event data. The constructor keeps a native copy of the tag name in a 255-byte buffer. Subscribe
 * builds a fixed attribute list and routes the proxy's ValueChanged to HandleValueChangedEvent. It
 * subscribes the device only when the tag creates a new subscription. Unsubscribe reverses these
 * steps, and Dispose frees the name buffer.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;
using ITag = Torleren.Platform.PSI.Server.ITag;
using ISubscription = Torleren.Platform.PSI.Server.ISubscription;

namespace Torleren.PelnoVik.DSServers
{
    public unsafe partial class DriSubscriptionProxy : IDisposable
    {
        private BaseDataSource m_dataSource;
        private ITag m_tag;
        private ISubscription m_subscription;
        private Boolean m_isAlarmed;
        private Boolean m_isTrended;
        private Boolean m_hasEventData;
        /// <summary>
        /// Native copy of the tag name, allocated with malloc in the constructor, filled with a
        /// limit of 255, and released with free.
        /// </summary>
        private sbyte* m_tagName;

        public DriSubscriptionProxy(BaseDataSource dataSource, ITag tag, [MarshalAs(UnmanagedType.U1)] Boolean hasEventData, [MarshalAs(UnmanagedType.U1)] Boolean isAlarmed, [MarshalAs(UnmanagedType.U1)] Boolean isTrended)
        {
            m_dataSource = dataSource;
            m_tag = tag;
            m_isAlarmed = isAlarmed;
            m_isTrended = isTrended;
            m_hasEventData = hasEventData;
            m_subscription = null;

            m_tagName = (sbyte*)Module1.malloc(255);
            UpdateManager.MarshalStringToUnMan(m_tag.Name, m_tagName, 255);

            GC.KeepAlive(this);
        }

        private void ReleaseTagName()
        {
            Module1.free(m_tagName);
            GC.KeepAlive(this);
        }

        public ITag Tag
        {
            get { return m_tag; }
        }

        public Boolean HasEventData
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return m_hasEventData; }
        }

        public void Subscribe(UInt32 pollRate)
        {
            // The capacity of 3 matches the three attributes added: poll rate, report-changes-only
            // set to false, and value importance.
            IList<PSIAttribute> attr = new List<PSIAttribute>(3);

            // The unsigned poll rate is cast to Int32, so values above int.MaxValue become
            // negative. Unlike BaseDataSource.Subscribe, this method does not reject a zero rate.
            PSIAttribute pollAttribute = new PSIAttribute(AttributeId.PollRate, new PSIValue<Int32>((Int32)pollRate), true);
            attr.Add(pollAttribute);

            PSIAttribute reportChangesAttribute = new PSIAttribute(AttributeId.ReportChangesOnly, new PSIValue<Boolean>(false), false);
            attr.Add(reportChangesAttribute);

            PSIAttribute importanceAttribute = new PSIAttribute(AttributeId.ValueImportance, new PSIValue<String>(""), true);
            attr.Add(importanceAttribute);

            m_proxy = new SubscriptionProxy(m_tag.Name, "", m_dataSource, m_dataSource.TaskQueue);
            m_proxy.ValueChanged += HandleValueChangedEvent;
            // The handler is attached before the tag receives the proxy, so the proxy already has
            // its listener from the moment the tag holds it.
            m_tag.Subscribe(m_proxy, attr, true, out m_subscription);

            // The tag gives back a subscription only when it made a new one, which then
            // subscribes the device.
            if (m_subscription != null)
            {
                m_dataSource.SubscribeDevice(m_subscription, attr);
            }

            GC.KeepAlive(this);
        }

        public void Unsubscribe()
        {
            // When not subscribed, only the fields are cleared, so a repeated call does nothing
            // more.
            if (m_proxy != null)
            {
                // The tag is released first, then the handler, then the device subscription once
                // the tag gives the subscription back as its last proxy left it.
                m_tag.Unsubscribe(m_proxy, out m_subscription);

                m_proxy.ValueChanged -= HandleValueChangedEvent;

                if (m_subscription != null)
                {
                    m_dataSource.UnsubscribeDevice(m_subscription);
                }
            }

            m_subscription = null;
            m_proxy = null;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean fDisposing)
        {
            // Only the true path frees the name buffer and nulls the pointer; a call with false
            // leaves the buffer untouched.
            if (fDisposing)
            {
                Module1.free(this.m_tagName);
                this.m_tagName = null;

                GC.KeepAlive(this);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

            GC.KeepAlive(this);
        }
    }
}
