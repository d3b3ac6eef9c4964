namespace Torleren.Common.Settings
{
    using System;
    using Torleren.Common.Globalization;

    /// <summary>
    /// Provides converion of stored information into settings object
    /// </summary>
    public static class SettingPersistenceConverter
    {
        /// <summary>
        /// Creates the settings from details.
        /// </summary>
        /// <param name="settingName">Name of the setting.</param>
        /// <param name="currentValueAsString">The current value as string.</param>
        /// <param name="typeName">Name of the type.</param>
        /// <returns>Creates a setting from the stored information.</returns>
        public static ISetting CreateSettingsFromDetails(string settingName, string currentValueAsString, string typeName)
        {
            ArgumentCheck.IsNotNullOrEmpty(settingName, "settingName");
            ArgumentCheck.IsNotNullOrEmpty(typeName, "typeName");
      
            // Type.GetType without an assembly-qualified name finds types only in the calling
            // assembly and mscorlib; otherwise it returns null and the check below throws.
            Type settingType = Type.GetType(typeName);
            ArgumentCheck.IsTrue(settingType != null, "typeName", "The type name of '{0}' was not a valid type name.", typeName);

            // Stored values are always parsed with the invariant format, so persisted settings do
            // not depend on the reader's culture.
            object convertedValue = ConvertHelper.ChangeType(currentValueAsString, settingType, DisplayFormatInfo.InvariantDisplayFormat);
            Type realSettingType = typeof(Setting<>).MakeGenericType(settingType);
            // This requires Setting<T> to have a public (string, T) constructor; if it does not,
            // Activator throws MissingMethodException.
            object result = Activator.CreateInstance(realSettingType, settingName, convertedValue);
        
            return (ISetting)result;
        }
    }
}
