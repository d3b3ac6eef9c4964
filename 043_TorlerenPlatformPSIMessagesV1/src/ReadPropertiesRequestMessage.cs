/*
 * Asks for selected properties of one tag. The base writes the task id and tag hash, then
 * MessageSerializationHelper appends the list of property ids. Size adds the helper's own length
 * figure for that list to the base size, so both the writing and the counting follow one helper's
 * layout.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class ReadPropertiesRequestMessage : BaseTagRequestMessage
    {
        private IList<PropertyId> _propertyIds;

        public ReadPropertiesRequestMessage(Int64 taskId, IList<PropertyId> propertyIds)
            : base(taskId)
        {
            // Kept by reference, not copied.
            _propertyIds = propertyIds;
        }

        public ReadPropertiesRequestMessage()
        {
        }

        public IList<PropertyId> PropertyIds
        {
            get { return _propertyIds; }
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Serialize(bw, version);
            size += MessageSerializationHelper.SerializePropertyIdList(bw, _propertyIds);

            return size;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Deserialize(br, version);
            // The helper assigns the list through the out parameter, replacing any list that was
            // passed to the constructor.
            size += MessageSerializationHelper.DeserializePropertyIdList(br, out _propertyIds);

            return size;
        }

        public override int Size(MessageVersion version)
        {
            return base.Size(version) + MessageSerializationHelper.SerializedPropertyIdListLength(_propertyIds);
        }
    }
}
