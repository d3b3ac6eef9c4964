using System;

using Torleren.Platform.PSI;
using Torleren.Platform.Logging;



namespace Torleren.Platform.DatasourceDevelopmentKit
{
    /// <summary>
    /// Notifies a subscriber events relating to a specific <see cref="TagReference"/>
    /// </summary>
    public class TagEventArgs : EventArgs
    {
        /// <summary>
        /// Set once in the constructor and exposed read-only, so every handler sees the same
        /// reference.
        /// </summary>
        private TagReference reference;

        public TagEventArgs(TagReference reference)
        {
            this.reference = reference;
        }

        /// <summary>
        /// <see cref="TagReference"/> for which the event occurred
        /// </summary>
        public TagReference Reference
        {
            get
            {
                return this.reference;
            }
        }
    }

}
