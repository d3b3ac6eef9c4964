namespace Torleren.Platform.Scheduling.Definitions
{
    #region Delegates

    /// <summary>
    /// Special days list changed event handler delegate
    /// </summary>
    public delegate void SpecialDaysListChangedEventHandler();
    #endregion
}
