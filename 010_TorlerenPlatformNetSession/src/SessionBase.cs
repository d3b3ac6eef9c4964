/*
 * Supplies the shared body of every session: identity from a wrapped cache item, a unique ItemId,
 * children ordered by Position, the services of a listener, and the seven session events.
 * Subclasses implement Listen, Connect, Disconnect, Receive and Send, and report through the
 * protected On* methods, each of which updates what it must and re-raises the event on this
 * session with the original sender. Register hooks a child's events to these same On* methods, so
 * events climb the tree one parent at a time and overrides such as BroadcastSession's see them.
 * Dispose runs Cleanup, then disposes children and services from snapshot copies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace Torleren.Platform.Net.Session
{
    /// <summary>
    /// How a session came to be: made to connect, made to listen, or accepted by a listener.
    /// </summary>
    public enum SessionTypes
    {
        Connect,
        Listen,
        Accept
    }

    /// <summary>
    /// The core of every session: a node of the session tree that stands for one cache item (its
    /// name, tag and properties), holds child sessions ordered by priority (Position) and the
    /// services (accepted sessions) of a listener keyed by peer, and raises the session events.
    /// A parent takes a child's events through Register.
    /// </summary>
    public abstract class SessionBase : ISession, ICacheItem
    {
        /// <summary>
        /// Shared by all sessions; Interlocked.Increment gives each instance a distinct id, 1 for
        /// the first, even when sessions are made on several threads.
        /// </summary>
        private static int _lastItemId;

        private readonly ICacheItem _item;
        private readonly ICacheStore _store;
        private readonly int _priority;
        private readonly int _itemId = Interlocked.Increment(ref _lastItemId);
        /// <summary>
        /// Children are found by ItemId and services by PeerId when TryGetValue is called on the
        /// collection.
        /// </summary>
        private readonly SessionCollection _children = new SessionCollection(s => s.ItemId);
        private readonly SessionCollection _services = new SessionCollection(s => s.PeerId);
        private ICacheItem _parent;

        /// <summary>
        /// A listening session gets SessionType Listen and any other gets Connect; the accept
        /// constructor then replaces it with Accept.
        /// </summary>
        protected SessionBase(ICacheItem item, ICacheStore store, bool isListener, int priority)
        {
            _item = item;
            _store = store;
            _priority = priority;
            IsListener = isListener;
            SessionType = isListener ? SessionTypes.Listen : SessionTypes.Connect;
        }

        /// <summary>
        /// A session accepted by <paramref name="listener"/>.
        /// </summary>
        protected SessionBase(ICacheItem item, ICacheStore store, SessionBase listener, int priority)
            : this(item, store, false, priority)
        {
            // The chained constructor ran with isListener false, so an accepted session never
            // counts as a listener itself.
            Listener = listener;
            SessionType = SessionTypes.Accept;
        }

        protected SessionBase(ICacheItem item, ICacheStore store, int priority)
            : this(item, store, false, priority)
        {
        }

        /// <summary>
        /// State is kept by the subclass, RequestedState records the last Listen, Connect or
        /// Disconnect request, and ReportedState follows the last Connected or Disconnected event
        /// passed through this session, its own or a registered child's.
        /// </summary>
        public SessionStates State { get; protected set; }

        public SessionStates RequestedState { get; protected set; }

        public SessionStates ReportedState { get; protected set; }

        public bool IsListener { get; private set; }

        public SessionBase Listener { get; private set; }

        public SessionTypes SessionType { get; private set; }

        /// <summary>
        /// The store id of the peer's end, taken from its identify message.
        /// </summary>
        public int PeerId { get; protected set; }

        /// <summary>
        /// Sessions accepted by this listener; TryGetValue finds one by PeerId.
        /// </summary>
        public IReadOnlyCollection<ICacheItem> Services
        {
            // The collection is live, but enumerating it walks a copy taken under its lock.
            get { return _services; }
        }

        /// <summary>
        /// A listener calls this when it accepts a connection; an accepted TcpipSession takes
        /// itself out through RemoveService when it closes.
        /// </summary>
        protected void AddService(SessionBase service)
        {
            _services.Add(service);
        }

        protected void RemoveService(SessionBase service)
        {
            _services.Remove(service);
        }

        #region ISession

        public string Name
        {
            get { return _item.Name; }
        }

        public int ServiceId
        {
            // Returns the same per-instance counter as ItemId.
            get { return _itemId; }
        }

        public short Version
        {
            get { return 1; }
        }

        public event EventHandler<SessionEventArgs> ConnectedEventHandler;
        public event EventHandler<SessionEventArgs> ConnectingEventHandler;
        public event EventHandler<SessionEventArgs> AcceptingEventHandler;
        public event EventHandler<SessionEventArgs> DisconnectedEventHandler;
        public event EventHandler<SessionEventArgs> DisconnectingEventHandler;
        public event EventHandler<SessionEventArgs> ReceivedEventHandler;
        public event EventHandler<SessionEventArgs> SentEventHandler;

        public abstract void Listen();

        public abstract void Connect();

        public abstract void Disconnect();

        public abstract bool Receive();

        public abstract bool Send(IMessage msg);

        /// <summary>
        /// Routes the events of <paramref name="child"/> through this session's handlers.
        /// </summary>
        public void Register(ISession child)
        {
            // Registering the same child twice subscribes each handler twice, so every event would
            // reach this session twice; each Unregister call removes one subscription.
            if (child == null)
                return;
            child.ConnectedEventHandler += OnConnected;
            child.ConnectingEventHandler += OnConnecting;
            child.AcceptingEventHandler += OnAccepting;
            child.DisconnectedEventHandler += OnDisconnected;
            child.DisconnectingEventHandler += OnDisconnecting;
            child.ReceivedEventHandler += OnReceived;
            child.SentEventHandler += OnSent;
        }

        public void Unregister(ISession child)
        {
            if (child == null)
                return;
            child.ConnectedEventHandler -= OnConnected;
            child.ConnectingEventHandler -= OnConnecting;
            child.AcceptingEventHandler -= OnAccepting;
            child.DisconnectedEventHandler -= OnDisconnected;
            child.DisconnectingEventHandler -= OnDisconnecting;
            child.ReceivedEventHandler -= OnReceived;
            child.SentEventHandler -= OnSent;
        }

        #endregion

        #region Events

        protected internal virtual void OnConnecting(object sender, SessionEventArgs ea)
        {
            Raise(ConnectingEventHandler, sender, ea);
        }

        protected internal virtual void OnConnected(object sender, SessionEventArgs ea)
        {
            // Set before raising, so handlers already see the new ReportedState.
            ReportedState = SessionStates.Connected;
            Raise(ConnectedEventHandler, sender, ea);
        }

        protected internal virtual void OnAccepting(object sender, SessionEventArgs ea)
        {
            Raise(AcceptingEventHandler, sender, ea);
        }

        protected internal virtual void OnDisconnecting(object sender, SessionEventArgs ea)
        {
            Raise(DisconnectingEventHandler, sender, ea);
        }

        protected internal virtual void OnDisconnected(object sender, SessionEventArgs ea)
        {
            ReportedState = SessionStates.Disconnected;
            Raise(DisconnectedEventHandler, sender, ea);
        }

        protected internal virtual void OnReceived(object sender, SessionEventArgs ea)
        {
            Raise(ReceivedEventHandler, sender, ea);
        }

        protected internal virtual void OnSent(object sender, SessionEventArgs ea)
        {
            Raise(SentEventHandler, sender, ea);
        }

        private static void Raise(EventHandler<SessionEventArgs> handler, object sender, SessionEventArgs ea)
        {
            // With no subscriber the event is dropped; the sender passed on stays the session that
            // first raised it, not this one.
            if (handler != null)
                handler(sender, ea);
        }

        #endregion

        #region ICacheItem

        public ICacheStore Store
        {
            get { return _store; }
        }

        public ICacheItem Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// The item is placed by Position and this session becomes its Parent; the collection does
        /// not reject an item already present.
        /// </summary>
        public void Add(ICacheItem item)
        {
            _children.Add(item);
            item.Parent = this;
        }

        public void Remove(ICacheItem item)
        {
            // Remove leaves the item's Parent as it was.
            _children.Remove(item);
        }

        public IReadOnlyCollection<ICacheItem> Children
        {
            get { return _children; }
        }

        public string Tag
        {
            get { return _item.Tag; }
        }

        public Dictionary<string, string> Properties
        {
            get { return _item.Properties; }
        }

        public string FullName
        {
            get { return _item.FullName; }
        }

        public int ItemId
        {
            get { return _itemId; }
        }

        /// <summary>
        /// The priority the session was made with; children are kept in this order.
        /// </summary>
        public int Position
        {
            get { return _priority; }
        }

        public int Compare(ICacheItem x, ICacheItem y)
        {
            // Orders by Position alone, so two items with equal priority compare as 0.
            return x.Position.CompareTo(y.Position);
        }

        public int CompareTo(ICacheItem other)
        {
            return Compare(this, other);
        }

        #endregion

        /// <summary>
        /// Releases what the session holds open; called once on Dispose.
        /// </summary>
        protected virtual void Cleanup()
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Cleanup runs before the children so a subclass can close its own connection first. The
        /// loops go over copies because disposing a session can change these collections, as an
        /// accepted TcpipSession removes itself from its listener's services when it closes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Cleanup();
                foreach (ICacheItem child in _children.ToArray())
                    child.Dispose();
                foreach (ICacheItem service in _services.ToArray())
                    service.Dispose();
            }
        }

        public override string ToString()
        {
            // Formats as Tag, a colon, FullName, a space and State.
            return string.Format("{0}:{1} {2}", Tag, FullName, State);
        }

        /// <summary>
        /// Sessions in priority order (stable), found by the key that the owner gives.
        /// </summary>
        private sealed class SessionCollection : IReadOnlyCollection<ICacheItem>
        {
            private readonly List<ICacheItem> _items = new List<ICacheItem>();
            private readonly Func<SessionBase, int> _key;

            internal SessionCollection(Func<SessionBase, int> key)
            {
                _key = key;
            }

            internal void Add(ICacheItem item)
            {
                // Every member locks the list, so items can be added and removed from several
                // threads.
                lock (_items)
                {
                    // Inserts after the last item whose Position is not greater, keeping equal
                    // priorities in arrival order: adding 3 to positions 1,3,5 finds index 1 and
                    // gives 1,3,3new,5. An empty list, or a Position below all others, gives index
                    // -1 and an insert at the front.
                    int index = _items.FindLastIndex(i => i.Position <= item.Position);
                    _items.Insert(index + 1, item);
                }
            }

            internal void Remove(ICacheItem item)
            {
                lock (_items)
                    _items.Remove(item);
            }

            internal ICacheItem[] ToArray()
            {
                lock (_items)
                    return _items.ToArray();
            }

            public int Count
            {
                get { lock (_items) return _items.Count; }
            }

            public ICacheItem this[int index]
            {
                get { lock (_items) return _items[index]; }
            }

            public ICacheItem TryGetValue(int itemId)
            {
                // Only SessionBase items can match; the key function picks ItemId or PeerId, and
                // the first match in priority order wins, or null when none does.
                lock (_items)
                    return _items.Find(i => i is SessionBase && _key((SessionBase)i) == itemId);
            }

            public bool Contains(ICacheItem item)
            {
                lock (_items)
                    return _items.Contains(item);
            }

            public void ForEach(Action<ICacheItem> action)
            {
                // Runs the action over a copy, so the action may add or remove items.
                foreach (ICacheItem item in ToArray())
                    action(item);
            }

            public IEnumerator<ICacheItem> GetEnumerator()
            {
                // Enumerates a copy taken under the lock, so changes made while enumerating are
                // not seen.
                return ((IEnumerable<ICacheItem>)ToArray()).GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
