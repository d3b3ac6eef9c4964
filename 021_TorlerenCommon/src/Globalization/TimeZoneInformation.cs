using System;
using System.Collections.Generic;

namespace Torleren.Common.Globalization
{
    /// <summary>
    /// A time zone offered for displaying dates and times. There is one instance per zone, so
    /// instances can be compared by reference.
    /// </summary>
    public sealed class TimeZoneInformation : IComparable<TimeZoneInformation>
    {
        /// <summary>
        /// Windows zone ids that the code names, with the zone id used where the system knows only
        /// IANA ids.
        /// </summary>
        private static readonly Dictionary<string, string> windowsIds = new Dictionary<string, string>
        {
            { "GMT Standard Time", "Europe/London" }
        };

        private static readonly object syncRoot = new object();
        private static Dictionary<string, TimeZoneInformation> zones;

        private readonly TimeZoneInfo timeZone;

        private TimeZoneInformation(TimeZoneInfo timeZone)
        {
            this.timeZone = timeZone;
        }

        /// <summary>
        /// Gets the zone of this machine.
        /// </summary>
        public static TimeZoneInformation CurrentTimeZone
        {
            get { return get(TimeZoneInfo.Local); }
        }

        /// <summary>
        /// Gets the zone id.
        /// </summary>
        public string Id
        {
            get { return timeZone.Id; }
        }

        /// <summary>
        /// Gets the name shown for the zone.
        /// </summary>
        public string DisplayName
        {
            get { return timeZone.DisplayName; }
        }

        /// <summary>
        /// Gets the zone with the given id; a Windows id that the system does not know is taken by
        /// its IANA equivalent.
        /// </summary>
        /// <exception cref="TimeZoneNotFoundException">No such zone.</exception>
        public static TimeZoneInformation FromId(string id)
        {
            ArgumentCheck.IsNotNullOrEmpty(id, "id");
            Dictionary<string, TimeZoneInformation> all = getZones();
            TimeZoneInformation zone;
            string systemId;
            if (all.TryGetValue(id, out zone) || (windowsIds.TryGetValue(id, out systemId) && all.TryGetValue(systemId, out zone)))
            {
                return zone;
            }
            return get(TimeZoneInfo.FindSystemTimeZoneById(id));
        }

        /// <summary>
        /// Gets all zones of the system.
        /// </summary>
        public static TimeZoneInformation[] GetAvailableZones()
        {
            lock (syncRoot)
            {
                return new List<TimeZoneInformation>(getZones().Values).ToArray();
            }
        }

        /// <summary>
        /// Orders zones by their offset from UTC, then by name.
        /// </summary>
        public int CompareTo(TimeZoneInformation other)
        {
            if (other == null)
            {
                return 1;
            }
            int result = timeZone.BaseUtcOffset.CompareTo(other.timeZone.BaseUtcOffset);
            return result != 0 ? result : String.Compare(DisplayName, other.DisplayName, StringComparison.CurrentCulture);
        }

        /// <summary>
        /// Returns the display name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        private static Dictionary<string, TimeZoneInformation> getZones()
        {
            lock (syncRoot)
            {
                if (zones == null)
                {
                    zones = new Dictionary<string, TimeZoneInformation>(StringComparer.OrdinalIgnoreCase);
                    foreach (TimeZoneInfo info in TimeZoneInfo.GetSystemTimeZones())
                    {
                        zones[info.Id] = new TimeZoneInformation(info);
                    }
                    // The machine's own zone is offered even where the system list leaves it out.
                    if (!zones.ContainsKey(TimeZoneInfo.Local.Id))
                    {
                        zones.Add(TimeZoneInfo.Local.Id, new TimeZoneInformation(TimeZoneInfo.Local));
                    }
                }
                return zones;
            }
        }

        private static TimeZoneInformation get(TimeZoneInfo info)
        {
            Dictionary<string, TimeZoneInformation> all = getZones();
            lock (syncRoot)
            {
                TimeZoneInformation zone;
                if (!all.TryGetValue(info.Id, out zone))
                {
                    zone = new TimeZoneInformation(info);
                    all.Add(info.Id, zone);
                }
                return zone;
            }
        }
    }
}
