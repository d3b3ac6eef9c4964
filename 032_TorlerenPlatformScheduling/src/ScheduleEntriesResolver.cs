namespace Torleren.Platform.Scheduling
{
    using System;
    using System.Collections.Generic;
    using Torleren.Platform.PSI;
    using Torleren.Platform.Scheduling.Definitions;
    using System.Collections.ObjectModel;
    using System.Collections;

    /// <summary>
    /// Represents schedule entry resolver which resolves the schedule entries.
    /// </summary>
    public class ScheduleEntriesResolver
    {
        /// <summary>
        /// Scheduler
        /// </summary>
        protected Scheduler _scheduler;

        /// <summary>
        /// Resource tree
        /// </summary>
        protected ResourceTree _resourceTree;

        /// <summary>
        /// Start time of schedule entries
        /// </summary>
        protected Timestamp _entriesStartTime;

        /// <summary>
        /// End time of schedule entries
        /// </summary>
        protected Timestamp _entriesEndTime;

        /// <summary>
        /// Raw input schedule entries. Key is the resource name the schedule entries assigned to.
        /// </summary>
        protected Dictionary<Resource, List<ScheduleConfigEntry>> _rawEntries = new Dictionary<Resource, List<ScheduleConfigEntry>>();

        /// <summary>
        /// Resolved schedule entries. Key is the resource name the schedule entries assigned to.
        /// </summary>
        protected Dictionary<Resource, List<ResolvedScheduleEntry>> _resolvedEntries = new Dictionary<Resource, List<ResolvedScheduleEntry>>();

        /// <summary>
        /// Initialize a new instance of the ScheduleEntriesResolver class.
        /// </summary>
        /// <param name="resourceTree">Resource tree generator.</param>
        /// <param name="scheduler">Scheduler.</param>
        public ScheduleEntriesResolver(ResourceTree resourceTree, Scheduler scheduler)
        {
            this._resourceTree = resourceTree;
            this._scheduler = scheduler;
        }

        /// <summary>
        /// Resolve schedule entries for all resources.<br/>
        /// This method will generate a list of non-inherited, non-overlapping schedule results.
        /// </summary>
        /// <param name="startTime">Start time of the schedule results.</param>
        /// <param name="endTime">End time of the schedule results.</param>
        /// <returns>List of ScheduleEntry indexed by resource name.</returns>
        public Dictionary<Resource, List<ResolvedScheduleEntry>> ResolveScheduleEntries(List<ScheduleConfigEntry> inputEntries, Timestamp startTime, Timestamp endTime, Resource lowest)
        {
            // Stored so later add, modify and delete calls can re-resolve against the same period
            // end.
            this._entriesStartTime = startTime;
            this._entriesEndTime = endTime;

            // Rebuilds the per-resource raw lists from scratch, dropping entries from earlier
            // calls.
            this.ProcessRawEntries(inputEntries);
            // Must be cleared before the passes, because ProcessThisLevelEntries uses
            // Dictionary.Add and would throw on a resource already present.
            this._resolvedEntries.Clear();

            // Proces all schedule entries program to individual resources.
            foreach (Resource resource in this._resourceTree.IterateTopToBottom()) 
            {
                this.ProcessThisLevelEntries(resource, startTime, endTime);
                // Stops after the requested resource, so resources later in the top-to-bottom
                // order are not resolved.
                if (resource == lowest)
                {
                    break;
                }
            }

            // Process inherited schedule entries
            foreach (Resource resource in this._resourceTree.IterateTopToBottom()) 
            {
                this.ProcessInheritedEntries(resource);
                if (resource == lowest)
                {
                    break;
                }
            }

            // Remove schedule entries has DRrstate that do not exist.
            foreach (Resource resource in this._resourceTree.IterateTopToBottom()) 
            {
                this.RemoveNonExistingStates(resource);
                if (resource == lowest)
                {
                    break;
                }
            }

            return this._resolvedEntries;
        }

        /// <summary>
        /// Resolve all schedule entries in time domain
        /// </summary>
        /// <param name="startTime">Time start</param>
        /// <param name="endTime">Time end</param>
        /// <returns>All resolved entries key is resource name.</returns>
        public Dictionary<Resource, List<ResolvedScheduleEntry>> ResolveScheduleEntries(Timestamp startTime, Timestamp endTime)
        {
            // A null resource selects every non-deleted entry that occurs in the period.
            List<ScheduleConfigEntry> inputEntries = this.GetConfigEntries(null, startTime, endTime);
            return this.ResolveScheduleEntries(inputEntries, startTime, endTime, null);
        }

        /// <summary>
        /// Resolve schedule entries in time domain for a specific resource, including its inherited schedules.
        /// </summary>
        /// <param name="resource">Resource</param>
        /// <param name="startTime">Time start</param>
        /// <param name="endTime">Time end</param>
        /// <returns>All resolved schedule entries of the given resources.</returns>
        public List<ResolvedScheduleEntry> ResolveScheduleEntries(Resource resource, Timestamp startTime, Timestamp endTime)
        {
            // Only entries on this resource or its ancestors are loaded, which is what its
            // inherited result needs.
            List<ScheduleConfigEntry> inputEntries = this.GetConfigEntries(resource, startTime, endTime);
            Dictionary<Resource, List<ResolvedScheduleEntry>> scheduleEntries = this.ResolveScheduleEntries(inputEntries, startTime, endTime, resource);
            List<ResolvedScheduleEntry> entries = null;
            // Returns null when the resource was never reached in the top-to-bottom order.
            scheduleEntries.TryGetValue(resource, out entries);
            return entries;
        }

        /// <summary>
        /// Resolve the result after deleting a schedule config entry.
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="entry"></param>
        /// <param name="currentTime"></param>
        /// <returns>All resolved schedule entries.</returns>
        public Dictionary<Resource, List<ResolvedScheduleEntry>> ProcessDeleteSchedule(Resource resource, ScheduleConfigEntry entry, Timestamp currentTime)
        {
            // Remove entry from raw entries
            List<ScheduleConfigEntry> entries;
            if (this._rawEntries.TryGetValue(resource, out entries))
            {
                // Only the first match from the end is removed, since ids are expected to be
                // unique.
                for (int i = (entries.Count - 1); i >= 0; i--)
                {
                    if (entries[i].Schedule.Id == entry.Schedule.Id) 
                    {
                        entries.RemoveAt(i);
                        // Re-resolves only when something was removed. A schedule that was never
                        // loaded leaves the result unchanged.
                        this.ReResolveEntries(resource, currentTime);
                        break;
                    }
                }
            }

            return this._resolvedEntries;
        }

        /// <summary>
        /// Resolve the result after adding a schedule config entry.
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="entry"></param>
        /// <param name="currentTime"></param>
        /// <returns>All resolved schedule entries.</returns>
        public Dictionary<Resource, List<ResolvedScheduleEntry>> ProcessAddSchedule(Resource resource, ScheduleConfigEntry entry, Timestamp currentTime)
        {
            // A schedule with no occurrence between now and the stored period end is ignored. Its
            // resource is then not re-resolved.
            if (entry.Schedule.IsOccured(currentTime, this._entriesEndTime))
            {
                // Add entry to raw entries
                if (!this._rawEntries.ContainsKey(resource))
                {
                    this._rawEntries.Add(resource, new List<ScheduleConfigEntry>());
                }

                this._rawEntries[resource].Add(entry);
                this.ReResolveEntries(resource, currentTime);
            }

            return this._resolvedEntries;
        }

        /// <summary>
        /// Resolve the result after modifying a schedule config entry
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="entry"></param>
        /// <param name="currentTime"></param>
        /// <returns>All resolved schedule entries.</returns>
        public Dictionary<Resource, List<ResolvedScheduleEntry>> ProcessModifySchedule(Resource resource, ScheduleConfigEntry entry, Timestamp currentTime)
        {
            bool reResolveEntries = false;

            // Remove entry from raw entries
            List<ScheduleConfigEntry> entries;
            // The old copy is removed even if the modified schedule no longer occurs, so a change
            // can take it out of the result.
            if (this._rawEntries.TryGetValue(resource, out entries))
            {
                for (int i = (entries.Count - 1); i >= 0; i--)
                {
                    if (entries[i].Schedule.Id == entry.Schedule.Id) 
                    {
                        entries.RemoveAt(i);
                        reResolveEntries = true;
                        break;
                    }
                }
            }

            // Add entry to raw entries
            if (entry.Schedule.IsOccured(currentTime, this._entriesEndTime))
            {
                reResolveEntries = true;
                if (!this._rawEntries.ContainsKey(resource))
                {
                    this._rawEntries.Add(resource, new List<ScheduleConfigEntry>());
                }

                this._rawEntries[resource].Add(entry);
            }

            // Skips the work when the schedule was neither loaded before nor occurs now.
            if (reResolveEntries)
            {
                this.ReResolveEntries(resource, currentTime);
            }

            return this._resolvedEntries;
        }

        /// <summary>
        /// Resolve entries after modifying the schedule entries.
        /// </summary>
        /// <param name="resource">Resource the changed schedule config entry programmed to.</param>
        /// <param name="currentTime">Current time.</param>
        private void ReResolveEntries(Resource resource, Timestamp currentTime)
        {
            // Remove entries from resolved entries
            this._resolvedEntries.Remove(resource);

            // Resolve this level entries.
            this.ProcessThisLevelEntries(resource, currentTime, this._entriesEndTime);

            // Re-resolve inherited entries.
            List<Resource> resources = new List<Resource> { resource };

            // Iterating from this resource top-to-bottom refreshes its descendants. Each child
            // must drop its old inherited rows before copying again from the updated parent.
            foreach (Resource item in this._resourceTree.IterateTopToBottom(resources))
            {
                // Remvoe inherited rows
                List<ResolvedScheduleEntry> entries;
                if (this._resolvedEntries.TryGetValue(item, out entries))
                {
                    for (int i = entries.Count - 1; i >= 0; i--)
                    {
                        // Rows programmed on the child itself are kept. Only copies taken from
                        // parents are rebuilt.
                        if (entries[i].IsInherited())
                        {
                            entries.RemoveAt(i);
                        }
                    }
                }

                // Re-resolve inherited entries.
                this.ProcessInheritedEntries(item);
            }

            // Remove rows has non-exist drstates.
            foreach (Resource item in this._resourceTree.IterateTopToBottom(resources))
            {
                this.RemoveNonExistingStates(item);
            }
        }

        /// <summary>
        /// Remove schedule entries has non-exist DRStates for the given resource.
        /// </summary>
        /// <param name="resource"></param>
        private void RemoveNonExistingStates(Resource resource)
        {
            if (this._resolvedEntries.ContainsKey(resource))
            {
                int i = 0;
                // Removing at i shifts the next row into i, so i advances only when the row is
                // kept.
                while (i < this._resolvedEntries[resource].Count)
                {
                    // Checked by state name against the resource's own state list.
                    if (!resource.ContainsState(this._resolvedEntries[resource][i].DRStates.Name))
                    {
                        // Remove it if the state does not exist in the resource's state list.
                        this._resolvedEntries[resource].RemoveAt(i);
                    }
                    else
                    {
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Process raw schedule entries. Arrange all raw schedule entries by resource name.
        /// </summary>
        /// <param name="inputEntries"></param>
        private void ProcessRawEntries(List<ScheduleConfigEntry> inputEntries)
        {
            this._rawEntries.Clear();
            // Grouped by the resource each entry was programmed on, keeping the input order within
            // a group.
            foreach (ScheduleConfigEntry item in inputEntries) 
            {
                if (!this._rawEntries.ContainsKey(item.Resource))
                {
                    this._rawEntries.Add(item.Resource, new List<ScheduleConfigEntry>());
                }

                this._rawEntries[item.Resource].Add(item);
            }
        }

        /// <summary>
        /// Process schedule entries firstly assigned to this level.
        /// </summary>
        /// <param name="resource"></param>
        private void ProcessThisLevelEntries(Resource resource, Timestamp startTime, Timestamp endTime)
        {
            // Throws if the resource already has a resolved list, so callers must clear or remove
            // it first.
            this._resolvedEntries.Add(resource, new List<ResolvedScheduleEntry>());
            List<ResolvedScheduleEntry> scheduleEntries = new List<ResolvedScheduleEntry>();

            if (this._rawEntries.ContainsKey(resource))
            {
                // Convert dynamically resovled entries to entries actually used to generate schedule output.
                for (int i = this._rawEntries[resource].Count - 1; i >= 0; i--)
                {
                    foreach (DateTime occurrenceTime in this._rawEntries[resource][i].Schedule.GetOccurences(startTime, endTime)) 
                    {
                        ResolvedScheduleEntry resolvedEntry = new ResolvedScheduleEntry(resource, this._rawEntries[resource][i]);
                        // An occurrence start falling in a daylight-saving gap is moved to the end
                        // of the gap, and an end is moved to its start.
                        resolvedEntry.Start = (Timestamp)ScheduleEntry.DaylightSavingsStartAdjustTime(occurrenceTime, ScheduleEntry.DaylightTimeAdjust.AdjustToEnd);
                        resolvedEntry.End = (Timestamp)ScheduleEntry.DaylightSavingsStartAdjustTime(ScheduleEntry.GetOccurrenceEnd(occurrenceTime, (DateTime)this._rawEntries[resource][i].Schedule.Start, (DateTime)this._rawEntries[resource][i].Schedule.End), ScheduleEntry.DaylightTimeAdjust.AdjustToStart);
                        // Rows with no positive length, for example an occurrence swallowed by a
                        // daylight-saving shift, are dropped.
                        if (resolvedEntry.End > resolvedEntry.Start)
                        {
                            scheduleEntries.Add(resolvedEntry);
                        }
                    }
                }

                // Sorted by ScheduleEntry's own ordering before insertion, so that order decides
                // which rows win when they overlap.
                scheduleEntries.Sort();

                // Process raw entries one by one in the scheduleentries list.
                foreach (ResolvedScheduleEntry scheduleEntry in scheduleEntries)
                {
                    // Overlap is checked against rows already accepted, so an earlier-sorted row
                    // keeps its time and a later one only fills gaps.
                    SortedList<Timestamp, ResolvedScheduleEntry> overlapEntries = this.GetOverlappingEntries(resource, scheduleEntry);
                    if (overlapEntries.Count == 0)
                    {
                        this._resolvedEntries[resource].Add(scheduleEntry);
                    }
                    else
                    {
                        // Split returns the parts of this row not covered by the overlapping rows.
                        // It may return none.
                        Collection<ResolvedScheduleEntry> result = scheduleEntry.Split(overlapEntries, resource);
                        if (result.Count > 0)
                        {
                            this._resolvedEntries[resource].AddRange(result);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Process inherited schedule entries.
        /// </summary>
        /// <param name="resource"></param>
        private void ProcessInheritedEntries(Resource resource)
        {
            // The root has no parent, and a parent beyond the lowest resource has no list, so
            // nothing is inherited then.
            if (resource.Parent != null && this._resolvedEntries.ContainsKey(resource.Parent))
            {
                foreach (ResolvedScheduleEntry parentEntry in this._resolvedEntries[resource.Parent])
                {
                    // The child's rows, including those programmed on itself, take priority. The
                    // parent row only fills the child's free time.
                    SortedList<Timestamp, ResolvedScheduleEntry> editedScheduleEntries = this.GetOverlappingEntries(resource, parentEntry);
                    if (editedScheduleEntries.Count == 0)
                    {
                        // Cloned for this resource, so IsInherited is true on the copy.
                        ResolvedScheduleEntry inheritedEntry = parentEntry.Clone(resource);
                        this._resolvedEntries[resource].Add(inheritedEntry);
                    }
                    else
                    {
                        Collection<ResolvedScheduleEntry> splitedScheduleEntries = parentEntry.Split(editedScheduleEntries, resource);
                        if (splitedScheduleEntries.Count > 0)
                        {
                            this._resolvedEntries[resource].AddRange(splitedScheduleEntries);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Find schedule entries in a specific resource overlaps with the given schedule entry.
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="entry"></param>
        /// <returns>A sorted list with key is the start time of the schedule entry, value is the schedule entry.</returns>
        private SortedList<Timestamp, ResolvedScheduleEntry> GetOverlappingEntries(Resource resource, ResolvedScheduleEntry entry)
        {
           SortedList<Timestamp, ResolvedScheduleEntry> overlapedEntries = new SortedList<Timestamp, ResolvedScheduleEntry>();
            if (this._resolvedEntries.ContainsKey(resource))
            {
                foreach (ResolvedScheduleEntry comparedEntry in this._resolvedEntries[resource])
                {
                    // Half-open overlap test. Rows that merely touch, one ending when the next
                    // starts, do not overlap.
                    if (comparedEntry.Start < entry.End && comparedEntry.End > entry.Start)
                    {
                        // SortedList.Add throws on a duplicate key, so two overlapping rows with
                        // the same start would fail here. This relies on resolved rows per
                        // resource never overlapping.
                        overlapedEntries.Add(comparedEntry.Start, comparedEntry);
                    }
                }
            }

            return overlapedEntries;
        }

        /// <summary>
        /// Get schedule config entries by assigned resource.
        /// </summary>
        /// <param name="resource"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        private List<ScheduleConfigEntry> GetConfigEntries(Resource resource, Timestamp startTime, Timestamp endTime)
        {
            List<ScheduleConfigEntry> scheduleEntries = new List<ScheduleConfigEntry>();
            // Soft-deleted entries are never loaded.
            foreach (ScheduleConfigEntry entry in this._scheduler.LogicalScheduleEntries.GetNonDeletedValues())
            {
                // Keeps entries on the resource or its ancestors that occur in the period and
                // carry a state. Entries without DRStates are skipped because resolution reads the
                // state name.
                if ((resource == null || resource.IsEqualOrParent(entry.Resource)) && entry.Schedule != null && entry.Schedule.IsOccured(startTime, endTime) && entry.Schedule.DRStates != null)
                {
                    scheduleEntries.Add(entry);
                }
            }

            return scheduleEntries;
        }
    }
}
