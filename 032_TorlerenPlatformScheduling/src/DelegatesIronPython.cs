namespace Torleren.Platform.Scheduling
{
    #region Delegates

    /// <summary>
    /// Synchronisation started event handler delegate
    /// </summary>
    /// <param name="identifier">
    /// Scheduler identifier
    /// </param>
    public delegate void SynchronisationStartedEventHandler(Scheduler.SchedulerIdentifier identifier);

    /// <summary>
    /// Synchronisation notification completed event handler delegate
    /// </summary>
    public delegate void SynchronisationNotificationCompletedEventHandler();

    /// <summary>
    /// Synchronisation completed event handler delegate
    /// </summary>
    /// <param name="identifier">
    /// Scheduler identifier
    /// </param>
    public delegate void SynchronisationCompletedEventHandler(Scheduler.SchedulerIdentifier identifier);
    #endregion
}
