/*
 * Holds a flat snapshot of a schedule: resource and state names as strings, id, deleted flag,
 * times, description and an optional RecurrenceInfo. The snapshot can write itself to a
 * BinaryWriter and read itself back. Serialize, Deserialize and Size all go through the fields in
 * one fixed order, and a bool marker says whether recurrence data follows. That order is the wire
 * format, so the three methods must change together.
 */
using System;
using System.IO;
using System.Text;
using Torleren.Platform.PSI;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling
{
    internal class ScheduleInfo : ISelfSerializable
    {
        #region Constructors

        public ScheduleInfo()
        {
        }

        /// <summary>
        /// Builds a snapshot from raw values. RecurrenceInfo starts as null and can be set
        /// afterwards through its public setter.
        /// </summary>
        public ScheduleInfo(string resourceName, string stateName, int id, bool isActive, Timestamp modifiedTime, Timestamp start, Timestamp end, string description)
        {
            ResourceName = resourceName;
            StateName = stateName;
            Id = id;
            Deleted = isActive;
            ModifiedTime = modifiedTime;
            Start = start;
            End = end;
            Description = description;
            RecurrenceInfo = null;
        }

        /// <summary>
        /// Copies everything from the entry's Schedule. The resource name comes from
        /// Schedule.DRStates.Resource, not from the entry's own Resource property.
        /// </summary>
        public ScheduleInfo(ScheduleConfigEntry schedule)
        {
            if (schedule == null)
            {
                throw new ArgumentException("schedule");
            }
            ResourceName = schedule.Schedule.DRStates.Resource.FullName();
            StateName = schedule.Schedule.DRStates.Name;
            Id = schedule.Schedule.Id;
            Deleted = schedule.Schedule.Deleted;
            ModifiedTime = schedule.Schedule.ModifiedTime;
            Start = schedule.Schedule.Start;
            End = schedule.Schedule.End;
            Description = schedule.Schedule.Description;
            // RecurrenceInfo is created only when the schedule has a recurrence. Otherwise it
            // stays null, and Serialize then writes the false marker.
            if (schedule.Schedule.Recurrence != null)
            {
                RecurrenceInfo = new RecurrenceInfo(schedule.Schedule.Recurrence);
            }
        }

        #endregion

        #region Members

        public string ResourceName { get; private set; }

        public string StateName { get; private set; }

        public int Id { get; private set; }

        public bool Deleted { get; private set; }

        public Timestamp ModifiedTime { get; private set; }

        public Timestamp Start { get; private set; }

        public Timestamp End { get; private set; }

        public string Description { get; private set; }

        public RecurrenceInfo RecurrenceInfo { get; set; }
        #endregion

        #region Serialisation

        /// <summary>
        /// Serialize the class
        /// </summary>
        /// <param name="bw">The stream to do the serialization</param>
        /// <param name="version">The transport version</param>
        /// <returns>The number of bytes written to the stream</returns>
        public virtual int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int size = 0;
            bw.Write(Id);
            size += sizeof(int);
            bw.Write(Deleted);
            size += sizeof(bool);
            // The Timestamp is written as a long. It is counted with sizeof(ulong), which is also
            // 8 bytes.
            bw.Write((long)ModifiedTime);
            size += sizeof(ulong);
            bw.Write(this.ResourceName);
            // String sizes come from SerializationHelper.GetByteCount with UTF-8, the same
            // calculation that Size and Deserialize use.
            size += SerializationHelper.GetByteCount(this.ResourceName, Encoding.UTF8);
            bw.Write(this.StateName);
            size += SerializationHelper.GetByteCount(this.StateName, Encoding.UTF8);
            bw.Write((long)Start);
            size += sizeof(ulong);
            bw.Write((long)End);
            size += sizeof(ulong);
            bw.Write(this.Description);
            size += SerializationHelper.GetByteCount(this.Description, Encoding.UTF8);

            // The bool marker tells Deserialize whether a RecurrenceInfo block follows. The total
            // includes whatever size that block's own Serialize returns.
            if (RecurrenceInfo != null)
            {
                bw.Write(true);
                size += sizeof(bool);
                size += RecurrenceInfo.Serialize(bw, version);
            }
            else
            {
                bw.Write(false);
                size += sizeof(bool);
            }

            return size;
        }

        /// <summary>
        /// Deserialize the class
        /// </summary>
        /// <param name="br">The stream containing the serialized class</param>
        /// <param name="version">The transport version</param>
        /// <returns>The number of bytes read</returns>
        public virtual int Deserialize(BinaryReader br, MessageVersion version)
        {
            int size = 0;
            this.Id = br.ReadInt32();
            size += sizeof(int);
            this.Deleted = br.ReadBoolean();
            size += sizeof(bool);
            // An 8-byte value is read and cast back to Timestamp, mirroring the long that
            // Serialize writes.
            this.ModifiedTime = (Timestamp)br.ReadInt64();
            size += sizeof(ulong);
            this.ResourceName = br.ReadString();
            size += SerializationHelper.GetByteCount(this.ResourceName, Encoding.UTF8);
            this.StateName = br.ReadString();
            size += SerializationHelper.GetByteCount(this.StateName, Encoding.UTF8);
            this.Start = (Timestamp)br.ReadInt64();
            size += sizeof(ulong);
            this.End = (Timestamp)br.ReadInt64();
            size += sizeof(ulong);
            this.Description = br.ReadString();
            size += SerializationHelper.GetByteCount(this.Description, Encoding.UTF8);
            bool recurrenceIsNotNull = br.ReadBoolean();
            size += sizeof(bool);
            if (recurrenceIsNotNull)
            {
                // An existing RecurrenceInfo instance is reused and filled in place. If the marker
                // is false, RecurrenceInfo keeps whatever value it already had.
                if (RecurrenceInfo == null)
                {
                    RecurrenceInfo = new RecurrenceInfo();
                }
                size += RecurrenceInfo.Deserialize(br, version);
            }

            return size;
        }

        /// <summary>
        /// Gets the size of the class when serialized in bytes
        /// </summary>
        /// <param name="version">The transport version</param>
        /// <returns>The number of bytes needed to serialize this class</returns>
        public virtual int Size(MessageVersion version)
        {
            int size = 0;

            size = 0; // reset the size before we calcuate it

            { // serialize all the members individually
                size += sizeof(int); //(int) Id
                size += sizeof(bool); //(bool) Deleted
                size += sizeof(ulong); //(ulong) ModifiedTime
                size += SerializationHelper.GetByteCount(ResourceName, Encoding.UTF8);//(string) ResourceName
                size += SerializationHelper.GetByteCount(StateName, Encoding.UTF8);//(string) StateName
                size += sizeof(ulong); //(ulong) Start
                size += sizeof(ulong); //(ulong) End
                size += SerializationHelper.GetByteCount(Description, Encoding.UTF8);//(string) Description
                size += sizeof(bool);//(RecurrenceInfo)
                
                if (RecurrenceInfo != null)
                {
                    size += RecurrenceInfo.Size(version);
                }     
            }           

            return size;
        }

        #endregion
    }

}
