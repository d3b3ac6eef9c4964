using System;

namespace Torleren.Platform.Net
{
    /// <summary>
    /// The base of the errors that the network layer reports, thrown or carried in session events.
    /// </summary>
    [Serializable]
    public class NetException : Exception
    {
        public NetException()
        {
        }

        public NetException(string message)
            : base(message)
        {
        }

        public NetException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
