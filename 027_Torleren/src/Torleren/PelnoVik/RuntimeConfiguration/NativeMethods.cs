/*
 * Declares the cdecl entry points of Torleren.dll used by the runtime configuration wrappers,
 * together with two enums whose numbers must match values kept outside managed code. The functions
 * form three groups: configuration initialise and cleanup, a runtime database cursor driven by the
 * handle from _RdbOpen, and creation, queries and deletion of the native system configuration.
 * Initialise in ComponentAccess initialises the runtime configuration before calling
 * CreateSystemConfiguration, and treats a null result as failure.
 */
using System;
using System.Runtime.InteropServices;
using Torleren.Runtime.Configuration;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    /// <summary>
    /// Configuration, runtime database and system configuration entry points of Torleren.dll.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 IsTorlerenConfigInitialised();

        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 TorlerenConfigInitialise(SByte* commandLine, SByte* projectPath);

        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void TorlerenConfigCleanup();

        /// <summary>
        /// The returned Int16 handle is what _RdbFirstRec, _RdbNextRec, _RdbGet and _RdbClose take.
        /// </summary>
        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int16 _RdbOpen(SByte* name);

        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 _RdbFirstRec(Int16 handle);

        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 _RdbNextRec(Int16 handle);

        /// <summary>
        /// Takes the field name as a native ANSI string pointer and returns a native string
        /// pointer, not a managed string.
        /// </summary>
        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern SByte* _RdbGet(Int16 handle, SByte* field);

        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int32 _RdbClose(Int16 handle);

        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern SystemConfiguration* CreateSystemConfiguration();

        /// <summary>
        /// A bool return marshals by default as a 4-byte Win32 BOOL, so each of these native
        /// functions must return an int-sized value.
        /// </summary>
        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsMultiProcess(SystemConfiguration* config);

        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsNetworkingEnabled(SystemConfiguration* config);

        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern bool IsMyDuplicateServer(SystemConfiguration* config);

        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DeallocateUnusedSingleServerList(SystemConfiguration* config);

        [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void delete(SystemConfiguration* config, UInt32 size);
    }

    /// <summary>
    /// The security modes stored in the registry under SecurityMode.
    /// </summary>
    public enum SecurityMode
    {
        /// <summary>
        /// These numbers are the values stored in the registry, so members can be renamed but not
        /// renumbered.
        /// </summary>
        Native = 0,
        Migration = 1,
        Encrypted = 2
    }

    /// <summary>
    /// Server kinds of the system configuration, numbered as the native configuration numbers them.
    /// </summary>
    public enum ServerTypeWrapper
    {
        /// <summary>
        /// Numbering starts at 1. TorlerenServerWrapper.GetType casts the native ServerType
        /// straight to this enum, so a native value outside 1 to 5 casts but matches no member.
        /// </summary>
        Report = 1,
        Alarm = 2,
        Trend = 3,
        IO = 4,
        DataSource = 5
    }
}
