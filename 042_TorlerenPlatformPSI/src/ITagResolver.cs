namespace Torleren.Platform.PSI
{
    /// <summary>
    /// A resolver of <see cref="ITag">tags</see> extracted from tag references.
    /// </summary>
    public interface ITagResolver
    {
        /// <summary>
        /// Resolves the specified tag name. A tag name will contain at least a datasource and
        /// device name, and usually a datapoint. Each datasource may have its own interpretation
        /// of the tag name (syntax-wise).
        /// This API is only guaranteed to parse the <see cref="TagReference.TagName">datasource and
        /// device names</see>.
        /// </summary>
        /// <param name="reference">The reference.</param>
        /// <returns>The resolved tag</returns>
        ITag ResolveTag(TagReference reference);

        /// <summary>Return whether the tag exists.</summary>
        /// <param name="reference">The reference.</param>
        /// <returns><c>true</c> if the tag exists; <c>false</c> otherwise</returns>
        /// <remarks>
        /// This method will instruct the datasource to call its driver's existence-determining
        /// API and send back the results.
        /// </remarks>
        bool TagExists(TagReference reference);

        /// <summary>
        /// Evicts the specified <see cref="ITag"/> from this <see cref="IDatasource"/>. All subscriptions to the tag are unsubscribed.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <returns><c>true</c> if the tag was evicted; <c>false</c> otherwise.</returns>
        bool EvictTag(ITag tag);
    }
}
