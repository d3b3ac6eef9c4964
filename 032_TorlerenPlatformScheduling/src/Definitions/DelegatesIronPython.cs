namespace Torleren.Platform.Scheduling.Definitions
{
    #region Delegates

    /// <summary>
    /// Log message received event handler delegate
    /// </summary>
    /// <param name="message"> Message </param>
    public delegate void LogMessageReceivedEventHandler(string message);
    #endregion
}
