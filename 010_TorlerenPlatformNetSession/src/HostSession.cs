/*
 * Fans a host's session traffic out over its child sessions and keeps Sent and Received
 * notifications in order while sending moves from one child to another. Send and ReSend offer a
 * message to each child in turn until one accepts it. Send also records the last queued message id
 * and the child's service id, and when a child refuses a new message it sets the switching flag
 * and polls until OnSent clears it. While that flag is set, OnSent and OnReceived hold event args
 * in lists, sort them and raise them in batches. OnAccepting groups accepted connections into one
 * child HostSession per peer id.
 */
using Torleren.Platform.Net;
using Torleren.Platform.Logging;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Torleren.Platform.Net.Session
{
    /// <summary>
    /// Host application side of the session.
    /// </summary>
    public sealed class HostSession : BroadcastSession
    {
        #region accepting constructors
        /// <summary>
        /// Both constructors create the two buffers used while switching endpoints; every other
        /// field is set by its initializer.
        /// </summary>
        internal HostSession(ICacheItem item, ICacheStore store, Boolean isListener, int priority)
            : base(item, store, isListener, priority)
        {
            _onSentList = new List<SessionEventArgs>();
            _onReceivedList = new List<SessionEventArgs>();
        }

        internal HostSession(ICacheItem item, ICacheStore store, int priority)
            : base (item, store, priority)
        {
            _onSentList = new List<SessionEventArgs>();
            _onReceivedList = new List<SessionEventArgs>();
        }
        #endregion

        private Object _sendLock = new Object();
        private Object _onSentLock = new Object();
        private Object _onReceivedLock = new Object();
        /// <summary>
        /// Set by Send when a child refuses a message, and cleared only in OnSent: either when the
        /// last sent id catches up with the last queued id, or when a failed message cannot be
        /// resent. Send polls it while holding _sendLock, so other sends wait until it clears.
        /// </summary>
        private Boolean _switchingEndpoints = false;
        /// <summary>
        /// Batch size at which a buffer is flushed during a switch, three times the configured send
        /// queue limit. With a MaxSendQueue of 100, for example, held events are released in groups
        /// of 300.
        /// </summary>
        private int _listSize = Message.Settings.Default.MaxSendQueue * 3;
        /// <summary>
        /// _lastMsgIdQueued and _lastServiceId are written by Send when a child accepts a message,
        /// and _lastMsgIdSent by OnSent on each successful send. Send compares all three to decide
        /// whether to wait.
        /// </summary>
        private int _lastMsgIdQueued = 0;
        private int _lastMsgIdSent = 0;
        private int _lastServiceId = 0;

        #region IService
        /// <summary>
        /// Queues the msg on the first registered service that accepts it. This is Asynchronous.
        /// Callers must hook up on the Sent event to find out when the message is sent.
        /// </summary>
        /// <param name="msg">Message to send down the underlying
        /// network connections</param>
        public override Boolean Send(IMessage msg)
        {
            // The whole scan, including any wait for a switch, runs under _sendLock, so concurrent
            // callers are serialized and a waiting sender blocks the others.
            lock (_sendLock)
            {
                Boolean ret = false;
                int count = Children.Count;
                for (int i = 0; i < count; i++)
                {
                    // Children that are not ISession are skipped. The first child whose Send
                    // returns true gets the message and the scan stops, so later children are not
                    // tried.
                    var session = Children[i] as ISession;

                    if (session != null)
                    {
                        if (session.Send(msg))
                        {
                            _lastMsgIdQueued = msg.MessageId;
                            _lastServiceId = session.ServiceId;
                            ret = true;
                            break;
                        }
                        else
                        {
                            // If you fail on wanting to send the correct message
                            // switching endpoints is needed and we need to sync our
                            // results.
                            // That's why we waited for acks.
                            if (_lastMsgIdQueued != msg.MessageId && _lastServiceId == session.ServiceId
                                && _lastMsgIdQueued < _lastMsgIdSent)
                            {
                                // The wait is entered only when this message differs from the last
                                // queued one, the refusing child is the one that took the last
                                // queued message, and the last queued id is below the last sent
                                // id. Otherwise the loop just tries the next child.
                                _switchingEndpoints = true;
                                if (Torleren.Platform.Logging.Logger.ShouldLog(10, Category.Network))
                                {
                                    Torleren.Platform.Logging.Logger.Trace(10, Category.Network,
                                              "HostSession.Send", this,
                                          _lastMsgIdQueued, _lastServiceId, _lastMsgIdSent);
                                }

                                // Polls every 10 ms until OnSent, running under its own lock,
                                // clears the flag. The loop then moves on to the next child rather
                                // than retrying this one.
                                while (_switchingEndpoints)
                                {
                                    if (Torleren.Platform.Logging.Logger.ShouldLog(10, Category.Network))
                                    {
                                        Torleren.Platform.Logging.Logger.Trace(10, Category.Network,
                                                  "HostSession.Send Switching Endpoints");
                                    }
                                    Thread.Sleep(10);
                                }
                            }
                        }

                    }
                }

                // False when no child accepted the message, including when Children is empty.
                return ret;
            }
        }

        /// <summary>
        /// Internal work function for Receive, used
        /// for a service to start reading from its underlying
        /// network connection.
        /// </summary>
        /// <returns>successful or unsuccessful receive</returns>
        public override Boolean Receive()
        {
            if (Torleren.Platform.Logging.Logger.ShouldLog(TraceEventType.Start, Category.Network))
            {
                Torleren.Platform.Logging.Logger.Trace(TraceEventType.Start, Category.Network,
                          "HostSession.Receive", this);
            }

            Boolean ret = false;

            // Unlike Send, the foreach casts each child to ISession, so a child of another type
            // raises InvalidCastException. The first child whose Receive returns true ends the
            // scan.
            foreach (ISession session in Children)
            {
                if (session != null)
                {
                    if (session.Receive())
                    {
                        ret = true;
                        break;
                    }
                }
            }
         
            if (Torleren.Platform.Logging.Logger.ShouldLog(TraceEventType.Stop, Category.Network))
            {
                Torleren.Platform.Logging.Logger.Trace(TraceEventType.Stop, Category.Network,
                          "HostSession.Receive", this);
            }

            return ret;
        }
        #endregion

        /* events */
        #region IService Events

        /// <summary>
        /// Occurs when an when a connection has been accepted
        /// for a service
        /// </summary>
        /// <param name="sender">network interface that sent event</param>
        /// <param name="ea">event args <see cref="SessionEventArgs"/></param>
        protected internal override void OnAccepting(Object sender, SessionEventArgs ea)
        {
            if (Torleren.Platform.Logging.Logger.ShouldLog(TraceEventType.Start, Category.Network))
            {
                Torleren.Platform.Logging.Logger.Trace(TraceEventType.Start, Category.Network,
                          "HostSession.OnAccepting", this, sender);
            }

            SessionBase session = sender as SessionBase;
            // A sender that is not a SessionBase, or null event args, skips the accept work so
            // that only the trace calls run.
            if (session != null && ea != null)
            {
                try
                {
                    int peerId = session.PeerId;
                    HostSession service = null;
                    // A peer id of 0 is rejected. The resulting SessionException is caught below
                    // and rethrown wrapped in an Error Accepting SessionException.
                    if (peerId != 0)
                    {
                        // Lookup and creation happen under the Services lock, so two connections
                        // from the same peer end up in one child HostSession rather than two.
                        lock (Services)
                        {
                            service = Services.TryGetValue(peerId) as HostSession;
                            if (service == null)
                            {
                                service = new HostSession(this, Store, Position);
                                service.PeerId = peerId;
                                AddService(service);
                            }


                            // The Contains check stops a repeated accept of the same connection
                            // from being added and registered twice.
                            if (!(service.Children).Contains(session))
                            {
                                service.Add(session);
                                service.Register(session);
                            }
                        }

                        // The base handler is raised with the per-peer HostSession as sender, not
                        // the raw connection.
                        base.OnAccepting(service, ea);
                    }
                    else
                    {
                        throw new SessionException("Invalid Peer for Host");
                    }
                }
                catch (Exception ex)
                {
                    throw new SessionException("Error Accepting", ex);
                }
            }
            if (Torleren.Platform.Logging.Logger.ShouldLog(TraceEventType.Stop, Category.Network))
            {
                Torleren.Platform.Logging.Logger.Trace(TraceEventType.Stop, Category.Network,
                          "HostSession.OnAccepting", this, sender);
            }

        }

        /// <summary>
        /// Message has been sent.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="ea">Event Args containing the single Message.</param>
        protected internal override void OnSent(Object sender, SessionEventArgs ea)
        {
            lock (_onSentLock)
            {
                if (ea.Exception == null)
                {
                    // Recorded before buffering, so Send's wait condition and the flush test below
                    // both see the newest sent id.
                    _lastMsgIdSent = ea.Message.MessageId;

                    /* Ensures Acks stay in sequence */
                    if (_switchingEndpoints)
                    {
                        // Removing an equal entry before adding keeps each event args in the
                        // buffer only once and moves it to the end.
                        if (_onSentList.Contains(ea))
                        {
                            _onSentList.Remove(ea);
                        }
                        _onSentList.Add(ea);
                        // Flushes when the last queued message has been reported sent or when the
                        // buffer reaches _listSize. Only the first case ends the switch, so a full
                        // buffer is released while buffering goes on. For example, if 42 is the
                        // last queued id, the send event for 42 releases everything held so far in
                        // one sorted batch.
                        if (_lastMsgIdSent == _lastMsgIdQueued
                            || _onSentList.Count == _listSize)
                        {
                            if (Torleren.Platform.Logging.Logger.ShouldLog(10, Category.Network))
                            {
                                Torleren.Platform.Logging.Logger.Trace(10, Category.Network,
                                          "HostSession.OnSent resetting");
                            }
                            // List.Sort relies on the default comparison of SessionEventArgs. The
                            // batch is raised with this session as sender and then cleared.
                            _onSentList.Sort();
                            foreach (var sessionEA in _onSentList)
                            {
                                base.OnSent(this, sessionEA);
                            }
                            _onSentList.Clear();
                            if (_lastMsgIdSent == _lastMsgIdQueued)
                            {
                                _switchingEndpoints = false;
                            }
                        }
                    }
                    else
                    {
                        // Outside a switch, each successful send goes straight to the base
                        // handler.
                        base.OnSent(this, ea);
                    }
                }
                else
                {
                    // A failed send is first offered to the children again. If one accepts it, no
                    // event is raised now and the outcome arrives in a later OnSent call;
                    // _lastMsgIdSent is not updated on this path.
                    if (!ReSend(ea.Message))
                    {
                        // When no child takes the message, held events are released first and the
                        // switch is ended so a waiting Send can continue. Then the failure itself
                        // is raised.
                        if (_onSentList.Count > 0)
                        {
                            if (Torleren.Platform.Logging.Logger.ShouldLog(10, Category.Network))
                            {
                                Torleren.Platform.Logging.Logger.Trace(10, Category.Network,
                                          "HostSession.OnSent resetting2");
                            }

                            _onSentList.Sort();
                            foreach (var sessionEA in _onSentList)
                            {
                                base.OnSent(this, sessionEA);
                            }
                            _onSentList.Clear();
                        }
                        _switchingEndpoints = false;

                        base.OnSent(this, ea);
                    }
                }
            }
        }

        /// <summary>
        /// Message has been received
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="ea">Event Args containing the single Message.</param>
        protected internal override void OnReceived(Object sender, SessionEventArgs ea)
        {
            lock (_onReceivedLock)
            {
                // During a switch, received messages are held as well, but this buffer is flushed
                // only when it is full; it does not track message ids.
                if (_switchingEndpoints)
                {
                    if (_onReceivedList.Contains(ea))
                    {
                        _onReceivedList.Remove(ea);
                    }
                    _onReceivedList.Add(ea);
                    if (_onReceivedList.Count == _listSize)
                    {
                        if (Torleren.Platform.Logging.Logger.ShouldLog(10, Category.Network))
                        {
                            Torleren.Platform.Logging.Logger.Trace(10, Category.Network,
                                      "HostSession.OnReceived resetting");
                        }
                        _onReceivedList.Sort();
                        foreach (var sessionEA in _onReceivedList)
                        {
                            base.OnReceived(this, sessionEA);
                        }
                        _onReceivedList.Clear();
                    }
                }
                else
                {
                    // Once switching has ended, held messages are released in sorted order before
                    // the current one. The backlog therefore waits for the next arrival.
                    if (_onReceivedList.Count > 0)
                    {
                        if (Torleren.Platform.Logging.Logger.ShouldLog(10, Category.Network))
                        {
                            Torleren.Platform.Logging.Logger.Trace(10, Category.Network,
                                      "HostSession.OnReceived resetting2");
                        }

                        _onReceivedList.Sort();
                        foreach (var sessionEA in _onReceivedList)
                        {
                            base.OnReceived(this, sessionEA);
                        }
                        _onReceivedList.Clear();
                    }

                    base.OnReceived(this, ea);
                }
            }
        }

        #endregion

        private List<SessionEventArgs> _onSentList;
        private List<SessionEventArgs> _onReceivedList;

        #region private methods

        /// <summary>
        /// Used by OnSent to retry a failed message. Like Send, it offers the message to each child
        /// in order, but it records no ids and never waits on a switch.
        /// </summary>
        private Boolean ReSend(IMessage msg)
        {
            if (Torleren.Platform.Logging.Logger.ShouldLog(TraceEventType.Start, Category.Network))
            {
                Torleren.Platform.Logging.Logger.Trace(TraceEventType.Start, Category.Network,
                          "HostSession.ReSend", this, msg);
            }

            Boolean ret = false;
          
            foreach (ISession session in Children)
            {
                if (session != null)
                {
                    if (session.Send(msg))
                    {
                        ret = true;
                        break;
                    }
                }
            }
          
            if (Torleren.Platform.Logging.Logger.ShouldLog(TraceEventType.Stop, Category.Network))
            {
                Torleren.Platform.Logging.Logger.Trace(TraceEventType.Stop, Category.Network,
                          "HostSession.ReSend", this, msg);
            }

            return ret;
        }
        #endregion

        protected override void Dispose(Boolean disposing)
        {
            try
            {
                if (Torleren.Platform.Logging.Logger.ShouldLog(TraceEventType.Resume, Category.Network))
                {
                    Torleren.Platform.Logging.Logger.Trace(TraceEventType.Resume, Category.Network,
                              "HostSession.Dispose", this);
                }

                // Delegates are removed only on an explicit dispose. Each child reaches Unregister
                // through an as cast, so a child that is not an ISession is passed as null.
                if (disposing)
                {
                    foreach (var child in Children)
                    {
                        // remove our delegates
                        Unregister(child as ISession);
                    }
                }
            }
            finally
            {
                // Runs in finally, so the base class is disposed even if unregistering a child
                // throws.
                base.Dispose(disposing);

                if (Torleren.Platform.Logging.Logger.ShouldLog(TraceEventType.Suspend, Category.Network))
                {
                    Torleren.Platform.Logging.Logger.Trace(TraceEventType.Suspend, Category.Network,
                              "HostSession.Dispose", this);
                }

            }
        }

        /// <summary>
        /// string representation of a <see cref="HostSession"/> object
        /// </summary>
        /// <returns>string representation</returns>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // Wraps the base representation, producing HostSession:[...] around it.
            sb.AppendFormat("HostSession:[{0}]", base.ToString());

            return sb.ToString();
        }
    }
}
