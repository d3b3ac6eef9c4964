/*
 * Reply to a property read that follows the async reply header, built from a task id, with a list
 * of tag properties. Writing and reading the list go through MessageSerializationHelper, while
 * Size counts the bytes itself.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class ReadPropertiesReplyMessage : AsyncPsiReplyMessage
    {
        private IList<TagProperty> _tagProperties;

        public ReadPropertiesReplyMessage(Int64 taskId, IList<TagProperty> tagProperties)
            : base(taskId)
        {
            // The list is stored by reference, so later changes the caller makes to it show up in
            // what gets serialized.
            _tagProperties = tagProperties;
        }

        public ReadPropertiesReplyMessage()
        {
        }

        public IList<TagProperty> TagProperties
        {
            get { return _tagProperties; }
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Serialize(bw, version);
            size += MessageSerializationHelper.SerializeTagPropertyList(bw, _tagProperties, version);

            return size;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Deserialize(br, version);
            size += MessageSerializationHelper.DeserializeTagPropertyList(br, out _tagProperties, version);

            return size;
        }

        public override int Size(MessageVersion version)
        {
            Int32 size = base.Size(version);

            // Counts one byte, plus an Int32 and each property's own size when the list is
            // non-null; this hand count must stay in step with what SerializeTagPropertyList
            // writes. For example, two properties of 5 bytes each give base + 1 + 4 + 10.
            size += sizeof(Byte);
            if (_tagProperties != null)
            {
                size += sizeof(int);
                foreach (var prop in _tagProperties)
                {
                    size += prop.Size(version);
                }
            }

            return size;
        }
    }
}
