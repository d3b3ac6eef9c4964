/*
 * Component kinds numbered 1 to 5; each name becomes a Server node name.
 */
namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public enum DiscoveryComponentTypeWrapper
    {
        Reports = 1,
        Alarms = 2,
        Trends = 3,
        IOServer = 4,
        PSIConnector = 5
    }
}
