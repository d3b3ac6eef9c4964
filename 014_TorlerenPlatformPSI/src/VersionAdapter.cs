/*
 * Wraps a client session so that message handlers can talk to a client on another message version
 * through the ordinary session interface. A concrete adapter converts each incoming request with
 * ConvertRequest and may override Send to change outgoing messages. Every other member, event
 * subscriptions included, is forwarded unchanged to the wrapped session. PassThroughVersionAdapter
 * converts nothing, for versions whose messages match.
 */
using System;
using Torleren.Platform.Net;
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI
{
    /// <summary>
    /// Stands for a client session that speaks another message version: requests are converted
    /// on the way in, and everything a handler sends goes out through Send. The rest is the
    /// client's session.
    /// </summary>
    public abstract class VersionAdapter : ISession
    {
        /// <summary>
        /// The client's real session; all state and events come from it.
        /// </summary>
        private readonly ISession _session;

        protected VersionAdapter(ISession actualSession)
        {
            _session = actualSession;
        }

        /// <summary>
        /// Turns a request of the client's version into the form the handlers expect; it may return
        /// the same instance.
        /// </summary>
        public abstract BasePsiRequestMessage ConvertRequest(BasePsiRequestMessage request);

        /// <summary>
        /// Virtual so an adapter can rewrite replies and notifications before they reach the
        /// wrapped session; the result is the wrapped session's.
        /// </summary>
        public virtual bool Send(IMessage msg)
        {
            return _session.Send(msg);
        }

        public SessionStates State { get { return _session.State; } }
        public string Name { get { return _session.Name; } }
        public int ServiceId { get { return _session.ServiceId; } }
        public short Version { get { return _session.Version; } }

        /// <summary>
        /// Adding a handler here subscribes it on the wrapped session itself, so removing it must
        /// go through the adapter or the wrapped session.
        /// </summary>
        public event EventHandler<SessionEventArgs> ConnectedEventHandler { add { _session.ConnectedEventHandler += value; } remove { _session.ConnectedEventHandler -= value; } }
        public event EventHandler<SessionEventArgs> ConnectingEventHandler { add { _session.ConnectingEventHandler += value; } remove { _session.ConnectingEventHandler -= value; } }
        public event EventHandler<SessionEventArgs> AcceptingEventHandler { add { _session.AcceptingEventHandler += value; } remove { _session.AcceptingEventHandler -= value; } }
        public event EventHandler<SessionEventArgs> DisconnectedEventHandler { add { _session.DisconnectedEventHandler += value; } remove { _session.DisconnectedEventHandler -= value; } }
        public event EventHandler<SessionEventArgs> DisconnectingEventHandler { add { _session.DisconnectingEventHandler += value; } remove { _session.DisconnectingEventHandler -= value; } }
        public event EventHandler<SessionEventArgs> ReceivedEventHandler { add { _session.ReceivedEventHandler += value; } remove { _session.ReceivedEventHandler -= value; } }
        public event EventHandler<SessionEventArgs> SentEventHandler { add { _session.SentEventHandler += value; } remove { _session.SentEventHandler -= value; } }

        public void Listen() { _session.Listen(); }
        public void Connect() { _session.Connect(); }
        public void Disconnect() { _session.Disconnect(); }
        public bool Receive() { return _session.Receive(); }
        public void Register(ISession child) { _session.Register(child); }
        public void Unregister(ISession child) { _session.Unregister(child); }
    }

    /// <summary>
    /// Version 2 requests and replies are the same as version 1's.
    /// </summary>
    public class PassThroughVersionAdapter : VersionAdapter
    {
        public PassThroughVersionAdapter(ISession actualSession)
            : base(actualSession)
        {
        }

        public override BasePsiRequestMessage ConvertRequest(BasePsiRequestMessage request)
        {
            // The same instance is returned, so the handler sees the client's own request object.
            return request;
        }
    }
}
