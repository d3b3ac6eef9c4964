namespace Torleren.Platform.Scheduling.Definitions
{
    #region Delegates

    /// <summary>
    /// Default state changed event handler delegate
    /// </summary>
    /// <param name="resource">
    ///  Associated resource
    /// </param>
    /// <param name="state">Default state</param>
    public delegate void DefaultStateChangedEventHandler(Resource resource, string state);

    /// <summary>
    /// Resource added event handler delegate
    /// </summary>
    /// <param name="resource">
    ///  Associated resource
    /// </param>
    public delegate void ResourceAddedEventHandler(Resource resource);

    /// <summary>
    /// Resource deleted event handler delegate
    /// </summary>
    /// <param name="resource">
    ///  Associated resource
    /// </param>
    public delegate void ResourceDeletedEventHandler(Resource resource);

    /// <summary>
    /// Schedule added event handler delegate
    /// </summary>
    /// <param name="resource">
    ///  Associated resource
    /// </param>
    /// <param name="entry">
    ///  schedule Entry
    /// </param>
    public delegate void ScheduleAddedEventHandler(Resource resource, ScheduleConfigEntry entry);

    /// <summary>
    /// Schedule deleted event handler delegate
    /// </summary>
    /// <param name="resource">
    ///  Associated resource
    /// </param>
    /// <param name="entry">
    ///  Schedule entry
    /// </param>
    public delegate void ScheduleDeletedEventHandler(Resource resource, ScheduleConfigEntry entry);

    /// <summary>
    /// Schedule modified event handler delegate
    /// </summary>
    /// <param name="resource">
    ///  Associated resource
    /// </param>
    /// <param name="entry">
    ///  Schedule entry
    /// </param>
    public delegate void ScheduleModifiedEventHandler(Resource resource, ScheduleConfigEntry entry);

    /// <summary>
    /// State added event handler delegate
    /// </summary>
    /// <param name="resource">
    ///  Associated resource
    /// </param>
    /// <param name="state">
    ///  State
    /// </param>
    public delegate void StateAddedEventHandler(Resource resource, string state);

    /// <summary>
    /// State deleted event handler delegate
    /// </summary>
    /// <param name="resource">
    ///  Associated resource
    /// </param>
    /// <param name="state">
    ///  State
    /// </param>
    public delegate void StateDeletedEventHandler(Resource resource, string state);
    /// <summary>
    /// State modified event handler delegate
    /// </summary>
    /// <param name="resource">
    ///  Associated resource
    /// </param>
    /// <param name="state">
    ///  State
    /// </param>
    public delegate void StateModifiedEventHandler(Resource resource, string state);

    /// <summary>
    /// Schedule entries list changed event handler delegate
    /// </summary>
    public delegate void ScheduleEntriesListChangedEventHandler();
    #endregion
}
