/*
 * Stores schedule config entries keyed by their schedule Id, on top of DeleteCachedDictionary.
 * Each Add overload builds a ScheduleConfigEntry with the collection's IdGenerator and hands it to
 * the base Add. The three overrides tell the base class how to read an entry's key and how to read
 * and set its deleted flag, both of which go through the entry's Schedule.
 */
namespace Torleren.Platform.Scheduling
{
    using Torleren.Platform.PSI;
    using Torleren.Platform.Scheduling.Definitions;
    using Torleren.Platform.Scheduling.Serialization.V1;

    /// <summary>
    /// Represents all schedule config entries in database config.
    /// </summary>
    public class ScheduleConfigEntries : DeleteCachedDictionary<int, ScheduleConfigEntry>
    {
        public ScheduleConfigEntries(UniqueSequenceNumberGenerator idGenerator) :
            base(idGenerator)
        {
        }

        public Error Add(Resource resource, DRStates drStates, XmlSchedule schedule, SpecialDayCategories categories)
        {
            // The entry takes its Id from the XML schedule when one is given, otherwise from the
            // generator.
            ScheduleConfigEntry entry = new ScheduleConfigEntry(resource, drStates, schedule, this.IdGenerator, categories);
            return this.Add(entry);
        }

        public Error Add(Resource resource, bool deleted, DRStates drStates, Timestamp start, Timestamp end, string description, Recurrence recurrence, out ScheduleConfigEntry scheduleEntry)
        {
            Error result = Error.NoError;
            ScheduleConfigEntry entry = new ScheduleConfigEntry(resource, deleted, drStates, start, end, description, recurrence, this.IdGenerator);
            // Stays null unless the base Add returns Error.NoError, so callers only get back an
            // entry whose Add succeeded.
            scheduleEntry = null;
            result = this.Add(entry);
            if (result == Error.NoError)
            {
                scheduleEntry = entry;
            }

            return result;
        }

        public Error Add(Resource resource, int id, bool deleted, Timestamp modifiedTime, DRStates drStates, Timestamp start, Timestamp end, string description, Recurrence recurrence, out ScheduleConfigEntry scheduleEntry)
        {
            Error result = Error.NoError;
            // An id of 0 makes the entry draw a fresh id from the generator; any other id is
            // marked used and kept.
            ScheduleConfigEntry entry = new ScheduleConfigEntry(resource, id, deleted, modifiedTime, drStates, start, end, description, recurrence, this.IdGenerator);
            scheduleEntry = null;
            result = this.Add(entry);
            if (result == Error.NoError)
            {
                scheduleEntry = entry;
            }

            return result;
        }

        protected override bool GetKeyFromValue(ScheduleConfigEntry value, ref int resultKey)
        {
            // Always succeeds, so two entries with the same schedule Id map to one key.
            resultKey = value.Schedule.Id;
            return true;
        }

        protected override void SetDeleted(ScheduleConfigEntry value, bool deleted)
        {
            // ModifyDeleted keeps the other schedule fields, changes Deleted and stamps
            // ModifiedTime with the current UTC time.
            value.ModifyDeleted(deleted);
        }

        protected override bool GetDeleted(ScheduleConfigEntry value)
        {
            return value.Schedule.Deleted;
        }
    }
}
