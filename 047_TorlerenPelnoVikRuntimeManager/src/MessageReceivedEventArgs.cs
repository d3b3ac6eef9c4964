/*
 * Wraps one CommunicationMessage as event data; the constructor sets it, and the public setter can
 * replace it later.
 */
namespace Torleren.PelnoVik.RuntimeManager
{
    public class MessageReceivedEventArgs : System.EventArgs
    {
        private CommunicationMessage message;

        public MessageReceivedEventArgs(CommunicationMessage comMsg)
        {
            // Assigns through the property setter, which stores any value, null included, without
            // a check.
            Message = comMsg;
        }

        public CommunicationMessage Message
        {
            get { return message; }

            set { message = value; }
        }
    } // MessageReceivedEventArgs
}
