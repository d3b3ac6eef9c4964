/*
 * Handler shapes for the session's events; each one passes the session that raised the event.
 */
using System.Collections.Generic;

namespace Torleren.Platform.Transport
{
    public delegate void SessionEventHandler(ISession session);

    public delegate void ConnectedEventHandler(ISession session, MessageVersion version);

    /// <summary>
    /// Received messages arrive as a queue, each message paired with an IUser.
    /// </summary>
    public delegate void ReceivedEventHandler(ISession session, Queue<KeyValuePair<IMessage, IUser>> messages);

    public delegate void AuthenticationChangedEventHandler(ISession session, SessionAuthenticationLevel level);

    public delegate void ListenerEventHandler(ISession session);
}
