/*
 * Bundles the message to send, whether a delayed send is allowed, and the user it concerns, so
 * they can be passed as one value.
 */
using Torleren.Platform.Net.Message ;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
    public struct SendUserMessageProperties
    {
        public IMessage Message;
        public bool AllowDelayedSend;
        public IUser User;

        public SendUserMessageProperties(IMessage message, bool allowDelayedSend, IUser user)
        {
            Message = message;
            AllowDelayedSend = allowDelayedSend;
            User = user;
        }
    }
}
