namespace Torleren.Platform.PSI
{
    using System;
    using System.Collections.Generic;
    using Torleren.Platform.Threading;

    /// <summary>
    /// Represents a generic tag, regardless of type, usefulness or domain. A tag is a virtual
    /// representation of the underlying datasource and optionally real device. Consumers must
    /// use the provided methods and events to have the entity act like a real device (ie, if
    /// there is a device attached to the datasource).
    /// </summary>
    /// <remarks>
    /// Tags are lightweight entities (potentially hundreds of thousands to millions) and are created and returned by the
    /// <see cref="ITagResolver.ResolveTag"/> method.
    /// The method checks to not create a new tag for each unique tag (all unique tags exist as a
    /// single entity). If the tag has fields with no matching tag on the datapoint then following
    /// creation of the tag a read on the datasource will update the tag with the datapoint/fields.
    /// Each <see cref="IConnector">connector</see> maintains separate copies of the tags (on each
    /// computer), and knows nothing about the tag from other
    /// <see cref="IConnector">connectors</see> running in the same
    /// <see cref="IClient.TagResolver">tagging engine</see>.
    /// </remarks>
    public interface ITag
    {
        /// <summary>Gets a detailed reference of this instance (including memory addressing etc).</summary>
        /// <value>The reference.</value>
        TagReference Reference { get; }

        /// <summary>
        /// Gets the type descriptor for each field of this tag, or for whole tag if there are no fields.
        /// </summary>
        /// <value>An array of type descriptors.</value>
        TypeDescriptor DataType { get; }

        /// <summary>Gets a list of properties that are recognised for this tag type.</summary>
        /// <value>The list of supported properties.</value>
        IList<PropertyId> Properties { get; }

        /// <summary>Gets a value indicating whether this tag is referred to only by <see cref="ISubscription">subscriptions</see>.</summary>
        /// <value>
        ///   <c>true</c> if this tag is referred to only by subscriptions; otherwise, <c>false</c>.
        /// </value>
        bool IsEvicted { get; }

        /// <summary>
        /// This operation adds a subscription to the tag for one or more
        /// <see cref="PSIAttribute">attributes</see>.
        /// </summary>
        /// <param name="attributes">
        /// The attributes to subscribe (indicates the streams of data the client wants).
        /// </param>
        /// <param name="active">
        /// Whether to activate the subscription. This will also ensure the underlying device is active.
        /// </param>
        /// <returns>A subscription, or possibly, null (if subscribing is not supported).</returns>
        /// <remarks>
        /// <para>
        /// When a tag has this subscription added, it is given a unique ID. Activation of the subscription is then performed by 
        /// setting the appropriate active flag in the ID.
        /// </para>
        /// </remarks>
        ISubscription Subscribe(IList<PSIAttribute> attributes, bool active);

        /// <summary>Opens an asynchronous read.</summary>
        /// <param name="attributes">The attributes to read.</param>
        /// <param name="callback">The callback to call when read completes.</param>
        ICancellableAsyncResult BeginRead(IList<PSIAttribute> attributes, CancellableAsyncCallback callback);

        /// <summary>Completes the asynchronous read.</summary>
        /// <param name="context">The context from <see cref="BeginRead"/> passed to the callback.</param>
        /// <returns>The value read.</returns>
        TagValue EndRead(ICancellableAsyncResult context);

        /// <summary>Opens an asynchronous write.</summary>
        /// <param name="value">The value.</param>
        /// <param name="indices">The indices.</param>
        /// <param name="attributes">The attributes.</param>
        /// <param name="callback">The callback to call when write completes.</param>
        /// <param name="sender">The sender.</param>
        ICancellableAsyncResult BeginWrite(IPSIValue value, int[] indices, IList<PSIAttribute> attributes, CancellableAsyncCallback callback, object sender);

        /// <summary>Completes the asynchronous write.</summary>
        /// <param name="context">The context from <see cref="BeginWrite"/> passed to the callback.</param>
        /// <returns>The status of the write.</returns>
        TagWriteStatus EndWrite(ICancellableAsyncResult context);

        /// <summary>
        /// This method initiates a read of the tag 'Cache' for the attributes identified in the 
        /// parameter buffer.
        /// </summary>
        /// <param name="propertyIds">The list of property IDs to read.</param>
        /// <param name="callback">The callback to call when read completes.</param>
        /// <remarks>
        /// <para>
        /// This method is completed by calling <see cref="EndReadProperties"/>.
        /// </para>
        /// </remarks>
        ICancellableAsyncResult BeginReadProperties(IList<PropertyId> propertyIds, CancellableAsyncCallback callback);

        /// <summary>Completes the asynchronous read.</summary>
        /// <param name="context">The context from <see cref="BeginReadProperties"/> passed to the callback.</param>
        /// <param name="tagQuality">The tag quality of the read.</param>
        /// <returns>A list of properties read.</returns>
        IList<TagProperty> EndReadProperties(ICancellableAsyncResult context, out Quality tagQuality);

        /// <summary>
        /// Unresolve the tag from associated datasource. This means the tag will need to be resolved again before
        /// operation can continue.
        /// </summary>
        void Unresolve();

        /// <summary>An event to notify of a change in a tag's property (such as Device Quality).</summary>
        event EventHandler<PropertyChangedEventArgs> OnPropertyChanged;
    }
}
