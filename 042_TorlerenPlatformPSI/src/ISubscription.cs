namespace Torleren.Platform.PSI
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A subscription or stream of data, changes and updates for the related tag.
    /// </summary>
    /// <remarks>
    /// When a tag has this subscription added (through <see cref="ITag.Subscribe"/>), it is given
    /// a unique ID. Activation of the subscription is then performed by setting the appropriate
    /// active flag in the ID.
    /// </remarks>
    public interface ISubscription
    {
        /// <summary>Gets the tag to which this subscription relates.</summary>
        /// <value>The tag.</value>
        ITag Tag { get; }

        /// <summary>Gets the attributes currently subscribed for this tag.</summary>
        /// <value>The list of attributes to which this subscription corresponds.</value>
        IList<PSIAttribute> Attributes { get; }

        /// <summary>Gets the state of this <see cref="ISubscription">subscription</see>.</summary>
        /// <value>the state.</value>
        SubscriptionState State { get; }

        /// <summary>Gets the last known quality of this subscription.</summary>
        /// <value>
        /// The quality the subscription is connected with the <i>device *represented* by the tag</i>.
        /// </value>
        SubscriptionQuality Quality { get; }

        /// <summary>
        /// Reads the current value of the tag — from cache only.
        /// </summary>
        /// <param name="valueHolder">Where to place the value.</param>
        void ReadValue(ref TagValue valueHolder);

        /// <summary>Activates this instance to begin updating the tag.</summary>
        void Activate();

        /// <summary>Deactivates this instance to cease updating the tag.</summary>
        void Deactivate();

        /// <summary>
        /// Unsubscribes this instance.
        /// </summary>
        void Unsubscribe();

        /// <summary>
        /// An event to notify of a change in value of this property. This event
        /// can only be raised when this subscription is activated.
        /// </summary>
        event EventHandler<ValueChangedEventArgs> OnValueChanged;

        /// <summary>
        /// An event to notify of a change in subscription quality.
        /// </summary>
        event EventHandler<SubscriptionQualityChangedEventArgs> OnSubscriptionQualityChanged;
    }
}
