/*
 * Implements both sides of a credential exchange, and the side is chosen by whether a validator
 * was given. Authentication messages arrive through the transport wrapper's callback, registered
 * against this authenticator's task queue. The server side validates a Request and answers
 * Accepted or Rejected. The client side sends its credential with Authenticate and then waits for
 * that answer. Messages meant for the other side are ignored. Dispose undoes the two registrations
 * the constructor makes.
 */
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport.Authentication
{
    /// <summary>
    /// The credential exchange of one session proxy. The server checks each request with its
    /// validator, raises its session's authentication level when the credential is accepted and
    /// answers; the client raises its own session's level when the answer accepts it. Both sides
    /// report the result through the transport wrapper.
    /// </summary>
    internal sealed class Authenticator<TCredential> : IAuthenticator<TCredential> where TCredential : ICredential, new()
    {
        private readonly ITransportWrapper<TCredential> _transportWrapper;
        private readonly IUserValidator<TCredential> _userValidator;
        private readonly ITaskQueue _taskQueue;
        /// <summary>
        /// Kept by Authenticate because the server's answer carries an empty credential; the client
        /// reports its user from this one.
        /// </summary>
        private TCredential _pendingCredential;

        public Authenticator(ITransportWrapper<TCredential> transportWrapper, IUserValidator<TCredential> userValidator)
        {
            _transportWrapper = transportWrapper;
            _userValidator = userValidator;
            _taskQueue = TaskManager.Default.CreateQueue("Authenticator " + typeof(TCredential).Name);

            _transportWrapper.AuthenticationMessageReceived.Register(_taskQueue, HandleAuthenticationMessage);
            _transportWrapper.RegisterMessageHandler(typeof(AuthenticationMessage<TCredential>));
        }

        public IUserInfo<TCredential> UserInfo { get; private set; }

        public void Authenticate(TCredential credential)
        {
            _pendingCredential = credential;
            _transportWrapper.Send(new AuthenticationMessage<TCredential>(AuthenticationStep.Request, credential));
        }

        public void Dispose()
        {
            _transportWrapper.UnregisterMessageHandler(typeof(AuthenticationMessage<TCredential>));
            _transportWrapper.AuthenticationMessageReceived.Unregister(HandleAuthenticationMessage);
        }

        private void HandleAuthenticationMessage(AuthenticationMessageEventArgs args)
        {
            var message = args.Message as AuthenticationMessage<TCredential>;
            // Other message types raised through the same callback are ignored.
            if (message == null)
            {
                return;
            }

            if (_userValidator != null && message.Step == AuthenticationStep.Request)
            {
                IUserInfo<TCredential> userInfo = _userValidator.Validate(message.Credential);
                // Set even on refusal, so UserInfo is null after a rejected request.
                UserInfo = userInfo;
                if (userInfo != null)
                {
                    // The level is raised before Accepted is sent, so the session already counts
                    // as authenticated when the answer goes out.
                    args.Session.AuthenticationLevel = SessionAuthenticationLevel.Authenticated;
                    _transportWrapper.Send(new AuthenticationMessage<TCredential>(AuthenticationStep.Accepted, new TCredential()));
                    _transportWrapper.OnAuthenticationCompleted(userInfo);
                }
                else
                {
                    args.Session.AuthenticationLevel = SessionAuthenticationLevel.Unauthenticated;
                    _transportWrapper.Send(new AuthenticationMessage<TCredential>(AuthenticationStep.Rejected, new TCredential()));
                    // Failure is reported with the credential that was received, since there is no
                    // validated user.
                    _transportWrapper.OnAuthenticationFailed(new UserInfo<TCredential>(message.Credential));
                }
            }
            else if (_userValidator == null && message.Step == AuthenticationStep.Accepted)
            {
                // The user is built from the credential this side sent, not from the answer.
                UserInfo = new UserInfo<TCredential>(_pendingCredential);
                args.Session.AuthenticationLevel = SessionAuthenticationLevel.Authenticated;
                _transportWrapper.OnAuthenticationCompleted(UserInfo);
            }
            else if (_userValidator == null && message.Step == AuthenticationStep.Rejected)
            {
                // A rejected client keeps its session's current authentication level.
                UserInfo = null;
                _transportWrapper.OnAuthenticationFailed(new UserInfo<TCredential>(_pendingCredential));
            }
        }
    }
}
