using System.Diagnostics;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Scheduling.Interfaces;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// Static class to evaluate the old runtime entry (oldEntry), the new runtime entry (newEntry), and the current runtime time (currentSchedulerTime) for a resource (resourceName) in order to determine how to switch entries.
    /// </summary>
    public static class RuntimeEntrySwitch
    {
        /// <summary>
        /// Static function to evaluate the old runtime entry (oldEntry), the new runtime entry (newEntry), the current runtime time (currentSchedulerTime), and the resource's name for which to evaluate.
        /// </summary>
        /// <param name="resourceName">The full qualified name of the resource</param>
        /// <param name="oldEntry">The oldEntry that to evaluate</param>
        /// <param name="newEntry">The newEntry to evaluate</param>
        /// <param name="currentSchedulerTime">The current schedular time to use for evaluation</param>
        /// <returns>returns the new entry if the oldEntry is deemed different to the new entry or state, otherwise returns the old entry.</returns>
        public static RuntimeEntry Switch(string resourceName, RuntimeEntry oldEntry, RuntimeEntry newEntry, Timestamp currentSchedulerTime)
        {
            if (newEntry != null)
            {
                bool oldEntryCanrunCommands = false;
                string resourceFullName = "";
                // The full name is worked out only when Information logging is on; otherwise the
                // log calls get an empty name.
                if (Logger.ShouldLog(0, TraceEventType.Information, Scheduler.ComponentNameScheduler) == true)
                {
                    resourceFullName = (newEntry.Source != null && newEntry.Source.Resource != null) ? newEntry.Source.Resource.FullName() : resourceName;
                }

                // A real state change resets the timing so the entry command runs again from now;
                // an entry with the same state takes over the old timing and pending flag instead.
                if (oldEntry == null || !RuntimeEntry.HasSameState(oldEntry, newEntry))
                {
                    string newStateName = null;
                    if (newEntry.DRStates != null)
                    {
                        newStateName = newEntry.DRStates.Name;
                    }

                    if (oldEntry == null)
                    {
                        Logger.Write(string.Format("Equipment:{0}, initialized to {1} with current DR mode {2}", resourceFullName, newStateName, newEntry.DRMode), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
                    }
                    else
                    {
                        string oldStateName = null;
                        // Queried before GetUnfinishedEntry, because CanRunCommand drops a
                        // finished prior link, so the reported blocker is one that is still
                        // running.
                        oldEntryCanrunCommands = oldEntry.CanRunCommand();
                        string blockedByEntry = "";
                        if (oldEntry.DRStates != null)
                        {
                            oldStateName = oldEntry.DRStates.Name;
                        }
                        if (oldEntryCanrunCommands == false)
                        {
                            RuntimeEntry unfinishedEntry = oldEntry.GetUnfinishedEntry(); ;
                            if (unfinishedEntry != null && unfinishedEntry.DRStates != null)
                            {
                                blockedByEntry = " entry command blocked by command from prior state transition: " + unfinishedEntry.DRStates.Name;
                            }
                        }
                        Logger.Write(string.Format("Equipment:{0}, changed from {1} to {2} with current DR mode {3}{4}", resourceFullName, oldStateName, newStateName, newEntry.DRMode, blockedByEntry), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
                    }

                    newEntry.EntryExecutionTime = currentSchedulerTime;
                    // Start is moved to now, so the displayed start of a scheduled entry that
                    // takes over late is the switch time, not its scheduled start.
                    newEntry.Start = currentSchedulerTime;
                    newEntry.ContinuousCommandTimestamp = 0;
                    newEntry.IsEntryCommandNeedsToRun = true;
                }
                else
                {
                    oldEntryCanrunCommands = oldEntry.CanRunCommand();
                    newEntry.EntryExecutionTime = oldEntry.EntryExecutionTime;
                    newEntry.DRMode = oldEntry.DRMode;
                    newEntry.IsEntryCommandNeedsToRun = oldEntry.IsEntryCommandNeedsToRun;
                }

                // The new entry inherits whichever command is still running, so its own commands
                // wait until that command completes.
                if (oldEntry != null && oldEntryCanrunCommands == false)
                {
                    newEntry.UnfinishedEntry = oldEntry.GetUnfinishedEntry();
                }
            }
            // A null newEntry returns null, so the caller's slot is cleared without logging.
            return newEntry;
        }
    }
}
