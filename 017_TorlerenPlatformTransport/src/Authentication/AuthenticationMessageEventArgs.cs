/*
 * Pairs a received authentication message with the session it arrived on, so the handler can set
 * that session's authentication level.
 */
using System;

namespace Torleren.Platform.Transport.Authentication
{
    public class AuthenticationMessageEventArgs : EventArgs
    {
        public AuthenticationMessageEventArgs(ISession session, IMessage message)
        {
            Session = session;
            Message = message;
        }

        public ISession Session { get; private set; }

        public IMessage Message { get; private set; }
    }
}
