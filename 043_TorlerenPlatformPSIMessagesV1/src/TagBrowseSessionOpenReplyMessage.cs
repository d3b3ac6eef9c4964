/*
 * Carries the reply to opening a tag browse session. After the base reply fields it writes the
 * client handle, the server handle, the client task identifier, a count-prefixed list of
 * DataSourceInfo-and-int pairs, and a TagBrowseError. Each DataSourceInfo serializes itself and
 * reports its own size, and its paired int follows it as four bytes. Deserialize rebuilds the list
 * pair by pair in the same order. Size adds the same widths that Serialize writes, so the two must
 * change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class TagBrowseSessionOpenReplyMessage : BaseTagBrowseSessionReplyMessage
    {
        public long ClientHandle { get; private set; }
        public long ServerHandle { get; private set; }
        public long ClientTaskID { get; private set; }
        /// <summary>
        /// Each pair is a DataSourceInfo followed by an int. Serialize and Size dereference this
        /// list, so it must be non-null.
        /// </summary>
        public IList<Tuple<DataSourceInfo, int>> Data { get; private set; }
        public TagBrowseError Error { get; private set; }

        /// <summary>
        /// Both handles travel in this reply, so the caller receives the server's handle for later
        /// requests.
        /// </summary>
        public TagBrowseSessionOpenReplyMessage(long messageId, long clientHandle, long serverHandle, long clientTaskID, IList<Tuple<DataSourceInfo, int>> data, TagBrowseError error)
            : base(messageId)
        {
            ClientHandle = clientHandle;
            ServerHandle = serverHandle;
            ClientTaskID = clientTaskID;
            Data = data;
            Error = error;
        }

        /// <summary>
        /// Leaves Data null until Deserialize assigns a new list.
        /// </summary>
        public TagBrowseSessionOpenReplyMessage()
        {
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int memSize = base.Serialize(bw, version);

            // Client tag browse session handle
            bw.Write(ClientHandle);
            memSize += sizeof(long);

            // Server tag browse session handle
            bw.Write(ServerHandle);
            memSize += sizeof(long);

            // Client task identifier
            bw.Write(ClientTaskID);
            memSize += sizeof(long);

            // Data source info
            bw.Write(Data.Count);
            memSize += sizeof(int);
            foreach (var dataToWrite in Data)
            {
                // The DataSourceInfo goes first and its int second. Deserialize reads them in that
                // same order.
                memSize += dataToWrite.Item1.Serialize(bw, version);
                bw.Write(dataToWrite.Item2);
                memSize += sizeof(int);
            }

            // Tag browse error message
            bw.Write((UInt16)Error);
            memSize += sizeof(UInt16);

            return memSize;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int memSize = base.Deserialize(br, version);

            // Client tag browse session handle
            ClientHandle = br.ReadInt64();
            memSize += sizeof(long);

            // Server tag browse session handle
            ServerHandle = br.ReadInt64();
            memSize += sizeof(long);

            // Client task identifier
            ClientTaskID = br.ReadInt64();
            memSize += sizeof(long);

            // Data source info
            var numberOfEntries = br.ReadInt32();
            memSize += sizeof(int);
            // A new list replaces any earlier one. A count of zero or less leaves it empty.
            Data = new List<Tuple<DataSourceInfo, int>>();
            for (var i = 0; i < numberOfEntries; i++)
            {
                var dataToRead = new DataSourceInfo();
                memSize += dataToRead.Deserialize(br, version);
                // Reads the int that Serialize wrote after each DataSourceInfo.
                var unknown = br.ReadInt32();
                memSize += sizeof(int);
                Data.Add(new Tuple<DataSourceInfo, int>(dataToRead, unknown));
            }

            // Tag browse error message
            Error = (TagBrowseError)br.ReadUInt16();
            memSize += sizeof(UInt16);

            return memSize;
        }

        public override int Size(MessageVersion version)
        {
            // The fixed part is 8 + 8 + 8 + 4 + 2 = 30 bytes. Example: two pairs whose
            // DataSourceInfo sizes are 12 and 20 add 12 + 4 + 20 + 4 = 40, for base + 70.
            int memSize = base.Size(version);

            memSize += sizeof(long);
            memSize += sizeof(long);
            memSize += sizeof(long);
            memSize += sizeof(int);

            foreach (var dataToRead in Data)
            {
                memSize += dataToRead.Item1.Size(version);
                memSize += sizeof(int);
            }

            memSize += sizeof(UInt16);

            return memSize;
        }
    }
}
