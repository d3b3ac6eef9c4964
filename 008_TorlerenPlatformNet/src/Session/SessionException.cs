using System;

namespace Torleren.Platform.Net.Session
{
    /// <summary>
    /// A failure of one session: connecting, sending, receiving or a broken stream.
    /// </summary>
    [Serializable]
    public class SessionException : NetException
    {
        public SessionException(string message)
            : base(message)
        {
        }

        public SessionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
