namespace Torleren.Platform.PSI.Server
{
    /// <summary>
    /// Raised with both states so handlers can react to the transition.
    /// </summary>
    public delegate void PeerDataSourceStateChangedEventHandler(PeerDataSource sender, PeerDataSourceState oldState, PeerDataSourceState newState);
}
