/*
 * Request to resolve a tag reference, whose whole body is that reference as handled by
 * MessageSerializationHelper. Serialize, Deserialize and Size each delegate to the helper and
 * ignore the version, so the layout is defined there.
 */
using System;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class ResolveTagRequestMessage : BasePsiRequestMessage
    {
        private TagReference _reference;

        public ResolveTagRequestMessage(TagReference reference)
        {
            _reference = reference;
        }

        public ResolveTagRequestMessage()
        {
        }

        public TagReference Reference
        {
            get { return _reference; }
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            return MessageSerializationHelper.SerializeTagReference(bw, _reference);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            // Reading assigns the reference through the out parameter, filling the field the
            // parameterless constructor left unset.
            return MessageSerializationHelper.DeserializeTagReference(br, out _reference);
        }

        public override int Size(MessageVersion version)
        {
            return MessageSerializationHelper.SerializedTagReferenceLength(_reference);
        }
    }
}
