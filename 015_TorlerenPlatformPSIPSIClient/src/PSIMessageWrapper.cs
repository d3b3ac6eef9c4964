using Torleren.Platform.Net.Session;

namespace Torleren.Platform.PSI.PSIClient
{
    /// <summary>
    /// Pairs what arrived (a message or a state) with the session it arrived on.
    /// </summary>
    internal abstract class PSIMessageWrapper<T>
    {
        private readonly ISession _session;
        private readonly T _message;

        protected PSIMessageWrapper(ISession session, T message)
        {
            _session = session;
            _message = message;
        }

        public ISession Session
        {
            get { return _session; }
        }

        public T Message
        {
            get { return _message; }
        }
    }
}
