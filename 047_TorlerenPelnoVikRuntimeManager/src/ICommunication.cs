namespace Torleren.PelnoVik.RuntimeManager
{
    /// <summary>
    /// Interface that provided the contract for sending ICommunication between processes
    /// </summary>
    public interface  ICommunication
    {
        /// <summary>
        /// This event is triggered when the process receives a message
        /// </summary>
        event MessageReceivedEventHandler MessageReceived;

        /// <summary>
        /// Set the MessageReceived delegate to null
        /// </summary>
        void ClearMessageReceived();

        /// <summary>
        /// Send a Communcation message, and return the result
        /// </summary>
        /// <param name="comMsg">message to send</param>
        /// <returns>true if the message was sent successfully, else false</returns>
        bool SendMessage(CommunicationMessage comMsg);
    }

}
