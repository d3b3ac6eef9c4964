/*
 * Bundles a request message with a session and a tag so one object can travel with an asynchronous
 * tag operation. Only the message can be replaced after construction; session and tag stay fixed.
 */
using Torleren.Platform.Transport;
using Torleren.Platform.PSI;

namespace Torleren.Platform.PSI.Server
{
    public class TagAsyncData<TRequestMessage>
    {
        private TRequestMessage _message;
        private ISession _session;
        private ITag _tag;

        public TagAsyncData(TRequestMessage message, ISession session, ITag tag)
        {
            _session = session;
            _tag = tag;
            _message = message;
        }

        public ISession Session
        {
            get { return _session; }
        }

        public ITag Tag
        {
            get { return _tag; }
        }

        public TRequestMessage RequestMessage
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
