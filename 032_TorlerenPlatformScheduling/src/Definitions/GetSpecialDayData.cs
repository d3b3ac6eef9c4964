/*
 * Carries a special-day query. The IgnoreDeleted flag is fixed at construction, and the results
 * are assigned to SpecialDays afterwards as IFields records. ToString renders the flag, the result
 * count and, for each record, its name, id, day, group name and group id, read through the
 * field-name constants on SpecialDay.
 */
using Torleren.Platform.Scheduling.Interfaces;
using System.Collections.Generic;
using System.Text;
namespace Torleren.Platform.Scheduling.Definitions
{
    public class GetSpecialDayData : ActionData
    {
        public GetSpecialDayData(bool ignoreDeleted)
            : base(ActionType.GetSpecialDay)
        {
            IgnoreDeleted = ignoreDeleted;
        }

        public bool IgnoreDeleted { get; private set; }

        /// <summary>
        /// The SpecialDays that were queried for.
        /// </summary>
        public List<IFields> SpecialDays { get; set; }

        /// <summary>
        /// SpecialDays must be assigned before this runs, because Count and the loop use it without
        /// a null check. An empty list gives "Count:0" with nothing after "SpecialDays:".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());
            sb.Append(", IgnoreDeleted:");
            sb.Append(IgnoreDeleted.ToString());
            sb.Append(", Count:");
            sb.Append(this.SpecialDays.Count);
            // The flag only changes the separator: the first record opens with "(Name:" and later
            // ones with ", ( Name:", so two records read "(Name:A, ...), ( Name:B, ...)".
            bool first = true;
            sb.Append(", SpecialDays:");
            foreach (IFields day in this.SpecialDays)
            {
                if (first)
                {
                    first = false;
                    sb.Append("(Name:");
                    sb.Append(day.GetfieldData(SpecialDay.NameFieldName));
                    sb.Append(", ID:");
                    sb.Append(day.GetfieldData(SpecialDay.IdFieldName));
                    sb.Append(", Day:");
                    // The stored day text must parse as a long, or long.Parse throws
                    // FormatException. The number is read as a Windows file time (100-nanosecond
                    // ticks since 1601 UTC), and FromFileTime turns it into local time, which is
                    // then printed in the current culture's format.
                    System.DateTime dt = System.DateTime.FromFileTime(long.Parse(day.GetfieldData(SpecialDay.DayFieldName)));
                    sb.Append(dt.ToString());
                    sb.Append(", Group Name:");
                    sb.Append(day.GetfieldData(SpecialDay.GroupNameFieldName));
                    sb.Append(", Group ID:");
                    sb.Append(day.GetfieldData(SpecialDay.GroupIdFieldName));
                    sb.Append(")");
                }
                else
                {
                    sb.Append(", ( Name:");
                    sb.Append(day.GetfieldData(SpecialDay.NameFieldName));
                    sb.Append(", ID:");
                    sb.Append(day.GetfieldData(SpecialDay.IdFieldName));
                    sb.Append(", Day:");
                    System.DateTime dt = System.DateTime.FromFileTime(long.Parse(day.GetfieldData(SpecialDay.DayFieldName)));
                    sb.Append(dt.ToString());
                    sb.Append(", Group Name:");
                    sb.Append(day.GetfieldData(SpecialDay.GroupNameFieldName));
                    sb.Append(", Group ID:");
                    sb.Append(day.GetfieldData(SpecialDay.GroupIdFieldName));
                    sb.Append(")");
                }
            }
            return (sb.ToString());
        }
    }
}
