/*
 * Declares static P/Invoke entry points into the native CiDebugHelp.dll for validating and
 * locating the Torleren ini file, finding the bin, log, data, config and user folders, and reading
 * ini values. The getters share one pattern: the caller allocates a StringBuilder, passes its
 * capacity, and the native side writes an ANSI string into it, so the capacity argument should
 * match the builder's own capacity. The class holds no state, and each call goes straight to the
 * native library.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Torleren.PelnoVik
{
    /// <summary>the DiskAid utility class.</summary>
    public class DiskAid
    {
        /// <summary>
        /// Equals the classic Windows path-length limit, which suits as a capacity for the
        /// StringBuilder buffers passed to the getters below.
        /// </summary>
        public const int MAX_PATH = 260;

        // CiDebugHelp.dll Functions
        [DllImport("CiDebugHelp.dll",
            EntryPoint = "ValidateTorlerenIniFile")]
        public static extern int ValidateTorlerenIniFile();

        /// <summary>
        /// Ansi marshalling converts the managed path to a single-byte, null-terminated string
        /// before the native call.
        /// </summary>
        [DllImport("CiDebugHelp.dll",
            EntryPoint = "SetTorlerenIniFilePath",
            CharSet = CharSet.Ansi)]
        public static extern void SetTorlerenIniFilePath(string anIniFilePath);

        /// <summary>
        /// The native code writes into the supplied builder, bounded by aCapacity, and its int
        /// result is handed back unchanged.
        /// </summary>
        [DllImport("CiDebugHelp.dll",
            EntryPoint = "GetTorlerenIniFilePath",
            CharSet = CharSet.Ansi)]
        public static extern int GetTorlerenIniFilePath(StringBuilder anIniFilePath, int aCapacity);

        [DllImport("CiDebugHelp.dll",
            EntryPoint = "GetTorlerenBinFolder",
            CharSet = CharSet.Ansi)]
        public static extern int GetTorlerenBinFolder(StringBuilder aTorlerenBinFolder, int aCapacity);

        [DllImport("CiDebugHelp.dll",
            EntryPoint = "GetTorlerenLogFolder",
            CharSet = CharSet.Ansi)]
        public static extern int GetTorlerenLogFolder(StringBuilder aLogsFolder, int aCapacity);

        [DllImport("CiDebugHelp.dll",
            EntryPoint = "GetDataFolder",
            CharSet = CharSet.Ansi)]
        public static extern int GetDataFolder(StringBuilder aDataFolder, int aCapacity);

        [DllImport("CiDebugHelp.dll",
            EntryPoint = "GetConfigFolder",
            CharSet = CharSet.Ansi)]
        public static extern int GetConfigFolder(StringBuilder aConfigFolder, int aCapacity);

        [DllImport("CiDebugHelp.dll",
            EntryPoint = "GetUserFolder",
            CharSet = CharSet.Ansi)]
        public static extern int GetUserFolder(StringBuilder aUserFolder, int aCapacity);

        /// <summary>
        /// Section, key and default are marshalled as ANSI strings, and the value read is written
        /// into aValue, bounded by aCapacity.
        /// </summary>
        [DllImport("CiDebugHelp.dll",
            EntryPoint = "TorlerenIniReadValueAsString",
            CharSet = CharSet.Ansi)]
        public static extern int TorlerenIniReadValueAsString(string aSection,
            string aKey,
            StringBuilder aValue,
            int aCapacity,
            string aDefaultValue);

    } //eo class DiskAid

} //eo namespace Torleren.PelnoVik
