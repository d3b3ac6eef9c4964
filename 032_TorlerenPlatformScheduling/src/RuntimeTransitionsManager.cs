/*
 * Drives resource state transitions on a timer. Each Schedule pass reads the clock, reloads
 * resolved schedule entries for a one-day window when needed, promotes started future entries to
 * the current entry of each resource, falls back to default or manual states, and then runs entry
 * and continuous commands. Two dictionaries hold the shared state: _runtimeEntries keeps the
 * current entry per resource, and _futureEntries keeps pending entries sorted by start time.
 * Schedule does nothing until Start sets the Started state, and Stop tears down the timer and the
 * event subscriptions. Scheduler and resource events either rebuild future entries through the
 * resolver or call Schedule at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling.Interfaces;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// Defines how to manage resource state transitions at runtime
    /// </summary>
    public class RuntimeTransitionsManager
    {
        #region Private Fields

        /// <summary>
        /// Period passed to the TimerTask, so one Schedule pass runs per tick.
        /// </summary>
        private const int _scheduleFrequency = 1000;
        /// <summary>
        /// Evaluates to 86400: TicksPerDay (864,000,000,000) divided by TicksPerSecond
        /// (10,000,000). This is the length of the window that the resolved entries cover.
        /// </summary>
        private const int _futureEntriesTimeSlotSeconds = (int)(TimeSpan.TicksPerDay / TimeSpan.TicksPerSecond);

        private ScheduleEntriesResolver _resolver;
        private ITaskQueue _timerQueue;
        private ResourceTree _resourceTree;
        private TimerTask _schedulerTask;
        /// <summary>
        /// Time of the last Schedule pass. The next pass compares against it to detect a clock that
        /// went backwards.
        /// </summary>
        private Timestamp _currentSchedulerTime;
        /// <summary>
        /// End of the resolved window. Reaching it makes Schedule reload the entries.
        /// </summary>
        private Timestamp _futureEntriesEndTime;

        /// <summary>
        /// Start and Stop use this without a null check, so a scheduler must be supplied before
        /// Start is called.
        /// </summary>
        private Scheduler _scheduler;

        private RunState _state;

        /// <summary>
        /// Current entry per resource. A key with a null value is a tracked resource that has no
        /// entry yet, and the key set is the set of resources whose events are subscribed.
        /// </summary>
        protected Dictionary<Resource, RuntimeEntry> _runtimeEntries = new Dictionary<Resource, RuntimeEntry>();
        /// <summary>
        /// Pending entries per resource, keyed and sorted by start time, so Schedule can stop
        /// scanning at the first one that has not started.
        /// </summary>
        private Dictionary<Resource, SortedList<Timestamp, RuntimeEntry>> _futureEntries = new Dictionary<Resource, SortedList<Timestamp, RuntimeEntry>>();

        #endregion

        /// <summary>
        /// Constructs a new RuntimeTransitionsManager
        /// </summary>
        /// <param name="timerQueue"></param>
        /// <param name="resourceTree"></param>
        /// <param name="scheduler">The current scheduler</param>
        public RuntimeTransitionsManager(ITaskQueue timerQueue, ResourceTree resourceTree, Scheduler scheduler)
        {
            _timerQueue = timerQueue;
            _resolver = new ScheduleEntriesResolver(resourceTree, scheduler);
            _resourceTree = resourceTree;
            // Both times start at the construction time. A construction at T followed by a first
            // pass at T+1s finds the window end T <= T+1s, so the first pass loads entries.
            _currentSchedulerTime = GetCurrentSchedulerTime();
            _futureEntriesEndTime = GetCurrentSchedulerTime();
            _scheduler = scheduler;
            if (_scheduler != null)
            {
                // A delegate built from the same instance method compares equal to this one, so
                // the later -= in Start and Stop removes this subscription.
                _scheduler.ScheduleEntriesListChanged += new Definitions.ScheduleEntriesListChangedEventHandler(ScheduleEntriesListChanged);
                _scheduler.ScheduleAdded += new Definitions.ScheduleAddedEventHandler(ScheduleAdded);
                _scheduler.ScheduleDeleted += new Definitions.ScheduleDeletedEventHandler(ScheduleDeleted);
                _scheduler.ScheduleModified += new Definitions.ScheduleModifiedEventHandler(ScheduleModified);
            }
        }

        /// <summary>
        /// Starts runtime of schedule
        /// </summary>
        public void Start()
        {
            switch (State)
            {
                case RunState.Stopped:
                    // Each resource gets a null entry and its handlers here, and the first
                    // Schedule pass fills in the real entries.
                    _runtimeEntries.Clear();
                    foreach (Resource resource in _resourceTree.IterateTopToBottom())
                    {
                        AddResourceToRuntimeEntries(resource);
                    }
                    // Removing before adding keeps each handler attached once, even though the
                    // constructor or an earlier Start already subscribed these four.
                    _scheduler.ScheduleEntriesListChanged -= new Definitions.ScheduleEntriesListChangedEventHandler(ScheduleEntriesListChanged);
                    _scheduler.ScheduleAdded -= new Definitions.ScheduleAddedEventHandler(ScheduleAdded);
                    _scheduler.ScheduleDeleted -= new Definitions.ScheduleDeletedEventHandler(ScheduleDeleted);
                    _scheduler.ScheduleModified -= new Definitions.ScheduleModifiedEventHandler(ScheduleModified);
                    _scheduler.ScheduleEntriesListChanged += new Definitions.ScheduleEntriesListChangedEventHandler(ScheduleEntriesListChanged);
                    _scheduler.ScheduleAdded += new Definitions.ScheduleAddedEventHandler(ScheduleAdded);
                    _scheduler.ScheduleDeleted += new Definitions.ScheduleDeletedEventHandler(ScheduleDeleted);
                    _scheduler.ScheduleModified += new Definitions.ScheduleModifiedEventHandler(ScheduleModified);
                    _scheduler.ResourceAdded += new Definitions.ResourceAddedEventHandler(OnResourceAdded);
                    _scheduler.ResourceDeleted += new Definitions.ResourceDeletedEventHandler(OnResourceDeleted);
                    _scheduler.StateAdded += new Definitions.StateAddedEventHandler(OnStateAdded);
                    _scheduler.StateDeleted += new Definitions.StateDeletedEventHandler(OnStateDeleted);
                    _scheduler.DefaultStateChanged += new Definitions.DefaultStateChangedEventHandler(OnDefaultStateChanged);
                    _scheduler.StateModified += new Definitions.StateModifiedEventHandler(OnStateModified);
                    // State is set before the timer starts so that the first tick passes the
                    // Started check in Schedule.
                    State = RunState.Started;
                    StartScheduleTask();
                    break;
                case RunState.Started:
                    throw new NotSupportedException("Calling start twice is not supported");
                default:
                    throw new NotSupportedException("RuntimeTransitionsManager in unsupported state");
            }
        }

        /// <summary>
        /// Stops runtime of schedule
        /// </summary>
        public void Stop()
        {
            switch (State)
            {
                case RunState.Started:
                    if (_schedulerTask != null)
                    {
                        _schedulerTask.Stop();
                        _schedulerTask.Dispose();
                        _schedulerTask = null;
                    }
                    // Unsubscribing happens before Clear because the dictionary keys are the only
                    // record of which resources were subscribed.
                    foreach (Resource resource in _runtimeEntries.Keys)
                    {
                        resource.ResourceModeChanged -= new ResourceModeChangedEventHandler(ResourceModeChanged);
                        resource.ResourceStateChanged -= new ResourceStateChangedEventHandler(ResourceStateChanged);
                        resource.ResourceDRModeChanged -= new ResourceDRModeChangedEventHandler(ResourceDRModeChanged);
                    }
                    _runtimeEntries.Clear();
                    _scheduler.ScheduleEntriesListChanged -= new Definitions.ScheduleEntriesListChangedEventHandler(ScheduleEntriesListChanged);
                    _scheduler.ScheduleAdded -= new Definitions.ScheduleAddedEventHandler(ScheduleAdded);
                    _scheduler.ScheduleDeleted -= new Definitions.ScheduleDeletedEventHandler(ScheduleDeleted);
                    _scheduler.ScheduleModified -= new Definitions.ScheduleModifiedEventHandler(ScheduleModified);
                    _scheduler.ResourceAdded -= new Definitions.ResourceAddedEventHandler(OnResourceAdded);
                    _scheduler.ResourceDeleted -= new Definitions.ResourceDeletedEventHandler(OnResourceDeleted);
                    _scheduler.DefaultStateChanged -= new Definitions.DefaultStateChangedEventHandler(OnDefaultStateChanged);
                    _scheduler.StateAdded -= new Definitions.StateAddedEventHandler(OnStateAdded);
                    _scheduler.StateDeleted -= new Definitions.StateDeletedEventHandler(OnStateDeleted);
                    _scheduler.StateModified -= new Definitions.StateModifiedEventHandler(OnStateModified);
                    State = RunState.Stopped;
                    break;
                // Stop on an already stopped manager does nothing.
                case RunState.Stopped:
                    break;
                default:
                    throw new NotSupportedException("RuntimeTransitionsManager in unsupported state");
            }
        }

        /// <summary>
        /// Gets the current scheduler time
        /// </summary>
        /// <returns>Returns the scheduler time as a timestamp</returns>
        public virtual Timestamp GetCurrentSchedulerTime()
        {
            // File time counts 100 ns ticks, the same unit as TimeSpan ticks, so adding seconds
            // times TicksPerSecond to a Timestamp gives a later time. Derived classes can override
            // this to supply another clock.
            return new Timestamp((DateTime.UtcNow.ToFileTimeUtc()));
        }

        /// <summary>
        /// Gets the state of the resource
        /// </summary>
        /// <param name="resource">The resource to retrieve the state of</param>
        /// <returns>The state of the resource</returns>
        public string GetCurrentState(Resource resource)
        {
            // Returns null for a null resource, a resource that is not tracked, or an entry
            // without states.
            if (resource != null)
            {
                RuntimeEntry runtimeEntry = null;
                _runtimeEntries.TryGetValue(resource, out runtimeEntry);

                if (runtimeEntry != null && runtimeEntry.DRStates != null)
                {
                    return runtimeEntry.DRStates.Name;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets or sets the current state of the RuntimeTransitionsManager
        /// </summary>
        public RunState State
        {
            get { return _state; }
            private set { _state = value; }
        }

        #region Private Methods

        /// <summary>
        /// Starts the scheduler task
        /// </summary>
        protected virtual void StartScheduleTask()
        {
            if (_schedulerTask == null)
            {
                // The first call creates the timer with Schedule as the callback, and later calls
                // restart the existing timer with the same period.
                _schedulerTask = new TimerTask(0, _scheduleFrequency, _timerQueue, (_) => this.Schedule());
            }
            else
            {
                _schedulerTask.Start(_scheduleFrequency);
            }
        }

        private void AddResourceToRuntimeEntries(Resource resource)
        {
            // An existing entry value is kept, but the three handlers are added on every call.
            if (!_runtimeEntries.ContainsKey(resource))
            {
                _runtimeEntries.Add(resource, null);
            }

            resource.ResourceModeChanged += new ResourceModeChangedEventHandler(ResourceModeChanged);
            resource.ResourceStateChanged += new ResourceStateChangedEventHandler(ResourceStateChanged);
            resource.ResourceDRModeChanged += new ResourceDRModeChangedEventHandler(ResourceDRModeChanged);
        }

        /// <summary>
        /// The schedule operation that gets executed when the schedule task timer goes off
        /// </summary>
        protected void Schedule()
        {
            if (State == RunState.Started)
            {
                Timestamp lastSchedulerTime = _currentSchedulerTime;
                _currentSchedulerTime = GetCurrentSchedulerTime();

                // Reloads when the clock stepped back or the window has run out. With a window
                // ending at T+1 day, a pass at exactly T+1 day reloads.
                if (_currentSchedulerTime < lastSchedulerTime ||
                    _futureEntriesEndTime <= _currentSchedulerTime)
                {
                    LoadResolvedEntries();
                }

                // Promotes pending entries only for tracked resources in Automatic mode. Entries
                // whose start lies after the current time stay pending.
                foreach (Resource resource in _futureEntries.Keys)
                {
                    if (_runtimeEntries.ContainsKey(resource) &&
                        resource.Mode == Resource.OperatingMode.Automatic)
                    {
                        // i advances only past an entry equal to the current one. A switched or
                        // expired entry is removed, so the same index then holds the next entry,
                        // and the latest started, unexpired entry ends up current.
                        int i = 0;
                        while (i < _futureEntries[resource].Count)
                        {
                            Timestamp entryStart = _futureEntries[resource].Keys[i];
                            if (entryStart > _currentSchedulerTime)
                            {
                                break;
                            }
                            RuntimeEntry newEntry = _futureEntries[resource][entryStart];
                            // Drops an entry whose end lies before now. An entry whose end equals
                            // now can still be switched in here, and the default check below then
                            // replaces it in the same pass.
                            if (newEntry.End < _currentSchedulerTime)
                            {
                                _futureEntries[resource].Remove(entryStart);
                            }
                            else
                            {
                                RuntimeEntry runtimeEntry = _runtimeEntries[resource];
                                if (runtimeEntry == null || runtimeEntry.Equals(newEntry) == false)
                                {
                                    _futureEntries[resource].Remove(newEntry.Start);
                                    // RuntimeEntrySwitch keeps the command state when both entries
                                    // share the same DRStates reference. Otherwise it resets the
                                    // start and execution time to now and marks the entry command
                                    // to run.
                                    _runtimeEntries[resource] = RuntimeEntrySwitch.Switch(resource.Name, runtimeEntry, newEntry, _currentSchedulerTime);
                                }
                                else
                                {
                                    i++;
                                }
                            }
                        }
                    }
                }

                // Resources are collected first so that _runtimeEntries is not written while it is
                // being enumerated.
                List<Resource> needsDefaultResources = new List<Resource>();
                foreach (KeyValuePair<Resource, RuntimeEntry> runtimeEntry in _runtimeEntries)
                {
                    Resource resource = runtimeEntry.Key;
                    RuntimeEntry entry = runtimeEntry.Value;

                    if (resource.Mode == Resource.OperatingMode.Automatic)
                    {
                        if (entry != null)
                        {
                            // Falls back to the default state when the entry has ended, has not
                            // begun, or was made for manual mode. Because the promotion loop above
                            // runs first, a user entry resumed after manual mode is not a manual
                            // entry and survives this check.
                            if (entry.End <= _currentSchedulerTime || entry.Start > _currentSchedulerTime || entry.IsManualModeEntry())
                            {
                                needsDefaultResources.Add(resource);
                            }
                        }
                        else if (entry == null && resource.DefaultState != null)
                        {
                            needsDefaultResources.Add(resource);
                        }
                    }
                }

                foreach (Resource resource in needsDefaultResources)
                {
                    // A default entry has no source, no end (long.MaxValue), and an execution time
                    // of now. A later pass therefore meets none of the conditions above and does
                    // not switch it again.
                    _runtimeEntries[resource] = RuntimeEntrySwitch.Switch(resource.Name, _runtimeEntries[resource], new RuntimeEntry(_currentSchedulerTime, new Timestamp(long.MaxValue), resource.DefaultState, null, false, _currentSchedulerTime, _scheduler.TaskQueue), _currentSchedulerTime);
                }

                // States are settled before any command runs, so each command pass works on the
                // final entry of this tick.
                ProcessManualStates();
                ProcessEntryCommandExecution();
                ProcessContinuousCommand();
            }
        }

        protected void ProcessManualStates()
        {
            List<Resource> needsManualState = new List<Resource>();
            foreach (KeyValuePair<Resource, RuntimeEntry> runtimeEntry in _runtimeEntries)
            {
                Resource resource = runtimeEntry.Key;
                RuntimeEntry entry = runtimeEntry.Value;

                // Manual and ManualInherited resources get their manual state. With no manual
                // state set, they get a manual entry holding the default state, but only when they
                // have no entry at all.
                if (resource.Mode == Resource.OperatingMode.Manual || resource.Mode == Resource.OperatingMode.ManualInherited)
                {
                    if (resource.ManualState != null)
                    {
                        // The match is by state name, so once a manual entry with that name is in
                        // place it is not rebuilt on every tick.
                        if (entry == null || entry.DRStates == null || entry.DRStates.Name != resource.ManualState.Name)
                        {
                            needsManualState.Add(resource);
                        }
                    }
                    else if (entry == null && resource.DefaultState != null)
                    {
                        needsManualState.Add(resource);
                    }
                }
            }

            foreach (Resource resource in needsManualState)
            {
                RuntimeEntry newEntry;
                if (resource.ManualState != null)
                {
                    // The manual flag makes the Automatic branch of Schedule replace this entry as
                    // soon as the resource leaves manual mode.
                    newEntry = new RuntimeEntry(_currentSchedulerTime, new Timestamp(long.MaxValue), resource.ManualState, null, true, _currentSchedulerTime, _scheduler.TaskQueue);
                }
                else
                {
                    newEntry = new RuntimeEntry(_currentSchedulerTime, new Timestamp(long.MaxValue), resource.DefaultState, null, true, _currentSchedulerTime, _scheduler.TaskQueue);
                }

                // A scheduled entry interrupted by manual mode goes back into the future list, so
                // it can resume when Auto returns; it replaces any entry with the same start key.
                if(_runtimeEntries[resource] != null && _runtimeEntries[resource].IsUserEntry() == true)
                {
                //add time slot for previous automatic entry
                    _futureEntries[resource][_runtimeEntries[resource].Start] = _runtimeEntries[resource];
                }                
                // Switch logs the change and carries over any command of the old entry that is
                // still running, so the new entry command waits for it.
                _runtimeEntries[resource] = RuntimeEntrySwitch.Switch(resource.Name, _runtimeEntries[resource], newEntry, _currentSchedulerTime);
            }
        }

        /// <summary>
        /// Each entry decides for itself whether its continuous command is due, based on the state
        /// frequency and the time of its last run.
        /// </summary>
        protected void ProcessContinuousCommand()
        {
            foreach (KeyValuePair<Resource, RuntimeEntry> runtimeEntry in _runtimeEntries)
            {
                RuntimeEntry entry = runtimeEntry.Value;
                if (entry != null)
                {
                    entry.ProcessContinuousCommand(_currentSchedulerTime);
                }
            }
        }

        /// <summary>
        /// Loads the resolved entries for each resource in the resource tree from the schedule
        /// </summary>
        protected virtual void LoadResolvedEntries()
        {
            // The window runs from now to now plus 86400 seconds. A pass at time T sets the end to
            // T+1 day, so a reload happens about once a day unless events force one sooner.
            DateTime currentSchedulerTime = _currentSchedulerTime;
            DateTime futureEntriesEndTime = currentSchedulerTime.AddSeconds(_futureEntriesTimeSlotSeconds);
            _futureEntriesEndTime = futureEntriesEndTime.ToFileTimeUtc();

            ProcessResolvedEntries(_resolver.ResolveScheduleEntries(_currentSchedulerTime, _futureEntriesEndTime));
            // Runs after the future lists are rebuilt, so current user entries can be checked
            // against the new lists.
            UpdateRuntimeEntries();
        }

        private void ProcessResolvedEntries(Dictionary<Resource, List<ResolvedScheduleEntry>> resolvedEntries)
        {
            foreach (KeyValuePair<Resource, List<ResolvedScheduleEntry>> resourceEntries in resolvedEntries)
            {
                ProcessResolvedEntries(resourceEntries.Key, resourceEntries.Value);
            }
        }

        /// <summary>
        /// Replaces the pending list of one resource. The caller's dictionary decides which
        /// resources are touched, and resources absent from it keep their lists.
        /// </summary>
        private void ProcessResolvedEntries(Resource resource, List<ResolvedScheduleEntry> resolvedEntries)
        {
            // Clearing keeps the key, so a resource that resolves to no entries keeps an empty
            // list rather than losing it.
            if (_futureEntries.ContainsKey(resource))
            {
                _futureEntries[resource].Clear();
            }

            foreach (ResolvedScheduleEntry entry in resolvedEntries)
            {
                // Entries that have already ended are skipped. An entry ending at exactly the
                // current time counts as ended.
                if (entry.End > _currentSchedulerTime)
                {
                    if (!_futureEntries.ContainsKey(resource))
                    {
                        _futureEntries.Add(resource, new SortedList<Timestamp, RuntimeEntry>());
                    }
                    // SortedList.Add throws on a duplicate key, so each resource needs distinct
                    // start times here. The entry is built with execution time long.MaxValue, so
                    // its entry command waits until Switch sets a real time.
                    _futureEntries[resource].Add(entry.Start, new RuntimeEntry(entry.Start, entry.End, entry.DRStates, entry, false, _scheduler.TaskQueue));
                }
            }
        }

        /// <summary>
        /// For Automatic resources whose current entry came from a user schedule, this ends the
        /// entry at the current time unless the same object is still in the pending list. The next
        /// Schedule pass then switches in a pending entry or the default state.
        /// </summary>
        private void UpdateRuntimeEntries()
        {
            foreach (KeyValuePair<Resource, RuntimeEntry> runtimeEntry in _runtimeEntries)
            {
                Resource resource = runtimeEntry.Key;
                RuntimeEntry entry = runtimeEntry.Value;

                bool hasUpdatedEntry = false;
                SortedList<Timestamp, RuntimeEntry> futureEntries;
                if (entry != null && resource.Mode == Resource.OperatingMode.Automatic && entry.IsUserEntry())
                {
                    if (_futureEntries.TryGetValue(resource, out futureEntries))
                    {
                        foreach (KeyValuePair<Timestamp, RuntimeEntry> possibleUpdatedEntry in futureEntries)
                        {
                            // The scan is abandoned at once when the current entry starts after
                            // now, and the entry is then ended.
                            if (entry.Start > _currentSchedulerTime) break;
                            // This is a reference comparison: a newly built RuntimeEntry with
                            // equal times does not count as a match.
                            if (entry == possibleUpdatedEntry.Value) hasUpdatedEntry = true;
                        }
                    }
                    if (!hasUpdatedEntry)
                    {
                        // Only the entry object changes, not the dictionary, so the enumeration in
                        // progress stays valid.
                        _runtimeEntries[resource].End = _currentSchedulerTime;
                    }
                }
            }
        }

        /// <summary>
        /// Mode, state and DR mode changes on a resource trigger an immediate pass instead of
        /// waiting for the next timer tick.
        /// </summary>
        private void ResourceModeChanged()
        {
            this.Schedule();
        }

        private void ResourceStateChanged()
        {
            this.Schedule();
        }

        private void ResourceDRModeChanged()
        {
            this.Schedule();
        }

        #endregion

        #region Scheduler Event Handlers
        private void ScheduleEntriesListChanged()
        {
            // A full reload also moves the window end, so the timer pass does not reload again
            // until the new window runs out.
            LoadResolvedEntries();
        }

        private void ScheduleAdded(Resource resource, ScheduleConfigEntry entry)
        {
            // The resolver returns lists only for affected resources. Those lists replace the
            // pending ones, and the change takes effect on the next Schedule pass.
            ProcessResolvedEntries(_resolver.ProcessAddSchedule(resource, entry, _currentSchedulerTime));
            UpdateRuntimeEntries();
        }

        private void ScheduleDeleted(Resource resource, ScheduleConfigEntry entry)
        {
            ProcessResolvedEntries(_resolver.ProcessDeleteSchedule(resource, entry, _currentSchedulerTime));
            UpdateRuntimeEntries();
        }

        void ScheduleModified(Resource resource, ScheduleConfigEntry entry)
        {
            ProcessResolvedEntries(_resolver.ProcessModifySchedule(resource, entry, _currentSchedulerTime));
            UpdateRuntimeEntries();
        }

        private void OnResourceAdded(Resource resource)
        {
            // The new resource is resolved only up to the current window end, so its entries line
            // up with those of the other resources.
            AddResourceToRuntimeEntries(resource);
            ProcessResolvedEntries(resource, _resolver.ResolveScheduleEntries(resource, _currentSchedulerTime, _futureEntriesEndTime));
            Schedule();
        }

        private void OnResourceDeleted(Resource resource)
        {
            // Removing the resource drops both its current and pending entries. A command it
            // started is left to finish on its own.
            _runtimeEntries.Remove(resource);
            _futureEntries.Remove(resource);
            resource.ResourceModeChanged -= new ResourceModeChangedEventHandler(ResourceModeChanged);
            resource.ResourceStateChanged -= new ResourceStateChangedEventHandler(ResourceStateChanged);
            resource.ResourceDRModeChanged -= new ResourceDRModeChangedEventHandler(ResourceDRModeChanged);
        }

        protected void OnStateAdded(Resource resource, string state)
        {
            // Re-resolving lets schedule entries that refer to the new state appear before the
            // immediate pass.
            ProcessResolvedEntries(resource, _resolver.ResolveScheduleEntries(resource, _currentSchedulerTime, _futureEntriesEndTime));
            Schedule();
        }

        protected void OnStateDeleted(Resource resource, string state)
        {
            ProcessResolvedEntries(resource, _resolver.ResolveScheduleEntries(resource, _currentSchedulerTime, _futureEntriesEndTime));
            RuntimeEntry entry = null;
            _runtimeEntries.TryGetValue(resource, out entry);
            // Clearing the entry lets the pass below assign the default or manual state. Switch
            // then sees no old entry and has no unfinished command to wait on.
            if (entry != null && entry.DRStates != null && entry.DRStates.Name == state)
            {
                _runtimeEntries[resource] = null;
            }
            Schedule();
        }

        private void OnStateModified(Resource resource, string state)
        {
            // A modified state is picked up through the same pass, which runs commands whose DR
            // mode no longer matches the entry's recorded mode.
            Schedule();
        }

        protected void OnDefaultStateChanged(Resource resource, string name)
        {
            RuntimeEntry entry = null;
            _runtimeEntries.TryGetValue(resource, out entry);
            // Acts only on a plain default entry: not from a user schedule, not manual, and named
            // like the resource's DefaultState.
            if (entry != null && !entry.IsUserEntry() && entry.DRStates != null && entry.DRStates.Name == resource.DefaultState.Name && !entry.IsManualModeEntry())
            {
                DRStates state = resource.GetDRStates(name);
                RuntimeEntry newEntry = null;
                if (state != null && state.Count > 0)
                {
                    // The start, end and source of the old entry are kept, so the new entry is
                    // still treated as a default entry with an open end.
                    newEntry = new RuntimeEntry(entry.Start, entry.End, state, entry.Source, entry.IsManualModeEntry(), GetCurrentSchedulerTime(), _scheduler.TaskQueue);
                }
                // When no states exist under the new name, newEntry is null and Switch returns
                // null. The next Schedule pass then sees no entry and assigns one.
                _runtimeEntries[resource] = RuntimeEntrySwitch.Switch(resource.Name, _runtimeEntries[resource], newEntry, _currentSchedulerTime);
            }
        }

        /// <summary>
        /// An entry command runs once its execution time plus the state delay has passed and the
        /// entry has not ended. With execution time T and a Delay of 5, it runs on the first pass
        /// at or after T+5s.
        /// </summary>
        private void ProcessEntryCommandExecution()
        {
            foreach (KeyValuePair<Resource, RuntimeEntry> runtimeEntry in _runtimeEntries)
            {
                RuntimeEntry entry = runtimeEntry.Value;
                if (entry != null)
                {
                    runtimeEntry.Value.ProcessEntryCommand(_currentSchedulerTime);
                }
            }
        }
        #endregion
    }
}
