/*
 * Requests a batch of special days as Id-keyed sync items, handing the list, its count and the
 * last-batch flag to the base; modified times are not serialised for any message version.
 */
using System.Collections.Generic;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling
{
    internal class SpecialDayInfoRequestMessage : IdBasedKeyMessage
    {
        public SpecialDayInfoRequestMessage(List<ISynchronisable<int>> specialDays, bool last)
            : base(specialDays, specialDays.Count, last)
        {
        }

        public override string ToString()
        {
            string id = string.Format(
                "#_, Type={0:x}",
                GetType());

            return id;
        }

        public override bool SerialiseModifiedTime(MessageVersion version)
        {
            return false;
        }
    }
}
