/*
 * Defines a base message that carries one Scheduler.SchedulerIdentifier as a 4-byte integer, plus
 * request and reply subclasses for ending a synchronisation. The subclasses add no fields and
 * their overrides only call the base, so all three share one wire layout and differ only in
 * runtime type. The wire methods are virtual, so a subclass that adds fields has to extend
 * Serialize, Deserialize and Size together to keep the byte counts equal.
 */
using Torleren.Platform.Transport;
using System.IO;

namespace Torleren.Platform.Scheduling
{
    internal class SchedulingSyncMessage : IMessage
    {
        public SchedulingSyncMessage(Scheduler.SchedulerIdentifier schedulerIdentifier)
        {
            _schedulerIdentifier = schedulerIdentifier;
        }

        public Scheduler.SchedulerIdentifier SchedulerIdentifier
        {
            get { return (_schedulerIdentifier); }
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        public virtual int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int bytesWritten = 0;
            bw.Write((int)_schedulerIdentifier);
            bytesWritten += sizeof(int);
            return (bytesWritten);
        }

        public virtual int Deserialize(BinaryReader br, MessageVersion version)
        {
            int bytesRead = 0;
            // Any Int32 is cast back without checking that it names a SchedulerIdentifier member.
            _schedulerIdentifier = (Scheduler.SchedulerIdentifier)br.ReadInt32();
            bytesRead += sizeof(int);
            return (bytesRead);
        }

        public virtual int Size(MessageVersion version)
        {
            int size = 0;
            // Always 4, matching the single Int32 that Serialize writes.
            size += sizeof(int); //_schedulerIdentifier
            return (size);
        }

        /// <summary>
        /// Set by the constructor and overwritten by Deserialize.
        /// </summary>
        private Scheduler.SchedulerIdentifier _schedulerIdentifier;
    }

    internal class EndSchedulingSyncReplyMessage : SchedulingSyncMessage
    {
        public EndSchedulingSyncReplyMessage(Scheduler.SchedulerIdentifier schedulerIdentifier)
            : base(schedulerIdentifier)
        {
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        /// <summary>
        /// Writes exactly what the base writes; no reply-specific bytes follow the identifier.
        /// </summary>
        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int bytesWritten = base.Serialize(bw, version);
            return (bytesWritten);
        }

        /// <summary>
        /// Reads only the identifier, matching Serialize.
        /// </summary>
        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int bytesRead = base.Deserialize(br, version);
            return (bytesRead);
        }

        public override int Size(MessageVersion version)
        {
            int size = base.Size(version);
            return (size);
        }
    }

    internal class EndSchedulingSyncRequestMessage : SchedulingSyncMessage
    {
        public EndSchedulingSyncRequestMessage(Scheduler.SchedulerIdentifier schedulerIdentifier)
            : base(schedulerIdentifier)
        {
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        /// <summary>
        /// Same layout as the base and the reply, so the request and the reply can only be told
        /// apart by their type.
        /// </summary>
        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int bytesWritten = base.Serialize(bw, version);
            return (bytesWritten);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int bytesRead = base.Deserialize(br, version);
            return (bytesRead);
        }

        public override int Size(MessageVersion version)
        {
            int size = base.Size(version);
            return (size);
        }
    }
}
