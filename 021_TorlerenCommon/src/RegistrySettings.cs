namespace Torleren.Common
{
    using System;
    using System.Security;
    using Microsoft.Win32;

    /// <summary>
    /// Helper class for reading and writing values below the local machine registry hive.
    /// </summary>
    public static class RegistrySettings
    {
        /// <summary>
        /// The registry key under which the Vellelia values are stored.
        /// </summary>
        private static readonly string velleliaParentKey = String.Format ("SOFTWARE\\{0}\\{1}\\", "Torleren", "Vellelia");

        /// <summary>
        /// Gets a registry value.
        /// </summary>
        /// <param name="key">The registry key below the local machine hive.</param>
        /// <param name="name">The name of the value.</param>
        /// <returns>The value, or null if it does not exist.</returns>
        public static object GetRegistryValue (string key, string name)
        {
            return GetRegistryValue (key, name, null);
        }

        /// <summary>
        /// Gets a registry value.
        /// </summary>
        /// <param name="key">The registry key below the local machine hive.</param>
        /// <param name="name">The name of the value.</param>
        /// <param name="defaultValue">The value returned when the value does not exist.</param>
        /// <returns>The value, or <b>defaultValue</b> if it does not exist.</returns>
        public static object GetRegistryValue (string key, string name, object defaultValue)
        {
            ArgumentCheck.IsNotNullOrEmpty (key, "key");
            ArgumentCheck.IsNotNullOrEmpty (name, "name");

            object value = getRegistryValue (key, name);
            // A stored value is returned as is; the default applies only when the key or value is
            // absent or access was denied.
            return value ?? defaultValue;
        }

        /// <summary>
        /// Gets a value stored below the Vellelia registry key.
        /// </summary>
        /// <param name="name">The name of the value.</param>
        /// <returns>The value, or null if it does not exist.</returns>
        public static object GetVelleliaValue (string name)
        {
            return GetVelleliaValue (name, null);
        }

        /// <summary>
        /// Gets a value stored below the Vellelia registry key.
        /// </summary>
        /// <param name="name">The name of the value.</param>
        /// <param name="defaultValue">The value returned when the value does not exist.</param>
        /// <returns>The value, or <b>defaultValue</b> if it does not exist.</returns>
        public static object GetVelleliaValue (string name, object defaultValue)
        {
            ArgumentCheck.IsNotNullOrEmpty (name, "name");

            object value = getRegistryValue (velleliaParentKey, name);
            return value ?? defaultValue;
        }

        /// <summary>
        /// Sets a registry value, creating the key if necessary.
        /// </summary>
        /// <param name="key">The registry key below the local machine hive.</param>
        /// <param name="name">The name of the value.</param>
        /// <param name="regValue">The value to store.</param>
        public static void SetRegistryValue (string key, string name, object regValue)
        {
            ArgumentCheck.IsNotNullOrEmpty (key, "key");
            ArgumentCheck.IsNotNullOrEmpty (name, "name");

            try
            {
                // The opened key is not disposed here.
                RegistryKey registryKey = Registry.LocalMachine.CreateSubKey (key);
                if (registryKey != null)
                {
                    registryKey.SetValue (name, regValue);
                }
            }
            catch (SecurityException e)
            {
                // A permission failure is logged and the write is skipped silently; other registry
                // errors still propagate.
                Diagnostics.Write (e);
            }
        }

        private static object getRegistryValue (string key, string name)
        {
            object value = null;
            try
            {
                // Opened read-only; a missing key yields null rather than an exception.
                using (RegistryKey registryKey = Registry.LocalMachine.OpenSubKey (key))
                {
                    if (registryKey != null)
                    {
                        value = registryKey.GetValue (name);
                    }
                }
            }
            catch (SecurityException e)
            {
                Diagnostics.Write (e);
            }
            return value;
        }
    }
}
