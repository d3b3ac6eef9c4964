/*
 * Declares native entry points from ZalvoTo.dll, the C runtime, user32 and kernel32, plus Module1
 * helpers that turn settings and environment data into usable values. ParseColor turns an "R,G,B"
 * string into a Color, with a per-identifier fallback. Other helpers read registration values from
 * HKLM, load strings by resource id, pick a localized identity XML path, and map term names to
 * term file paths. The last two depend on GetCurrentCultureName, so localized files are keyed by
 * two-letter language codes, except Chinese, which uses the full culture name.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using Torleren.PelnoVik.ZalvoTo;
using SolviZa;
using Microsoft.Win32;

namespace Torleren.PelnoVik.ZalvoTo
{
    internal partial class Module1
    {
        /// <summary>
        /// Cdecl declarations must match C-convention exports, while the Win32 APIs use StdCall; a
        /// mismatched convention corrupts the stack on return. SetLastError=true lets callers read
        /// the native error through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("ZalvoTo.dll", EntryPoint="DllGetBrandInfo", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe Int32 DllGetBrandInfo(Byte* _0, Byte* _1);

        [DllImport("msvcrt.dll", EntryPoint="strncpy_s", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe Int32 strncpy_s(SByte* _0, UInt32 _1, SByte* _2, UInt32 _3);

        [DllImport("user32.dll", EntryPoint="SetActiveWindow", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe HWND__* SetActiveWindow(HWND__* _0);

        /// <summary>
        /// Returns the number of characters written into the buffer of size _2, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint="GetModuleFileNameA", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe UInt32 GetModuleFileNameA(HINSTANCE__* _0, SByte* _1, UInt32 _2);

        [DllImport("user32.dll", EntryPoint="SetParent", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe HWND__* SetParent(HWND__* _0, HWND__* _1);

        [DllImport("ZalvoTo.dll", EntryPoint="strRscLoad", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe SByte* strRscLoad(UInt32 _0);

        [DllImport("user32.dll", EntryPoint="MessageBoxA", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe Int32 MessageBoxA(HWND__* _0, SByte* _1, SByte* _2, UInt32 _3);

        [DllImport("user32.dll", EntryPoint="GetWindowLongA", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe Int32 GetWindowLongA(HWND__* _0, Int32 _1);

        [DllImport("ZalvoTo.dll", EntryPoint="DllGetVersionLabel", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe void DllGetVersionLabel(UInt32 _0, UInt32 _1, UInt32 _2, UInt32 _3, Byte _4, Byte _5, Byte* _6);

        [DllImport("user32.dll", EntryPoint="GetActiveWindow", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe HWND__* GetActiveWindow();

        [DllImport("msvcrt.dll", EntryPoint="strncmp", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe Int32 strncmp(SByte* _0, SByte* _1, UInt32 _2);

        /// <summary>
        /// Returns the thread id of the window's creator and writes its process id through the
        /// pointer.
        /// </summary>
        [DllImport("user32.dll", EntryPoint="GetWindowThreadProcessId", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
        [MethodImpl(MethodImplOptions.Unmanaged)]
        [SuppressUnmanagedCodeSecurity]
        public static extern unsafe UInt32 GetWindowThreadProcessId(HWND__* _0, UInt32* _1);

        #region Logic

        //parse color from the string of RGB that user has put into termlan.rof
        internal static ValueType ParseColor(String rgbStr, Int32 colorIdentifier)
        {
            Boolean success = true;
            // For "255,128,0", this gives three parts and the result is Color(255,128,0); any
            // parts after the third are ignored.
            String[] rgbArr = rgbStr.Split(',');
            Int32 red = 0;
            Int32 g = 0;
            Int32 b = 0;
            // The Color is boxed into ValueType, so callers must unbox it as Color.
            ValueType retVal = null;
            try
            {
                // Short-circuiting means the array is only indexed once it has at least three
                // parts, so "12,34" fails here without an index error. TryParse accepts
                // surrounding spaces, so "255, 128, 0" also parses.
                success = (rgbArr.Length >= 3 && Int32.TryParse(rgbArr[0], out red) && Int32.TryParse(rgbArr[1], out g) && Int32.TryParse(rgbArr[2], out b));                
                if ((success))
                    retVal = Color.FromArgb(red, g, b);
            }
            catch (System.ArgumentException)
            {
                // TryParse can succeed with out-of-range numbers such as "300,0,0"; Color.FromArgb
                // then throws ArgumentException, which routes to the default.
                success = false;
            }
            // Every failed parse, whether from a short array, non-numeric text or an out-of-range
            // channel, falls back to the default chosen by colorIdentifier.
            if (!(success))
                retVal = SetDefaultValueForColor(colorIdentifier);
            return retVal;
        }
  
        internal static String GetRegistryKeyValue(String root, String subKey, String valueName, String defaultValue)
        {
            // Registry.GetValue needs the full key name to begin with a root such as
            // HKEY_LOCAL_MACHINE. It returns defaultValue when the value name is absent, and null
            // when the key itself is absent; the cast expects a string-typed value.
            String keyName = root + "\\" + subKey;
            return ((String)Registry.GetValue(keyName, valueName, (Object)defaultValue));
        }

        internal static String GetRegiteredUser(String defaultMsg)
        {
            // Reads the owner recorded for this Windows installation; defaultMsg is returned when
            // that value is missing.
            return GetRegistryKeyValue(@"HKEY_LOCAL_MACHINE", @"Software\Microsoft\Windows NT\CurrentVersion", @"RegisteredOwner", defaultMsg);
        }

        internal static String GetRegisteredOrg(String defaultMsg)
        {
            return GetRegistryKeyValue(@"HKEY_LOCAL_MACHINE", @"Software\Microsoft\Windows NT\CurrentVersion", @"RegisteredOrganization", defaultMsg);
        }

        internal static unsafe String GetLicenseState()
        {
            // Builds a managed string from the null-terminated ANSI bytes at the returned pointer,
            // decoded with the default code page.
            return new String(strRscLoad(1808));
        }

        internal static unsafe String GetLicenseType()
        {
            return new String(strRscLoad(1810));
        }

        internal static String GetCurrentCultureName()
        {
            String cultureName = System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName;
            // Chinese needs the full name, such as "zh-CN" versus "zh-TW", to tell script variants
            // apart; a culture like "fr-FR" yields just "fr".
            if (cultureName == "zh")
            {
                cultureName = System.Threading.Thread.CurrentThread.CurrentCulture.Name;
            }
            return cultureName;
        }

        internal static String GetIdentityXml()
        {
            //default english locale
            String localeXml = "res\\Identity.xml";
            String cultureName = GetCurrentCultureName();
            // With culture "de", this becomes res\Identity.de.xml; if that file is absent, the
            // generic res\Identity.xml is kept.
            String mylocation = "res\\Identity." + cultureName + ".xml";
            String filePath = GetFullFilePath(mylocation);
            if (File.Exists(filePath))
                localeXml = mylocation;
            // The relative path is returned, not the full path that was only used for the
            // existence check.
            return localeXml;
        }

        internal static void CloseZallanexSplashScreen()
        {
            SplashScreenZallanex.CloseForm();
        }

        internal static unsafe Int32 TopMostMessageBox(SByte* message, SByte* title, Int32 type)
        {
            // Reading Handle creates the hidden TopMost form's window, and using it as the owner
            // keeps the message box above other windows. The result is the MessageBoxA button id.
            Form msgBox = new Form();
            msgBox.TopMost = true;
            IntPtr h = msgBox.Handle;
            return MessageBoxA((HWND__*)h.ToPointer(), message, title, (UInt32)type); 
        }

        internal static Dictionary<String, String> CreateTermFileDictionary(Dictionary<String, TermFileInfo> termFiles)
        {
            String cultureName;
            String tLocation;
            String tmpName;
            Dictionary<String, String> tDic = new Dictionary<String, String>();
            cultureName = GetCurrentCultureName();
            // Keys of termFiles are culture names as produced by GetCurrentCultureName, and each
            // value maps a term name to a full path, or to null when the file is absent. The
            // current culture's entry is added before the others.
            if (termFiles.ContainsKey(cultureName))
            {
                //load current culture term file first
                tmpName = GetFullFilePath(termFiles[cultureName]._location);
                tLocation = File.Exists(tmpName) ? tmpName : null;
                tDic.Add(termFiles[cultureName]._termName, tLocation);
                //getall the other language first
                foreach (KeyValuePair<String, TermFileInfo> pair in termFiles)
                {
                    // Skips the entry already added above. Two entries sharing a _termName make
                    // Add throw ArgumentException.
                    if (!(pair.Key.Equals(cultureName, StringComparison.CurrentCultureIgnoreCase)))
                    {
                        tmpName = GetFullFilePath(pair.Value._location);
                        tLocation = File.Exists(tmpName) ? tmpName : null;
                        tDic.Add(pair.Value._termName, tLocation);
                    }
                }
            }
            else
            {
                // With no entry for the current culture, entries are added in the dictionary's
                // enumeration order.
                foreach (KeyValuePair<String, TermFileInfo> pair in termFiles)
                {
                    tmpName = GetFullFilePath(pair.Value._location);
                    tLocation = File.Exists(tmpName) ? tmpName : null;
                    tDic.Add(pair.Value._termName, tLocation);
                }
            }
            return tDic;
        }
        #endregion
    }
}

/*********************************
 * class TermfileInfo - FOR C#
 *********************************/
namespace Torleren.PelnoVik.ZalvoTo
{
    /// <summary>
    /// _termName becomes a key in CreateTermFileDictionary's result, and _location is a relative
    /// path resolved through GetFullFilePath.
    /// </summary>
    class TermFileInfo
    {
        public String _termName;
        public String _location;
    }
}
