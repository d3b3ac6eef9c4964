/*
 * Wraps a plain SessionStates value, not a V1 message, with its ISession through the
 * PSIMessageWrapper base.
 */
using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI.PSIClient
{
    internal sealed class SessionStatusUpdate :
        PSIMessageWrapper<SessionStates>
    {
        public SessionStatusUpdate(ISession session, SessionStates message)
            : base(session, message)
        {
        }
    }
}
