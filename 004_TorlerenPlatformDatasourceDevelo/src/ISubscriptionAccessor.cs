using System.Collections.Generic;

using Torleren.Platform.PSI;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    /// <summary>
    /// Provides access to Tag and other Subscription metadata independent of <see cref="SubscriptionKeyBag"/>.
    /// </summary>
    public interface ISubscriptionAccessor
    {
        /// <summary>
        /// Returns the attributes requested along with this subcription.
        /// </summary>
        IList<PSIAttribute> Attributes { get; }

        /// <summary>
        /// Returns the current state of the subscription
        /// </summary>
        SubscriptionState State { get; }

        /// <summary>
        /// Returns the quality indicator associated with this subscription
        /// </summary>
        SubscriptionQuality Quality { get; }

        /// <summary>
        /// Returns the <see cref="Tag"/> that this <see cref="Subscription"/> will point to.
        /// </summary>
        Tag Tag { get; }

        /// <summary>
        /// Updates the quality of this <see cref="Subscription"/>. This allows the source of the <see cref="Tag"/> to modify the quality.
        /// </summary>
        /// <param name="quality">New quality</param>
        void UpdateSubQuality(SubscriptionQuality quality);
    }
}
