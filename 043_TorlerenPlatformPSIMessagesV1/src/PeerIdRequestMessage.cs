/*
 * Request pairing a name with an Int32 id, written as the name string followed by the id, with
 * nothing that depends on the version. There is no parameterless constructor, so a reader must
 * build an instance with some name and id before Deserialize overwrites both.
 */
using System;
using System.IO;

using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI.Messages.V1
{
    [Serializable]
    public class PeerIdRequestMessage : BasePsiRequestMessage
    {
        public PeerIdRequestMessage(String name, Int32 id)
        {
            Name = name;
            Id = id;
        }

        public String Name { get; private set; }
        public Int32 Id { get; private set; }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            Int32 size = 0;

            bw.Write(Name);
            size += SerializationHelper.GetByteCount(Name, System.Text.Encoding.UTF8);

            bw.Write(Id);
            size += sizeof(Int32);

            return size;
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            Int32 size = 0;

            // The private setters are assigned here in the same order that Serialize wrote the
            // values.
            Name = br.ReadString();
            size += SerializationHelper.GetByteCount(Name, System.Text.Encoding.UTF8);

            Id = br.ReadInt32();
            size += sizeof(Int32);

            return size;
        }

        public override int Size(MessageVersion version)
        {
            Int32 size = 0;

            size += SerializationHelper.GetByteCount(Name, System.Text.Encoding.UTF8);
            size += sizeof(Int32);

            return size;
        }
    }
}
