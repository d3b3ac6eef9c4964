using Torleren.Platform.PSI;
using System;
using System.Xml;

namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// Provides conversion functions between Platform Timestamps and XML date strings appropriate to scheduling
    /// </summary>
    public class XmlTimestampUtility
    {
        /// <summary>
        /// Create a timestamp object from a date string persisted within XML in this custom XML schema
        /// </summary>
        /// <param name="timestampAsString"></param>
        /// <returns></returns>
        protected Timestamp CreateTimestampFromString(string timestampAsString)
        {
            // A string that fails to parse, or any date at or before the file-time epoch in local
            // time, becomes the sentinel -1 rather than throwing.
            DateTime tempTime;
            if (DateTime.TryParse(timestampAsString, out tempTime)
                && tempTime > DateTime.FromFileTime(0) && tempTime <= DateTime.MaxValue)
            {
                // The cast relies on the Timestamp conversion from DateTime; only dates after the
                // epoch reach it.
                return (Timestamp)tempTime;
            }
            return (Timestamp)(-1);
        }

        /// <summary>
        /// Serialise a timestamp object into a string suitable for persistence within XML in this custom XML scheme
        /// </summary>
        /// <param name="timestamp"></param>
        /// <returns></returns>
        protected string CreateTimestampAsString(Timestamp timestamp)
        {
            DateTime workTime;
            // Zero, negatives such as the -1 sentinel, and values beyond the largest DateTime file
            // time are all written as the file-time epoch. Reading that string back yields -1,
            // because the reader demands a date strictly after the epoch.
            if ((long)timestamp > (long)0 && (long)timestamp <= DateTime.MaxValue.ToFileTime())
            {
                workTime = (DateTime)timestamp;
            }
            else
            {
                workTime = DateTime.FromFileTime(0);
            }

            // Local mode writes the offset of the local zone, so files stay comparable across
            // machines only when zone and offset rules match.
            return XmlConvert.ToString(workTime, XmlDateTimeSerializationMode.Local);
        }
    }
}
