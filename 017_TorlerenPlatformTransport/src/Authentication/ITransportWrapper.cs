/*
 * The operations an authenticator needs from its session proxy: a callback for received
 * authentication messages, registering the message type, sending, and reporting the outcome.
 */
using System;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport.Authentication
{
    /// <summary>
    /// What an authenticator may do with its session proxy.
    /// </summary>
    public interface ITransportWrapper<TCredential> where TCredential : ICredential, new()
    {
        /// <summary>
        /// Authenticators register a handler here, with a task queue, to receive authentication
        /// messages.
        /// </summary>
        IRegisterTaskCallback<AuthenticationMessageEventArgs> AuthenticationMessageReceived { get; }

        void RegisterMessageHandler(Type messageType);

        void UnregisterMessageHandler(Type messageType);

        bool Send(AuthenticationMessage<TCredential> message);

        void OnAuthenticationCompleted(IUserInfo<TCredential> userInfo);

        void OnAuthenticateAnonymousCompleted(IUserInfo<TCredential> userInfo);

        void OnAuthenticationFailed(IUserInfo<TCredential> userInfo);
    }
}
