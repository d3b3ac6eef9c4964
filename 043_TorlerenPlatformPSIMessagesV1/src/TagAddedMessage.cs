/*
 * Notification that a tag was added; its body is just the tag reference serialized by the base.
 */
using System;

using Torleren.Platform.Transport;
using Torleren.Platform.PSI;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class TagAddedMessage : BaseTagMessage
    {
        public TagAddedMessage(TagReference reference) : base(reference)
        {
        }
    }
}
