using System.Text;
using System.Runtime.InteropServices;


namespace Torleren.PelnoVik
{
    // This class provide access to the CiDebugHelp API.
    //
    public class DiskAid
    {
        /// <summary>
        /// Capacity used for every StringBuilder passed to the Get* functions below; a value longer
        /// than this cannot be returned.
        /// </summary>
        public const int MAX_PATH = 260;

        #region Public methods
        /// <summary>
        /// Wrapper for 'ValidateTorlerenIniFile()'
        /// </summary>
        [DllImport("CiDebugHelp.dll")]
        public static extern int ValidateTorlerenIniFile();

        /// <summary>
        /// Wrapper for 'SetTorlerenIniFilePath()'
        /// </summary>
        [DllImport("CiDebugHelp.dll")]
        public static extern void SetTorlerenIniFilePath([MarshalAs(UnmanagedType.LPStr)]string anIniFilePath);

        /// <summary>
        /// Wrapper for 'GetTorlerenIniFilePath()'
        /// </summary>
        [DllImport("CiDebugHelp.dll")]
        public static extern int GetTorlerenIniFilePath(StringBuilder anIniFilePath, int aCapacity);

        /// <summary>
        /// Wrapper for 'GetTorlerenBinFolder()'
        /// </summary>
        [DllImport("CiDebugHelp.dll")]
        public static extern int GetTorlerenBinFolder(StringBuilder aTorlerenBinFolder, int aCapacity);

        /// <summary>
        /// Wrapper for 'GetTorlerenLogFolder()'
        /// </summary>
        [DllImport("CiDebugHelp.dll")]
        public static extern int GetTorlerenLogFolder(StringBuilder aLogsFolder, int aCapacity);

        /// <summary>
        /// Wrapper for 'GetDataFolder()'
        /// </summary>
        [DllImport("CiDebugHelp.dll")]
        public static extern int GetDataFolder(StringBuilder aDataFolder, int aCapacity);

        /// <summary>
        /// Wrapper for 'GetConfigFolder()'
        /// </summary>
        [DllImport("CiDebugHelp.dll")]
        public static extern int GetConfigFolder(StringBuilder aConfigFolder, int aCapacity);

        /// <summary>
        /// Wrapper for 'GetUserFolder()'
        /// </summary>
        [DllImport("CiDebugHelp.dll")]
        public static extern int GetUserFolder(StringBuilder aUserFolder, int aCapacity);

        /// <summary>
        /// Wrapper for 'TorlerenIniReadValueAsString()'
        /// </summary>
        [DllImport("CiDebugHelp.dll")]
        public static extern int TorlerenIniReadValueAsString(
            [MarshalAs(UnmanagedType.LPStr)]string aSection, 
            [MarshalAs(UnmanagedType.LPStr)]string aKey, 
            StringBuilder aValue, 
            int aCapacity, 
            [MarshalAs(UnmanagedType.LPStr)]string aDefaultValue);
        #endregion
    }
}
