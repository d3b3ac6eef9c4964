/*
 * Carries one optional ScheduleInfo with a last flag. The layout is one byte for the flag, an
 * Int32 presence marker of 1 or 0, then the ScheduleInfo's own bytes when it is present. Size
 * counts the 5 fixed bytes plus the payload, matching what Serialize writes.
 */
using Torleren.Platform.PSI;
using Torleren.Platform.Transport;
using System;
using System.IO;

namespace Torleren.Platform.Scheduling
{
    internal class ScheduleInfoReplyMessage : IMessage
    {
        public ScheduleInfoReplyMessage(ScheduleInfo scheduleInfo, bool last)
        {
            _scheduleInfo = scheduleInfo;
            _last = last;
        }

        /// <summary>
        /// Meant for receiving; Deserialize creates the ScheduleInfo when the marker says one
        /// follows.
        /// </summary>
        public ScheduleInfoReplyMessage()
        {
        }

        public ScheduleInfo ScheduleInfo
        {
            get { return (_scheduleInfo); }
        }

        public bool Last
        {
            get { return (_last); }
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        public virtual int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int bytesWritten = 0;
            bw.Write(_last);
            bytesWritten += 1;
            if (_scheduleInfo != null)
            {
                // The literal 1 is an int, so Write emits 4 bytes, which the hard-coded 4 accounts
                // for.
                bw.Write(1);
                bytesWritten += 4;
                bytesWritten += _scheduleInfo.Serialize(bw, version);
            }
            else
            {
                bw.Write(0);
                bytesWritten += 4;
            }
            return (bytesWritten);
        }

        public virtual int Deserialize(BinaryReader br, MessageVersion version)
        {
            int bytesRead = 0;
            int presence = 0;
            _last = br.ReadBoolean();
            bytesRead += 1;
            presence = br.ReadInt32();
            bytesRead += 4;
            // Any positive marker counts as present. An existing ScheduleInfo is reused and filled
            // in place, and when the marker is zero, one left from earlier is kept rather than
            // cleared.
            if (presence > 0)
            {
                if (_scheduleInfo == null)
                {
                    _scheduleInfo = new ScheduleInfo();
                }
                bytesRead += _scheduleInfo.Deserialize(br, version);
            }
            return (bytesRead);
        }

        public virtual int Size(MessageVersion version)
        {
            int size = 0;
            size += 1; //_last
            size += 4; //_scheduleInfo Whether it was present or not
            if (_scheduleInfo != null)
            {
                size += _scheduleInfo.Size(version);
            }
            return (size);
        }

        /// <summary>
        /// Protected, so derived messages can read these fields directly.
        /// </summary>
        protected ScheduleInfo _scheduleInfo;
        protected bool _last;
    }
}
