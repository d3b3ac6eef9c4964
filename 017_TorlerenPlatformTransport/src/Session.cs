/*
 * Base class for a connection session that serializes its work on a task queue. Public command
 * methods wrap the work in tasks, and the protected virtual handlers move `ConnectionState`
 * between NotConnected, Connecting, Connected, Closing, ResetRequested and Reconnecting, raising
 * the matching events. Subclasses supply `DoSend` and `AddTransport`. They report progress by
 * calling `OnConnected`, `OnConnectFailed`, `OnDisconnected`, `OnReceived` and `EndStop`. A user
 * token manager maps users to tokens, so outgoing messages can carry a token and incoming
 * token-tagged messages come back out as message/user pairs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using Torleren.Platform.Logging;
using Torleren.Platform.Net.Message;
using Torleren.Platform.Tasks;
using Torleren.Platform.Tasks.Diagnostics;
using Torleren.Platform.Transport.Authentication;
using System.Text;

namespace Torleren.Platform.Transport
{
	/// <summary>
	/// The `_startTask` field links the handlers. `Start`, `Reset` and `BeginStart` store a pending
	/// task there, and `OnConnected`, `OnConnectFailed` or `Stop` later complete it.
	/// </summary>
	public abstract class Session : ISession, IDiagnosticProvider<SessionDiagnosticRecord>
	{
		public Session(string name, bool server, ITaskQueue taskQueue, MessageVersion messageVersion, string remoteAddress, IDiagnosticService diagnostics)
		{
			_name = name;
			_server = server;
			_taskQueue = taskQueue;
			_state = ConnectionState.NotConnected;
			_authenticationLevel = SessionAuthenticationLevel.Unauthenticated;
			_messageVersion = messageVersion;
			_remoteAddress = remoteAddress;
			_diagnostics = diagnostics;

			// Register for changes to manage table
			Connected += new ConnectedEventHandler(ConnectedEventHandler);
			Disconnected += DisconnectedEventHandler;
		}

		void ConnectedEventHandler(ISession sender, MessageVersion version)
				{
			// Registers the session passed as sender, not necessarily this instance; the cast
			// throws if that sender is not a diagnostic provider.
			_diagnostics.GetTable<SessionDiagnosticRecord>().Register((IDiagnosticProvider<SessionDiagnosticRecord>)sender).Enqueue();
		}

		void DisconnectedEventHandler(ISession sender)
		{
			// A fresh token manager forgets every user/token pair from the lost connection, so
			// after reconnecting a client no longer finds its users and sends `AddUserMessage`
			// again.
			_tokenManager = new UserTokenManager();			
			_diagnostics.GetTable<SessionDiagnosticRecord>().UnRegister((IDiagnosticProvider<SessionDiagnosticRecord>)sender).Enqueue();
		}

		public event ConnectedEventHandler Connected;
		public event SessionEventHandler ConnectFailed;
		public event SessionEventHandler Disconnected;
		public event ReceivedEventHandler Received;
		public event AuthenticationChangedEventHandler AuthenticationChanged;
		public event SessionEventHandler HighWaterMark;
		public event SessionEventHandler LowWaterMark;

		public ITaskQueue TaskQueue
		{
			get { return _taskQueue; }
		}

		public string Name
		{
			get { return _name; }
		}

		public override string ToString()
		{
			return string.Format("{0}: {1} ({2}) hash={3}", (IsServer ? "Server" : "Client"), Name, State, GetHashCode());
		}

		/// <summary>
		/// Returns unique guid used to key / uniquely references and object.
		/// </summary>
		public string Key
		{
			// The GUID is created once per instance at construction, so the key stays fixed for
			// the session's lifetime.
			get { return _key.ToString(); }
		}
 
		public ITask<SessionDiagnosticRecord> GetDiagnosticRecord()
		{
			// The record is built inside a queued task, so it reads the session fields in sequence
			// with the other queued work rather than concurrently.
			return new Task<SessionDiagnosticRecord>(_taskQueue, t => { t.Prop1 = GetSessionDiagnosticRecord(); });
		}

		protected virtual SessionDiagnosticRecord GetSessionDiagnosticRecord()
		{
      return new SessionDiagnosticRecord
      {
        Name = _name,
        IsServer = _server,
        State = _state,
        Remote = _remoteAddress,
        SecurityDescription = SecurityDescription,
        MessageVersion = _messageVersion
      };
		}

		public bool IsServer
		{
			get { return _server; }
		}

		public virtual SessionAuthenticationLevel AuthenticationLevel
		{
			get { return _authenticationLevel; }
			set
			{
				var old = _authenticationLevel;
				_authenticationLevel = value;

				// `AuthenticationChanged` fires only on a real change; assigning the current level
				// again is silent.
				if (_authenticationLevel !=  old)
					if (AuthenticationChanged != null) AuthenticationChanged(this, value);				
			}
		}

		public ConnectionState State
		{
			get { return _state; }
			protected set { _state = value; }
		}

		public MessageVersion MessageVersion
		{
			get { return _messageVersion; }
			protected set { _messageVersion = value; }
		}

		public abstract string SecurityDescription { get; }

		public long NextMessageId()
		{ 
			// `Interlocked` makes this callable from any thread; the first id returned is 1.
			return System.Threading.Interlocked.Increment(ref _nextMessageId);
		}
		
		#region Commands

		/// <summary>
		/// `Start`, `Stop`, `Reset`, `GetSessionProperties` and
		/// `StartAndWaitForFirstConnectAttempt` return tasks without enqueuing them, so the caller
		/// must `Enqueue` them; `Send`, `RemoveUserReference` and `AddTransport` enqueue
		/// themselves.
		/// </summary>
		public ITask Start()
		{
			return new Task(_taskQueue, Start);
		}

		public ITask Stop()
		{
			return new Task(_taskQueue, Stop);
		}

		public ITask Reset()
		{
			return new Task(_taskQueue, Reset);
		}

		public Task<SessionAttachData> GetSessionProperties()
		{
			return new Task<SessionAttachData>(_taskQueue, GetSessionProperties);
		}

		public void Send(IMessage msg, bool delayedSendAllowed)
		{
			// This overload goes straight to `DoSend` without the Connected check that the user
			// overload applies.
			new Task<IMessage, bool>(msg, delayedSendAllowed, _taskQueue, Send).Enqueue();
		}

		public void Send(IMessage msg, bool delayedSendAllowed, IUser user)
		{
			new Task<SendUserMessageProperties>(new SendUserMessageProperties(msg, delayedSendAllowed, user), _taskQueue, Send).Enqueue();
		}

		public void RemoveUserReference(IUser user)
		{
			new Task<IUser>(user, _taskQueue, RemoveUserReference).Enqueue();
		}
		
		public void AddTransport(ITransport transport, bool autoReconnect = true)
		{
			new Task<ITransport, bool>(transport, autoReconnect, _taskQueue, AddTransport).Enqueue();			
		}
		public ITask<ConnectionState> StartAndWaitForFirstConnectAttempt()
		{
			return new Task<ConnectionState>(_taskQueue, StartAndWaitForFirstConnectAttempt);
		}

		#endregion

		#region Protected Virtual Command Methods

		/// <summary>
		/// Used by client to resume waiting start.
		/// </summary>
		/// <param name="startTask"></param>
		/// <param name="delayStart"></param>
		protected virtual void BeginStart(Task startTask, bool delayStart)
		{
			_state = ConnectionState.Connecting;
			_startTask = startTask;
			// With `CompleteManually` set, the start task stays pending until `OnConnected`,
			// `OnConnectFailed` or `Stop` completes it.
			startTask.CompleteManually = true;
		}

		protected virtual void BeginStop(Task stopTask)
		{
			stopTask.CompleteManually = true;
		}

		protected virtual void EndStop(Task stopTask)
		{
			// During a reset, the stored start task is reused to begin connecting again instead of
			// settling in NotConnected; `Disconnected` fires in both cases.
			if (_state == ConnectionState.ResetRequested)
				BeginStart(_startTask, true);
			else
				_state = ConnectionState.NotConnected;

			stopTask.Complete();

			if (Disconnected != null) Disconnected(this);
		}

		protected virtual void Start(Task startTask)
		{
			// Only NotConnected, or a closing client, starts anything; in other states the method
			// takes no further action.
			if (_state == ConnectionState.NotConnected)
			{
				BeginStart(startTask, false);
			}
			else if (_state == ConnectionState.Closing && !IsServer)
			{
				// re-open once closing finished
				_startTask = startTask;
				startTask.CompleteManually = true;

				// ResetRequested tells `EndStop` to call `BeginStart` once the close finishes.
				_state = ConnectionState.ResetRequested;
			}
		}

		protected virtual void OnConnected(ISession sender, MessageVersion version)
		{
			if (_startTask != null)
			{
				_startTask.Complete();
				_startTask = null;
			}

			// If a stop began meanwhile, the start task still completes, but the state stays
			// Closing and `Connected` is not raised.
			if (_state != ConnectionState.Closing)
			{
				_state = ConnectionState.Connected;
				_messageVersion = version;

				if (Connected != null) Connected(sender, version);
			}
		}

		protected virtual void OnConnectFailed(ISession sender)
		{
			// During a reset, the start task is kept pending so that the restart, not this
			// failure, completes it.
			if (_startTask != null && _state != ConnectionState.ResetRequested)
			{
				_startTask.Complete();
				_startTask = null;
			}

			// Check if a reset was requested in the meantime
			ConnectionState state = _state;
			if (state != ConnectionState.ResetRequested)
				_state = ConnectionState.Reconnecting;

			// Only a failure straight after `BeginStart` (state Connecting) raises
			// `ConnectFailed`; later failures arrive in Reconnecting and stay silent.
			if (state == ConnectionState.Connecting)
			{
				// Bring out side when failed to start maintaining reconnection, so user aware of failed connection.
				if (ConnectFailed != null) ConnectFailed(sender);
			}
		}

		protected virtual void OnReceived(Queue<IMessage> messages)
		{
			var newqueue = new Queue<KeyValuePair<IMessage, IUser>>();
			
			foreach (var message in messages)
			{
				if (message is HeartbeatMessage)
				{
					// consume heartbeat messages, these messages are used internally and but should not leak up stack
				}
				else if (message is ICombinedMessage)
				{
					var tokenMessage = (ICombinedMessage)message;
					
					// LoginMessage from client server the AddUserMessage must be send to session
					if (tokenMessage.FirstMessage is AddUserMessage && IsServer)
					{
						var second = tokenMessage.SecondMessage as ICombinedMessage;
						var user = second.FirstMessage as IUser;
						var token = second.SecondMessage as IUserToken;
						
						_tokenManager.AddUserReferenceWithToken(user, token);
						// The message is forwarded paired with its user only when the user is not
						// of the concrete `User` type.
						if (!(user is User))
						{
							// Add LoginMessage to queue
							newqueue.Enqueue(new KeyValuePair<IMessage, IUser>((IMessage)tokenMessage.FirstMessage, user));
						}
					}
					// Handler RemoveUserMessage
					else if (tokenMessage.FirstMessage is RemoveUserMessage && IsServer)
					{
						var removeUserMessage = (ICombinedMessage)message;

						var user = removeUserMessage.SecondMessage as IUser;
						_tokenManager.RemoveUserReference(user);
						
						if (!(user is User))
						{
							newqueue.Enqueue(new KeyValuePair<IMessage, IUser>((IMessage)tokenMessage.FirstMessage, user));
						}
					}
					else if (tokenMessage.SecondMessage is IUserToken)
					{
						IUser user = null;
						if (_tokenManager.TryGetValue(tokenMessage.SecondMessage as IUserToken, out user))
						{
							newqueue.Enqueue(new KeyValuePair<IMessage, IUser>((IMessage)tokenMessage.FirstMessage, user));
						}
						else if (Logger.ShouldLog(0, TraceEventType.Warning, "Transport"))
						{
							var msg = new StringBuilder();
							msg.AppendFormat("User was not found for this user token. This should only occur during multiple successive logins. Message: {0} Token: {1}", tokenMessage.FirstMessage.GetType().ToString(), tokenMessage.SecondMessage.ToString());
							Logger.Write(msg, 0, TraceEventType.Warning, "Transport");
						}
					}
					else
						newqueue.Enqueue(new KeyValuePair<IMessage, IUser>(message, null));
				}
				else
					newqueue.Enqueue(new KeyValuePair<IMessage, IUser>(message, null));	
			}

			// If every message was a heartbeat or was dropped, `Received` is not raised at all.
			if (newqueue.Count > 0)
				if (Received != null) Received(this, newqueue);
		}

		protected virtual void Stop(Task stopTask)
		{
			// Check if Stopped
			if (_state == ConnectionState.Closing || _state == ConnectionState.NotConnected)
				return;
			
			ConnectionState old = _state;
			_state = ConnectionState.Closing;
			
			// A stop that arrives while a reset waits for its close cancels the restart. It
			// completes the pending start task and does not begin another stop.
			if (old == ConnectionState.ResetRequested)
			{
				_startTask.Complete();
				_startTask = null;
			}
			else
			{
				BeginStop(stopTask);
			}
		}

		protected virtual void Reset(Task restartTask)
		{
			// If connected, wait for closed to restart
			if (_state == ConnectionState.Connected || _state == ConnectionState.Reconnecting)
			{
				restartTask.CompleteManually = true;

				// Set so Closed event will know a start is pending.
				_state = ConnectionState.ResetRequested;
				_startTask = restartTask;

				// Allow re-entrant
				BeginStop(new Task(_taskQueue, t => { }));
			}
		}

		/// <summary>
		/// Retrieves the state of the session. 
		/// State is sate but is not trying to connect so you might need to wait for the reconnect.
		/// </summary>
		/// <param name="getStateTask"></param>
		protected virtual void GetSessionProperties(Task<SessionAttachData> getStateTask)
		{
      var s = new SessionAttachData(
        _state,
        (_state != ConnectionState.Connected) ? default(MessageVersion) : _messageVersion,
        AuthenticationLevel,
        _remoteAddress);

		  getStateTask.Prop1 = s;
		}

		protected virtual void OnDisconnected(ISession sender)
		{
			// Check if a reset was requested in the meantime
			if (_state != ConnectionState.ResetRequested)
				_state = ConnectionState.Reconnecting;

			if (Disconnected != null) Disconnected(sender);
		}

		protected void FireHighWaterMark()
		{
			Logger.Write(string.Format("High water mark reached for session {0}", this), 0, TraceEventType.Error, "Transport");
			if (HighWaterMark != null) HighWaterMark(this);
		}

		protected void FireLowWaterMark()
		{
			if (LowWaterMark != null) LowWaterMark(this);
		}

		protected virtual void StartAndWaitForFirstConnectAttempt(Task<ConnectionState> task)
		{
			// The task completes on the first of `Connected`, `Disconnected` or `ConnectFailed`,
			// reporting the state at that moment: Connected on success, Reconnecting after a first
			// failure.
			task.CompleteManually = true;
			
			// Due to method local variables and efficiency reasons these are lambdas instead of proper methods.
			ConnectedEventHandler connectHandler = null;
			// Both delegates are declared as null first so each lambda can refer to the other and
			// unsubscribe both.
			SessionEventHandler eventHandler = null;


			connectHandler = (sender, version) =>
			{
				// Share with connectfailed
				eventHandler(sender);
			};


			eventHandler = p =>
			{
				// Cleanup
				Connected -= connectHandler;
				Disconnected -= eventHandler;
				ConnectFailed -= eventHandler;

				task.Prop1 = _state;
				task.Complete();
			};

			Connected += connectHandler;
			Disconnected += eventHandler;
			ConnectFailed += eventHandler;
		
			Start().Enqueue();
		}

		#endregion


		#region Protected Abstract Methods

		protected abstract void DoSend(IMessage message, bool allowDelayedSend);
		protected abstract void AddTransport(Task<ITransport, bool> addTransportTask);
		#endregion

		#region Private

		private void Send(Task<IMessage, bool> sendMsgTask)
		{
			DoSend(sendMsgTask.Prop1, sendMsgTask.Prop2);
		}

		private void Send(Task<SendUserMessageProperties> sendMsgTask)
		{
			// Messages addressed to a user are dropped unless the session is Connected.
			if (State != ConnectionState.Connected)
				return;

			if (sendMsgTask.Prop1.User != null)
			{
				IUserToken token;

				// If user defined send ICombinedMessage

				//If it does not find the token, clients must add a AddUserMessage some where in stack, if it is a server the message should not reach us 
				// as it gets filtered out by HandleReceived in "Connection"
				if (!_tokenManager.TryGetValue(sendMsgTask.Prop1.User, out token))
				{
					// A client meeting an unknown user creates a token and sends `AddUserMessage`
					// first. The server must learn the token before it receives messages tagged
					// with it.
					if(!IsServer)
					{
						_tokenManager.AddUserReference(sendMsgTask.Prop1.User, out token);
						var combined1 = CombinedMessageFactory.Create(sendMsgTask.Prop1.User, token);
						var combined2 = CombinedMessageFactory.Create(new AddUserMessage(), combined1);
						DoSend(combined2, sendMsgTask.Prop1.AllowDelayedSend);
					}
					else
					{
						// Log and ignore the message
						if (Logger.ShouldLog(0, TraceEventType.Information, "Transport"))
						{
							var msg = new StringBuilder();
							msg.AppendFormat("The message is ignored as session does not have a user token for it. Message: {0} User token: {1}", sendMsgTask.Prop1.Message.GetType(), sendMsgTask.Prop1.User.UserName);
							Logger.Write(msg, 0, TraceEventType.Information, "Transport");
						}
						return;
					}
				}

				
				// The message travels combined with the user's token, which the receiver's
				// `OnReceived` resolves back to the user.
				DoSend(CombinedMessageFactory.Create(sendMsgTask.Prop1.Message, token), sendMsgTask.Prop1.AllowDelayedSend);
			}
			else
			{
				DoSend(sendMsgTask.Prop1.Message, sendMsgTask.Prop1.AllowDelayedSend);
			}
		}


		private void RemoveUserReference(Task<IUser> removeUserTask)
		{
			IUserToken token;
			
			// Only known users are removed. The `RemoveUserMessage`, combined with the user, is
			// sent before the local mapping is dropped.
			if (_tokenManager.TryGetValue(removeUserTask.Prop1, out token))
			{
				var message = CombinedMessageFactory.Create(new RemoveUserMessage(), removeUserTask.Prop1);
				DoSend(message, true);
				_tokenManager.RemoveUserReference(removeUserTask.Prop1);
			}
		}
		#endregion //Private

		/// <summary>
		/// Not readonly, because `DisconnectedEventHandler` replaces it on every disconnect.
		/// </summary>
		UserTokenManager _tokenManager = new UserTokenManager();
		private readonly Guid _key = Guid.NewGuid();
		private ITaskQueue _taskQueue;
		private ConnectionState _state = ConnectionState.NotConnected;
		private MessageVersion _messageVersion;
		private string _remoteAddress;
		private string _name;
		private bool _server;
		/// <summary>
		/// Holds the pending start or restart task between `BeginStart` or `Reset` and the handler
		/// that completes it.
		/// </summary>
		private Task _startTask;
		private SessionAuthenticationLevel _authenticationLevel = SessionAuthenticationLevel.Unauthenticated;
		private long _nextMessageId;
		private IDiagnosticService _diagnostics; 
	}
}
