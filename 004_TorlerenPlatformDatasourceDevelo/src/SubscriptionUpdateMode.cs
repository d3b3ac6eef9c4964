namespace Torleren.Platform.DatasourceDevelopmentKit
{
    /// <summary>
    /// Specifies the mode an update to a <see cref="Subscription"/> is to use
    /// </summary>
    public enum SubscriptionUpdateMode : ushort
    {
        /// <summary>
        /// Perform a normal update
        /// </summary>
        Normal,

        /// <summary>
        /// Send an update unconditionally, even if it is identical to the previous one
        /// </summary>
        Unconditional,

        /// <summary>
        /// Send no updates i.e. set the subscription value but don't update
        /// </summary>
        NoUpdate
    }
}
