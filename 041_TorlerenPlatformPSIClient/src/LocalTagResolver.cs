using System.Collections.Generic;

using Torleren.Platform.PSI.Messages.V1;

namespace Torleren.Platform.PSI.Client
{
    #region LocalTagResolver class

    /// <summary>
    /// Resolves local tags from a collection of LocalTagDefinitions.
    /// </summary>
    public class LocalTagResolver
    {
        #region Constructors

        /// <summary>
        /// Initialises a new instance of the LocalTagResolver class.
        /// </summary>
        public LocalTagResolver()
        {
            _localTags = new Dictionary<TagReference, LocalTag>();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Removes all known tags
        /// </summary>
        public void ClearTags()
        {
            _localTags.Clear();
        }

        /// <summary>
        /// Appends a collection of local tag definitions to the known tags
        /// </summary>
        /// <param name="localTags">The local tags to add</param>
        public void AddTags(IList<LocalTagDefinition> localTags)
        {
            foreach (LocalTagDefinition localTagDefinition in localTags)
            {
                LocalTag localTag = new LocalTag(localTagDefinition.TagReference, localTagDefinition.DataType, localTagDefinition.Properties);
                // Dictionary.Add throws on a duplicate reference. Definitions earlier in the list
                // stay added and later ones are skipped.
                _localTags.Add(localTagDefinition.TagReference, localTag);
            }
        }

        /// <summary>
        /// Resolves a local tag from the internal collection of LocalTagDefinitions.
        /// </summary>
        /// <param name="reference">Tag reference used to search for matching tags</param>
        /// <returns>The resolved local tag if found; null otherwise.</returns>
        public LocalTag ResolveTag(TagReference reference)
        {
            LocalTag localTag = null;
            // A miss leaves localTag null, so the method returns null when the reference is
            // unknown.
            _localTags.TryGetValue(reference, out localTag);
            return localTag;
        }

        #endregion

        #region Private member variables

        private Dictionary<TagReference, LocalTag> _localTags;

        #endregion
    }

    #endregion
}
