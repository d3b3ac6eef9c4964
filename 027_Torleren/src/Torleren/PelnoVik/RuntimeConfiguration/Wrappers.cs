/*
 * Wraps native Torleren component, connector and datasource-instance pointers in managed objects,
 * and controls the native runtime configuration through static calls. A connector wrapper passes
 * its pointer to the component base, creates its two lists, then calls copyDatasourceInstanceList
 * and copyNetworkPointList; callers read those lists through the getters. Initialise and Terminate
 * both check the native initialised flag first, so each is skipped when the native state already
 * matches. Security settings come from the 32-bit view of HKLM, and mode 2 counts as valid only
 * when a management server address is present.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Torleren.Runtime.Configuration;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public partial class TorlerenComponentWrapper : IEquatable<TorlerenComponentWrapper>, IDisposable
    {
        /// <summary>
        /// Raw native pointer that also serves as the wrapper's identity in Equals.
        /// </summary>
        protected unsafe TorlerenComponent* m_pComponent;

        public unsafe TorlerenComponentWrapper(TorlerenComponent* pComponent)
        {
            m_pComponent = pComponent;
        }

        public virtual unsafe bool Equals(TorlerenComponentWrapper other)
        {
            // Equality is by native pointer, so two wrappers around the same component compare
            // equal, and a null argument gives false.
            return other != null && m_pComponent == other.m_pComponent;
        }

        #region IDisposable Support
        /// <summary>
        /// There is nothing to release at this level; TorlerenConnectorWrapper overrides this
        /// method and calls back into it.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
            // KeepAlive keeps the wrapper reachable until Dispose(true) and SuppressFinalize have
            // completed.
            GC.KeepAlive(this);
        }
        #endregion
    }

    public class TorlerenDatasourceInstanceWrapper : IDisposable
    {
        /// <summary>
        /// The native instance pointer is kept for the wrapper's lifetime; only the connector is
        /// exposed, through GetConnector.
        /// </summary>
        private unsafe TorlerenDatasourceInstance* m_pDatasourceInstance;
        private TorlerenConnectorWrapper m_Connector;

        public unsafe TorlerenDatasourceInstanceWrapper(TorlerenConnectorWrapper connector, TorlerenDatasourceInstance* pDatasourceInstance)
        {
            m_pDatasourceInstance = pDatasourceInstance;
            m_Connector = connector;
        }

        /// <summary>
        /// Returns a reference to the field itself, so a caller who assigns through it replaces
        /// this instance's connector.
        /// </summary>
        public ref TorlerenConnectorWrapper GetConnector()
        {
            return ref m_Connector;
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }
        #endregion
    }

    public partial class TorlerenConnectorWrapper : TorlerenComponentWrapper
    {
        private List<TorlerenDatasourceInstanceWrapper> m_pDatasourceInstances;
        private List<NetworkPointWrapper> m_pNetworkPointList;

        /// <summary>
        /// The pointer is cast to TorlerenComponent* so the base stores it, and Equals then
        /// compares connectors by that same pointer.
        /// </summary>
        public unsafe TorlerenConnectorWrapper(TorlerenConnector* pConnector)
            : base((TorlerenComponent*)pConnector)
        {
            // succeeded stays false if creating the lists or either copy step throws, and that
            // makes the finally block clean up.
            bool succeeded = false;
            try
            {
                m_pDatasourceInstances = new List<TorlerenDatasourceInstanceWrapper>();
                m_pNetworkPointList = new List<NetworkPointWrapper>();

                copyDatasourceInstanceList();
                copyNetworkPointList();
                succeeded = true;
            }
            finally
            {
                // On failure base.Dispose(true) runs and the exception still propagates, so no
                // half-built wrapper reaches the caller.
                if (!succeeded)
                {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made by the caller are visible to this
        /// wrapper and are emptied by Cleanup.
        /// </summary>
        public List<TorlerenDatasourceInstanceWrapper> GetDatasourceInstances()
        {
            return m_pDatasourceInstances;

        }

        public List<NetworkPointWrapper> GetNetworkPointList()
        {
            return m_pNetworkPointList;
        }

        /// <summary>
        /// Empties both lists; this is reached only from Dispose(false).
        /// </summary>
        private void Cleanup()
        {
            m_pDatasourceInstances.Clear();
            m_pNetworkPointList.Clear();
            GC.KeepAlive(this);
        }

        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose(bool disposing)
        {
            // Explicit disposal leaves both lists intact and runs only the base disposal; the
            // lists are cleared only on the false path.
            if (disposing)
            {
                base.Dispose(true);
            }
            else
            {
                try
                {
                    Cleanup();
                }
                finally
                {
                    // The finally block makes the base disposal run even if clearing the lists
                    // throws.
                    base.Dispose(false);
                }
            }
        }
    }

    public class RuntimeConfigurationWrapper : IDisposable
    {
        /// <summary>
        /// These registry paths and value names are read through hklmRegistry32GetValue below.
        /// </summary>
        public const String ManagementServerSettingsKey = @"SOFTWARE\ArchestrA\ArchestrAServices";
        public const String GlobalSecuritySettingsKey = @"SOFTWARE\MELNOVO\PlatformComms";
        public const String TorlerenSecuritySettingsKey = @"SOFTWARE\MELNOVO\PlatformComms\Torleren";
        public const String ApplyGloballyValueName = @"ApplyGlobally";
        public const String SecurityModeValueName = @"SecurityMode";

        static RuntimeConfigurationWrapper()
        { }

        // Initialisation/termination
        public unsafe static bool Initialise(string cmdLine, string projectPath)
        {
            // An already initialised state counts as success, so repeated calls do not initialise
            // the native configuration again.
            if (NativeMethods.IsTorlerenConfigInitialised() != 0)
                return true;
            // Both strings become ANSI buffers in unmanaged memory, allocated by
            // Marshal.StringToHGlobalAnsi.
            sbyte* sb_commandLine = managedStringToUnmanagedString(cmdLine);
            sbyte* sb_project =
            managedStringToUnmanagedString(projectPath);
            bool bResult =
            NativeMethods.TorlerenConfigInitialise(sb_commandLine, sb_project) != 0 ? true : false;
            IntPtr intPtrCommandLine = new IntPtr(sb_commandLine);
            // The command-line buffer is freed only after the native call has returned.
            Marshal.FreeHGlobal(intPtrCommandLine);
            return bResult;
        }
        public static void Terminate()
        {
            // When the configuration is not initialised this does nothing, so a second call has no
            // effect.
            if (NativeMethods.IsTorlerenConfigInitialised() != 0)
                NativeMethods.TorlerenConfigCleanup();
        }

        // Public utility functions

        /// <summary>
        /// Get the security mode configured in the windows registry
        /// </summary>
        /// <returns>SecurityMode</returns>
        public static int GetConfiguredSecurityMode()
        {
            string EffectiveRegKey;
            // When ApplyGlobally is set, the shared PlatformComms key is used instead of the
            // Torleren-specific key.
            if (hklmRegistry32GetValue(GlobalSecuritySettingsKey, ApplyGloballyValueName, 0) != 0)
                EffectiveRegKey = GlobalSecuritySettingsKey;
            else
                EffectiveRegKey = TorlerenSecuritySettingsKey;

            // -1 is returned for any stored value other than the three known modes.
            int returnMode = -1;
            // A missing key or value defaults to Migration. Example: ApplyGlobally is 1 and
            // SecurityMode is absent under the global key, so the value is Migration and the
            // method returns 1.
            SecurityMode dworkVal = hklmRegistry32GetValue(EffectiveRegKey, SecurityModeValueName, SecurityMode.Migration);
            switch (dworkVal)
            {
                case SecurityMode.Native:
                    returnMode = 0;
                    break;
                case SecurityMode.Migration:
                    returnMode = 1;
                    break;
                case SecurityMode.Encrypted:
                    returnMode = 2;
                    break;
                default:
                    break;
            }
            return returnMode;
        }
        /// <summary>
        /// Get whether management server is configured in the Windows registry
        /// </summary>
        /// <returns>true or false</returns>
        public static bool IsManagementServerConfigured()
        {
            // An absent key or value yields the empty default, and a whitespace-only address also
            // counts as not configured.
            return !String.IsNullOrWhiteSpace(
                hklmRegistry32GetValue(ManagementServerSettingsKey, "MSAddress", String.Empty));
        }
        /// <summary>
        /// Validate the current security configuration
        /// </summary>
        /// <returns>true or false</returns>
        public static bool IsValidSecurityConfiguration()
        {
            // Modes 0 and 1 are always valid, mode 2 also needs a management server address, and
            // -1 is invalid. Example: mode 2 with MSAddress set to a single space returns false.
            int secMode = GetConfiguredSecurityMode();
            switch (secMode)
            {
                case 0:
                    return true;
                case 1:
                    return true;
                case 2:
                    return IsManagementServerConfigured() == true;
                default:
                    return false;
            }
        }

        // Destructor
        private void Cleanup()
        {
            // Terminate is static, so disposing any instance ends the process-wide native
            // configuration, not just state tied to this object.
            Terminate();
        }

        // Helper functions
        protected static unsafe sbyte* managedStringToUnmanagedString(string
        s)
        {

            // Null and empty input both yield a newly allocated empty string, so the caller always
            // gets a non-null pointer to release with Marshal.FreeHGlobal.
            if (String.IsNullOrEmpty(s))
            {
                IntPtr ip1 = Marshal.StringToHGlobalAnsi("");
                return (sbyte*)ip1.ToPointer();
            }
            IntPtr ip = Marshal.StringToHGlobalAnsi(s);
            sbyte* sb = (sbyte*)ip.ToPointer();
            return sb;
        }

        protected static T hklmRegistry32GetValue<T>(String subKeyName, String valueName, T defaultValue)
        {
            // The 32-bit registry view is opened explicitly, so a 64-bit process reads the same
            // keys that a 32-bit process would.
            RegistryKey pKey = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, RegistryView.Registry32);
            RegistryKey pSubKey = pKey.OpenSubKey(subKeyName);
            var pvalue = (pSubKey != null) ? pSubKey.GetValue(valueName) : null;
            // A missing subkey or value returns defaultValue; a stored value of another type makes
            // the cast throw InvalidCastException.
            T returnValue = ((pvalue != null) ? (T)pvalue : defaultValue);
            // The subkey is closed only when it was opened, and the base key is closed after it.
            if (pSubKey != null)
                pSubKey.Close();
            pKey.Close();
            return returnValue;
        }

        #region IDisposable Support
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Cleanup();
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
        #endregion

    }

    /// <summary>
    /// The exception carries either a caller-supplied message or a fixed default message.
    /// </summary>
    public class NotInitialisedException : System.Exception
    {
        public NotInitialisedException(string s)
            : base(s)
        { }
        public NotInitialisedException()
            : base("The runtime system has not been initialised.")
        { }
    }
}
