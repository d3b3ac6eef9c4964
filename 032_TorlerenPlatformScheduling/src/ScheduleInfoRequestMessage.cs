/*
 * A request listing schedules by integer id, with the list's Count as the element count and the
 * caller's last flag. The modified-time option is off for every version.
 */
using Torleren.Platform.Transport;
using System;
using System.Collections.Generic;

namespace Torleren.Platform.Scheduling
{
    internal class ScheduleInfoRequestMessage : IdBasedKeyMessage
    {
        public ScheduleInfoRequestMessage(List<ISynchronisable<int>> schedules, bool last)
            : base(schedules, schedules.Count, last)
        {
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        public override bool SerialiseModifiedTime(MessageVersion version)
        {
            return (false);
        }
    }
}
