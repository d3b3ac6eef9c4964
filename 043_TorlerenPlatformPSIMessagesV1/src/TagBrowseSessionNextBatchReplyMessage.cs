/*
 * Carries one batch of tag browse results. After the base reply fields it writes the client
 * handle, the client task identifier, a count-prefixed list of TagBrowseEntry items and a
 * TagBrowseError. Each entry serializes itself and reports its own size, so the message total
 * depends on the entries' contents. Deserialize reads the count first and then builds that many
 * entries. Size mirrors Serialize field by field, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public sealed class TagBrowseSessionNextBatchReplyMessage : BaseTagBrowseSessionReplyMessage
    {
        public long ClientHandle { get; private set; }
		public long ClientTaskID { get; private set; }
		/// <summary>
		/// Holds the batch in the order it was written. Serialize and Size dereference it, so it
		/// must be non-null.
		/// </summary>
		public IList<TagBrowseEntry> TagBrowseEntries { get; private set; }
        public TagBrowseError Error { get; private set; }

        public TagBrowseSessionNextBatchReplyMessage(long messageId, long clientHandle, long clientTaskID, IList<TagBrowseEntry> tagBrowseEntries, TagBrowseError error)
            : base(messageId)
        {
            ClientHandle = clientHandle;
			ClientTaskID = clientTaskID;
			TagBrowseEntries = tagBrowseEntries;
            Error = error;
        }

        /// <summary>
        /// Leaves TagBrowseEntries null. A message built this way must go through Deserialize
        /// before Serialize or Size is called.
        /// </summary>
        public TagBrowseSessionNextBatchReplyMessage()
        {
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int memSize = base.Serialize(bw, version);

        	// Client tag browse session handle
        	bw.Write(ClientHandle);
        	memSize += sizeof(long);

			// Client task identifier
			bw.Write(ClientTaskID);
			memSize += sizeof(long);

			// Tag browse entries
        	bw.Write(TagBrowseEntries.Count);
        	// The 4-byte count goes before the entries so Deserialize knows how many to read.
        	memSize += sizeof(int);
            foreach (var tagEntry in TagBrowseEntries)
            {
	            // Each entry writes itself and returns its own byte count, which is added to the
	            // running total.
	            memSize += tagEntry.Serialize(bw, version);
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

			// Client task identifier
			ClientTaskID = br.ReadInt64();
			memSize += sizeof(long);

			// Tag browse entries
			var numberOfEntries = br.ReadInt32();
        	memSize += sizeof (int);
			// A fresh list replaces any earlier one. A count of zero or less skips the loop and
			// leaves the list empty.
			TagBrowseEntries = new List<TagBrowseEntry>();
            for (var i = 0; i < numberOfEntries; i++)
            {
                var tagEntry = new TagBrowseEntry();
                // Entries are read with the same version they were written with, so their layout
                // matches.
                memSize += tagEntry.Deserialize(br, version);
                TagBrowseEntries.Add(tagEntry);
            }

			// Tag browse error message
			Error = (TagBrowseError)br.ReadUInt16();
			memSize += sizeof(UInt16);

            return memSize;
        }

        public override int Size(MessageVersion version)
        {
            int memSize = base.Size(version);

	        // Example: two entries whose Size is 10 each give base + 8 + 8 + 4 + 10 + 10 + 2 =
	        // base + 42 bytes.
	        memSize += sizeof(long);
	        memSize += sizeof(long);

	        memSize += sizeof(int);
            foreach (var tagEntry in TagBrowseEntries)
            {
	            memSize += tagEntry.Size(version);
            }

            memSize += sizeof(UInt16);

            return memSize;
        }
    }
}
