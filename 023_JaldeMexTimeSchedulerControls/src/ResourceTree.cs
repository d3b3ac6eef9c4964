/*
 * Reads resources, resource states and modes, schedules and special days from a server cluster
 * through a background worker, and writes modes, states and schedule entries back. Every result
 * arrives through a callback run on the given queue. Each operation builds a task, attaches a
 * completion handler that unsubscribes itself, and enqueues the task. Most read handlers also
 * register in an unfinished-task list, so that changing the cluster cancels them, and they ignore
 * results once the instance is disposed or the task is cancelled. Three timer tasks poll the
 * cluster list, a user-info value and two server timestamps; a change in the user value or in the
 * memory timestamp rebuilds the dot-separated resource hierarchy and raises ResourceTreeChanged.
 * Most operations return silently while Cluster is null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using JaldeMex.CTAPIWrapper;
using Torleren.Platform.Tasks;
using System.Linq;
using System.Text;
using JaldeMex.TimeSchedulerControls.DataModels;

namespace JaldeMex.TimeSchedulerControls
{
    /// <summary>
    /// Provides control and monitoring of a tree of resource entities.
    /// </summary>
    /// <remarks>
    /// The resource tree will refresh itself whenever the account logged onto the client changes
    /// to ensure its view is filtered appropriately for the account.
    /// </remarks>
    public class ResourceTree : IDisposable, ILoader<SpecialDayCategory>, ILoader<SpecialDay>
    {
        /// <summary>
        /// Period passed to the timer tasks that check the server timestamps and read the cluster
        /// list.
        /// </summary>
        const int _refreshRateMilliseconds = 1000;
        /// <summary>
        /// Period passed to the timer task that polls the user-info value; it is twice the other
        /// refresh rate.
        /// </summary>
        const int _refreshUserInfoRateMilliseconds = 2000;
        /// <summary>
        /// Creates every table-read and function-call task used here; it is set once in the
        /// constructor and never replaced.
        /// </summary>
        CTAPIBackgroundWorker _ctapiBackgroundWorker;
        /// <summary>
        /// Created by StartRDBMemoryTimeAndSchedulingDiskTimeChecking; SetCluster enqueues it
        /// directly, so that start method must run before SetCluster is called.
        /// </summary>
        TimerTask _CheckRDBMemoryTimeAndSchedulingDiskTimeTask;
        TimerTask _getClustersTask;
        TimerTask _getUserInfoTask;
        /// <summary>
        /// Holds pending read tasks with their completion handlers so that SetCluster can cancel
        /// them all; each handler removes its own task when it runs on an uncancelled task.
        /// </summary>
        UnfinishedTasksList _unfinishedTasks = new UnfinishedTasksList();
        /// <summary>
        /// Last user-info text seen by GetUserInfo. It starts null, and ToString never returns
        /// null, so the first successful poll always counts as a change and builds the tree.
        /// </summary>
        string currentUser;
        /// <summary>
        /// Set by Dispose and read by completion handlers to drop late results; volatile so those
        /// handlers see the latest value.
        /// </summary>
        volatile bool _disposed = false;

        /// <summary>
        /// Receives the list of top-level nodes produced by BuildResourcesTree.
        /// </summary>
        public delegate void ResourceTreeChangedEventHandler(List<SchedulerResource> root);
        /// <summary>
        /// Raised by the user-info and memory-timestamp checks whenever they rebuild the tree; it
        /// is passed to BuildResourceTree as its callback, so nothing is raised while it has no
        /// subscribers.
        /// </summary>
        public virtual event ResourceTreeChangedEventHandler ResourceTreeChanged;

        /// <summary>
        /// Receives a resource name together with the first column of each of its EQUIPSTATE
        /// records.
        /// </summary>
        public delegate void ResourceStateChangedEventHandler(string resourceName, List<string> states);
        /// <summary>
        /// Default callback of the one-argument GetStates overload.
        /// </summary>
        public virtual event ResourceStateChangedEventHandler ResourceStateChanged;

        /// <summary>
        /// Queue handed to the timer tasks and set as CallbackQueue on every task created here
        /// except the start task in StartCTAPI.
        /// </summary>
        public virtual ITaskQueue Queue { get; private set; }
        /// <summary>
        /// Target cluster name; null until SetCluster is called, and most operations do nothing
        /// while it is null.
        /// </summary>
        public virtual string Cluster { get; private set; }
        /// <summary>
        /// Last memory timestamp read by CheckRDBMemoryTime. SetCluster and failed tree or state
        /// reads reset it to default, so the next check that reads a different time counts as a
        /// change and rebuilds the tree.
        /// </summary>
        public virtual DateTime RDBMemTime { get; private set; }
        /// <summary>
        /// Last scheduling-file timestamp read by CheckSchedulingDiskTime; it holds the default
        /// DateTime after a failed call, an empty reply or an unparsable reply.
        /// </summary>
        public virtual DateTime SchedulingDiskTime { get; private set; }

        /// <summary>
        /// Finalizer.
        /// </summary>
        ~ResourceTree()
        {
            // On this path only the disposed flag is set and the timer fields are cleared; the
            // timers are stopped and disposed only when Dispose is called directly.
            Dispose(false);
        }

        /// <summary>
        /// Clean up managed resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Dispose(true) has already done everything the finalizer would, so finalization is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the managed and/or unmanages objects managed by this instance.
        /// </summary>
        /// <param name="disposing">
        /// Set to <see langword="true"/> when disposing of the manages resources, this
        /// is <see langword="false"/> when called from the finalizer and only unmanaged
        /// resources will be disposed.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return at once, so Dispose may be called more than once.
            if (!_disposed)
            {
                if (disposing)
                {
                    // Each timer is stopped before it is disposed; the null checks cover timers
                    // whose start method was never called.
                    if (_CheckRDBMemoryTimeAndSchedulingDiskTimeTask != null)
                    {
                        _CheckRDBMemoryTimeAndSchedulingDiskTimeTask.Stop();
                        _CheckRDBMemoryTimeAndSchedulingDiskTimeTask.Dispose();
                    }
                    if (_getClustersTask != null)
                    {
                        _getClustersTask.Stop();
                        _getClustersTask.Dispose();
                    }
                    if (_getUserInfoTask != null)
                    {
                        _getUserInfoTask.Stop();
                        _getUserInfoTask.Dispose();
                    }
                }
                // Pending completion handlers that test this flag drop their results from now on.
                _disposed = true;

                // The fields are cleared on both the Dispose and the finalizer path.
                _CheckRDBMemoryTimeAndSchedulingDiskTimeTask = null;
                _getClustersTask = null;
                _getUserInfoTask = null;
            }
        }

        /// <summary>
        /// Raised by CheckSchedulingDiskTime when a successful call returns text that does not
        /// parse as a 64-bit integer.
        /// </summary>
        public delegate void NoConnectionEventHandler();
        public event NoConnectionEventHandler ConnectionLost;

        /// <summary>
        /// Selects the edge of the daylight-saving gap that DaylightSavingsStartAdjustTime moves a
        /// time to when the time falls inside that gap.
        /// </summary>
        public enum DaylightTimeAdjust
        {
            /// <summary>Daylight savings time - move time forward to one hour after daylight time starts</summary>
            AdjustToStart = 0,
            /// <summary>Standard time - move to the time set to an hour earlier</summary>
            AdjustToEnd = 1
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceTree"/> class that is configured to provide control and
        /// monitoring of a tree of resource entities.
        /// </summary>
        /// <param name="backgroundWorker">CTAPIBackgroundWorker object.</param>
        /// <param name="queue">Object that manages sequenced processing of the asychronous CTAPI queries made by this instance.</param>
        public ResourceTree(CTAPIBackgroundWorker backgroundWorker, ITaskQueue queue)
        {
            // Both dependencies are required: the worker creates every task and the queue carries
            // every callback and timer.
            if (backgroundWorker == null)
            {
                throw new ArgumentNullException("backgroundWorker");
            }

            if (queue == null)
            {
                throw new ArgumentNullException("queue");
            }

            _ctapiBackgroundWorker = backgroundWorker;

            Queue = queue;
        }

        public static DateTime Time_ToDateTime(uint time_t)
        {
            // Seconds are scaled by 10,000,000 to 100-nanosecond ticks and shifted by a fixed
            // offset into file-time ticks; for example, time_t 60 adds 600,000,000 ticks, one
            // minute later than time_t 0. Widening to long before multiplying keeps the product
            // from overflowing 32 bits.
            long llt = (((long)time_t) * 10000000) + 116444736000000000;
            // The result has UTC kind; no conversion to local time is done here.
            return DateTime.FromFileTimeUtc(llt);
        }

        public virtual void StartRDBMemoryTimeAndSchedulingDiskTimeChecking()
        {
            // Each tick runs both timestamp checks in order; each check returns at once while
            // Cluster is null.
            _CheckRDBMemoryTimeAndSchedulingDiskTimeTask = new TimerTask(0, _refreshRateMilliseconds, Queue, (Task t) =>
            {
                CheckRDBMemoryTime();
                CheckSchedulingDiskTime();
            });
        }

        /// <summary>
        /// Sets the Cluster this ResourceTree is connected to
        /// </summary>
        /// <param name="cluster">Name of the cluster you want to connect to</param>
        public void SetCluster(string cluster)
        {
            // Changing the cluster resets the memory timestamp, cancels pending reads and forces a
            // fresh timestamp check, in that order.
            Cluster = cluster;

            // Cluster was changed so lets try getting new RDBMemoryTime and building a new tree.
            RDBMemTime = new DateTime();
            // Pending reads for the old cluster are cancelled; their handlers skip cancelled
            // tasks, so no stale data reaches callers.
            _unfinishedTasks.CancelAll();
            // Because RDBMemTime was just reset, a successful check that reads a non-default time
            // differs from it and rebuilds the tree for the new cluster.
            _CheckRDBMemoryTimeAndSchedulingDiskTimeTask.Enqueue();
        }

        /// <summary>
        /// Get the resource tree.  The resources is constructered based on communication with a PelnoVik runtime on a defined
        /// server.
        /// </summary>
        public virtual void BuildResourceTree(ResourceTreeChangedEventHandler changedEventCallback)
        {

            // Cluster is Mandatory
            if (this.Cluster != null)
            {
                // Only equipment rows matching SCHEDULED=1 are requested.
                StringBuilder filterBuilder = new StringBuilder("SCHEDULED=1");

                // Only the NAME column is requested, so each record's first column is the
                // dot-separated path parsed by BuildResourcesTree.
                var getResourceTask = _ctapiBackgroundWorker.GetTable("EQUIP", filterBuilder.ToString(), this.Cluster, "NAME");

                // Completion runs on Queue, so the callback and any consumer of the tree execute
                // there.
                getResourceTask.CallbackQueue = Queue;

                // Declared as null first so that the lambda can refer to itself and unsubscribe
                // after it runs.
                TaskCompletedEventHandler getResourcesCompletedCallback = null;
                getResourcesCompletedCallback = (completedTask) =>
                {
                    var getTableTask = completedTask as CTAPIGetTableTask;

                    // Results that arrive after Dispose, or after SetCluster cancelled the task,
                    // are ignored.
                    if (!_disposed && !getTableTask.Cancelled)
                    {
                        getTableTask.Completed -= getResourcesCompletedCallback;
                        // The task has completed, so it is dropped from the list that SetCluster
                        // cancels.
                        _unfinishedTasks.RemoveTask(getResourceTask);
                        // The no-records error counts as success, so a cluster with no matching
                        // equipment still reaches the callback with a tree built from the task's
                        // table.
                        if (getTableTask.Result || CTAPIErrors.Win32ToCtError(getTableTask.Error) == CTError.CT_ERROR_NO_RECORDS_OR_TABLES)
                        {
                            List<SchedulerResource> resourceTree = BuildResourcesTree(getTableTask.Table);

                            if (changedEventCallback != null)
                            {
                                changedEventCallback(resourceTree);
                            }
                        }
                        else
                        {
                            // On any other error the memory timestamp is reset, so the next
                            // periodic check that reads a real time sees a change and retries the
                            // build.
                            RDBMemTime = new DateTime();
                        }
                    }
                };

                getResourceTask.Completed += getResourcesCompletedCallback;
                // Registers the task and its handler so SetCluster can cancel them before
                // completion.
                _unfinishedTasks.AddTask(getResourceTask, getResourcesCompletedCallback);

                // The handler and the registration must be in place before the task is queued.
                getResourceTask.Enqueue();
            }

        }

        public virtual void GetStates(string resourceName)
        {
            // Uses the ResourceStateChanged event as the callback; if nothing is subscribed the
            // read still runs but its result is dropped.
            GetStates(resourceName, ResourceStateChanged);
        }

        /// <summary>
        /// Reads the states configured for a resource and passes them to the given callback.
        /// </summary>
        /// <param name="resourceName">Name of the resource whose states are read.</param>
        public virtual void GetStates(string resourceName, ResourceStateChangedEventHandler changedEventCallback)
        {
            // A null name skips the request. This method does not check Cluster and passes
            // whatever Cluster currently holds.
            if (resourceName != null)
            {
                // Record filter
                string filter = "Equipment=\"";
                // The name is placed between double quotes as given; for example, Area.Pump gives
                // the filter Equipment="Area.Pump".
                filter += resourceName;
                filter += "\"";

                // Get resources
                var getStateTask = _ctapiBackgroundWorker.GetTable("EQUIPSTATE", filter, this.Cluster, "NAME"); //Table and Cluster are Mandatory

                getStateTask.CallbackQueue = Queue;

                TaskCompletedEventHandler getStateCompletedCallback = null;
                getStateCompletedCallback = (completedTask) =>
                {
                    var getTableTask = completedTask as CTAPIGetTableTask;

                    // Cancelled tasks and results arriving after Dispose are ignored, as in
                    // BuildResourceTree.
                    if (!_disposed && !getTableTask.Cancelled)
                    {
                        getTableTask.Completed -= getStateCompletedCallback;
                        _unfinishedTasks.RemoveTask(getTableTask);

                        // Record exists or there are no records
                        if (getTableTask.Result || CTAPIErrors.Win32ToCtError(getTableTask.Error) == CTError.CT_ERROR_NO_RECORDS_OR_TABLES)
                        {
                            // Collects the first column of each record in table order; records
                            // without columns are skipped.
                            List<string> states = new List<string>();

                            foreach (Record record in getTableTask.Table)
                            {
                                if (record.Columns != null)
                                {
                                    states.Add(record.Columns[0]);
                                }
                            }

                            if (changedEventCallback != null)
                            {
                                changedEventCallback(resourceName, states);
                            }
                        }
                        else
                        {
                            // Read errors reset RDBMemTime, so the next timestamp check that reads
                            // a real time rebuilds the tree.
                            RDBMemTime = new DateTime();
                        }
                    }
                };

                getStateTask.Completed += getStateCompletedCallback;
                _unfinishedTasks.AddTask(getStateTask, getStateCompletedCallback);
                getStateTask.Enqueue();
            }
        }

        /// <summary>
        /// Starts polling for user information.
        /// </summary>
        public virtual void StartGetUserInfo()
        {
            // Each tick issues a new user-info call; change detection happens in the handler of
            // GetUserInfo.
            _getUserInfoTask = new TimerTask(0, _refreshUserInfoRateMilliseconds, Queue, (Task t) =>
            {
                GetUserInfo();
            });
        }

        /// <summary>
        /// Gets username, building tree and setting current user field if the current user is different from the last GetUser call
        /// </summary>
        public virtual void GetUserInfo()
        {
            // A 255-character buffer receives the function's text reply, and the same size is
            // passed as the maximum length.
            StringBuilder resultString = new StringBuilder(255);
            var getUserInfoTask = _ctapiBackgroundWorker.ExecuteCicode(new CicodeFunctionDefinition("UserInfo", "1"), 0, resultString, 255);

            //Callback on UI Thread
            getUserInfoTask.CallbackQueue = Queue;

            TaskCompletedEventHandler getUserInfoCompletedCallback = null;
            getUserInfoCompletedCallback = (completedTask) =>
            {
                var cicodeTask = completedTask as CTAPICicodeTask;
                // Unsubscribes first, so each task delivers once. This handler is not in the
                // unfinished list, so SetCluster does not cancel it.
                cicodeTask.Completed -= getUserInfoCompletedCallback;

                // A change is detected by plain string comparison with the last value; failed
                // calls leave currentUser unchanged and never trigger a rebuild.
                if (cicodeTask.Result && (cicodeTask.ResultString.ToString()) != (currentUser))
                {
                    currentUser = cicodeTask.ResultString.ToString();
                    // Rebuilds with the event as callback, so ResourceTreeChanged subscribers
                    // receive a fresh tree for the new value.
                    BuildResourceTree(ResourceTreeChanged);
                }

            };

            getUserInfoTask.Completed += getUserInfoCompletedCallback;

            getUserInfoTask.Enqueue();
        }

        /// <summary>
        /// Receives cluster names, taken from the first column of each CLUSTER record.
        /// </summary>
        public delegate void GetClusterCompletedEventHandler(List<string> clusters);

        /// <summary>
        /// Starts polling for cluster information.
        /// </summary>
        public virtual void StartGetClusters(GetClusterCompletedEventHandler completedEventHandler)
        {
            // Re-reads the cluster list every period and hands each result to the same handler.
            _getClustersTask = new TimerTask(0, _refreshRateMilliseconds, Queue, (Task t) =>
            {
                GetClusters(completedEventHandler);
            });
        }
    
        /// <summary>
        /// Read cluster information from CTAPI.
        /// </summary>
        public virtual void GetClusters(GetClusterCompletedEventHandler completedEventHandler)
        {
            // No filter and no cluster are given, so this read does not depend on Cluster and can
            // run before SetCluster.
            var getClusterTask = _ctapiBackgroundWorker.GetTable("CLUSTER", null, null, "NAME");

            getClusterTask.CallbackQueue = Queue;

            TaskCompletedEventHandler getClustersCompletedCallback = null;
            getClustersCompletedCallback = (completedTask) =>
            {
                var getTableTask = completedTask as CTAPIGetTableTask;
                getTableTask.Completed -= getClustersCompletedCallback;

                // Only a successful read reaches the handler; the no-records error is not accepted
                // here. This handler neither checks disposal nor is tracked for cancellation.
                if (getTableTask.Result)
                {
                    List<string> clusters = new List<string>();

                    foreach (Record record in getTableTask.Table)
                    {
                        if (record.Columns != null)
                        {
                            clusters.Add(record.Columns[0]);
                        }
                    }

                    if (completedEventHandler != null)
                    {
                        completedEventHandler(clusters);
                    }
                }
            };

            getClusterTask.Completed += getClustersCompletedCallback;
            getClusterTask.Enqueue();
        }

        public delegate void LoadSchedulesCompletedEventHandler(SchedulerResourceAppointments scheduleEntries);
        public delegate void LoadSchedulesFailedEventHandler();

        /// <summary>
        /// Read all configured schedules for a resource starting between two times.  The response will provide a list of schedules
        /// after having being parsed from the data returned by CTAPI.
        /// </summary>
        /// <param name="resourceName">Hierchacial name of a resource that is configured to be operated/monitored through a PelnoVik Time Scheduler.</param>
        /// <param name="startRange">Query start range.</param>
        /// <param name="endRange">Query end range.</param>
        public virtual void LoadSchedules(string resourceName, DateTime startRange, DateTime endRange, LoadSchedulesCompletedEventHandler completedEventHandler, LoadSchedulesFailedEventHandler failedEventHandler)
        {
            // With no cluster set, the method returns without calling either handler.
            if (Cluster != null)
            {
                // Get resources
                var columns = new[]
                {
                    "id",
                    "equipment",
                    "state",
                    "start",
                    "occurrencestart",
                    "end",
                    "occurrenceend",
                    "desc",
                    "freq",
                    "interval",
                    "weekday",
                    "weekdaymask",
                    "maxrec",
                    "recUntil",
                    "dayord",
                    "day",
                    "month",
                    "specialinc",
                    "groupids"
                };

                // Record filter
                string filter = "equipment=\"";
                // Filters the config table by resource; for example, Area.Pump gives
                // equipment="Area.Pump". The column order in the array above fixes the indexes
                // used by the private LoadSchedules parser.
                filter += resourceName;
                filter += "\"";

                // The range is sent as its length in seconds; for example, a one-day range gives
                // TotalSeconds 86400.
                TimeSpan ts = endRange.Subtract(startRange);
                // The table argument is a quoted, comma-separated list: the table name, the Config
                // kind, the start as UTC file-time ticks, and the length in seconds.
                string table = string.Format(@"""SCHEDULE"",""Config"",""{0}"",""{1}""", startRange.ToFileTimeUtc(), ts.TotalSeconds);
                var getSchedulesTask = _ctapiBackgroundWorker.GetTable(table, filter, this.Cluster, columns); //Table and Cluster are Mandatory

                getSchedulesTask.CallbackQueue = Queue;

                TaskCompletedEventHandler getSchedulesCompletedCallback = null;
                getSchedulesCompletedCallback = (completedTask) =>
                {
                    var getTableTask = completedTask as CTAPIGetTableTask;

                    if (!_disposed && !getTableTask.Cancelled)
                    {
                        getTableTask.Completed -= getSchedulesCompletedCallback;
                        _unfinishedTasks.RemoveTask(getTableTask);
                        // The no-records case is accepted, but the parser returns null when no
                        // record has columns, so the completed handler can receive null.
                        if (getTableTask.Result || CTAPIErrors.Win32ToCtError(getTableTask.Error) == CTError.CT_ERROR_NO_RECORDS_OR_TABLES)
                        {
                            // Update the schedules
                            var scheduleEntries = this.LoadSchedules(getTableTask.Table);
                            if (completedEventHandler != null)
                            {
                                completedEventHandler(scheduleEntries);
                            }
                        }
                        else
                        {
                            // Other errors go to the failed handler; unlike the tree and state
                            // reads, RDBMemTime is left alone.
                            if (failedEventHandler != null)
                            {
                                failedEventHandler();
                            }
                        }
                    }
                };

                getSchedulesTask.Completed += getSchedulesCompletedCallback;
                _unfinishedTasks.AddTask(getSchedulesTask, getSchedulesCompletedCallback);

                getSchedulesTask.Enqueue();
            }
        }

        /// <summary>
        /// Read all runtime schedules for a resource starting between two times.  The response will provide a list of schedules
        /// after having being parsed from the data returned by CTAPI.
        /// </summary>
        /// <param name="resourceName">Hierchacial name of a resource that is configured to be operated/monitored through a PelnoVik Time Scheduler.</param>
        /// <param name="startRange">Query start range.</param>
        /// <param name="endRange">Query end range.</param>
        public virtual void LoadRuntimeSchedules(string resourceName, DateTime startRange, DateTime endRange, LoadSchedulesCompletedEventHandler completedEventHandler, LoadSchedulesFailedEventHandler failedEventHandler)
        {
            if (this.Cluster != null)
            {
                // Get resources
                var columns = new[]
                {
                    "EQUIPMENT",
                    "STATE",
                    "START",
                    "END",
                    "INHERITED",
                    "DESC"
                };

            // Uses the same range encoding as LoadSchedules.
            TimeSpan ts = endRange.Subtract(startRange);
                // Here the resource name goes inside the table argument instead of a filter; for
                // example, Area.Pump over one hour gives "SCHEDULE","Runtime","Area.Pump","<start
                // ticks>","3600".
                string table = string.Format(@"""SCHEDULE"",""Runtime"",""{0}"",""{1}"",""{2}""", resourceName, startRange.ToFileTimeUtc(), ts.TotalSeconds);
                // The filter is empty because the table argument already selects the resource. The
                // parser reads columns 0 to 3 and 5 of this array and never reads INHERITED at
                // index 4.
                var getSchedulesTask = _ctapiBackgroundWorker.GetTable(table, "", this.Cluster, columns); //Table and Cluster are Mandatory

                getSchedulesTask.CallbackQueue = Queue;

                TaskCompletedEventHandler getSchedulesCompletedCallback = null;
                getSchedulesCompletedCallback = (completedTask) =>
                {
                    var getTableTask = completedTask as CTAPIGetTableTask;

                    if (!_disposed && !getTableTask.Cancelled)
                    {
                        getTableTask.Completed -= getSchedulesCompletedCallback;
                        _unfinishedTasks.RemoveTask(getTableTask);
                        // As in LoadSchedules, the no-records case can hand null to the completed
                        // handler.
                        if (getTableTask.Result || CTAPIErrors.Win32ToCtError(getTableTask.Error) == CTError.CT_ERROR_NO_RECORDS_OR_TABLES)
                        {
                            // Update the schedules
                            var scheduleEntries = this.LoadRuntimeSchedules(getTableTask.Table);
                            if (completedEventHandler != null)
                            {
                                completedEventHandler(scheduleEntries);
                            }
                        }
                        else
                        {
                            if (failedEventHandler != null)
                            {
                                failedEventHandler();
                            }
                        }
                    }
                };

                getSchedulesTask.Completed += getSchedulesCompletedCallback;
                _unfinishedTasks.AddTask(getSchedulesTask, getSchedulesCompletedCallback);

                getSchedulesTask.Enqueue();
            }
        }

        /// <summary>
        /// Set the mode of a resource.
        /// </summary>
        /// <param name="resource">Name of the resource to change the mode of.</param>
        /// <param name="mode">New mode of the resource.</param>
        public virtual void SetResourceMode(string resource, int mode)
        {
            // Nothing reports success or failure to the caller, and nothing is sent while Cluster
            // is null.
            if (this.Cluster != null)
            {
                // Ten-character buffer for the reply, which is never read.
                StringBuilder resultString = new StringBuilder(10);
                // Writes the Mode property of the resource, with the new value sent as its decimal
                // text.
                var setModeTask = _ctapiBackgroundWorker.ExecuteCicode(
                    new EquipsCicodeFunctionDefinition(this.Cluster, resource, "Mode", mode.ToString()), 0, resultString, 10);

                setModeTask.CallbackQueue = Queue;

                TaskCompletedEventHandler setResourceModeCompletedCallback = null;
                setResourceModeCompletedCallback = (completedTask) =>
                {
                    // The handler only unsubscribes itself; the call's result is ignored.
                    if (!_disposed)
                    {
                        var cicodeTask = completedTask as CTAPICicodeTask;
                        cicodeTask.Completed -= setResourceModeCompletedCallback; // self deregistering
                    }
                };

                setModeTask.Completed += setResourceModeCompletedCallback;

                setModeTask.Enqueue();
            }
        }

        /// <summary>
        /// Same pattern as SetResourceMode, but it writes the State property with the given text,
        /// and no callback reports the outcome.
        /// </summary>
        public virtual void SetResourceState(string resource, string state)
        {
            if (this.Cluster != null)
            {
                StringBuilder resultString = new StringBuilder(10);
                var setModeTask = _ctapiBackgroundWorker.ExecuteCicode(
                    new EquipsCicodeFunctionDefinition(this.Cluster, resource, "State", state), 0, resultString, 10);

                setModeTask.CallbackQueue = Queue;

                TaskCompletedEventHandler setResourceStateCompletedCallback = null;
                setResourceStateCompletedCallback = (completedTask) =>
                {
                    // As in SetResourceMode, the handler only unsubscribes and ignores the result.
                    if (!_disposed)
                    {
                        var cicodeTask = completedTask as CTAPICicodeTask;
                        cicodeTask.Completed -= setResourceStateCompletedCallback; // self deregistering
                    }
                };

                setModeTask.Completed += setResourceStateCompletedCallback;

                setModeTask.Enqueue();
            }
        }

        /// <summary>
        /// Receives the parsed integer mode of a resource.
        /// </summary>
        public delegate void GetResourceModeCompletedEventHandler(int mode);

        /// <summary>
        /// Get the mode of a resource.
        /// </summary>
        /// <param name="resource">Name of the resource to get the mode of.</param>
        public virtual void GetResourceMode(string resource, GetResourceModeCompletedEventHandler changedModeCallback)
        {
            if (Cluster != null)
            {
                StringBuilder modeValue = new StringBuilder(10);
                // Reads the Mode property; the reply text lands in modeValue, which the handler
                // parses.
                var getModeTask = _ctapiBackgroundWorker.ExecuteCicode(
                    new EquipsCicodeFunctionDefinition(Cluster, resource, "Mode", 0), 0, modeValue, 10);

                getModeTask.CallbackQueue = Queue;

                TaskCompletedEventHandler getResourceModeCompletedCallback = null;
                getResourceModeCompletedCallback = (completedTask) =>
                {
                    var cicodeTask = completedTask as CTAPICicodeTask;

                    if (!_disposed && !cicodeTask.Cancelled)
                    {
                        cicodeTask.Completed -= getResourceModeCompletedCallback;
                        _unfinishedTasks.RemoveTask(cicodeTask);
                        // The callback fires only on a successful call with a handler supplied; a
                        // cancelled or post-Dispose completion is ignored.
                        if (cicodeTask.Result && changedModeCallback!=null)
                        {
                            int mode   = -1;
                            // Replies that do not parse as an integer are dropped. For example,
                            // "3" gives mode 3, while "" or "3.0" calls nothing, so -1 is never
                            // passed to the callback.
                            if (int.TryParse(modeValue.ToString(), out mode))
                            {
                                changedModeCallback(mode);
                            }

                        }
                    }
                };

                getModeTask.Completed += getResourceModeCompletedCallback;
                _unfinishedTasks.AddTask(getModeTask, getResourceModeCompletedCallback);

                getModeTask.Enqueue();
            }
        }

        public delegate void GetResourceStateCompletedEventHandler(string resourceName, string state);
        
        /// <summary>
        /// Get current state of a resource.
        /// </summary>
        /// <param name="resourceName">Name of the resource to get the current state of.</param>
        public virtual void GetResourceState(string resourceName, GetResourceStateCompletedEventHandler changedStateCallback)
        {
            if (this.Cluster != null)
            {
                StringBuilder resultBuilder = new StringBuilder(256); //Equipment state field is 256 chars long
                var getStateTask = _ctapiBackgroundWorker.ExecuteCicode(
                    new EquipsCicodeFunctionDefinition(this.Cluster, resourceName, "State", 0), 0, resultBuilder, 256);

                getStateTask.CallbackQueue = Queue;

                TaskCompletedEventHandler getResourceStateCompletedCallback = null;
                getResourceStateCompletedCallback = (completedTask) =>
                {
                    var cicodeTask = completedTask as CTAPICicodeTask;

                    if (!_disposed && !cicodeTask.Cancelled)
                    {
                        cicodeTask.Completed -= getResourceStateCompletedCallback;
                        _unfinishedTasks.RemoveTask(cicodeTask);
                        // An empty reply is treated like a failure, so the callback never receives
                        // an empty state.
                        if (cicodeTask.Result && resultBuilder.Length > 0)
                        {
                            if (changedStateCallback != null)
                            {
                                changedStateCallback(resourceName, resultBuilder.ToString());
                            }
                        }
                    }
                };

                getStateTask.Completed += getResourceStateCompletedCallback;
                _unfinishedTasks.AddTask(getStateTask, getResourceStateCompletedCallback);

                getStateTask.Enqueue();
            }
        }

        public delegate void ScheduleOperationsCompletedEventHandler();

        /// <summary>
        /// Add a schedule entry.
        /// </summary>
        /// <param name="scheduleEntry">Schedule entry to add.</param>
        public virtual void AddSchedule(SchedulerResourceAppointment scheduleEntry, ScheduleOperationsCompletedEventHandler completedEventHandler)
        {
            // A recurring entry takes two steps: the entry is created, its new id is parsed from
            // the reply, and then the recurrence is written against that id. The completed handler
            // fires only after the last step succeeds.
            if (Cluster != null)
            {
                StringBuilder resultString = new StringBuilder(255);
                // Creates the entry keyed by resource name, state, start, end and description;
                // ModifySchedule keys by Id instead.
                var addScheduleTask = _ctapiBackgroundWorker.ExecuteCicode(
                    new SchedulesCicodeFunctionDefinition(Cluster, scheduleEntry.ResourceFullName, scheduleEntry.State,
                    scheduleEntry.Start, scheduleEntry.End, scheduleEntry.Description), 0, resultString, 255);

                addScheduleTask.CallbackQueue = Queue;

                TaskCompletedEventHandler addScheduleCompletedCallback = null;
                addScheduleCompletedCallback = (completedTask) =>
                {
                    if (!_disposed)
                    {
                        var cicodeTask = completedTask as CTAPICicodeTask;
                        cicodeTask.Completed -= addScheduleCompletedCallback;

                        // A failed call invokes nothing, so callers learn of a failure only
                        // because the handler never fires.
                        if (cicodeTask.Result)
                        {
                            if (scheduleEntry.Recurrence != null)
                            {
                                // The reply must be an integer in invariant format; for example,
                                // "42" sets Id 42 before the recurrence call uses it.
                                // Convert.ToInt32 throws on non-numeric text.
                                int scheduleEntryId = Convert.ToInt32(resultString.ToString(), CultureInfo.InvariantCulture);
                                // This writes the server id back onto the caller's entry object.
                                scheduleEntry.Id = scheduleEntryId;
                                AddRecurrenceToSchedule(scheduleEntry, completedEventHandler);
                            }
                            else if (completedEventHandler != null)
                            {
                                completedEventHandler();
                            }
                        }
                    }
                };

                addScheduleTask.Completed += addScheduleCompletedCallback;

                addScheduleTask.Enqueue();
            }
        }

        /// <summary>
        /// Modify a schedule entry.
        /// </summary>
        /// <param name="scheduleEntry">Schedule entry to modify.</param>
        public virtual void ModifySchedule(SchedulerResourceAppointment scheduleEntry, ScheduleOperationsCompletedEventHandler completedEventHandler)
        {
            if (Cluster != null)
            {
                StringBuilder resultString = new StringBuilder(255);
                // Identifies the entry by its existing Id and sends the new state, start, end and
                // description.
                var modifyScheduleTask = _ctapiBackgroundWorker.ExecuteCicode(
                    new SchedulesCicodeFunctionDefinition(Cluster, scheduleEntry.Id, scheduleEntry.State, scheduleEntry.Start, scheduleEntry.End, scheduleEntry.Description),
                    0, resultString, 255);

                modifyScheduleTask.CallbackQueue = Queue;

                TaskCompletedEventHandler modifyScheduleCompletedCallback = null;
                modifyScheduleCompletedCallback = (completedTask) =>
                {
                    if (!_disposed)
                    {
                        var cicodeTask = completedTask as CTAPICicodeTask;
                        cicodeTask.Completed -= modifyScheduleCompletedCallback; // self deregistering

                        if (cicodeTask.Result)
                        {
                            // A recurring entry has its recurrence written again under the same
                            // Id, and the completed handler waits for that second call.
                            if (scheduleEntry.Recurrence != null)
                            {
                                AddRecurrenceToSchedule(scheduleEntry, completedEventHandler);
                            }
                            else if (completedEventHandler != null)
                            {
                                completedEventHandler();
                            }
                        }
                    }
                };

                modifyScheduleTask.Completed += modifyScheduleCompletedCallback;

                modifyScheduleTask.Enqueue();
            }
        }


        /// <summary>
        /// Delete a schedule entry.
        /// </summary>
        /// <param name="scheduleEntry">Schedule entry to delete.</param>
        public virtual void DeleteSchedule(SchedulerResourceAppointment scheduleEntry, ScheduleOperationsCompletedEventHandler completedEventHandler)
        {
            if (Cluster != null)
            {
                StringBuilder resultString = new StringBuilder(255);
                // Only the Id identifies the entry to delete.
                var deleteScheduleTask = _ctapiBackgroundWorker.ExecuteCicode(
                    new SchedulesCicodeFunctionDefinition(Cluster, scheduleEntry.Id), 0, resultString, 255);

                deleteScheduleTask.CallbackQueue = Queue;

                TaskCompletedEventHandler deleteScheduleCompletedCallback = null;
                deleteScheduleCompletedCallback = (completedTask) =>
                {
                    if (!_disposed)
                    {
                        var cicodeTask = completedTask as CTAPICicodeTask;
                        cicodeTask.Completed -= deleteScheduleCompletedCallback; // self deregistering

                        // The handler fires only on success; a failure or a completion after
                        // Dispose calls nothing.
                        if (cicodeTask.Result && completedEventHandler != null)
                        {
                            completedEventHandler();
                        }
                    }
                };

                deleteScheduleTask.Completed += deleteScheduleCompletedCallback;

                deleteScheduleTask.Enqueue();
            }
        }

        public virtual void StartCTAPI(TorlerenDisplayMode displayMode)
        {
            // Starts the worker with three null arguments and the given display mode.
            CTAPITask startTask = _ctapiBackgroundWorker.Start(null, null, null, displayMode);
            // A failed start throws from inside this completion handler on the task's queue, not
            // to the caller of StartCTAPI.
            startTask.Completed += (completedTask) =>
            {
                var localStartTask = completedTask as CTAPITask;
                if (!localStartTask.Result)
                {
                    throw new Exception("CTAPI failed to initialize");
                }
            };

            // Completion runs on the task's own queue rather than on Queue.
            startTask.CallbackQueue = startTask.TaskQueue;

            startTask.Enqueue();
        }

        /// <summary>
        /// Reads and report the timestamp of the RDBMemTime time on PelnoVik server.
        /// </summary>  
        public virtual void CheckRDBMemoryTime()
        {
            if (Cluster != null)
            {
                StringBuilder resultString = new StringBuilder(255);
                // Requests the RDBMemTime report from the cluster's server; the reply is parsed as
                // time_t seconds.
                var getRDBMemoryTimeTask = _ctapiBackgroundWorker.ExecuteCicode(
                    new ServersCicodeFunctionDefinition(Cluster, "Report", "RDBMemTime"), 0, resultString, 255);

                getRDBMemoryTimeTask.CallbackQueue = Queue;

                TaskCompletedEventHandler taskCompletedCallback = null;
                taskCompletedCallback = (completedTask) =>
                {
                    var localCicodeTask = completedTask as CTAPICicodeTask;
                    localCicodeTask.Completed -= taskCompletedCallback;
                    // Failed calls change nothing and trigger no rebuild.
                    if (localCicodeTask.Result)
                    {
                        DateTime rdbMemTime = new DateTime();
                        // Empty or non-numeric replies keep the default DateTime; for example,
                        // "120" becomes two minutes after time_t 0, while "abc" yields the default
                        // value.
                        if (resultString.Length > 0)
                        {

                            UInt32 time_t = 0;
                            if (UInt32.TryParse(resultString.ToString(), out time_t))
                            {
                                rdbMemTime = Time_ToDateTime(time_t);
                            }
                        }

                        // Only a change rebuilds the tree. After a reset by SetCluster or a failed
                        // read, the next real value counts as a change; a repeated identical value
                        // does not. Falling back to the default also counts as a change.
                        if (RDBMemTime != rdbMemTime)
                        {
                            RDBMemTime = rdbMemTime;
                            // Build all resources as new fresh RDBMemTime.
                            BuildResourceTree(ResourceTreeChanged);
                        }
                    }
                };

                getRDBMemoryTimeTask.Completed += taskCompletedCallback;

                getRDBMemoryTimeTask.Enqueue();
            }
        }

        public delegate void GetSchedulingFileDiskTimeCompletedEventHandler(DateTime time);

        /// <summary>
        /// Reads and report the timestamp of the SchedulingDiskTime time on PelnoVik server.
        /// </summary>  
        public virtual void CheckSchedulingDiskTime()
        {
            if (Cluster != null)
            {
                StringBuilder resultString = new StringBuilder(255);
                // The reply is parsed as 64-bit file-time ticks, not as time_t seconds as in
                // CheckRDBMemoryTime.
                var getSchedulingDiskTimeTask = _ctapiBackgroundWorker.ExecuteCicode(
                    new ServersCicodeFunctionDefinition(Cluster, "Report", "SchedulingDiskTime"), 0, resultString, 255);

                getSchedulingDiskTimeTask.CallbackQueue = Queue;

                TaskCompletedEventHandler taskCompletedCallback = null;
                taskCompletedCallback = (completedTask) =>
                {
                    var localCicodeTask = completedTask as CTAPICicodeTask;
                    localCicodeTask.Completed -= taskCompletedCallback;

                    // Starts at the default, so a failed call or an empty reply records the
                    // default value.
                    DateTime schedulingDiskTime = new DateTime();
                    if (localCicodeTask.Result && resultString.Length > 0)
                    {
                        long fileTime = 0;
                        // Only a successful call whose reply does not parse raises ConnectionLost;
                        // an empty reply or a failed call just records the default.
                        if (Int64.TryParse(resultString.ToString(), out fileTime))
                        {
                            schedulingDiskTime = DateTime.FromFileTimeUtc(fileTime);
                        }else{
                            //bad connection
                            if(ConnectionLost != null)
                            {
                                ConnectionLost();
                            }
                        }
                    }

                    // Unlike RDBMemTime, a change here triggers no rebuild; callers poll it
                    // through GetSchedulingDiskTime.
                    if (this.SchedulingDiskTime != schedulingDiskTime)
                    {
                        this.SchedulingDiskTime = schedulingDiskTime;
                    }
                };

                getSchedulingDiskTimeTask.Completed += taskCompletedCallback;

                getSchedulingDiskTimeTask.Enqueue();
            }
        }

        /// <summary>
        /// Returns the value cached by the last check; no server call is made.
        /// </summary>
        public virtual DateTime GetRDBMemoryTime()
        {
            return RDBMemTime;
        }

        /// <summary>
        /// Returns the value cached by the last scheduling-time check; no server call is made.
        /// </summary>
        public virtual DateTime GetSchedulingDiskTime()
        {
            return SchedulingDiskTime;
        }

        /// <summary>
        /// Reads category names and ids and hands the parsed list to the loader callback. Errors
        /// other than no-records call nothing, and with no cluster set nothing is sent.
        /// </summary>
        public void Load(LoadedEventHandler<SpecialDayCategory> loaded)
        {
            if (this.Cluster != null)
            {
                // Get resources
                var columns = new[]
                {
                    "NAME",
                    "ID"
                };

                // string.Format with no arguments returns the literal unchanged.
                string table = string.Format(@"Schedule_Special_Group");
                var getSchedulesTask = _ctapiBackgroundWorker.GetTable(table, "", this.Cluster, columns);

                getSchedulesTask.CallbackQueue = Queue;

                TaskCompletedEventHandler getCategoriesCompletedCallback = null;
                getCategoriesCompletedCallback = (completedTask) =>
                {
                    var getTableTask = completedTask as CTAPIGetTableTask;

                    if (!_disposed && !getTableTask.Cancelled)
                    {
                        getTableTask.Completed -= getCategoriesCompletedCallback;
                        _unfinishedTasks.RemoveTask(getTableTask);
                        // No-records counts as success, so the callback can receive an empty list.
                        if (getTableTask.Result || CTAPIErrors.Win32ToCtError(getTableTask.Error) == CTError.CT_ERROR_NO_RECORDS_OR_TABLES)
                        {
                            // Update the schedules
                            var scheduleEntries = this.LoadCategories(getTableTask.Table);
                            if (loaded != null)
                            {
                                loaded(scheduleEntries);
                            }
                        }
                    }
                };

                getSchedulesTask.Completed += getCategoriesCompletedCallback;
                _unfinishedTasks.AddTask(getSchedulesTask, getCategoriesCompletedCallback);

                getSchedulesTask.Enqueue();
            }
        }

        /// <summary>
        /// Reads special days and hands the parsed list to the loader callback. LoadSpecialDays
        /// reads indexes 0 to 3 of the columns array and never reads GROUPID.
        /// </summary>
        public void Load(LoadedEventHandler<SpecialDay> loaded)
        {
            if (this.Cluster != null)
            {
                // Get resources
                var columns = new[]
                {
                    "ID",
                    "NAME",
                    "DAY",
                    "GROUPNAME",
                    "GROUPID"
                };

                string table = string.Format(@"Schedule_SpecialItem");
                var getSchedulesTask = _ctapiBackgroundWorker.GetTable(table, "", this.Cluster, columns);

                getSchedulesTask.CallbackQueue = Queue;

                TaskCompletedEventHandler getSpecialDaysCompletedCallback = null;
                getSpecialDaysCompletedCallback = (completedTask) =>
                {
                    var getTableTask = completedTask as CTAPIGetTableTask;

                    if (!_disposed && !getTableTask.Cancelled)
                    {
                        getTableTask.Completed -= getSpecialDaysCompletedCallback;
                        _unfinishedTasks.RemoveTask(getTableTask);
                        // No-records counts as success, so the callback can receive an empty list;
                        // other errors call nothing.
                        if (getTableTask.Result || CTAPIErrors.Win32ToCtError(getTableTask.Error) == CTError.CT_ERROR_NO_RECORDS_OR_TABLES)
                        {
                            // Update the schedules
                            var scheduleEntries = this.LoadSpecialDays(getTableTask.Table);
                            if (loaded != null)
                            {
                                loaded(scheduleEntries);
                            }
                        }
                    }
                };

                getSchedulesTask.Completed += getSpecialDaysCompletedCallback;
                _unfinishedTasks.AddTask(getSchedulesTask, getSpecialDaysCompletedCallback);

                getSchedulesTask.Enqueue();
            }
        }

        /// <summary>
        /// Builds a tree from dot-separated names and reuses existing nodes when names match
        /// without regard to case. Nodes created only as intermediate segments stay virtual; the
        /// node at the end of each record's path is marked non-virtual. For example, records "A.B"
        /// and "a.C" give one root A, which is virtual, with children B and C, which are not.
        /// </summary>
        private List<SchedulerResource> BuildResourcesTree(List<Record> table)
        {
            List<SchedulerResource> root = new List<SchedulerResource>();

            foreach (Record record in table)
            {
                // tag records don't have the column names because they're aliases
                IList<SchedulerResource> currentNode = root;
                // Node under which the next new node is created; it is null for top-level
                // segments.
                SchedulerResource parent = null;

                if (record.Columns != null)
                {
                    string fullResourceName = record.Columns[0];
                    // Consumes the name one segment at a time until nothing remains.
                    while (!string.IsNullOrEmpty(fullResourceName))
                    {
                        // Splits at the first dot. The last segment sets the remainder to null,
                        // which ends the loop.
                        int pos = fullResourceName.IndexOf('.');
                        string resourceName;
                        if (pos != -1)
                        {
                            resourceName = fullResourceName.Substring(0, pos);
                            fullResourceName = fullResourceName.Substring(pos + 1);
                        }
                        else
                        {
                            resourceName = fullResourceName;
                            fullResourceName = null;
                        }
                        // Segments are trimmed and empty ones skipped, so "A..B" and " A . B" both
                        // give A and then B.
                        resourceName = resourceName.Trim();

                        if (!string.IsNullOrEmpty(resourceName))
                        {
                            bool found = false;
                            foreach (SchedulerResource node in currentNode)
                            {
                                // Matching ignores case, so the first spelling seen becomes the
                                // node's name.
                                if (string.Compare(node.Name, resourceName, StringComparison.OrdinalIgnoreCase) == 0)
                                {
                                    found = true;
                                    parent = node;
                                    currentNode = node.Children;
                                    break;
                                }
                            }
                            if (!found)
                            {
                                // New nodes start virtual; only the final node of a record is
                                // cleared below.
                                SchedulerResource node = new SchedulerResource(this, parent, resourceName);
                                currentNode.Add(node);
                                currentNode = node.Children;
                                parent = node;
                                node.IsVirtual = true;
                            }
                        }
                    }

                    // Marks the deepest node of this record as a real resource, even when it
                    // already existed as an intermediate node.
                    parent.IsVirtual = false;
                }
            }

            return root;
        }

        /// <summary>
        /// Parses config schedule rows by fixed column index, in the order of the array in the
        /// public LoadSchedules. It returns null when no record has columns; the collection is
        /// named after the first parsed record's resource.
        /// </summary>
        private SchedulerResourceAppointments LoadSchedules(List<Record> table)
        {
            SchedulerResourceAppointments schedErrEntries = null;

            foreach (Record record in table)
            {
                if (record.Columns != null)
                {
                    SchedulerResourceAppointment schedulerResourceAppointment;
                    int scheduleId = Convert.ToInt32(record.Columns[0]);
                    string resourceName = record.Columns[1];
                    string state = record.Columns[2];
                    // Start and end are file times converted to local time without any daylight
                    // adjustment.
                    DateTime startDate = DateTime.FromFileTime(Convert.ToInt64(record.Columns[3]));
                    // The occurrence start is moved to the end of the daylight-saving gap when it
                    // falls inside that gap.
                    DateTime occurrenceStart = DaylightSavingsStartAdjustTime(DateTime.FromFileTime(Convert.ToInt64(record.Columns[4])), DaylightTimeAdjust.AdjustToEnd);
                    DateTime endDate = DateTime.FromFileTime(Convert.ToInt64(record.Columns[5]));
                    // The occurrence end is moved to the start of the gap, so an occurrence never
                    // begins or ends inside the skipped interval.
                    DateTime occurrenceEnd = DaylightSavingsStartAdjustTime(DateTime.FromFileTime(Convert.ToInt64(record.Columns[6])), DaylightTimeAdjust.AdjustToStart);
                    string recurrenceDesc = record.Columns[7];
                    int recurrenceFrequency = Convert.ToInt32(record.Columns[8]);
                    // A frequency of -1 or 0 means the entry has no recurrence, and columns 9 to
                    // 18 are not read.
                    if (recurrenceFrequency != -1 && recurrenceFrequency != 0)
                    {
                        
                        // There is recurrence data in the schedule entry.
                        int recurrenceInterval = Convert.ToInt32(record.Columns[9]);
                        int recurrenceFirstDayOfWeek = Convert.ToInt32(record.Columns[10]);
                        int recurrenceWeekdayMask = Convert.ToInt32(record.Columns[11]);
                        int? recurrenceMaxOccurrences = Convert.ToInt32(record.Columns[12]);
                        // A maximum of -1 becomes null.
                        if (recurrenceMaxOccurrences == -1 || recurrenceMaxOccurrences == null) recurrenceMaxOccurrences = null;
                        DateTime? recurrenceRecursUntil = null;
                        // A recUntil of -1 leaves the end date null; any other value is read as a
                        // local file time.
                        if (Convert.ToInt64(record.Columns[13]) != -1)
                        {
                            recurrenceRecursUntil = DateTime.FromFileTime(Convert.ToInt64(record.Columns[13]));
                        }
                        // The day ordinal is kept as given, including -1; day of month and month
                        // map -1 to null.
                        int? recurrenceDayOrdianl = Convert.ToInt32(record.Columns[14]);
                        int? recurrenceDayOfMonth = Convert.ToInt32(record.Columns[15]);
                        if (recurrenceDayOfMonth == -1 || recurrenceDayOfMonth == null) recurrenceDayOfMonth = null;
                        int? recurrenceMonthOfYear = Convert.ToInt32(record.Columns[16]);
                        if (recurrenceMonthOfYear == -1 || recurrenceMonthOfYear == null) recurrenceMonthOfYear = null;

                        int recurrenceSpecialDaysIncluded = Convert.ToInt32(record.Columns[17]);
                        string recurrenceSpecialDaysCategories = record.Columns[18];
                        // A null group-id column becomes an empty string before it is passed on.
                        if (recurrenceSpecialDaysCategories == null)
                            recurrenceSpecialDaysCategories = "";

                        // The raw integers are cast to the enum types without range checks.
                        ScheduleEntryRecurrenceData scheduleEntryRecurrenceData = new ScheduleEntryRecurrenceData((ScheduleEntryRecurrenceData.RecurrenceFrequency)recurrenceFrequency, recurrenceInterval,
                            (DayOfWeek)recurrenceFirstDayOfWeek, (ScheduleEntryRecurrenceData.RecurrenceDays)recurrenceWeekdayMask, recurrenceMaxOccurrences, recurrenceRecursUntil, 
                            recurrenceDayOrdianl, recurrenceDayOfMonth, recurrenceMonthOfYear,
                            (ScheduleEntryRecurrenceData.RecurrenceSpecialDaysIncluded)recurrenceSpecialDaysIncluded, recurrenceSpecialDaysCategories);
                        

                        schedulerResourceAppointment = new SchedulerResourceAppointment(resourceName, state,
                            startDate, occurrenceStart, endDate, occurrenceEnd, recurrenceDesc, scheduleEntryRecurrenceData, scheduleId);
                    }
                    else
                    {
                        // There is no recurrence data in the schedule entry.
                        schedulerResourceAppointment = new SchedulerResourceAppointment(resourceName, state,
                            startDate, occurrenceStart, endDate, occurrenceEnd, recurrenceDesc, scheduleId);
                    }

                    // Store it
                    if (schedErrEntries == null)
                    {
                        // The collection is created on the first parsed record and named after its
                        // resource; later records are added whatever their own resource is.
                        schedErrEntries = new SchedulerResourceAppointments(resourceName);
                    }

                    schedErrEntries.Schedules.Add(schedulerResourceAppointment);
                }
            }

            return schedErrEntries;
        }

        /// <summary>
        /// Parses runtime rows and numbers each appointment by its row position. The count advances
        /// for every row, including rows without columns, so ids can skip numbers; for example,
        /// rows with, without and with columns get ids 0 and 2.
        /// </summary>
        private SchedulerResourceAppointments LoadRuntimeSchedules(List<Record> table)
        {
            SchedulerResourceAppointments schedErrEntries = null;

            int count = 0;
            foreach (Record record in table)
            {
                if (record.Columns != null)
                {
                    SchedulerResourceAppointment schedulerResourceAppointment;
                    string resourceName = record.Columns[0];
                    string state = record.Columns[1];
                    // The start moves to the end of the daylight-saving gap and the end moves to
                    // its start when they fall inside that gap, as with the occurrence bounds in
                    // LoadSchedules.
                    DateTime startDate = DaylightSavingsStartAdjustTime(DateTime.FromFileTime(Convert.ToInt64(record.Columns[2])), DaylightTimeAdjust.AdjustToEnd);
                    DateTime endDate = DaylightSavingsStartAdjustTime(DateTime.FromFileTime(Convert.ToInt64(record.Columns[3])), DaylightTimeAdjust.AdjustToStart);
                    // Column 4 is not read.
                    string description = record.Columns[5];

                    schedulerResourceAppointment = new SchedulerResourceAppointment(resourceName, state,
                        startDate, endDate, false, count, description);
                        

                    // Store it
                    if (schedErrEntries == null)
                    {
                        schedErrEntries = new SchedulerResourceAppointments(resourceName);
                    }

                    schedErrEntries.Schedules.Add(schedulerResourceAppointment);
                }
                count++;
            }

            return schedErrEntries;
        }


        /// <summary>
        /// Each record yields a category with the name from column 0 and the integer id from column
        /// 1, in table order.
        /// </summary>
        private List<SpecialDayCategory> LoadCategories(List<Record> table)
        {
            List<SpecialDayCategory> specialDayCategoryEntries = new List<SpecialDayCategory>();

            foreach (Record record in table)
            {
                SpecialDayCategory SpecialDayCategory = new SpecialDayCategory();
                SpecialDayCategory.Name = record.Columns[0];
                SpecialDayCategory.Id = Convert.ToInt32(record.Columns[1]);
              
                // Store it
                specialDayCategoryEntries.Add(SpecialDayCategory);
            }

            return specialDayCategoryEntries;
        }

        /// <summary>
        /// Second step of AddSchedule and ModifySchedule: writes every recurrence field against
        /// scheduleEntry.Id, which must already hold the server id. Enum values are sent as their
        /// integer codes.
        /// </summary>
        private void AddRecurrenceToSchedule(SchedulerResourceAppointment scheduleEntry, ScheduleOperationsCompletedEventHandler completedEventHandler)
        {
            if (Cluster != null)
            {
                StringBuilder resultString = new StringBuilder(255);
                var addRecurrenceToScheduleTask = _ctapiBackgroundWorker.ExecuteCicode(
                    new SchedulesCicodeFunctionDefinition(Cluster, scheduleEntry.Id, (int)scheduleEntry.Recurrence.Frequency,
                        scheduleEntry.Recurrence.Interval, (int)scheduleEntry.Recurrence.FirstDayOfWeek, (int)scheduleEntry.Recurrence.DaysOfWeekMask,
                        scheduleEntry.Recurrence.MaxOccurrences, scheduleEntry.Recurrence.RecursUntil, scheduleEntry.Recurrence.DayOrdinal,
                        scheduleEntry.Recurrence.DayOfMonth, scheduleEntry.Recurrence.MonthOfYear,
                        (int)scheduleEntry.Recurrence.SpecialDaysIncluded, scheduleEntry.Recurrence.SpecialDaysCategories), 0, resultString, 255);

                addRecurrenceToScheduleTask.CallbackQueue = Queue;

                TaskCompletedEventHandler addRecurrenceToScheduleCompletedCallback = null;
                addRecurrenceToScheduleCompletedCallback = (completedTask) =>
                {
                    if (!_disposed)
                    {
                        var cicodeTask = completedTask as CTAPICicodeTask;
                        cicodeTask.Completed -= addRecurrenceToScheduleCompletedCallback;

                        // For recurring entries, the caller's completion handler runs only here,
                        // and only after this call succeeds.
                        if (cicodeTask.Result && completedEventHandler != null)
                        {
                            completedEventHandler();
                        }
                    }
                };

                addRecurrenceToScheduleTask.Completed += addRecurrenceToScheduleCompletedCallback;

                addRecurrenceToScheduleTask.Enqueue();
            }
        }

        /// <summary>
        /// Moves a time that falls inside the daylight-saving gap, from the transition start to
        /// start plus delta in the local time zone, to one edge of that gap; times outside the gap
        /// are returned unchanged. For example, with a transition at 02:00 and a one-hour delta,
        /// 02:30 becomes 02:00 for AdjustToStart and 03:00 for AdjustToEnd.
        /// </summary>
        private static DateTime DaylightSavingsStartAdjustTime(DateTime time, DaylightTimeAdjust adjust)
        {
            DateTime result = time;

            TimeZone currentTimeZone = TimeZone.CurrentTimeZone;
            // The transitions are taken for the year of the given time, so each time is checked
            // against its own year.
            DaylightTime daylight = currentTimeZone.GetDaylightChanges(time.Year);
            DateTime daylightStart = daylight.Start;
            // The window end is derived from Start plus Delta, not from the year's End, so only
            // the interval right after daylight time begins is affected and the end-of-daylight
            // transition is never examined.
            DateTime daylightEnd = daylight.Start.Add(daylight.Delta);

            // Both bounds are inclusive, so a time exactly at either edge is also moved to the
            // chosen edge.
            if ((time >= daylightStart) && (time <= daylightEnd))
            {
                if (adjust == DaylightTimeAdjust.AdjustToStart)
                {
                    result = daylightStart;
                }
                else
                {
                    result = daylightEnd;
                }
            }

            return result;
        }

        /// <summary>
        /// Builds special days from the id, the name, the day as a local file time, and the group
        /// name; each record becomes one entry in table order.
        /// </summary>
        private List<SpecialDay> LoadSpecialDays(List<Record> table)
        {
            List<SpecialDay> specialDayEntries = new List<SpecialDay>();

            foreach (Record record in table)
            {
                
                SpecialDay specialDay = new SpecialDay();
                specialDay.Id = Convert.ToInt32(record.Columns[0]);
                specialDay.Name = record.Columns[1];
                specialDay.Day = DateTime.FromFileTime(Convert.ToInt64(record.Columns[2]));
                specialDay.CategoryName = record.Columns[3];

                // Store it
                specialDayEntries.Add(specialDay);
            }

            return specialDayEntries;
        }
    }
}
