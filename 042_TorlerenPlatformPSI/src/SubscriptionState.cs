namespace Torleren.Platform.PSI
{
    /// <summary>
    /// The state of a subscription.
    /// </summary>
    public enum SubscriptionState
    {
        /// <summary>
        /// Values are explicit, so reordering the members leaves stored numbers unchanged.
        /// </summary>
        Unsubscribed = 0,
        Inactive = 1,
        Active = 2,
        Deleted = 3
    }
}
