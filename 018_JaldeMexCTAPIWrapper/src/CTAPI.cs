using System;
using System.Runtime.InteropServices;
using System.Text;

namespace JaldeMex.CTAPIWrapper
{
    /// <summary>
    /// Calls into the native CTAPI client DLL. Each call sets the last Win32 error when it fails.
    /// </summary>
    public static class CTAPI
    {
        /// <summary>
        /// The type a property value is read as.
        /// </summary>
        public enum DataType : uint
        {
            DBTYPE_STR = 129
        }

        [DllImport("ctapi.dll", SetLastError = true)]
        public static extern IntPtr ctOpen(string computer, string user, string password, uint mode);

        [DllImport("ctapi.dll", SetLastError = true)]
        public static extern int ctCicode(IntPtr hCTAPI, string cmd, uint hWin, uint mode, StringBuilder result, uint length, IntPtr overlapped);

        [DllImport("ctapi.dll", SetLastError = true)]
        public static extern IntPtr ctFindFirstEx(IntPtr hCTAPI, string tableName, string filter, string cluster, ref int objHandle, uint flags);

        [DllImport("ctapi.dll", SetLastError = true)]
        public static extern int ctFindNext(IntPtr hFind, ref int objHandle);

        [DllImport("ctapi.dll", SetLastError = true)]
        public static extern int ctGetProperty(int objHandle, string name, StringBuilder data, int bufferLength, IntPtr resultLength, DataType type);

        [DllImport("ctapi.dll", SetLastError = true)]
        public static extern int ctFindClose(IntPtr hFind);
    }
}
