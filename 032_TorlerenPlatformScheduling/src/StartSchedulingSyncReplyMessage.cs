/*
 * Replies to a start-of-scheduling-sync request and is built from a scheduler identifier. It adds
 * no fields, so Serialize, Deserialize and Size return exactly what SchedulingSyncMessage returns,
 * and only its type tells it apart from the request.
 */
using System;
using System.IO;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling
{
    internal class StartSchedulingSyncReplyMessage : SchedulingSyncMessage
    {
        public StartSchedulingSyncReplyMessage(Scheduler.SchedulerIdentifier schedulerIdentifier)
            : base(schedulerIdentifier)
        {
        }

        public override string ToString()
        {
            // Type ignores the x format, so this yields "#_, Type=" followed by the full type
            // name.
            string id = String.Format(
                "#_, Type={0:x}",
                GetType());

            return id;
        }

        public override int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int count = base.Serialize(bw, version);

            return (count);
        }

        public override int Deserialize(BinaryReader br, MessageVersion version)
        {
            int count = base.Deserialize(br, version);

            return (count);
        }

        public override int Size(MessageVersion version)
        {
            int size = base.Size(version);

            return (size);
        }
    }
}
