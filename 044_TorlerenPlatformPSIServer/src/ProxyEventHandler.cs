/*
 * Callback shape for proxy notifications, carrying quality-change and lightweight-value flags.
 */
namespace Torleren.Platform.PSI.Server
{
    public delegate void ProxyEventHandler(SubscriptionProxy proxy, bool qualityChanged, bool lightweightTagValue);
}
