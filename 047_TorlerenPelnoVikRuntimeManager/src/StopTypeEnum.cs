namespace Torleren.PelnoVik.RuntimeManager
{
    #region Stop type enumeration
    /// <summary>
    /// Enumarated constants for the different Stop type
    /// </summary>
    public enum StopTypeEnum
    {
        /// <summary>
        /// Exit normal shutdown procedures
        /// </summary>
        Exit = 0,
        /// <summary>
        /// Abort shutdown procedures
        /// </summary>
        Abort = 2,
    }

    #endregion
}
