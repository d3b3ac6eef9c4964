/*
 * SessionProxy wraps an ISession and moves every session event onto a task queue, where it tracks
 * connection state, routes received messages to handlers chosen by their runtime type, matches
 * async replies to the tasks that sent them, and holds one authenticator per credential type.
 * Attach subscribes to the session's events and asks for the session's properties. Each event then
 * becomes a Task on _taskQueue, and the private handlers run there. Until HandleAttachComplete
 * sets _isAttached, the state handlers return early and received batches wait in _pendingMessages.
 * Pending async requests live in _taskInSession, keyed by TaskId, until a reply, a cancel, a
 * disconnect or Detach removes them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Torleren.Platform.Logging;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport.Authentication;

namespace Torleren.Platform.Transport
{
    public class SessionProxy
    {
        #region Fields
        /// <summary>
        /// The wrapped session. Sends, message ids, user references and attach data all come from
        /// it.
        /// </summary>
        private ISession _session;
        /// <summary>
        /// Outstanding async requests, keyed by message TaskId. An entry leaves when its reply is
        /// processed, its task is canceled, its context is cancelled, or the session disconnects or
        /// detaches.
        /// </summary>
        private readonly Dictionary<long, AsyncRequestTaskContext> _taskInSession;
        /// <summary>
        /// Every event handler and every task-completion callback registered here runs on this
        /// queue, so state changes happen in queue order.
        /// </summary>
        private ITaskQueue _taskQueue;
        /// <summary>
        /// One handler per exact message type. Dictionary.Add throws on a second registration for
        /// the same type. Lookup uses GetType(), so a handler registered for a base type never sees
        /// derived messages.
        /// </summary>
        private Dictionary<Type, ReceivedUserMessageHandler> _receivedMessageHandlers;

        private ConnectionState _state;
        /// <summary>
        /// Only HandleAttachComplete sets this to true. While it is false, the connect, disconnect
        /// and authentication handlers do nothing and received batches are buffered.
        /// </summary>
        private bool _isAttached;
        private MessageVersion _messageVersion;
        private IList<MessageFilter> _messageFilters;
        /// <summary>
        /// Batches that arrived before attach completed, kept in arrival order.
        /// </summary>
        private Queue<Queue<KeyValuePair<IMessage, IUser>>> _pendingMessages;
        private SessionAuthenticationLevel _authenticationLevel;
        /// <summary>
        /// Holds at most one authenticator per credential type, because SetAuthenticator only adds
        /// when none of that type is present.
        /// </summary>
        private readonly List<IAuthenticator> _authenticators;
        /// <summary>
        /// Stored as Delegate so that handlers for different credential types can share one list.
        /// Dispatch picks out the matching type with OfType.
        /// </summary>
        private readonly List<Delegate> _authenticationCompletedEventHandlers;

        #endregion

        #region Public API

        /// <summary>
        /// Starts detached, Disconnected and at Invalid authentication. Nothing is subscribed to
        /// the session until Attach is called.
        /// </summary>
        public SessionProxy(ISession session, ITaskQueue taskQueue)
        {
            _session = session;
            _authenticationLevel = SessionAuthenticationLevel.Invalid;
            _state = ConnectionState.Disconnected;
            _isAttached = false;
            _taskInSession = new Dictionary<long, AsyncRequestTaskContext>();
            _pendingMessages = new Queue<Queue<KeyValuePair<IMessage, IUser>>>();

            _taskQueue = taskQueue;

            _receivedMessageHandlers =
                new Dictionary<Type, ReceivedUserMessageHandler>();

            HighWaterMarkReached = false;

            _authenticators = new List<IAuthenticator>();
            _authenticationCompletedEventHandlers = new List<Delegate>();
        }

        public ConnectionState State
        {
            get { return _state; }
        }

        /// <summary>
        /// _messageVersion is only set by the connected handler. It is hidden whenever the state is
        /// not Connected, so a stale value from an earlier connection is never returned.
        /// </summary>
        public MessageVersion MessageVersion
        {
            get
            {
                if(_state != ConnectionState.Connected) 
                    throw new InvalidOperationException("Protocol Version undefined when not in connected state. Current state is " + _state);

                return _messageVersion;
            }
        }

        public ISession Session
        {
            get { return _session; }
        }

        /// <summary>
        /// The setter writes to the session, not to _authenticationLevel. The getter changes only
        /// after the session raises AuthenticationChanged and that queued task runs, so a read
        /// straight after a set can still return the old level.
        /// </summary>
        public SessionAuthenticationLevel AuthenticationLevel
        {
            get { return _authenticationLevel; }
            set { _session.AuthenticationLevel = value; }
        }

        public string RemoteAddress
        {
            get; private set;
        }
            
        public bool HighWaterMarkReached
        {
            get; private set;
        }

        public void Send(IMessage message)
        {
            Send(message, null);
        }
        /// <summary>
        /// A null user is allowed; the one-argument overload passes null.
        /// </summary>
        public void Send(IMessage message, IUser user)
        {
            if (State != ConnectionState.Connected)
                throw new InvalidOperationException(
                    "Cannot send messages on a disconnected session");

            const bool safe = false;
            _session.Send(message, safe, user);
        }

        public void RemoveUserReference(IUser user)
        {
            _session.RemoveUserReference(user);
        }

        public void SendAsyncRequest(IAsyncMessage message, ITask task, AsyncMessageDisconnectHandler disconnectHandler)
        {
            SendAsyncRequest(message, task, disconnectHandler, null);
        }

        public void SendAsyncRequest(IAsyncMessage message, ITask task, AsyncMessageDisconnectHandler disconnectHandler, IUser user)
        {
            SendAsyncRequest(message, task, disconnectHandler, user, null);
        }

        /// <summary>
        /// Send runs first, so a disconnected session throws before anything is recorded. The
        /// TaskId must not already be pending, or Add throws after the message has gone out.
        /// </summary>
        public void SendAsyncRequest(IAsyncMessage message, ITask task, AsyncMessageDisconnectHandler disconnectHandler, IUser user, object context)
        {
            Send(message, user);
            AsyncRequestTaskContext taskContext = new AsyncRequestTaskContext(task, disconnectHandler, context);
            _taskInSession.Add(message.TaskId, taskContext);

            // If the originating task is canceled, its entry is dropped. A reply arriving later is
            // then processed with a null originating task.
            task.Completed.Register(_taskQueue, t =>
            {
                if (t.IsCanceled)
                {
                    CancelPendingAsyncRequest(message.TaskId);
                }
            }, true);
        }

        /// <summary>
        /// The three-argument handler is wrapped in a lambda that ignores the user, so both handler
        /// kinds fit one dictionary.
        /// </summary>
        public virtual void RegisterReceivedMessageHandler(Type replyMessageType, ReceivedMessageHandler receivedMessageHandler)
        {
            _receivedMessageHandlers.Add(replyMessageType,
                (sender, message, originatingTask, user) => receivedMessageHandler(sender, message, originatingTask));
        }

        public virtual void RegisterReceivedUserMessageHandler(Type replyMessageType, ReceivedUserMessageHandler receivedMessageHandler)
        {
            _receivedMessageHandlers.Add(replyMessageType, receivedMessageHandler);
        }

        /// <summary>
        /// Returns null when no handler is registered for that exact type.
        /// </summary>
        public virtual ReceivedUserMessageHandler GetMessageHandler(Type messageType)
        {
            ReceivedUserMessageHandler messageHandler;

            _receivedMessageHandlers.TryGetValue(messageType, out messageHandler);

            return messageHandler;
        }

        public virtual void UnregisterReceivedMessageHandler(Type replyMessageType)
        {
            _receivedMessageHandlers.Remove(replyMessageType);
        }

        /// <summary>
        /// Each dispatch-table method is bound to obj by its parameter count: three makes a
        /// ReceivedMessageHandler, four a ReceivedUserMessageHandler. Any other count throws, and
        /// the entries already added stay registered. CreateDelegate throws if the method does not
        /// match the delegate signature.
        /// </summary>
        public void RegisterMessageDispatcher<T>(T obj, MessageDispatcher<T> dispatcher)
        {
            foreach (KeyValuePair<Type, MethodInfo> kvp in dispatcher.DispatchTable)
            {
                if (kvp.Value.GetParameters().Length == 3)
                {
                    var typedHandler = (ReceivedMessageHandler)Delegate.CreateDelegate(typeof(ReceivedMessageHandler),
                                                                                       obj, kvp.Value);
                    _receivedMessageHandlers.Add(kvp.Key,
                        (sender, message, originatingTask, user) => typedHandler(sender, message, originatingTask));
                }
                else if (kvp.Value.GetParameters().Length == 4)
                {
                    var typedHandler = (ReceivedUserMessageHandler)Delegate.CreateDelegate(typeof(ReceivedUserMessageHandler),
                                                                                       obj, kvp.Value);
                    _receivedMessageHandlers.Add(kvp.Key, typedHandler);
                }
                else
                {
                    throw new InvalidOperationException("Unsupported method signature in dispatcher, cannot register");
                }
            }
        }

        /// <summary>
        /// Removes by type alone, so it also removes a handler for that type that was registered
        /// some other way.
        /// </summary>
        public void UnRegisterMessageDispatcher<T>(MessageDispatcher<T> dispatcher)
        {
            if (dispatcher.DispatchTable.Count > 0)
            {
                foreach (Type type in dispatcher.DispatchTable.Keys)
                {
                    _receivedMessageHandlers.Remove(type);
                }
            }
        }

        /// <summary>
        /// Removes every pending request whose stored context is the same object as context. Their
        /// disconnect handlers are not called. ToList materialises the keys first, because removing
        /// from a dictionary while enumerating it throws.
        /// </summary>
        public void CancelPendingAsyncRequests(object context)
        {
            _taskInSession.Where(kvp => kvp.Value.SafeToRemove(context)).Select(kvp => kvp.Key).ToList().ForEach(taskId => _taskInSession.Remove(taskId));
        }

        public void RegisterAuthenticationCompletedEventHandler<TCredential>(Action<SessionProxy, AuthenticationCompletedEventArgs<TCredential>> eventHandler) where TCredential : ICredential, new()
        {
            _authenticationCompletedEventHandlers.Add(new AuthenticationCompletedEventHandler<TCredential>(eventHandler));
        }

        /// <summary>
        /// Looks for an equal wrapper among the handlers for this credential type. If none is
        /// found, nothing happens.
        /// </summary>
        public void UnRegisterAuthenticationCompletedEventHandler<TCredential>(Action<SessionProxy, AuthenticationCompletedEventArgs<TCredential>> eventHandler) where TCredential : ICredential, new()
        {
            AuthenticationCompletedEventHandler<TCredential> eh = new AuthenticationCompletedEventHandler<TCredential>(eventHandler);
            AuthenticationCompletedEventHandler<TCredential> foundHandler = _authenticationCompletedEventHandlers.OfType<AuthenticationCompletedEventHandler<TCredential>>().FirstOrDefault(e => e == eh);

            if (foundHandler != null)
            {
                _authenticationCompletedEventHandlers.Remove(foundHandler);
            }
        }

        /// <summary>
        /// The properties task completes on _taskQueue in HandleAttachComplete. Events that arrive
        /// before then are queued but ignored, except received batches, which are buffered.
        /// </summary>
        public virtual void Attach()
        {
            _session.Connected += HandleConnectedEvent;
            _session.ConnectFailed += HandleConnectFailedEvent;
            _session.Disconnected += HandleDisconnectedEvent;
            _session.Received += HandleReceivedEvent;
            _session.AuthenticationChanged += HandleAuthenticationChangedEvent;
            _session.HighWaterMark += HandleHighWaterMarkEvent;
            _session.LowWaterMark += HandleLowWaterMarkEvent;

            Task<SessionAttachData> task = _session.GetSessionProperties();
            task.Completed.Register(_taskQueue, HandleAttachComplete);
            task.Enqueue();
        }

        /// <summary>
        /// Resets everything tied to the connection. Pending async requests are dropped without
        /// calling their disconnect handlers. Message handlers and filters are cleared and must be
        /// registered again. Authenticators, authentication-completed handlers and
        /// _authenticationLevel are left as they are. Batches received after this point are
        /// buffered, because _isAttached is false.
        /// </summary>
        public virtual void Detach()
        {
            _session.Connected -= HandleConnectedEvent;
            _session.ConnectFailed -= HandleConnectFailedEvent;
            _session.Disconnected -= HandleDisconnectedEvent;
            _session.Received -= HandleReceivedEvent;
            _session.AuthenticationChanged -= HandleAuthenticationChangedEvent;
            _session.HighWaterMark -= HandleHighWaterMarkEvent;
            _session.LowWaterMark -= HandleLowWaterMarkEvent;

            _isAttached = false;
            HighWaterMarkReached = false;
            _receivedMessageHandlers.Clear();
            _pendingMessages.Clear();
            _taskInSession.Clear();
            if (_messageFilters != null)
            {
                _messageFilters.Clear();
            }
            RemoteAddress = null;
            _state = ConnectionState.Disconnected;
        }

        /// <summary>
        /// When an authenticator for TCredential already exists, userValidator is ignored. If the
        /// factory returns null, nothing is stored.
        /// </summary>
        public void SetAuthenticator<TCredential>(IUserValidator<TCredential> userValidator) where TCredential : ICredential, new()
        {
            IAuthenticator<TCredential> authenticator = _authenticators.OfType<IAuthenticator<TCredential>>().FirstOrDefault();
            if (authenticator == null)
            {
                authenticator = AuthenticatorFactory.GetAuthenticatorFactory<TCredential>().CreateAuthenticator(new TransportWrapper<TCredential>(this), userValidator);
                if (authenticator != null)
                {
                    _authenticators.Add(authenticator);
                }
            }
        }

        /// <summary>
        /// The authenticator is taken out of the list before it is disposed. Setting the local to
        /// null has no effect on the stored state.
        /// </summary>
        public void RemoveAuthenticator<TCredential>() where TCredential : ICredential, new()
        {
            IAuthenticator<TCredential> authenticator = _authenticators.OfType<IAuthenticator<TCredential>>().FirstOrDefault();
            if (authenticator != null)
            {
                _authenticators.Remove(authenticator);
                authenticator.Dispose();
                authenticator = null;
            }
        }

        /// <summary>
        /// On a server with no authenticator for TCredential this returns null. On a client, one is
        /// created with a null validator.
        /// </summary>
        public IAuthenticator<TCredential> GetAuthenticator<TCredential>() where TCredential : ICredential, new()
        {
            IAuthenticator<TCredential> authenticator = _authenticators.OfType<IAuthenticator<TCredential>>().FirstOrDefault();

            // if omitted, server assumes this security type, set the credential type so the exchange can start (since we don't know which authenticator at this stage)
            if (authenticator == null && !_session.IsServer)
            {
                SetAuthenticator<TCredential>(null);
                return _authenticators.OfType<IAuthenticator<TCredential>>().FirstOrDefault();
            }

            return authenticator;
        }

        public long NextMessageId()
        {
            return _session.NextMessageId();
        }

        /// <summary>
        /// Filters run in registration order. Adding the same filter twice makes it run twice per
        /// message.
        /// </summary>
        public void RegisterMessageFilter(MessageFilter messageFilter)
        {
            if (_messageFilters == null)
            {
                _messageFilters = new List<MessageFilter>();
            }

            _messageFilters.Add(messageFilter);
        }

        public void UnRegisterMessageFilter(MessageFilter messageFilter)
        {
            if (_messageFilters != null)
            {
                _messageFilters.Remove(messageFilter);
            }
        }

        /// <summary>
        /// Completion is marshalled onto the queue with Authenticated level; the anonymous variant
        /// below uses Anonymous.
        /// </summary>
        public void OnAuthenticationCompleted<TCredential>(IUserInfo<TCredential> userInfo) where TCredential : ICredential, new()
        {
            HandleAuthenticationCompletedEvent(userInfo, false);
        }

        public void OnAuthenticateAnonymousCompleted<TCredential>(IUserInfo<TCredential> userInfo) where TCredential : ICredential, new()
        {
            HandleAuthenticationCompletedEvent(userInfo, true);
        }

        /// <summary>
        /// A failure reaches the same handler list with Invalid level.
        /// </summary>
        public void OnAuthenticationFailed<TCredential>(IUserInfo<TCredential> userInfo) where TCredential : ICredential, new()
        {
            HandleAuthenticationFailedEvent(userInfo);
        }

        #endregion

        #region Protected API

        protected ITaskQueue TaskQueue
        {
            get { return _taskQueue; }
        }

        #endregion


        #region Forwarding

        /// <summary>
        /// Records what one pending async request needs: the task to hand to reply handlers, a
        /// disconnect callback, and an optional context used for bulk cancellation.
        /// </summary>
        private class AsyncRequestTaskContext
        {
            private readonly AsyncMessageDisconnectHandler disconnectHandler;
            private readonly object userContext;

            public AsyncRequestTaskContext(ITask task, AsyncMessageDisconnectHandler handler, object context)
            {
                this.OriginatingTask = task;
                this.disconnectHandler = handler;
                this.userContext = context;
            }

            public ITask OriginatingTask { get; private set; }

            /// <summary>
            /// The handler is called without a null check, so SendAsyncRequest needs a non-null
            /// disconnectHandler for any request that may still be pending at disconnect.
            /// </summary>
            public void CallDisconnectHandler()
            {
                this.disconnectHandler(OriginatingTask);
            }

            /// <summary>
            /// A request registered with a null context never matches, so
            /// CancelPendingAsyncRequests(null) removes nothing. Otherwise the check is reference
            /// equality on object.
            /// </summary>
            public bool SafeToRemove(object contextToCheck)
            {
                if (userContext == null) return false;

                return contextToCheck == userContext;
            }
        }

        /// <summary>
        /// These internal handlers run on the session's thread. Each only enqueues a Task, so the
        /// shared state is touched only on _taskQueue.
        /// </summary>
        internal void HandleDisconnectedEvent(ISession sender)
        {
            Task task = new Task(_taskQueue, atask => HandleDisconnectedEvent());
            task.Enqueue();
        }

        internal void HandleConnectedEvent(ISession sender, MessageVersion version)
        {
            Task task = new Task(_taskQueue, atask => HandleConnectedEvent(version));
            task.Enqueue();
        }

        internal void HandleConnectFailedEvent(ISession sender)
        {
            Task task = new Task(_taskQueue, atask => HandleConnectFailedEvent());
            task.Enqueue();
        }

        /// <summary>
        /// The batch is copied into a new Queue, so later changes by the session to its own queue
        /// do not reach the copy that is processed.
        /// </summary>
        internal void HandleReceivedEvent(ISession sender, Queue<KeyValuePair<IMessage, IUser>> messages)
        {
            Task<Queue<KeyValuePair<IMessage, IUser>>> task = new Task<Queue<KeyValuePair<IMessage, IUser>>>(
                new Queue<KeyValuePair<IMessage, IUser>>(messages),
                _taskQueue,
                HandleReceivedEvent);
            task.Enqueue();
        }

        internal void HandleAuthenticationChangedEvent(ISession sender, SessionAuthenticationLevel level)
        {
            Task task = new Task(_taskQueue, atask => HandleAuthenticationChangedEvent(level));
            task.Enqueue();
        }

        /// <summary>
        /// Unlike the connect and disconnect handlers, the water-mark handlers do not check
        /// _isAttached. The flag is set before listeners are raised, so they can read it.
        /// </summary>
        internal void HandleHighWaterMarkEvent(ISession sender)
        {
            Task task = new Task(_taskQueue, atask => {
                HighWaterMarkReached = true;

                if(HighWaterMark != null)
                    HighWaterMark(this);
             });
           
            task.Enqueue();
        }

        internal void HandleLowWaterMarkEvent(ISession sender)
        {
            Task task = new Task(_taskQueue, atask => {
                HighWaterMarkReached = false;

                if(LowWaterMark != null)
                    LowWaterMark(this);
            });

            task.Enqueue();
        }

        /// <summary>
        /// ToList snapshots the handler list, so a handler may unregister while dispatch is
        /// running. Only handlers registered for the same TCredential are invoked.
        /// </summary>
        private void HandleAuthenticationCompletedEvent<TCredential>(IUserInfo<TCredential> userInfo, bool isAnonymous) where TCredential : ICredential, new()
        {
            Task task = new Task(_taskQueue, atask =>
            {
                AuthenticationCompletedEventArgs<TCredential> ea = new AuthenticationCompletedEventArgs<TCredential>(isAnonymous ? SessionAuthenticationLevel.Anonymous : SessionAuthenticationLevel.Authenticated, userInfo);

                foreach (AuthenticationCompletedEventHandler<TCredential> eventHandler in _authenticationCompletedEventHandlers.ToList().OfType<AuthenticationCompletedEventHandler<TCredential>>())
                {
                    eventHandler(this, ea);
                }
            });
            task.Enqueue();
        }

        private void HandleAuthenticationFailedEvent<TCredential>(IUserInfo<TCredential> userInfo) where TCredential : ICredential, new()
        {
            Task task = new Task(_taskQueue, atask =>
            {
                AuthenticationCompletedEventArgs<TCredential> ea = new AuthenticationCompletedEventArgs<TCredential>(SessionAuthenticationLevel.Invalid, userInfo);

                foreach (AuthenticationCompletedEventHandler<TCredential> eventHandler in _authenticationCompletedEventHandlers.ToList().OfType<AuthenticationCompletedEventHandler<TCredential>>())
                {
                    eventHandler(this, ea);
                }
            });
            task.Enqueue();
        }

        public event SessionClientEventHandler Connected;
        public event SessionClientEventHandler ConnectFailed;
        public event SessionClientEventHandler Disconnected;
        public event SessionClientEventHandler AuthenticationChanged;
        public event SessionClientEventHandler HighWaterMark;
        public event SessionClientEventHandler LowWaterMark;

        /// <summary>
        /// Holds the received messages back until attached, otherwise processes them.
        /// </summary>
        private void HandleReceivedEvent(Task<Queue<KeyValuePair<IMessage, IUser>>> taskInstance)
        {
            if (!_isAttached)
            {
                // The buffered batch stays here until attach completes in the Connected state. A
                // disconnect or Detach clears it unprocessed.
                _pendingMessages.Enqueue(taskInstance.Prop1);
                return;
            }
            ProcessMessages(taskInstance.Prop1);
        }

        /// <summary>
        /// For each message, an async reply first claims its pending entry. Then every filter runs,
        /// because there is no early exit. The type handler runs only if no filter returned true.
        /// For example, with two filters where the first returns true, the second still runs and
        /// the handler is skipped. An exception is logged and processing moves on to the next
        /// message.
        /// </summary>
        private void ProcessMessages(Queue<KeyValuePair<IMessage, IUser>> messages)
        {
            //Process each message, don't rethrow exceptions caused by individual messages.
            foreach (KeyValuePair<IMessage, IUser> kvp in messages)
            {
                try
                {
                    Type messageType = kvp.Key.GetType();

                    ReceivedUserMessageHandler handler = null;
                    ITask originatingTask = null;
                    IAsyncMessage asyncMessage = kvp.Key as IAsyncMessage;

                    AsyncRequestTaskContext taskContext;
                    // The entry is removed before filters and the handler run. The request
                    // therefore counts as answered even if a filter consumes the reply or the
                    // handler throws.
                    if (asyncMessage != null && _taskInSession.TryGetValue(asyncMessage.TaskId, out taskContext))
                    {
                        originatingTask = taskContext.OriginatingTask;
                        _taskInSession.Remove(asyncMessage.TaskId);
                    }

                    bool filterHandled = false;
                    if (_messageFilters != null)
                    {
                        // Invoke each filter in turn, if one handles the message return rather
                        // than passing to the registered message handler.
                        foreach (MessageFilter messageFilter in _messageFilters)
                        {
                            bool filterResult = messageFilter(this, kvp.Key, originatingTask);
                            if (filterResult == true)
                            {
                                filterHandled = true;
                            }
                        }
                    }

                    if (!filterHandled &&
                        _receivedMessageHandlers.TryGetValue(messageType, out handler))
                    {
                        // there is a handler for this message type.
                        handler(this, kvp.Key, originatingTask, kvp.Value);
                    }
                }
                catch (Exception ex)
                {
                    if (Logger.ShouldLog(LogCategories.Warning, TraceEventType.Error, "Transport"))
                    {
                        Logger.Write("SessionProxy.HandleReceivedEvent, Failed to process a message. " + ex.ToString(), LogCategories.Warning, TraceEventType.Error, "Transport");
                    }
                }
            }
        }
        /// <summary>
        /// State and version are set before listeners are raised, so MessageVersion can be read
        /// inside a Connected handler.
        /// </summary>
        private void HandleConnectedEvent(MessageVersion version)
        {
            if (!_isAttached)
                return;

            _state = ConnectionState.Connected;
            _messageVersion = version;

            SessionClientEventHandler handler = Connected;
            if (handler != null)
            {
                handler(this);
            }
        }

        private void HandleConnectFailedEvent()
        {
            if (!_isAttached)
                return;

            _state = ConnectionState.Disconnected;

            SessionClientEventHandler handler = ConnectFailed;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Listeners receive Disconnected before each pending request's disconnect handler runs.
        /// Both happen before buffered batches are discarded.
        /// </summary>
        private void HandleDisconnectedEvent()
        {
            if (!_isAttached)
                return;

            HighWaterMarkReached = false;
            _state = ConnectionState.Disconnected;
            _authenticationLevel = SessionAuthenticationLevel.Invalid;

            SessionClientEventHandler handler = Disconnected;
            if (handler != null)
            {
                handler(this);
            }

            // Cancel any outstanding asyncRequest handle events.
            if (_taskInSession.Count > 0)
            {
                // The snapshot keeps enumeration valid if a disconnect handler changes
                // _taskInSession, for example through CancelPendingAsyncRequests.
                _taskInSession.Values.ToList().ForEach(taskContext => taskContext.CallDisconnectHandler());
                _taskInSession.Clear();
            }

            _pendingMessages.Clear();
        }

        private void HandleAuthenticationChangedEvent(SessionAuthenticationLevel level)
        {
            if (!_isAttached)
                return;

            _authenticationLevel = level;

            SessionClientEventHandler handler = AuthenticationChanged;
            if (handler != null)
            {
                handler(this);
            }
        }

        /// <summary>
        /// Applies the session's reported state through the same handlers that live events use. Any
        /// state other than Connected or Disconnected leaves _state as it is, and buffered batches
        /// stay pending.
        /// </summary>
        private void HandleAttachComplete(ITask task)
        {
            Task<SessionAttachData> sessionProps = (Task<SessionAttachData>)task;

            // This must come before the calls below, because each of those handlers returns early
            // while _isAttached is false.
            _isAttached = true;
            RemoteAddress = sessionProps.Prop1.RemoteAddress;

            // This raises AuthenticationChanged even when the level equals the current one.
            HandleAuthenticationChangedEvent(sessionProps.Prop1.AuthenticationLevel);

            switch (sessionProps.Prop1.State)
            {
                case ConnectionState.Connected:
                    HandleConnectedEvent(sessionProps.Prop1.Protocol);

                    // process any messages that have been queued but not dispatched before the attach.
                    if (_pendingMessages.Count > 0)
                    {
                        // Buffered batches are processed in arrival order, after Connected
                        // listeners have run, so handlers they register see the earliest messages.
                        foreach (Queue<KeyValuePair<IMessage, IUser>> messages in _pendingMessages)
                        {
                            ProcessMessages(messages);
                        }
                        _pendingMessages.Clear();
                    }
                    break;
                case ConnectionState.Disconnected:
                    HandleDisconnectedEvent();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// A TaskId that is not pending is ignored, because Dictionary.Remove just returns false.
        /// The disconnect handler is not called.
        /// </summary>
        private void CancelPendingAsyncRequest(long taskId)
        {
            _taskInSession.Remove(taskId);
        }

        #endregion
    }
}
