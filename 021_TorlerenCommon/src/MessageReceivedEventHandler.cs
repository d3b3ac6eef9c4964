namespace Torleren.Common
{
    /// <summary>
    /// Defines a delegate for handling when a diagnostic message is received.
    /// </summary>
    public delegate void MessageReceivedEventHandler(
        object sender,
        MessageReceivedEventArgs e);  
}
