using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;

namespace Torleren.PelnoVik.RuntimeManager
{
    /// <summary>
    /// Utility class for interop services with legacy unmanaged platforms
    /// </summary>
    public static class InterOpUtil
    {
        /// <summary>
        /// Message used to copy data between processes
        /// </summary>
        public const int WM_COPYDATA = 0x004A;

        /// <summary>
        /// Show window command for normal display
        /// </summary>
        public const int SW_SHOWNORMAL = 1;

        /// <summary>
        /// Global object access control
        /// </summary>
        public enum FileMapAccessFlag : int
        {            
            /// <summary>
            /// Read access
            /// </summary>
            FILE_MAP_READ = 0x0002,
        }

        // Global object access functions
        [DllImport("kernel32")]
        public static extern uint OpenFileMapping(FileMapAccessFlag dwDesiredAccess, bool bInheritHandle, string name);
        [DllImport("kernel32")]
        public static extern IntPtr MapViewOfFile(uint hObject, FileMapAccessFlag dwDesiredAccess, uint dwFileOffsetHigh, uint dwFileOffsetLow, uint size);
        [DllImport("kernel32")]
        public static extern bool UnmapViewOfFile(IntPtr baseAddress);
        [DllImport("kernel32")]
        public static extern bool CloseHandle(uint hObject);

        /// <summary>
        /// Constant for sending message to all windows
        /// </summary>
        public readonly static IntPtr HWND_BROADCAST = new IntPtr(0xffff);
        
        //message API's
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern uint RegisterWindowMessage(string windowMessageString);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool AllowSetForegroundWindow(Int32 ProcessId);
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);
        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Return codes of DLL build number functions dllGetBuildType and dllGetBuildInfo
        /// </summary>
        public enum BuildType : int
        {
            /// <summary>
            /// Alpha version identified by a build number in the revision extra '.01' to '.79'
            /// </summary>
            Alpha = 0,
            /// <summary>
            /// Beta version identified by a build number in the revision extra '.81' to '.89'
            /// </summary>
            Beta = 1,
            /// <summary>
            /// Beta Off-process version identified by a build number in the revision extra '.81' to '.89'
            /// </summary>
            BetaOffProcess = 4,
            /// <summary>
            /// Release candidate identified by a build number extras '.80' or '.99'
            /// </summary>
            ReleaseCandidate = 2,
            /// <summary>
            /// Special build, build type not known
            /// </summary>
            Special = 9,
            /// <summary>
            /// Release identified by a build number extra '00'
            /// </summary>
            Release = 3,
        };

        internal readonly static bool _debugBuild =
#if DEBUG
            true;
#else
            false;
#endif
        [DllImport("CtVersion.dll")]
        static extern private int DllGetBuildType(int majorVersion, int minorVersion,
        int revisionNumber, int buildNumber, bool debug);
        [DllImport("CtVersion.dll")]
        static extern private void DllGetVersionLabel(int majorVersion, int minorVersion,
        int revisionNumber, int buildNumber, bool debug, StringBuilder versionLabel);

        /// <summary>
        /// Get global object string
        /// </summary>
        /// <param name="objectName">global object to get</param>
        /// <returns>string identified by object name or null</returns>
        public static string GetGlobalObjectString(string objectName)
        {
            string objectString = null;
            uint fileMapHandle = OpenFileMapping(FileMapAccessFlag.FILE_MAP_READ, false, objectName);
            if (fileMapHandle != 0)
            {
                IntPtr unmappedHandle = MapViewOfFile(fileMapHandle, FileMapAccessFlag.FILE_MAP_READ, 0, 0, 0);
                objectString = Marshal.PtrToStringAnsi(unmappedHandle);
                UnmapViewOfFile(unmappedHandle);
                CloseHandle(fileMapHandle);
            }
            return objectString;
        }

        /// <summary>
        /// Get the PelnoVik process global object
        /// </summary>
        /// <param name="processId">process id</param>
        /// <returns>process string or null</returns>
        public static string GetTorlerenProcessString(Int32 processId)
        {
            return GetGlobalObjectString(String.Format("Torleren.Process.{0}", processId));
        }

        //get the build type using interop call to CtVersion
        public static InterOpUtil.BuildType GetBuildType()
        {
            InterOpUtil.BuildType buildType = BuildType.Special;
            try
            {
                //the product version is a attribute set in the RuntimeManager assemblyinfo (get from runtime manager
                //so that the tooltip is specific to the real runtime build number)
                string version = System.Windows.Forms.Application.ProductVersion;
                String[] versionInfo = version.Split('.');

                buildType = (BuildType)DllGetBuildType(Int32.Parse(versionInfo[0]), Int32.Parse(versionInfo[1]), Int32.Parse(versionInfo[2]), Int32.Parse(versionInfo[3])
                    , _debugBuild);
            }
            catch (Exception)
            {}
            return buildType;
        }

        public static string GetBuildLabel()
        {
            string label = "Special Build";
            try
            {
                //the product version is a attribute set in the RuntimeManager assemblyinfo (get from runtime manager
                //so that the tooltip is specific to the real runtime build number)
                string version = System.Windows.Forms.Application.ProductVersion;
                String[] versionInfo = version.Split('.');

                StringBuilder sBuilder = new StringBuilder(label, 256);
                DllGetVersionLabel(Int32.Parse(versionInfo[0]), Int32.Parse(versionInfo[1]), Int32.Parse(versionInfo[2]), Int32.Parse(versionInfo[3])
                    , _debugBuild, sBuilder);                
                label = sBuilder.ToString();
                if (GetBuildType() == BuildType.Special)
                    label = "Special Build: " + label;
                else
                    label = "Version " + label;

            }
            catch (Exception)
            { }
            return label;
        }

    }
}
