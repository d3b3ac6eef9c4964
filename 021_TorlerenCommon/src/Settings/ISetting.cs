namespace Torleren.Common.Settings
{
    /// <summary>
    /// A simple setting that can be stored as a binary object.
    /// </summary>
    public interface ISetting
    {
        /// <summary>
        /// Gets the setting name.
        /// </summary>
        string SettingName
        {
            // GetValue<T> below may return null for a reference-type T. Callers should check
            // before use.
            get;
        }

        /// <summary>
        /// Gets the setting value.
        /// </summary>
        /// <typeparam name="T">The desired return type.</typeparam>
        /// <returns>A value of the specified type or <see langword="null"/>.</returns>
        T GetValue<T>();

    }
}
