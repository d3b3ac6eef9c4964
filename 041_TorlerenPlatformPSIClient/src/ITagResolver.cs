using System;

namespace Torleren.Platform.PSI.Client
{
    /// <summary>
    /// Defines methods that resolve subsystems need to provide.
    /// </summary>
    public interface ITagResolver
    {
        ITag ResolveTag(TagReference reference);
        /// <summary>
        /// Returns whether the tag was evicted.
        /// </summary>
        Boolean EvictTag(ITag tag);
    }

}
