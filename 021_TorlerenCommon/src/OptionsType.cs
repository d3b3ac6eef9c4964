namespace Torleren.Common
{
    /// <summary>
    /// Defines options for locations where options can be saved and retrieved.
    /// </summary>
    public enum OptionsType
    {
        /// <summary>
        /// The current user.
        /// </summary>
        User,
        /// <summary>
        /// All users.
        /// </summary>
        AllUsers,
        /// <summary>
        /// The application.
        /// </summary>
        Application
    }
}
