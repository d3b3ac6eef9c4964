/*
 * A reply carrying special days keyed by integer id. The list's Count is passed to the base as the
 * element count, alongside the caller's last flag. The modified-time option is on for every
 * message version.
 */
using Torleren.Platform.Transport;
using System.Collections.Generic;

namespace Torleren.Platform.Scheduling
{
    internal class ModifiedSpecialDayReplyMessage : IdBasedKeyMessage
    {
        public ModifiedSpecialDayReplyMessage(List<ISynchronisable<int>> specialDays, bool last)
            : base(specialDays, specialDays.Count, last)
        {
        }

        public override string ToString()
        {
            string s = string.Format("#_, Type={0:x}", GetType());
            return (s);
        }

        public override bool SerialiseModifiedTime(MessageVersion version)
        {
            // Send the modified time in the reply.
            return (true);
        }
    }
}
