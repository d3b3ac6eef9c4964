/*
 * Carries the request that opens a tag browse session. After the base request fields it writes the
 * client handle, the client task identifier, three strings (Filters, Fields, SortOrder) and a
 * UseGenericRegEx flag. The strings go through BinaryWriter.Write(string) and come back with
 * ReadString. Their byte counts come from SerializationHelper.GetByteCount with UTF-8, and Size
 * uses the same call, so the totals agree. Serialize, Deserialize and Size must keep the same
 * field order.
 */
using System;
using System.IO;
using System.Text;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class TagBrowseSessionOpenRequestMessage : BaseTagBrowseSessionRequestMessage
    {
        public long ClientHandle { get; private set; }
        public long ClientTaskID { get; private set; }
        /// <summary>
        /// BinaryWriter.Write(string) throws on null, so Filters, Fields and SortOrder must all be
        /// set before Serialize runs.
        /// </summary>
        public string Filters { get; private set; }
        public string Fields { get; private set; }
        public string SortOrder { get; private set; }
        public bool UseGenericRegEx { get; private set; }

        public TagBrowseSessionOpenRequestMessage(long messageId, long clientHandle, long clientTaskID, string filters, string fields, string sortOrder, bool useGenericRegEx) 
            : base(messageId)
        {
            ClientHandle = clientHandle;
            ClientTaskID = clientTaskID;
            Filters = filters;
            Fields = fields;
            SortOrder = sortOrder;
            UseGenericRegEx = useGenericRegEx;
        }

        /// <summary>
        /// Leaves the strings null, so only Deserialize should follow on an instance made this way.
        /// </summary>
        public TagBrowseSessionOpenRequestMessage()
        {
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int memSize = base.Serialize(bw, version);

            // Client tag browse session handle
            bw.Write(ClientHandle);
            memSize += sizeof(long);

            bw.Write(ClientTaskID);
            memSize += sizeof(long);

            bw.Write(Filters);
            // Counts the string by what the helper reports for its UTF-8 form. Size makes the same
            // call, so the two results match.
            memSize += SerializationHelper.GetByteCount(Filters, Encoding.UTF8);

            bw.Write(Fields);
            memSize += SerializationHelper.GetByteCount(Fields, Encoding.UTF8);

            bw.Write(SortOrder);
            memSize += SerializationHelper.GetByteCount(SortOrder, Encoding.UTF8);

			bw.Write(UseGenericRegEx);
			// A bool is one byte in C# and is written by BinaryWriter as a single byte.
			memSize += sizeof(bool);

            return memSize;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int memSize = base.Deserialize(br, version);

            // Client tag browse session handle
            ClientHandle = br.ReadInt64();
            memSize += sizeof(long);

			ClientTaskID = br.ReadInt64();
			memSize += sizeof(long);

			// ReadString consumes the length-prefixed string that Write(string) produced, then the
			// same helper recounts its bytes.
			Filters = br.ReadString();
            memSize += SerializationHelper.GetByteCount(Filters, Encoding.UTF8);

            Fields = br.ReadString();
            memSize += SerializationHelper.GetByteCount(Fields, Encoding.UTF8);

            SortOrder = br.ReadString();
            memSize += SerializationHelper.GetByteCount(SortOrder, Encoding.UTF8);

			UseGenericRegEx = br.ReadBoolean();
			memSize += sizeof(bool);

            return memSize;
        }

        public override int Size(MessageVersion version)
        {
            int memSize = base.Size(version);

            // Example: if the helper reports 3, 0 and 5 bytes for Filters, Fields and SortOrder,
            // the total is base + 8 + 8 + 3 + 0 + 5 + 1 = base + 25.
            memSize += sizeof(long);
            memSize += sizeof(long);
            memSize += SerializationHelper.GetByteCount(Filters, Encoding.UTF8);
            memSize += SerializationHelper.GetByteCount(Fields, Encoding.UTF8);
            memSize += SerializationHelper.GetByteCount(SortOrder, Encoding.UTF8);
            memSize += sizeof(bool);

            return memSize;
        }
    }
}
