/*
 * Adapts a SessionProxy for authentication. It sends authentication messages through the proxy and
 * passes completed, anonymous-completed and failed results back to it. Incoming user messages of
 * registered types become queued AuthenticationMessageReceived callbacks. A message type reaches
 * HandleAuthenticationMessage only after RegisterMessageHandler has been called for it.
 */
using System;
using Torleren.Platform.Transport.Authentication;
using Torleren.Platform.Tasks;
using Torleren.Platform.Net.Message;

namespace Torleren.Platform.Transport
{
	public class TransportWrapper<TCredential> : ITransportWrapper<TCredential> where TCredential : ICredential, new()
	{
		private readonly SessionProxy _sessionProxy;

		private TaskEvent<AuthenticationMessageEventArgs> _authenticationMessageReceived;

		public IRegisterTaskCallback<AuthenticationMessageEventArgs> AuthenticationMessageReceived
		{
			get { return _authenticationMessageReceived; }
		}

		public TransportWrapper(SessionProxy sessionProxy)
		{
			_sessionProxy = sessionProxy;

			_authenticationMessageReceived = new TaskEvent<AuthenticationMessageEventArgs>();
		}

		public void RegisterMessageHandler(Type messageType)
		{
			_sessionProxy.RegisterReceivedUserMessageHandler(messageType, HandleAuthenticationMessage);
		}

		public void UnregisterMessageHandler(Type messageType)
		{
			_sessionProxy.UnregisterReceivedMessageHandler(messageType);
		}

		/// <summary>
		/// Returns false without sending when there is no proxy. Otherwise it returns true, which
		/// only means the message was passed to the proxy.
		/// </summary>
		public bool Send(AuthenticationMessage<TCredential> message)
		{
			if ( _sessionProxy != null )
			{
				_sessionProxy.Send(message);
				return true;
			}
			return false;
		}

		public void OnAuthenticationCompleted(IUserInfo<TCredential> userInfo)
		{
			if ( _sessionProxy != null )
			{
				_sessionProxy.OnAuthenticationCompleted(userInfo);
			}
		}

		public void OnAuthenticateAnonymousCompleted(IUserInfo<TCredential> userInfo)
		{
			if ( _sessionProxy != null )
			{
				_sessionProxy.OnAuthenticateAnonymousCompleted(userInfo);
			}
		}

		public void OnAuthenticationFailed(IUserInfo<TCredential> userInfo)
		{
			if ( _sessionProxy != null )
			{
				_sessionProxy.OnAuthenticationFailed(userInfo);
			}
		}

		private void HandleAuthenticationMessage(SessionProxy sender, IMessage message, ITask originatingTask, IUser user)
		{
			// if anyone has registered a message handler then we invoke otherwise drop the message
			if ( _authenticationMessageReceived.HasRegisteredCallbacks )
			{
				// The event args carry the sender's Session rather than the proxy, together with
				// the message; the user argument is not passed on.
				this._authenticationMessageReceived.EnqueueCallbackTasks(new AuthenticationMessageEventArgs(sender.Session, message));
			}
		}
	}
}
