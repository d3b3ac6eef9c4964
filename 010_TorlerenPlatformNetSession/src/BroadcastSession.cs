/*
 * Fans every operation of a session out to its child sessions and takes its own connected state
 * from theirs. Listen, Connect, Disconnect, Receive and Send loop over Children, a snapshot copy,
 * in priority order. State reaches Connected only through OnConnected, which runs when a
 * registered child raises its Connected event, and drops back when the last connected child
 * reports Disconnected.
 */
using System;
using System.Diagnostics;
using Torleren.Platform.Logging;

namespace Torleren.Platform.Net.Session
{
    /// <summary>
    /// A session over child sessions: it opens, sends on and closes all of them, and reports
    /// their events as its own. It is connected while any child is.
    /// </summary>
    public class BroadcastSession : SessionBase
    {
        internal BroadcastSession(ICacheItem item, ICacheStore store, bool isListener, int priority)
            : base(item, store, isListener, priority)
        {
        }

        internal BroadcastSession(ICacheItem item, ICacheStore store, int priority)
            : base(item, store, priority)
        {
        }

        public override void Listen()
        {
            foreach (ISession child in Children)
                child.Listen();
            State = SessionStates.Listening;
        }

        /// <summary>
        /// Connects every child; a child that cannot connect is left for the others.
        /// </summary>
        public override void Connect()
        {
            RequestedState = SessionStates.Connected;
            // A NetException from one child is logged and the loop goes on to the next child; any
            // other exception leaves the loop and reaches the caller. State is not set here but by
            // OnConnected once a child reports.
            foreach (ISession child in Children)
            {
                try
                {
                    child.Connect();
                }
                catch (NetException e)
                {
                    if (Logger.ShouldLog(TraceEventType.Information, Category.Network))
                        Logger.Trace(TraceEventType.Information, Category.Network, "BroadcastSession.Connect", this, child, e);
                }
            }
        }

        public override void Disconnect()
        {
            RequestedState = SessionStates.Disconnected;
            foreach (ISession child in Children)
                child.Disconnect();
            State = SessionStates.Disconnected;
        }

        public override bool Receive()
        {
            bool ret = false;
            // The |= does not short-circuit, so every child is asked even after one returns true;
            // children returning false, true, false give true.
            foreach (ISession child in Children)
                ret |= child.Receive();
            return ret;
        }

        public override bool Send(IMessage msg)
        {
            bool ret = false;
            foreach (ISession child in Children)
                ret |= child.Send(msg);
            return ret;
        }

        protected internal override void OnConnected(object sender, SessionEventArgs ea)
        {
            State = SessionStates.Connected;
            base.OnConnected(sender, ea);
        }

        protected internal override void OnDisconnected(object sender, SessionEventArgs ea)
        {
            bool connected = false;
            // A child still Connected keeps this session Connected. Only a session that was
            // Connected moves to Disconnected, so a Listening state is kept.
            foreach (ISession child in Children)
                connected |= child.State == SessionStates.Connected;
            if (!connected && State == SessionStates.Connected)
                State = SessionStates.Disconnected;
            base.OnDisconnected(sender, ea);
        }
    }
}
