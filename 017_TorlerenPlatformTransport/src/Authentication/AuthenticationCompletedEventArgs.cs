/*
 * Event data for a finished credential exchange: the authentication level the session reached and
 * the user it reached it as.
 */
using System;

namespace Torleren.Platform.Transport.Authentication
{
    public class AuthenticationCompletedEventArgs<TCredential> : EventArgs where TCredential : ICredential, new()
    {
        public AuthenticationCompletedEventArgs(SessionAuthenticationLevel authenticationLevel, IUserInfo<TCredential> userInfo)
        {
            AuthenticationLevel = authenticationLevel;
            UserInfo = userInfo;
        }

        public SessionAuthenticationLevel AuthenticationLevel { get; private set; }

        public IUserInfo<TCredential> UserInfo { get; private set; }
    }
}
