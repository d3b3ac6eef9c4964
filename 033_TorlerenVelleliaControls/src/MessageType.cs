namespace Torleren.Vellelia.Controls
{
    /// <summary>
    /// An enumeration used to identify the type of message being displayed in a view
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// A status message, e.g. "Contacting server", "Confirming details"
        /// </summary>
        Status,

        /// <summary>
        /// An informational message, e.g. "Ready", "Choose an option above"
        /// </summary>
        Information,

        /// <summary>
        /// An error message, e.g. "Unable to load data", "Could not play video file" (should always be given a detailed error message as well) 
        /// </summary>
        Error,

        /// <summary>
        /// No message type: a message drawn without the warning icon. Appended last so that the
        /// values above keep their numbers.
        /// </summary>
        None
    }
}
