using System;
using System.Diagnostics;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling.Interfaces;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// Represents a state transition entry at runtime derived from a schedule entry
    /// </summary>
    public class RuntimeEntry : IEquatable<RuntimeEntry>
    {
        #region Private Fields

        private bool _manualModeEntry;
        private RuntimeEntry _unfinishedEntry;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the start time of the entry
        /// </summary>
        public Timestamp Start { get; set; }

        /// <summary>
        /// Gets the start time of the entry as a DateTime
        /// </summary>
        public DateTime StartDateTime
        {
            get { return (DateTime)Start; }
        }

        /// <summary>
        /// Gets or sets the end time of the entry
        /// </summary>
        public Timestamp End { get; set; }

        /// <summary>
        /// Gets the end time of the entry as a DateTime
        /// </summary>
        public DateTime EndDateTime
        {
            get { return (DateTime)End; }
        }

        /// <summary>
        /// Gets or sets the time the continuous command was last run
        /// </summary>
        public Timestamp ContinuousCommandTimestamp { get; set; }

        /// <summary>
        /// Gets the time the continuous command was last run as a DateTime
        /// </summary>
        public DateTime ContinuousCommandTimestampDateTime
        {
            get { return (DateTime)ContinuousCommandTimestamp; }
        }

        /// <summary>
        /// Gets or sets the states of the entry
        /// </summary>
        public DRStates DRStates { get; set; }

        /// <summary>
        /// Gets or sets the resolved schedule entry this entry was derived from
        /// </summary>
        public ResolvedScheduleEntry Source { get; set; }

        /// <summary>
        /// Gets or sets the time from which the entry command is executed
        /// </summary>
        public Timestamp EntryExecutionTime { get; set; }

        /// <summary>
        /// Gets or sets whether the entry command still needs to run
        /// </summary>
        public bool IsEntryCommandNeedsToRun { get; set; }

        /// <summary>
        /// Gets or sets the prior entry whose command is still running
        /// </summary>
        public RuntimeEntry UnfinishedEntry
        {
            get { return _unfinishedEntry; }
            set
            {
                // Marking the assigned entry as blocking is what makes its completion handler log
                // when the blocking command finishes; clearing to null leaves the previous entry's
                // flag as it was.
                if (_unfinishedEntry != value)
                {
                    _unfinishedEntry = value;
                    if (value != null)
                    {
                        value.IsCommandBlocking = true;
                    }
                }
            }
        }

        /// <summary>
        /// Gets whether a command of this entry is running
        /// </summary>
        public bool IsCommandRunning { get; private set; }

        /// <summary>
        /// Gets whether the running command of this entry blocks a later entry
        /// </summary>
        public bool IsCommandBlocking { get; private set; }

        /// <summary>
        /// Gets or sets the current DR mode
        /// </summary>
        public int DRMode { get; set; }

        /// <summary>
        /// Gets the task queue of the scheduler
        /// </summary>
        public ITaskQueue SchedulerTaskQueue { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Constructs a new RuntimeEntry whose entry command is not yet scheduled
        /// </summary>
        public RuntimeEntry(Timestamp start, Timestamp end, DRStates drStates, ResolvedScheduleEntry source, bool manualModeEntry, ITaskQueue schedulerTaskQueue)
            : this(start, end, drStates, source, manualModeEntry, new Timestamp(long.MaxValue), schedulerTaskQueue)
        {
        }

        /// <summary>
        /// Constructs a new RuntimeEntry
        /// </summary>
        public RuntimeEntry(Timestamp start, Timestamp end, DRStates drStates, ResolvedScheduleEntry source, bool manualModeEntry, Timestamp entryExecutionStartTime, ITaskQueue schedulerTaskQueue)
        {
            Start = start;
            End = end;
            DRStates = drStates;
            Source = source;
            // Zero means the continuous command has not run yet for this entry, so the repeat
            // interval is then measured from EntryExecutionTime instead.
            ContinuousCommandTimestamp = 0;
            EntryExecutionTime = entryExecutionStartTime;
            _manualModeEntry = manualModeEntry;
            SchedulerTaskQueue = schedulerTaskQueue;
        }

        #endregion

        #region Methods

        #region IEquatable<RuntimeEntry> Members

        /// <summary>
        /// Compares two runtime schedule entries for equality
        /// </summary>
        /// <param name="other">The other entry to compare against</param>
        /// <returns>True if the objects are equal, false otherwise</returns>
        public bool Equals(RuntimeEntry other)
        {
            // Timestamps, DRStates and Source are compared by ==, and the scheduler uses this to
            // tell whether a future entry is already the running one; a null argument throws here.
            return Start == other.Start && End == other.End && DRStates == other.DRStates && Source == other.Source;
        }

        #endregion

        /// <summary>
        /// Compares two runtime schedule entries and determines if the DRStates are the same
        /// </summary>
        /// <param name="entry1">The first entry to compare</param>
        /// <param name="entry2">The second entry to compare</param>
        /// <returns>True if DRState on both entries are the same references, otherwise false</returns>
        public static bool HasSameState(RuntimeEntry entry1, RuntimeEntry entry2)
        {
            if (entry1 == null && entry2 == null)
            {
                return true;
            }
            if (entry1 == null || entry2 == null)
            {
                return false;
            }
            // Reference comparison of DRStates: two entries that resolve to the same state object
            // count as the same state, so switching between them keeps the entry command status.
            return entry1.DRStates == entry2.DRStates; 
        }

        /// <summary>
        /// Determines whether the continuous command is due to run again
        /// </summary>
        /// <param name="currentTime">The current time</param>
        /// <param name="resState">The state holding the command frequency</param>
        /// <returns>True if the command is due, otherwise false</returns>
        public bool IsRepeatingCommandDue(Timestamp currentTime, ResourceState resState)
        {
            // The continuous command is never due while the entry command is still pending, so the
            // entry command always goes first after a state change.
            if (!IsEntryCommandNeedsToRun)
            {
                long elapsed;
                // Example: Frequency 30 and no prior run measures from EntryExecutionTime, so the
                // command is due once 30 * 10,000,000 ticks have passed since then.
                if ((long)ContinuousCommandTimestamp == 0)
                {
                    elapsed = (long)currentTime - (long)EntryExecutionTime;
                }
                else
                {
                    elapsed = (long)currentTime - (long)ContinuousCommandTimestamp;
                }
                if (elapsed >= resState.Frequency * TimeSpan.TicksPerSecond)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the entry comes from a user schedule
        /// </summary>
        public bool IsUserEntry()
        {
            return Source != null && !IsManualModeEntry();
        }

        /// <summary>
        /// Determines whether the entry was created for manual mode
        /// </summary>
        public bool IsManualModeEntry()
        {
            return _manualModeEntry;
        }

        /// <summary>
        /// Runs the entry command of the current state when it is due
        /// </summary>
        /// <param name="currentSchedulerTime">The current scheduler time</param>
        public void ProcessEntryCommand(Timestamp currentSchedulerTime)
        {
            ResourceState state = null;
            if (DRStates != null)
            {
                state = DRStates.GetState();
            }

            if (state != null)
            {
                // long.MaxValue in EntryExecutionTime means the entry command has not been
                // scheduled yet, so it must not run.
                if (IsEntryCommandNeedsToRun && (long)EntryExecutionTime != long.MaxValue)
                {
                    // Delay is in seconds, so with Delay 5 the command runs at EntryExecutionTime
                    // plus 50,000,000 ticks, and only if the entry has not ended by then.
                    long executionTime = (long)EntryExecutionTime + state.Delay * TimeSpan.TicksPerSecond;
                    // The flag and DRMode change only when ExecuteCommand starts the task; if a
                    // running command blocks it, the next scheduler tick tries again.
                    if (executionTime <= (long)currentSchedulerTime && (long)End >= (long)currentSchedulerTime && ExecuteCommand(state.EntryCommand, state))
                    {
                        IsEntryCommandNeedsToRun = false;
                        DRMode = state.DRMode;
                    }
                }
                else if (!IsEntryCommandNeedsToRun && DRMode != state.DRMode && ExecuteCommand(state.EntryCommand, state))
                {
                    DRMode = state.DRMode;
                }
            }
        }

        /// <summary>
        /// Runs the continuous command of the current state when it is due
        /// </summary>
        /// <param name="currentSchedulerTime">The current scheduler time</param>
        public void ProcessContinuousCommand(Timestamp currentSchedulerTime)
        {
            ResourceState state = null;
            if (DRStates != null)
            {
                state = DRStates.GetState();
            }

            if (state != null && state.ContinuousCommand != null && IsRepeatingCommandDue(currentSchedulerTime, state) && ExecuteCommand(state.ContinuousCommand, state))
            {
                ContinuousCommandTimestamp = currentSchedulerTime;
            }
        }

        /// <summary>
        /// Determines whether a command can be run now
        /// </summary>
        /// <returns>False if this entry or the unfinished prior entry has a running command, otherwise true</returns>
        public bool CanRunCommand()
        {
            bool canRun = true;
            // Blocked when this entry's command or the prior entry's command is still running, so
            // commands on the same equipment never overlap.
            if (IsCommandRunning)
            {
                canRun = false;
            }
            else if (UnfinishedEntry != null)
            {
                if (UnfinishedEntry.IsCommandRunning)
                {
                    canRun = false;
                }
                else
                {
                    // The prior command has finished, so the link is dropped and later checks skip
                    // it.
                    UnfinishedEntry = null;
                }
            }
            return canRun;
        }

        /// <summary>
        /// Gets the entry whose command is still running
        /// </summary>
        /// <returns>The unfinished entry, or null if no command is running</returns>
        public RuntimeEntry GetUnfinishedEntry()
        {
            RuntimeEntry unfinishedEntry = null;
            // The prior entry comes first because its command blocks this one even when this entry
            // has none running.
            if (UnfinishedEntry != null && UnfinishedEntry.IsCommandRunning)
            {
                unfinishedEntry = UnfinishedEntry;
            }
            else if (IsCommandRunning)
            {
                unfinishedEntry = this;
            }
            return unfinishedEntry;
        }

        private bool ExecuteCommand(IScheduleCommand command, ResourceState resState)
        {
            if (CanRunCommand())
            {
                ITask task = command.Run();
                TaskCallbackMethod<ITask> commandCompleted = null;
                // The handler removes itself so the task holds no reference after it completes; it
                // runs on SchedulerTaskQueue, the queue it is registered with.
                commandCompleted = (ITask completedTask) =>
                {
                    completedTask.Completed.Unregister(commandCompleted);
                    IsCommandRunning = false;
                    if (IsCommandBlocking)
                    {
                        Logger.Write(string.Format("Blocking command {0}:{1} has completed at {2}", resState.Resource.FullName(), resState.Name, DateTime.Now), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
                        IsCommandBlocking = false;
                    }
                };
                // Set before Enqueue so a completion that arrives straight away cannot be
                // overwritten by setting it to true afterwards.
                IsCommandRunning = true;
                task.Completed.Register(SchedulerTaskQueue, commandCompleted);
                task.Enqueue();
                return true;
            }
            return false;
        }

        #endregion
    }
}
