using System;

namespace Torleren.Platform.Net.Session
{
    /// <summary>
    /// One session event: the message sent or received, and the error when it failed. Events of
    /// one session sort by message id, so confirmations held back during an endpoint switch are
    /// released in the order the messages were sent; two events of the same message are equal.
    /// </summary>
    public class SessionEventArgs : EventArgs, IComparable<SessionEventArgs>
    {
        private readonly IMessage _message;
        private readonly NetException _exception;

        public SessionEventArgs()
        {
        }

        public SessionEventArgs(IMessage message)
        {
            _message = message;
        }

        public SessionEventArgs(NetException exception)
        {
            _exception = exception;
        }

        public SessionEventArgs(IMessage message, NetException exception)
        {
            _message = message;
            _exception = exception;
        }

        public IMessage Message
        {
            get { return _message; }
        }

        public NetException Exception
        {
            get { return _exception; }
        }

        public int CompareTo(SessionEventArgs other)
        {
            if (other == null)
            {
                return 1;
            }
            return MessageIdOf(this).CompareTo(MessageIdOf(other));
        }

        public override bool Equals(object obj)
        {
            SessionEventArgs other = obj as SessionEventArgs;
            if (other == null || _message == null || other._message == null)
            {
                return ReferenceEquals(this, obj);
            }
            return _message.MessageId == other._message.MessageId;
        }

        public override int GetHashCode()
        {
            return _message == null ? base.GetHashCode() : _message.MessageId;
        }

        private static int MessageIdOf(SessionEventArgs ea)
        {
            return ea._message == null ? int.MinValue : ea._message.MessageId;
        }
    }
}
