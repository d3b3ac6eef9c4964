namespace Torleren.Platform.Scheduling
{
    #region Delegates

    /// <summary>
    /// Special day category deleted event handler delegate
    /// </summary>
    /// <param name="category">
    ///  Category
    /// </param>
    /// <param name="removed">
    ///  Removed
    /// </param>
    public delegate void SpecialDayCategoryDeletedEventHandler(SpecialDayCategory category, bool removed);
    #endregion
}
