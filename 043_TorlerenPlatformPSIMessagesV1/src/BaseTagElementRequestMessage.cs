/*
 * Extends the tag request with an element name that exists on the wire only from
 * VERSION_V720_REV_0 onward. Serialize, Deserialize and Size all test the same version bound. For
 * an older peer the name is neither written nor counted, and reading leaves an empty string.
 */
using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public class BaseTagElementRequestMessage : BaseTagRequestMessage
    {
        private String _elementName;

        public BaseTagElementRequestMessage(Int64 taskId, String elementName)
            : base(taskId)
        {
            _elementName = elementName;
        }

        public BaseTagElementRequestMessage()
        {
        }

        public String ElementName
        {
            get { return _elementName; }
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Serialize(bw, version);
            // The name follows the task id and tag hash written by the base; the size added is
            // what GetByteCount reports for UTF-8, not a measurement taken from the stream.
            if (version >= ProductVersion.VERSION_V720_REV_0)
            {
                bw.Write(_elementName);
                size += SerializationHelper.GetByteCount(_elementName, System.Text.Encoding.UTF8);
            }

            return size;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            Int32 size = 0;

            size += base.Deserialize(br, version);
            if (version >= ProductVersion.VERSION_V720_REV_0)
            {
                _elementName = br.ReadString();
                size += SerializationHelper.GetByteCount(_elementName, System.Text.Encoding.UTF8);
            }
            else
            {
                // Older versions carry no name, so callers get an empty string rather than null.
                _elementName = "";
            }

            return size;
        }

        public override int Size(MessageVersion version)
        {
            Int32 size = base.Size(version);
            if (version >= ProductVersion.VERSION_V720_REV_0)
            {
                // Uses the same version test as Serialize so that the predicted size matches the
                // bytes written.
                size += SerializationHelper.GetByteCount(_elementName, System.Text.Encoding.UTF8);
            }
            
            return size;
        }
    }
}
