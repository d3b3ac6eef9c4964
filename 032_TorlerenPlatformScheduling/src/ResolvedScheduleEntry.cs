/*
 * Represents one concrete time slice of a schedule on a resource. An entry is built from a
 * ScheduleConfigEntry and carries a start, an end, a description and the named DRStates node it
 * applies. It mirrors these values into named fields from ScheduleEntry, so each property setter
 * also refreshes its field. Split cuts an entry around a sorted set of overlapping entries and
 * clones the pieces onto a target resource through Clone, which rebinds the DRStates node to that
 * resource by name. CompareTo ranks competing entries by recurrence, state priority, start time,
 * schedule modification time and schedule id, in that order.
 */
using Torleren.Platform.PSI;
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Torleren.Platform.Scheduling
{
    public class ResolvedScheduleEntry : ScheduleEntry, ICloneable, IComparable<ResolvedScheduleEntry>
    {
        #region Fields
        /// <summary>
        /// The configuration this entry was resolved from. IsInherited, AddFields and all
        /// comparison helpers dereference it, so they need it set.
        /// </summary>
        private ScheduleConfigEntry _source;

        private Timestamp _start;
        private Timestamp _end;
        private string _description;

        /// <summary>
        /// The DRStates node this entry applies, held by reference rather than copied. Clone swaps
        /// it for the node of the same name on the target resource.
        /// </summary>
        private DRStates _drStates;
        internal static readonly string EquipmentFieldName = "equipment";
        internal static readonly string StateFieldName = "state";
        internal static readonly string StartFieldName = "start";
        internal static readonly string EndFieldName = "end";
        internal static readonly string DescriptionFieldName = "desc";
        internal static readonly string InheritedFieldName = "inherited";
        /// <summary>
        /// Lists the six field names in the same order AddFields registers them.
        /// </summary>
        internal static readonly string[] FieldNames = new string[] { EquipmentFieldName, StateFieldName, StartFieldName, EndFieldName, DescriptionFieldName, InheritedFieldName };
        #endregion

        #region Properties
        public ScheduleConfigEntry Source
        {
            get { return _source; }
        }

        public Timestamp Start
        {
            get { return _start; }
            set
            {
                // Each setter pushes the new value into the field store, so the published field
                // stays in step with the property.
                _start = value;
                UpdateFieldData(StartFieldName, _start.ToString());
            }
        }

        public DateTime StartDateTime
        {
            get { return (DateTime)Start; }
        }

        public Timestamp End
        {
            get { return _end; }
            set
            {
                _end = value;
                UpdateFieldData(EndFieldName, _end.ToString());
            }
        }

        public DateTime EndDateTime
        {
            get { return (DateTime)End; }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                UpdateFieldData(DescriptionFieldName, _description);
            }
        }

        /// <summary>
        /// Not including Manual and ManualInherited states
        /// </summary>
        public DRStates DRStates
        {
            get { return _drStates; }

            private set
            {
                _drStates = value;

                // A null node publishes an empty state name instead of throwing.
                if (_drStates != null)
                {
                    UpdateFieldData(StateFieldName, _drStates.Name);
                }
                else
                {
                    UpdateFieldData(StateFieldName, "");
                }
            }
        }
        #endregion //Properties

        /// <summary>
        /// Constructor for creating an entry at scheduling engine runtime from a ScheduleConfigEntry
        /// </summary>
        public ResolvedScheduleEntry(Resource resource, ScheduleConfigEntry source)
        {
            Resource = resource;
            _source = source;
            // Start and End go through their setters, so UpdateFieldData runs for them before
            // AddFields below registers the fields.
            Start = source.Schedule.Start;
            End = source.Schedule.End;

            //reference to the Resource tree node
            _drStates = _source.Schedule.DRStates;

            // Registers all six fields. This includes the state name from the field assigned just
            // above, which bypassed the DRStates setter and so published nothing yet.
            AddFields();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="entry"></param>
        public ResolvedScheduleEntry(ResolvedScheduleEntry entry)
        {
            // The copy shares the resource and the DRStates reference and registers no fields.
            // Clone calls AddFields only after it has rebound both.
            Resource = entry.Resource;

            if (entry.Source != null)
            {
                // The source is rebuilt through ScheduleConfigEntry's copy constructor rather than
                // shared. A null source stays null.
                _source = new ScheduleConfigEntry(entry.Source);
            }

            Start = entry.Start;
            End = entry.End;

            _drStates = entry.DRStates;
        }

        /// <summary>
        /// Indicates if this entry has been inherited from a parent resource
        /// </summary>
        public bool IsInherited()
        {
            // Compares through Resource's == operator, which compares full names. An entry whose
            // resource differs from its source's resource came down from an ancestor.
            return Resource != _source.Resource;
        }

        /// <summary>
        /// Split each entry in the halfopen interval [a,b) that not intersects with the appointments contained in overlappingEntries
        /// </summary>
        /// <param name="overlappingEntries">The collection that all entries (represented by their starting timestamps) that has been overlapped</param>
        /// <param name="sourceResource">The sourceResource is to clone and create new DRStates node for this new splitted entry</param>
        /// <returns>all splitted ResolvedScheduleEntry</returns>
        public Collection<ResolvedScheduleEntry> Split(SortedList<Timestamp, ResolvedScheduleEntry> overlappingEntries, Resource sourceResource)
        {
            Collection<ResolvedScheduleEntry> splittedEntries = new Collection<ResolvedScheduleEntry>();
            // A null collection yields an empty result, not a copy of this entry.
            if (overlappingEntries != null)
            {
                // e is the still-uncovered remainder. Each overlap, taken in ascending start order
                // from the SortedList keys, either moves e.Start to the overlap's end or first
                // emits the gap before the overlap.
                ResolvedScheduleEntry e = Clone(sourceResource);
                ResolvedScheduleEntry copy;
                // it assumes that all entries in overlappingEntries are overlapping with this.
                foreach (KeyValuePair<Timestamp, ResolvedScheduleEntry> pair in overlappingEntries)
                {
                    // The bounds check uses this entry, not the shrinking remainder. Touching
                    // bounds pass, such as an overlap that ends exactly at Start.
                    if (pair.Value.End < Start || pair.Value.Start > End)
                        throw new ArgumentException("The appointment is not overlapping");

                    if (pair.Value.Start <= e.Start)
                    {
                        e.Start = pair.Value.End;
                    }
                    else
                    {
                        copy = Clone(sourceResource);
                        copy.Start = e.Start;
                        copy.End = pair.Value.Start;
                        if (copy.Start < copy.End)
                            splittedEntries.Add(copy);
                        e.Start = pair.Value.End;
                    }
                }

                // Example: this entry is [8,17) with overlaps [6,9), [11,12) and [15,20). The
                // first overlap moves e to start at 9. The next two emit [9,11) and [12,15). The
                // remainder [20,17) is empty and is dropped.
                if (e.Start < e.End)
                    splittedEntries.Add(e);
            }

            return splittedEntries;
        }

        public virtual ResolvedScheduleEntry Clone(Resource resource)
        {
            // Needs _drStates to be set, because its Name is read. The copy gets the target
            // resource and that resource's DRStates of the same name, which is created empty when
            // missing. A piece's state therefore always belongs to the resource it is assigned to.
            ResolvedScheduleEntry copy = new ResolvedScheduleEntry(this);

            copy.Resource = resource;

            DRStates states = resource.GetDRStates(copy._drStates.Name);
            if (states == null)
            {
                resource.AddEmptyState(copy._drStates.Name);
                states = resource.GetDRStates(copy._drStates.Name);
            }
            copy._drStates = states;

            // Fields are registered only now, so the equipment name and the inherited flag reflect
            // the new resource.
            copy.AddFields();

            return copy;
        }

        object ICloneable.Clone()
        {
            // The untyped clone stays on the current resource but still rebinds the state node by
            // name there.
            return Clone(Resource);
        }

        public int CompareTo(ResolvedScheduleEntry that)
        {
            // A later criterion decides only when all earlier ones tie, and a negative result
            // means this entry sorts first. The order is non-recurring before recurring, higher
            // first-state priority, later start, later schedule modification time, then higher
            // schedule id.
            return CompareRecurrence(that) != 0 ? CompareRecurrence(that)
                 : CompareStatePriorities(that) != 0 ? CompareStatePriorities(that)
                 : CompareStartTime(that) != 0 ? CompareStartTime(that)
                 : CompareScheduleModifiedTime(that) != 0 ? CompareScheduleModifiedTime(that)
                 : CompareScheduleId(that) != 0 ? CompareScheduleId(that)
                 : 0;
        }

        private int CompareRecurrence(ResolvedScheduleEntry that)
        {
            // A one-off schedule ranks ahead of a recurring one.
            if (_source.Schedule.Recurrence == null && that._source.Schedule.Recurrence != null)
                return -1;
            if (_source.Schedule.Recurrence != null && that._source.Schedule.Recurrence == null)
                return 1;
            return 0;
        }

        private int CompareStartTime(ResolvedScheduleEntry that)
        {
            // The order is reversed: the later start returns -1, so it sorts first.
            if (Start > that.Start)
                return -1;
            else if (Start < that.Start)
                return 1;
            else
                return 0;
        }

        private int CompareScheduleModifiedTime(ResolvedScheduleEntry that)
        {
            if (_source.Schedule.ModifiedTime > that._source.Schedule.ModifiedTime)
                return -1;
            if (_source.Schedule.ModifiedTime < that._source.Schedule.ModifiedTime)
                return 1;

            return 0;
        }

        private int CompareScheduleId(ResolvedScheduleEntry that)
        {
            if (_source.Schedule.Id > that._source.Schedule.Id)
                return -1;
            if (_source.Schedule.Id < that._source.Schedule.Id)
                return 1;

            return 0;
        }

        private int CompareStatePriorities(ResolvedScheduleEntry that)
        {
            // Only the first state in the source schedule's DRStates is compared, so that
            // collection needs at least one element.
            if (_source.Schedule.DRStates[0].Priority > that._source.Schedule.DRStates[0].Priority)
                return -1;
            if (_source.Schedule.DRStates[0].Priority < that._source.Schedule.DRStates[0].Priority)
                return 1;
            return 0;
        }

        /// <summary>
        /// Called by the runtime constructor and by Clone. A null Resource or a null state
        /// publishes empty strings. The description field comes from the source schedule, not the
        /// Description property, and the inherited flag is stored as the text of a bool.
        /// </summary>
        private void AddFields()
        {
            if (Resource != null)
            {
                AddFieldData(EquipmentFieldName, Resource.FullName()); //reference to the Resource tree node
            }
            else
            {
                AddFieldData(EquipmentFieldName, "");
            }

            if (_drStates != null)
            {
                AddFieldData(StateFieldName, _drStates.Name);
            }
            else
            {
                AddFieldData(StateFieldName, "");
            }
            AddFieldData(StartFieldName, Start.ToString());
            AddFieldData(EndFieldName, End.ToString());
            AddFieldData(DescriptionFieldName, Source.Schedule.Description);
            AddFieldData(InheritedFieldName, IsInherited().ToString());
        }
    }
}
