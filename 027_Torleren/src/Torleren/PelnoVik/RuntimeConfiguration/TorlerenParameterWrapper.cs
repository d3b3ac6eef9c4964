/*
 * Static helpers that read and write section and key settings through the native entry points
 * declared in NativeMethods. Every public method except EnsureIniFileExists first checks
 * IsTorlerenIniInitialised and throws NotInitialisedException when it returns 0. Otherwise each
 * string argument is converted with managedStringToUnmanagedString, one native call is made, and
 * each converted string is then freed with Marshal.FreeHGlobal. The getters pass their data
 * argument to the native call and return its result, and GetEnvStrBuf is the private string reader
 * that works with a caller-supplied buffer.
 */
using System;
using System.Runtime.InteropServices;
using Torleren.PelnoVik.RuntimeConfiguration;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public partial class TorlerenParameterWrapper : RuntimeConfigurationWrapper
    {
        unsafe public static void SetEnvStr(string section, string key, string data)
        {
            // A return of 0 sends control straight to the throw below, before any string is
            // converted, so that path has nothing to free.
            if (NativeMethods.IsTorlerenIniInitialised() != 0)
            {
                // All three strings are converted before the native call and freed only after it
                // returns; freeing them earlier would leave the native code reading released
                // memory.
                SByte* pSection = managedStringToUnmanagedString(section);
                SByte* pKey = managedStringToUnmanagedString(key);
                SByte* pData = managedStringToUnmanagedString(data);
                NativeMethods._SetTorlerenEnvStr(pSection, pKey, pData);
                Marshal.FreeHGlobal((IntPtr)pSection);
                Marshal.FreeHGlobal((IntPtr)pKey);
                Marshal.FreeHGlobal((IntPtr)pData);
            }
            else
            {
                throw new NotInitialisedException();
            }
        }

        unsafe public static System.Int16 GetEnvShort(string section, string key, System.Int16 data)
        {
            if (NativeMethods.IsTorlerenIniInitialised() != 0)
            {
                SByte* pSection = managedStringToUnmanagedString(section);
                SByte* pKey = managedStringToUnmanagedString(key);
                // The value from _GetTorlerenEnvShort is returned as is, and data is used only as
                // an argument to that call.
                Int16 result = NativeMethods._GetTorlerenEnvShort(pSection, pKey, data);
                Marshal.FreeHGlobal((IntPtr)pSection);
                Marshal.FreeHGlobal((IntPtr)pKey);
                return result;
            }
            else
            {
                throw new NotInitialisedException();
            }
        }
        unsafe public static System.Int32 GetEnvLong(string section, string key, System.Int32 data)
        {
            if (NativeMethods.IsTorlerenIniInitialised() != 0)
            {
                SByte* pSection = managedStringToUnmanagedString(section);
                SByte* pKey = managedStringToUnmanagedString(key);
                Int32 result = NativeMethods._GetTorlerenEnvLong(pSection, pKey, data);
                Marshal.FreeHGlobal((IntPtr)pSection);
                Marshal.FreeHGlobal((IntPtr)pKey);
                return result;
            }
            else
            {
                throw new NotInitialisedException();
            }
        }
        unsafe public static System.Int32 GetEnvLongRange(string section, string key,
                                        System.Int32 data, System.Int32 low, System.Int32 high)
        {
            if (NativeMethods.IsTorlerenIniInitialised() != 0)
            {
                SByte* pSection = managedStringToUnmanagedString(section);
                SByte* pKey = managedStringToUnmanagedString(key);
                // low and high go only to the native call; this method neither checks nor swaps
                // them, so a low greater than high reaches the native side as given.
                Int32 result = NativeMethods._GetTorlerenEnvLongRange(pSection, pKey, data, low, high);
                Marshal.FreeHGlobal((IntPtr)pSection);
                Marshal.FreeHGlobal((IntPtr)pKey);
                return result;
            }
            else
            {
                throw new NotInitialisedException();
            }
        }
        unsafe public static System.Boolean GetEnvBoolean(string section, string key, System.Boolean data)
        {
            if (NativeMethods.IsTorlerenIniInitialised() != 0)
            {
                SByte* pSection = managedStringToUnmanagedString(section);
                SByte* pKey = managedStringToUnmanagedString(key);
                System.Boolean result;
                // The bool is narrowed to a byte, true as 1 and false as 0, to match the Byte
                // parameter of the native call.
                System.Byte val = data ? (System.Byte)1 : (System.Byte)0;
                // Only a native result of exactly 1 gives true; any other byte, such as 2 or 255,
                // gives false.
                if (1 == NativeMethods._GetTorlerenEnvBoolean(pSection, pKey, val))
                    result = true;
                else
                    result = false;

                Marshal.FreeHGlobal((IntPtr)pSection);
                Marshal.FreeHGlobal((IntPtr)pKey);
                return result;
            }
            else
            {
                throw new NotInitialisedException();
            }
        }

        unsafe public static void SetEnvBoolean(string section, string key, System.Boolean data)
        {
            SByte* pSection, pKey;
            // val is computed before the initialisation check but used only once the check passes.
            System.Byte val = data ? (System.Byte)1 : (System.Byte)0;
            if (NativeMethods.IsTorlerenIniInitialised() != 0)
            {
                pSection = managedStringToUnmanagedString(section);
                pKey = managedStringToUnmanagedString(key);
                NativeMethods._SetTorlerenEnvBoolean(pSection, pKey, val);
                Marshal.FreeHGlobal((IntPtr)pSection);
                Marshal.FreeHGlobal((IntPtr)pKey);
            }
            else
            {
                throw new NotInitialisedException();
            }
        }

        /// <summary>
        /// Not gated by IsTorlerenIniInitialised, unlike the other members.
        /// </summary>
        unsafe public static void EnsureIniFileExists(string fileName)
        {
            // fileName is freed as soon as the native call returns, so the native side must not
            // keep this pointer.
            SByte* pFileName = managedStringToUnmanagedString(fileName);

            NativeMethods._EnsureIniFileExists(pFileName);

            Marshal.FreeHGlobal((IntPtr)pFileName);
        }

        /// <summary>
        /// buffer and bufferLength are passed straight to the native call without being allocated
        /// or checked here, so the caller owns the buffer and must keep it valid for the call; data
        /// is converted and freed like section and key.
        /// </summary>
        private unsafe static UInt32 GetEnvStrBuf(string section, string key,
                                                    SByte* buffer, UInt32 bufferLength, string data)
        {
            if (NativeMethods.IsTorlerenIniInitialised() != 0)
            {
                SByte* pSection = managedStringToUnmanagedString(section);
                SByte* pKey = managedStringToUnmanagedString(key);
                SByte* pData = managedStringToUnmanagedString(data);
                UInt32 result = NativeMethods._GetTorlerenEnvStr(pSection, pKey, buffer, bufferLength, pData);
                Marshal.FreeHGlobal((IntPtr)pSection);
                Marshal.FreeHGlobal((IntPtr)pKey);
                Marshal.FreeHGlobal((IntPtr)pData);
                return result;
            }
            else
            {
                throw new NotInitialisedException();
            }
        }

        /// <summary>
        /// Entry points use cdecl and take strings as pointers to unmanaged byte strings. A nonzero
        /// IsTorlerenIniInitialised means initialised.
        /// </summary>
        unsafe private static class NativeMethods
        {
            [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 IsTorlerenIniInitialised();

            [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void _SetTorlerenEnvStr(SByte* section, SByte* key, SByte* data);

            [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int16 _GetTorlerenEnvShort(SByte* section, SByte* key, Int16 data);

            [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 _GetTorlerenEnvLong(SByte* section, SByte* key, Int32 data);

            [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Int32 _GetTorlerenEnvLongRange(SByte* section, SByte* key,
                                                        Int32 data, Int32 low, Int32 high);

            [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern Byte _GetTorlerenEnvBoolean(SByte* section, SByte* key, Byte data);

            [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void _SetTorlerenEnvBoolean(SByte* section, SByte* key, Byte data);

            [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern void _EnsureIniFileExists(SByte* fileName);

            /// <summary>
            /// This is the only entry point here that takes an output buffer and its length.
            /// </summary>
            [DllImport("Torleren.dll", CallingConvention = CallingConvention.Cdecl)]
            public static extern UInt32 _GetTorlerenEnvStr(SByte* section, SByte* key, SByte* buffer, UInt32 bufferLength, SByte* data);
        }
    }
}
