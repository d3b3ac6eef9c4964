/*
 * Has the same fields and wire layout as ScheduleInfoReplyMessage and differs from it only in
 * runtime type.
 */
using Torleren.Platform.PSI;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling
{
    internal class ScheduleInfoNotificationMessage : ScheduleInfoReplyMessage
    {
        public ScheduleInfoNotificationMessage(ScheduleInfo scheduleInfo, bool last)
            : base(scheduleInfo, last)
        {
        }
    }
}
