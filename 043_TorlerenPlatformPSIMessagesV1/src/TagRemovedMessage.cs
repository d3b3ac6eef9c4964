/*
 * Notification that a tag was removed; its body is only the base's tag reference.
 */
using System;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class TagRemovedMessage : BaseTagMessage
    {
        public TagRemovedMessage(TagReference reference) : base(reference)
        {
        }
    }
}
