/*
 * Session service kinds; power-of-two values allow combining them as bits.
 */
namespace Torleren.Platform.PSI.Client
{
    public enum SessionServiceType
    {
        None = 0,
        Alarm = 1,
        Trend = 2,
        Report = 4,
        Connector = 8,
        OpcDaServer = 16,
        IO = 32
    }
}
