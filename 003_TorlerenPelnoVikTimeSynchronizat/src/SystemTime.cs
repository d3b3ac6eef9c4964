using System.Runtime.InteropServices;

namespace Torleren.PelnoVik.TimeSynchronization.Networking
{
    /// <summary>
    /// A calendar date and time in the layout of the Windows SYSTEMTIME structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemTime
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;
    }
}
