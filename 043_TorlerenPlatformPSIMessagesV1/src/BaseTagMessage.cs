using System;
using System.IO;

using Torleren.Platform.Transport;
using Torleren.Platform.PSI;

namespace Torleren.Platform.PSI.Messages.V1
{
    /// <summary>
    /// Tag event base that implements IMessage directly instead of extending the request or reply
    /// bases. Its only content is a TagReference.
    /// </summary>
    [Serializable]
    public abstract class BaseTagMessage : IMessage, ISelfSerializable
    {
        private TagReference _reference;

        public BaseTagMessage(TagReference reference)
        {
            _reference = reference;
        }

        public TagReference Reference
        {
            get { return _reference; }
        }

        /// <summary>
        /// Serializes the contents of the message structure
        /// </summary>
        /// <param name="bw">BinaryWriter</param>
        /// <param name="version">version of ProductVersion</param>
        /// <returns>Number of bytes written to the stream</returns>     
        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            // The whole payload is the tag reference as written by the shared helper, so the
            // layout matches ResolveTagRequestMessage.
            return MessageSerializationHelper.SerializeTagReference(bw, _reference);
        }

        /// <summary>
        /// De-serializes the contents of the message structure
        /// </summary>
        /// <param name="br">BinaryReader</param>
        /// <param name="version">version of ProductVersion</param>
        /// <returns>Number of bytes read from the stream</returns>
        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            return MessageSerializationHelper.DeserializeTagReference(br, out _reference);
        }

        /// <summary>
        /// The number of bytes required to serialise the object
        /// Pre-conditions: None
        /// Post-conditions: None
        /// </summary>
        /// <returns>The length of the serialised data</returns>
        public int Size(MessageVersion version)
        {
            return MessageSerializationHelper.SerializedTagReferenceLength(_reference);
        }
    }
}
