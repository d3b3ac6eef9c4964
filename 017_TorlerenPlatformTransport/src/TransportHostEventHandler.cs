namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Handler for transport host events.
    /// </summary>
    internal delegate void TransportHostEventHandler(SessionTransport sessionTransport);
}
