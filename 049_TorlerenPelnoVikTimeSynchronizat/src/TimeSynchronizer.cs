using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.ServiceProcess;
using System.Threading;
using Torleren.PelnoVik.TimeSynchronization.Configuration;
using Torleren.PelnoVik.TimeSynchronization.Networking;
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.TimeSynchronization.Service
{
    internal class TimeSynchronizer : IDisposable
    {
        #region Constants

        private const int MAX_TIMESYNC_TRIES = 5;
        private const int MIN_TIMESYNC_RESPONSE_MS = 20;
        private const long I64_ONE_MSEC = 10000L;
        private const long I64_MAX = 9223372036854775807L;
        private const int CONFIG_CHECK_PERIOD_MS = 300000;
        private const int TIMEOUT_SYNCHRONIZER = 10000;

        #endregion


        #region Private Attributes

        private List<TimeClient> _timeClients; // TimeClient objects for each time source
        private ITaskManager _taskManager;
        private ITaskQueue _taskQueue;

        private TimerTask _timerTaskSync, _timerTaskConfig;

        private bool _isSynchronizing;
        private ServiceSettings _serviceSettings;
        private bool _stopRequested;
        private bool _disposed;

        #endregion


        #region Constructors

        /// <summary>
        /// Creates a new instance of the Time Synchronizer
        /// </summary>
        /// <param name="taskManager">The task manager used by the time clients</param>
        /// <param name="taskQueue">The task queue on which the synchronizer runs its work</param>
        /// <param name="serviceSettings">Initial service settings for the synchronizer, usually read from the registry or config file</param>
        public TimeSynchronizer(ITaskManager taskManager, ITaskQueue taskQueue, ServiceSettings serviceSettings)
        {
            this._taskManager = taskManager;
            this._taskQueue = taskQueue;

            this._serviceSettings = new ServiceSettings(serviceSettings);

            this._timeClients = new List<TimeClient>();

            this._timerTaskSync = new TimerTask(_taskQueue, new TaskMethod(Synchronizing));
            this._timerTaskSync.CompleteManually = true;
            // The timer only completes when Synchronize completes it, because CompleteManually is
            // set. This handler is the point where the in-progress flag is cleared.
            this._timerTaskSync.Completed.Register(this._taskQueue, delegate(ITask timerTask) { _isSynchronizing = false; });

            this._timerTaskConfig = new TimerTask(_taskQueue, new TaskMethod(CheckConfiguration));
            this._timerTaskConfig.CompleteManually = true;
            // A configuration check can start a full synchronization as well, so its completion
            // also has to clear the flag.
            this._timerTaskConfig.Completed.Register(this._taskQueue, delegate(ITask timerTask) { _isSynchronizing = false; });
        }

        ~TimeSynchronizer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposes this time synchronizer object
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Stops the synchronizer and releases the time clients and timers
        /// </summary>
        /// <param name="disposing">Whether or not this is called from Dispose() rather than the finalizer</param>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Stopping first flags every client and halts both timers. This keeps any work
                    // still queued from starting a new cycle while the clients are disposed.
                    Stop().EnqueueAndWait(TIMEOUT_SYNCHRONIZER);

                    // Disposal runs as a task on the same queue, so it is ordered after work
                    // already queued there rather than racing it.
                    Task disposeTask = new Task(_taskQueue,
                        delegate(Task thisTask)
                        {
                            foreach (TimeClient timeClient in _timeClients)
                            {
                                timeClient.Dispose();
                            }

                            _timeClients.Clear();

                            _timerTaskSync.Dispose();
                            _timerTaskConfig.Dispose();
                        });

                    disposeTask.EnqueueAndWait(TIMEOUT_SYNCHRONIZER);
                }

                _disposed = true;
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Kicks off Time Synchronization, setting up timers
        /// </summary>
        public void Start()
        {
            Task startTask = new Task(_taskQueue,
                delegate(Task thisTask)
                {
                    _stopRequested = false;

                    int first = Timeout.Infinite;
                    int repeat = Timeout.Infinite;

                    if (_serviceSettings.TimeClientEnabled)
                    {
                        // With sync enabled, the first run comes after one second. If the poll
                        // period overflows, repeat stays Infinite and only that single sync
                        // happens until the configuration check resets the timer.
                        first = 1000; // Sync after 1 second

                        try
                        {
                            repeat = CommonTimeMethods.MinutesToMilliseconds(_serviceSettings.PollTimeMinutes);
                        }
                        catch(OverflowException)
                        {
                            ServiceProgram.WriteLog(
                                String.Format("TimeSynchronizer.Start(): Failed to convert to milliseconds, PollTimeMinutes={0}", _serviceSettings.PollTimeMinutes), 
                                EventLogEntryType.Error, 
                                (int)TimeSyncService.EventLogID.ID_SERVICE_POLLTIME_OVERFLOW);
                        }
                    }

                    _timerTaskSync.Change(first, repeat);

                    // The configuration is re-read every 300000 ms (five minutes), whether or not
                    // syncing is enabled.
                    _timerTaskConfig.Change(CONFIG_CHECK_PERIOD_MS, CONFIG_CHECK_PERIOD_MS);
                });

            startTask.Enqueue();
        }

        /// <summary>
        /// Creates a task that ceases all synchronizer activity, flagging all time clients to stop
        /// </summary>
        public Task Stop()
        {
            Task stopTask = new Task(_taskQueue,
                delegate(Task thisTask)
                {
                    _stopRequested = true;

                    foreach (TimeClient timeClient in _timeClients)
                    {
                        timeClient.StopRequested = true;
                    }

                    this._timerTaskSync.Stop();
                    this._timerTaskConfig.Stop();
                });

            return stopTask;
        }

        /// <summary>
        /// Read the Service Config file immediately - either from the registry or from a separate settings file
        /// </summary>
        /// <param name="syncIfNotChanged">Whether or not to trigger a sync if the configuration has not changed</param>
        /// <returns>Whether or not a re-synchronization was triggered</returns>
        public bool ReadServiceConfig(bool syncIfNotChanged)
        {
            bool triggered = false;

            // The flag is checked inside the queued task, so it is read in order with the other
            // work on _taskQueue.
            Task configTask = new Task(_taskQueue,
                delegate(Task thisTask)
                {
                    if (!_isSynchronizing)
                    {
                        triggered = true;
                        Synchronize(syncIfNotChanged, thisTask);
                    }
                    else
                    {
                        thisTask.Complete();
                    }
                });

            configTask.CompleteManually = true;
            configTask.Completed.Register(_taskQueue, delegate(ITask thisTask) { _isSynchronizing = false; });
            configTask.EnqueueAndWait(TIMEOUT_SYNCHRONIZER);

            // Set by the queued task and read only after the wait.
            return triggered;
        }
        #endregion


        #region Internal Methods

        /// <summary>
        /// The method executed when the timer goes off and a time synchronization cycle is initiated
        /// Just makes sure we are not already doing a synchronization - otherwise we might have a stack explosion
        /// </summary>
        /// <param name="timerTask">The timer task from whence this was called, so it can be informed when the synchronization is complete</param>
        private void Synchronizing(Task timerTask)
        {
            // The timer can fire while a cycle started elsewhere is still running. The flag check
            // keeps two synchronizations from overlapping.
            ServiceProgram.WriteLog(ConfigProgram.GetLocalizedString("PerformingSync"), EventLogEntryType.Information, (int)TimeSyncService.EventLogID.ID_SERVICE_SYNC_EVENT_TRIGGERED);

            if (!_isSynchronizing)
            {
                Synchronize(true, timerTask);
            }
            else
            {
                ServiceProgram.WriteLog(ConfigProgram.GetLocalizedString("SyncNotPerformed"), EventLogEntryType.Information, (int)TimeSyncService.EventLogID.ID_SERVICE_SYNC_EVENT_IGNORED);
            }
        }


        /// <summary>
        /// The method executed when the timer goes off to check the config, but not necessarily do the synchronization
        /// Again, it makes sure we are not already doing a synchronization - otherwise we might have a stack explosion
        /// </summary>
        /// <param name="timerTask">The timer task from whence this was called, so it can be informed when the synchronization is complete</param>
        private void CheckConfiguration(Task timerTask)
        {
            ServiceProgram.WriteLog(ConfigProgram.GetLocalizedString("ReReadingServiceConfig"), EventLogEntryType.Information, (int)TimeSyncService.EventLogID.ID_SERVICE_CONFIG_CHECK_EVENT_TRIGGERED);

            // When a sync is already running, the configuration check is skipped and not deferred.
            // It next runs on the following timer tick.
            if (!_isSynchronizing)
            {
                Synchronize(false, timerTask);
            }
            else
            {
                ServiceProgram.WriteLog(ConfigProgram.GetLocalizedString("ConfigNotReRead"), EventLogEntryType.Information, (int)TimeSyncService.EventLogID.ID_SERVICE_CONFIG_CHECK_EVENT_IGNORED);
            }
        }


        /// <summary>
        /// Handles cycling through the various bits necessary to synchronize the clock against 
        /// the various time sources - Synchronize(singleTimesource) don't call this method - 
        /// this is the one for settings up to synchronize
        /// </summary>
        /// <param name="syncIfNotChanged">Whether or not to trigger a sync if the configuration has not changed</param>
        /// <param name="parentTask">The task which called this method - will be completed when the synchronization is completed</param>
        /// <returns>Whether or not a synchronization was triggered</returns>
        private bool Synchronize(bool syncIfNotChanged, Task parentTask)
        {
            // Cleared only by the Completed handlers of the calling task. Every path below must
            // therefore end in parentTask.Complete(), directly or through the source iteration, or
            // later timer ticks will be ignored.
            _isSynchronizing = true;

            bool triggered = false;
            bool configChanged;

            // Read the settings file - check for changes to poll frequency
            if (LoadConfiguration(out configChanged))
            {
                if (_serviceSettings.TimeClientEnabled)
                {
                    if (configChanged || syncIfNotChanged)
                    {
                        if (configChanged)
                        {
                            int pollTime = -1;
                            
                            try
                            {
                                pollTime = CommonTimeMethods.MinutesToMilliseconds(_serviceSettings.PollTimeMinutes);
                            }
                            catch(OverflowException)
                            {
                                ServiceProgram.WriteLog(
                                    String.Format("TimeSynchronizer.Synchronize(): Failed to convert to milliseconds, PollTimeMinutes={0}", _serviceSettings.PollTimeMinutes), 
                                    EventLogEntryType.Error,
                                    (int)TimeSyncService.EventLogID.ID_SERVICE_POLLTIME_OVERFLOW);
                            }
                            
                            // If the conversion overflowed, pollTime stays at -1, which is
                            // Timeout.Infinite. The sync timer is then switched off instead of
                            // firing at a bad period.
                            _timerTaskSync.Change(pollTime, pollTime);
                        }

                        // This returns false for a null or empty source list, and the parent task
                        // is then completed just below.
                        triggered = Synchronize(_serviceSettings.TimeSources, parentTask);
                    }
                }
            }

            // Load config failed or nothing to do
            if (!triggered)
            {
                parentTask.Complete();
            }

            return triggered;
        }

        /// <summary>
        /// Loads the service configuration - reports if the config has changed in any significant way
        /// </summary>
        /// <param name="configChanged">Whether or not the service configuration has changed</param>
        /// <returns>Whether or not the configuration was loaded successfully</returns>
        private bool LoadConfiguration(out bool configChanged)
        {
            bool success = false;
            configChanged = false;

            ServiceSettings newServiceSettings = new ServiceSettings();

            if (TryLoadSettings(ref newServiceSettings))
            {
                if (newServiceSettings.TimeClientEnabled)
                {
                    // Settings are replaced only when they differ. An unchanged configuration
                    // keeps the current timer period.
                    if (!_serviceSettings.Equals(newServiceSettings))
                    {
                        configChanged = true;
                        _serviceSettings = (ServiceSettings)newServiceSettings.Clone();
                    }
                }
                else
                {
                    // disable time client
                    _timerTaskSync.Change(Timeout.Infinite, Timeout.Infinite);
                }

                success = true;
            }
            else // read file failed
            {
                // A failed read stops periodic syncing. The config timer keeps running, so a later
                // good read can start it again.
                _timerTaskSync.Change(Timeout.Infinite, Timeout.Infinite);
            }

            return success;
        }


        /// <summary>
        /// Loops through the given time source names, synchronizing against each until one is successful or
        /// the service is stopped.
        /// </summary>
        /// <param name="timeSourceNames">The list of time source names to synchronize against (in order).</param>
        /// <param name="parentTask">The task that called this method, gets completed when the synchronization is complete.</param>
        /// <returns>Whether or not a synchronization was started.</returns>
        private bool Synchronize(List<string> timeSourceNames, Task parentTask)
        {
            if (timeSourceNames != null && timeSourceNames.Count > 0)
            {
                // Sources are tried one at a time on the parent's queue. The parent task completes
                // only when the whole iteration finishes.
                IterativeTask<List<string>> syncTask = new IterativeTask<List<string>>(timeSourceNames, parentTask.TaskQueue, Synchronize);
                syncTask.Completed.Register(parentTask.TaskQueue, delegate(ITask thisTask) { parentTask.Complete(); });
                
                syncTask.Enqueue();
                
                return true;
            }

            return false;
        }


        /// <summary>
        /// Cycles through the various time sources for the service, and tries synchronizing against
        /// each one - returns when synchronization is successful.
        /// </summary>
        /// <param name="iterTask">The task cycling through the time sources</param>
        /// <returns>Task objects to iterate through</returns>
        private IEnumerator<ITask> Synchronize(IterativeTask<List<string>> iterTask)
        {
            List<string> timeSourceNames = iterTask.Prop1;
            Nullable<DateTime> syncTime = null;
            
            #region Loop over Time Sources until Synchronization is Successful

            foreach (string timeSourceName in timeSourceNames)
            {
                // If synchronization was successful or a stop was requested, don't try any remaining time sources.
                if (syncTime != null || _stopRequested)
                {
                    break;
                }

                Task<Nullable<DateTime>> syncTask = new Task<Nullable<DateTime>>(_taskQueue, 
                    delegate(Task<Nullable<DateTime>> thisTask) { Synchronize(timeSourceName, thisTask); });

                // Null stands for "not synchronized". It stays null unless the client sync reports
                // a time.
                syncTask.Prop1 = null;
                syncTask.CompleteManually = true;

                yield return syncTask; // Synchronization performed here

                // The task is complete at this point, so Prop1 holds its final result.
                syncTime = syncTask.Prop1;
            }

            #endregion

            #region Save Status of the Synchronization

            // The last sync time is saved to the registry only after a successful source. A full
            // failure leaves the previous value in place.
            if (syncTime != null)
            {
                _serviceSettings.LastSyncTime = (DateTime)syncTime;
                _serviceSettings.SaveRegistrySettings();
            }

            #endregion
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Attempts to apply settings from the registry and from the optional config file.
        /// </summary>
        /// <param name="settings">The settings to apply values to - these should have been initialized with some default values</param>
        /// <returns>Whether or not the settings were applied successfully.</returns>
        private static bool TryLoadSettings(ref ServiceSettings settings)
        {
            // Success requires a non-empty config file path that loads without
            // LoadSettingsException. With no path, this returns false even though registry values
            // were read, which disables the sync timer.
            bool success = false;
            
            settings.LoadRegistrySettings();
            
            if (settings.ConfigFilePath.Length > 0)
            {
                try
                {
                    settings.LoadFileSettings(settings.ConfigFilePath);
                    success = true;
                }
                catch (LoadSettingsException ex)
                {
                    ServiceProgram.WriteLog(ex.Message, EventLogEntryType.Error, (int)TimeSyncService.EventLogID.ID_SERVICE_CONFIG_LOAD_FAILED);
                }
            }
            
            return success;
        }


        /// <summary>
        /// Synchronizes the local time with the time source described in the time source name.
        /// </summary>
        /// <param name="timeSourceName">A PC name or IP address.</param>
        /// <param name="parentTask">The task that called this method, gets completed when the synchronization is complete.</param>
        private void Synchronize(string timeSourceName, Task<Nullable<DateTime>> parentTask)
        {
            bool synchronizing = false;

            if (!String.IsNullOrEmpty(timeSourceName))
            {
                // A source naming the local machine is refused and logged rather than used as its
                // own time source.
                if (!CommonTimeMethods.IsTimeSourceLocal(timeSourceName))
                {
                    if (!_stopRequested)
                    {
                        // An uninitialized client comes back as null, and the source is skipped
                        // with a warning. The caller then moves on to the next name.
                        TimeClient timeClient = GetTimeClient(timeSourceName, _serviceSettings.ServicePort);

                        if (timeClient != null && timeClient.Initialized)
                        {
                            Synchronize(timeClient, parentTask);
                            synchronizing = true;
                        }
                        else
                        {
                            ServiceProgram.WriteLog(
                                String.Format(CultureInfo.CurrentCulture, "{0} '{1}'.\n\n{2}: {3}", 
                                ConfigProgram.GetLocalizedString("SyncFailed"), timeSourceName, ConfigProgram.GetLocalizedString("Error"), ConfigProgram.GetLocalizedString("SyncFailedMessage1")),
                                EventLogEntryType.Warning, 
                                (int)TimeSyncService.EventLogID.ID_SERVICE_SYNC_FAILED_NO_RESPONSE);
                        }
                    }
                }
                else
                {
                    ServiceProgram.WriteLog(
                        String.Format(CultureInfo.CurrentCulture, "{0} '{1}'.\n\n{2}: {3}", 
                        ConfigProgram.GetLocalizedString("SyncFailed"), timeSourceName, ConfigProgram.GetLocalizedString("Error"), ConfigProgram.GetLocalizedString("SyncFailedMessage2")),
                        EventLogEntryType.Warning, 
                        (int)TimeSyncService.EventLogID.ID_SERVICE_SYNC_FAILED_LOCALHOST);
                }
            }

            // Fall through if nothing to do - otherwise the thread will freeze here messing up an enumerator
            if (!synchronizing)
            {
                parentTask.Complete();
            }
        }


        /// <summary>
        /// Attempts to synchronize against the given time client.
        /// </summary>
        /// <param name="timeClient">The time client, representing a timesource</param>
        /// <param name="parentTask">The task that called this method, gets completed when the synchronization is complete.</param>
        private void Synchronize(TimeClient timeClient, Task<Nullable<DateTime>> parentTask)
        {
            // Call a method to cycle through the sync attempts, and call it when this task completes
            IterativeTask<TimeClient, Nullable<DateTime>> syncTask = new IterativeTask<TimeClient, Nullable<DateTime>>(timeClient, _taskQueue, Synchronize);
            // Runs when all tries against this client are over. Prop2 is copied into the parent's
            // Prop1 so the source loop can see whether this source succeeded.
            syncTask.Completed.Register(parentTask.TaskQueue, delegate(ITask thisTask)
            {
                if (syncTask.Prop2 != null)
                {
                    ServiceProgram.WriteLog(
                        String.Format(CultureInfo.CurrentCulture, "{0} '{1}'.", ConfigProgram.GetLocalizedString("SyncSuccessful"), timeClient.TimeSourceHostName),
                        EventLogEntryType.Information, 
                        (int)TimeSyncService.EventLogID.ID_SERVICE_SYNC_SUCCESSFUL);
                }
                else
                {
                    ServiceProgram.WriteLog(
                        String.Format(CultureInfo.CurrentCulture, "{0} '{1}'.\n\n{2}: {3}", ConfigProgram.GetLocalizedString("SyncFailed"), timeClient.TimeSourceHostName, ConfigProgram.GetLocalizedString("Error"), ConfigProgram.GetLocalizedString("SyncFailedMessage1")),
                        EventLogEntryType.Warning, 
                        (int)TimeSyncService.EventLogID.ID_SERVICE_SYNC_FAILED_NO_RESPONSE);
                }

                parentTask.Prop1 = syncTask.Prop2;
                parentTask.Complete(); // Time synchronization complete, notify interested parties
            });

            syncTask.Enqueue();
        }


        /// <summary>
        /// Continues to synchronize against the given time client until the maximum requested tries are reached, or the synchronization is successful.
        /// </summary>
        /// <param name="iterTask">The task representing the total synchronization, representing timesource, and the current time when synchronization is completed</param>
        /// <returns>Task objects to iterate through</returns>
        private IEnumerator<ITask> Synchronize(IterativeTask<TimeClient, Nullable<DateTime>> iterTask)
        {
            yield return iterTask.Prop1.Connect();

            if (iterTask.Prop1.Connected)
            {
                bool exactTime = false;

                // Each pass reads the remote time once. The loop ends after MAX_TIMESYNC_TRIES
                // passes, when the connection drops, when a reply arrives fast enough to count as
                // exact, when a stop is requested, or, through the break below, when a request
                // returns no time.
                for (int i = 0; i < MAX_TIMESYNC_TRIES && iterTask.Prop1.Connected && !exactTime && !_stopRequested; i++)
                {
                    LargeInteger l64PreRead = CommonTimeMethods.SystemTimeToInt64(CommonTimeMethods.GetLocalSystemTime());

                    Task<Nullable<SystemTime>> timeTask = iterTask.Prop1.RequestRemoteTime();

                    yield return timeTask;

                    if (timeTask.Prop1 != null)
                    {
                        LargeInteger l64PostRead  = CommonTimeMethods.SystemTimeToInt64(CommonTimeMethods.GetLocalSystemTime());
                        LargeInteger l64RemoteRead = CommonTimeMethods.SystemTimeToInt64((SystemTime)timeTask.Prop1);

                        // if Transmission delay is less than delta, set the local time from the remote time
                        const long delta = I64_MAX; // set to the maximum possible value
                        // This is the round trip measured on the local clock, in units of which
                        // I64_ONE_MSEC (10000) make one millisecond.
                        long transDelay = l64PostRead.QuadPart - l64PreRead.QuadPart;
                        if (transDelay < delta)
                        {
                            LargeInteger lSetTime = new LargeInteger();
                            // lSetTime gets the remote time plus half the transmission delay
                            lSetTime.QuadPart = l64RemoteRead.QuadPart + (transDelay / 2);

                            CommonTimeMethods.SetLocalSystemTime(CommonTimeMethods.Int64ToSystemTime(lSetTime));
                            // This drops culture data cached before the clock change, so later
                            // date formatting does not use stale values.
                            CultureInfo.CurrentCulture.ClearCachedData();
                            
                            // Read after setting the clock, so the reported sync time comes from
                            // the new local time. Any non-null value marks the client as
                            // synchronized, even when later passes run.
                            iterTask.Prop2 = DateTime.Now;
                        }

                        // If exact time, exit out of loop
                        exactTime = (transDelay <= MIN_TIMESYNC_RESPONSE_MS * I64_ONE_MSEC);
                    }
                    else
                    {
                        break;
                    }
                }
            }

            // Reached on every path, including a failed Connect, so each client is always handed
            // back disconnected.
            yield return iterTask.Prop1.Disconnect();
        }

        /// <summary>
        /// Find the time client corresponding to the given time source
        /// </summary>
        /// <param name="timeSourceName">The host name of the time source</param>
        /// <param name="portNumber">The port to use when a new time client is created</param>
        /// <returns>The time client, or null if a new one could not be initialized</returns>
        private TimeClient GetTimeClient(string timeSourceName, int portNumber)
        {
            foreach (TimeClient timeClient in _timeClients)
            {
                // Host names are matched case-insensitively, so names that differ only in case
                // share one client.
                if (String.Compare(timeClient.TimeSourceHostName, timeSourceName, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    return timeClient;
                }
            }

            // If not found, create it
            TimeClient newTimeClient = new TimeClient(this._taskManager, _taskQueue, timeSourceName, portNumber);
            // Only initialized clients are cached. A client that fails is disposed at once, so the
            // next cycle tries to create it again.
            if (newTimeClient.Initialized)
            {
                _timeClients.Add(newTimeClient);
            }
            else
            {
                newTimeClient.Dispose();
                newTimeClient = null;
            }

            return newTimeClient;
        }

        #endregion
    }
}
