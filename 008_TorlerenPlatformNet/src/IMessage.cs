/*
 * A self-serializing message that carries a priority, an identifier and a version.
 */
using System;

namespace Torleren.Platform.Net
{
    public interface IMessage : ISelfSerializable
    {
        int Priority { get; }

        int MessageId { get; }

        short Version { get; }
    }
}
