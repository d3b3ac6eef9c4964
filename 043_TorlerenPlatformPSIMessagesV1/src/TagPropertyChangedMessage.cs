/*
 * Notification that a property of a tag changed, carried as the tag's Int64 hash followed by the
 * property id, a fixed 10 bytes in every version. It has no parameterless constructor.
 */
using System;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class TagPropertyChangedMessage : BasePsiReplyMessage
    {
        private Int64 _tagHash;
        private PropertyId _propertyId;

        public TagPropertyChangedMessage(Int64 tagHash, PropertyId propertyId)
        {
            _tagHash = tagHash;
            _propertyId = propertyId;
        }

        public Int64 TagHash
        {
            get { return _tagHash; }
        }

        public PropertyId PropertyId
        {
            get { return _propertyId; }
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            bw.Write(_tagHash);
            // The id is cast to two bytes on write and back to PropertyId on read; each method
            // returns 8 + 2 = 10.
            bw.Write((UInt16)_propertyId);

            return 8 + sizeof(UInt16);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            _tagHash = br.ReadInt64();
            _propertyId = (PropertyId)br.ReadUInt16();

            return 8 + sizeof(UInt16);
        }

        public override int Size(MessageVersion version)
        {
            return 8 + sizeof(UInt16);
        }
    }
}
