namespace Torleren.PelnoVik.TimeSynchronization.Networking
{
    /// <summary>
    /// A 64-bit value as the Windows LARGE_INTEGER; times are counted in 100-nanosecond intervals since
    /// 1 January 1601, as a FILETIME.
    /// </summary>
    public struct LargeInteger
    {
        public long QuadPart;
    }
}
