/*
 * Runs a scheduling service in which every public request becomes a task that is queued on one
 * task queue and handled there. Configuration changes are batched: each request is parked in
 * PendingScheduleActions, applied when no file write is in flight, and written as a whole-model
 * snapshot to the XML cache through XmlStorer. Its task completes only when that write finishes.
 * Reads are answered from the resource tree, the logical schedule entries and the special-day
 * categories, and runtime entries are resolved on demand. Start-up passes through an optional
 * start delay and, when a peer session is given, through RedundancyManager events and peer run
 * states that decide whether the runtime transitions manager runs on this server.
 */
namespace Torleren.Platform.Scheduling
{
   using Torleren.Platform.Logging;
   using Torleren.Platform.PSI;
   using Torleren.Platform.Scheduling.Definitions;
   using Torleren.Platform.Scheduling.Interfaces;
   using System;
   using System.Collections.Generic;
   using System.Diagnostics;
   using System.IO;
   using System.Reflection;
   using System.Xml;
   using System.Xml.Schema;

   using Torleren.Platform.Scheduling.Serialization.V1;
   using Torleren.Platform.Tasks;
   using Torleren.Platform.Xml;
   using Torleren.Platform.Transport;

   /// <summary>
   /// Implements IScheduler. The public methods only build a task bound to a handler below, so
   /// callers must Enqueue what they get back, as the internal PersistXml().Enqueue() calls do.
   /// </summary>
   public class Scheduler : IScheduler
   {
      #region Internal Types

      /// <summary>
      /// Parameterless callback handed to SynchroniseIfRedundant, which invokes it only while a
      /// RedundancyManager exists, so the lambdas passed in may dereference _redundancyManager
      /// directly.
      /// </summary>
      private delegate void SynchroniseIfRedundantDelegate();
      #endregion

      #region Fields
      /// <summary>
      /// Manifest resource name of the embedded XSD that XmlCacheSchema loads; that schema is
      /// passed to the XmlStorer built by the first Create overload.
      /// </summary>
      private const string SchemaName = "Torleren.Platform.Scheduling.XMLSchedulingSchema.xsd";
      /// <summary>
      /// The first two strings prefix log lines about runtime start or stop and about redundancy;
      /// ComponentNameScheduler is the Logger category for scheduler messages.
      /// </summary>
      public static readonly string ComponentNameRTM = "Runtime Transition Manager:";
      public static readonly string ComponentNameRedundancy = "Scheduler Redundancy:";
      public static readonly string ComponentNameScheduler = "Scheduler";
      /// <summary>
      /// Zero means no start delay; Start arms a timer only when _startDelay is positive.
      /// </summary>
      private const long DefaultStartDelay = 0;

      /// <summary>
      /// Filled on the first read of XmlCacheSchema and then shared, being static, by every
      /// scheduler in the process.
      /// </summary>
      private static XmlSchema _xmlCacheSchema = null;

      private ITaskQueue _taskQueue;
      /// <summary>
      /// One tree, handed to the resolver, the runtime transitions manager and any
      /// RedundancyManager, so a resource added or removed here is seen by all of them.
      /// </summary>
      private ResourceTree _resourceTree = new ResourceTree();
      private ScheduleEntriesResolver _scheduleEntriesResolver;
      /// <summary>
      /// Runs the actual state transitions; Start(ITask) and OnPeerStatusReceived decide when it
      /// starts, while Stop and the standby branch of OnPeerStatusReceived stop it.
      /// </summary>
      private RuntimeTransitionsManager _runtimeTransitionsManager;
      /// <summary>
      /// Null unless StartSynchronisation received both a server and a session; many paths test it
      /// to choose between stand-alone and redundant behaviour.
      /// </summary>
      private RedundancyManager _redundancyManager;
      /// <summary>
      /// Delay in seconds, as it is passed to AddSeconds.
      /// </summary>
      private long _startDelay;
      /// <summary>
      /// UTC deadline fixed in the constructor, so the delay counts from construction, not from the
      /// first Start call.
      /// </summary>
      private DateTime _startDelayTime;
      /// <summary>
      /// One-shot timer that calls back into Start when the delay ends; while it is non-null,
      /// further calls to Start() arm nothing new.
      /// </summary>
      private TimerTask _startDelayTask;
      /// <summary>
      /// True until Start(ITask) first runs; Stop uses it to tell a cancelled delayed start apart
      /// from a timer that has already fired.
      /// </summary>
      private bool _isInStartDelay = true;
      #endregion

      #region Events
      /// <summary>
      /// Raised with no arguments after the cache loads, after a purge, after peer notifications
      /// and after category or special-day changes that can alter schedule occurrences.
      /// </summary>
      public event ScheduleEntriesListChangedEventHandler ScheduleEntriesListChanged;
      public event SpecialDaysListChangedEventHandler SpecialDaysListChanged;
      public event ResourceAddedEventHandler ResourceAdded;
      public event ResourceDeletedEventHandler ResourceDeleted;
      public event DefaultStateChangedEventHandler DefaultStateChanged;
      public event StateAddedEventHandler StateAdded;
      public event StateDeletedEventHandler StateDeleted;
      public event StateModifiedEventHandler StateModified;
      public virtual event LogMessageReceivedEventHandler LogMessageReceived;
      public event ScheduleAddedEventHandler ScheduleAdded;
      public event ScheduleDeletedEventHandler ScheduleDeleted;
      public event ScheduleModifiedEventHandler ScheduleModified;
      #endregion

      #region Constructors

	  /// <summary>
	  /// Guards the one-time load of the embedded schema in XmlCacheSchema; static, so one monitor
	  /// serves all schedulers.
	  /// </summary>
	  private static readonly object _xmlSchedulingSchemaSyncObj = new Object();

      /// <summary>
      /// Builds a primary scheduler whose id generators all use server part 0. _startDelay still
      /// holds its default of 0 here, so _startDelayTime is simply the construction time.
      /// </summary>
      protected Scheduler( ITaskQueue taskQueue )
      {
         Identifier = SchedulerIdentifier.Primary;
         _taskQueue = taskQueue;
         // Both maps are keyed by the request's ActionData. Pending holds requests not yet
         // applied, and Persisted holds requests already applied and waiting for the write that
         // includes them.
         PendingScheduleActions = new Dictionary<ActionData, ITask>();
         ScheduleActionsPersisted = new Dictionary<ActionData, ITask>();

         LogicalScheduleEntries = new ScheduleConfigEntries(new UniqueSequenceNumberGenerator(0, 0));
         SpecialDayCategories = new SpecialDayCategories(new UniqueSequenceNumberGenerator(0, 0));
         // SpecialDaysIdGenerator is a static on SpecialDayCategory, so whichever scheduler was
         // constructed last sets it for every instance.
         SpecialDayCategory.SpecialDaysIdGenerator = new UniqueSequenceNumberGenerator(0, 0);

         _startDelayTime = DateTime.UtcNow.AddSeconds(_startDelay);
      }

      protected Scheduler( ITaskQueue taskQueue, bool isPrimary )
         : this(taskQueue, isPrimary, DefaultStartDelay)
      { }

      /// <summary>
      /// Identifier picks primary or standby and is cast to int (0 or 1) as the server part of
      /// every id generator. BuildXmlScheduling later splits each id back into that server part and
      /// a sequence part with GetSequentialNumberParts.
      /// </summary>
      protected Scheduler( ITaskQueue taskQueue, bool isPrimary, long startDelay )
      {
         Identifier = isPrimary ? SchedulerIdentifier.Primary : SchedulerIdentifier.Standby;
         _taskQueue = taskQueue;
         PendingScheduleActions = new Dictionary<ActionData, ITask>();
         ScheduleActionsPersisted = new Dictionary<ActionData, ITask>();

         LogicalScheduleEntries = new ScheduleConfigEntries(new UniqueSequenceNumberGenerator((int)Identifier, 0));

         SpecialDayCategory.SpecialDaysIdGenerator = new UniqueSequenceNumberGenerator((int)Identifier, 0);
         SpecialDayCategories = new SpecialDayCategories(new UniqueSequenceNumberGenerator((int)Identifier, 0));

         // Both helpers receive this scheduler and the shared tree. The resolver serves runtime
         // schedule queries, and the transitions manager runs on the same task queue.
         _scheduleEntriesResolver = new ScheduleEntriesResolver(_resourceTree, this);
         _runtimeTransitionsManager = new RuntimeTransitionsManager(taskQueue, _resourceTree, this);

         _startDelay = startDelay;
         // Example: a startDelay of 30 with construction at 10:00:00 UTC gives a deadline of
         // 10:00:30, so a Start call at 10:00:12 arms an 18000 ms timer.
         _startDelayTime = DateTime.UtcNow.AddSeconds(_startDelay);
      }

      #endregion

      #region Properties
      public ITaskQueue TaskQueue
      {
         get { return _taskQueue; }
      }

      /// <summary>
      /// Set only by the Create overload that takes a persist path. While it is null, Initialise
      /// and Deinitialise do nothing, and configuration requests end with PersistError.
      /// </summary>
      public XmlStorer<XmlScheduling> XmlCache { get; set; }

      /// <summary>
      /// Configuration schedule entries keyed by schedule id. Entries marked deleted can stay here,
      /// which is why reads may use GetNonDeletedValues and PurgeSchedulingFile calls PurgeDeleted.
      /// </summary>
      public ScheduleConfigEntries LogicalScheduleEntries { get; private set; }

      public SpecialDayCategories SpecialDayCategories { get; private set; }

      /// <summary>
      /// Set only after XmlScheduleReadCompleted has applied a valid cache. Until then, AddState
      /// and AddResource are applied immediately instead of being batched.
      /// </summary>
      public bool ScheduleLoaded { get; private set; }

      public ResourceTree ResourceTree
      {
         get { return _resourceTree; }
      }

      public SchedulerIdentifier Identifier { get; private set; }

      public RedundancyManager RedundancyManager
      {
         get { return _redundancyManager; }
      }

      /// <summary>
      /// Loads the embedded XSD on first use and keeps it in the static field; the lock runs the
      /// load under one monitor shared by all schedulers.
      /// </summary>
      public static XmlSchema XmlCacheSchema
      {
         get
         {
            if ( _xmlCacheSchema == null )
            {
               lock( _xmlSchedulingSchemaSyncObj )
               {
                  // Get the current assembly.
                  Assembly currentAssembly = Assembly.GetExecutingAssembly();

                  // GetManifestResourceStream returns null when no resource has this name, so
                  // SchemaName must match the embedded file's resource name exactly.
                  Stream xsdStream = currentAssembly.GetManifestResourceStream(SchemaName);

                  _xmlCacheSchema = XmlSchema.Read(new XmlTextReader(xsdStream), null);
               }
            }

            return _xmlCacheSchema;
         }
      }

      /// <summary>
      /// Requests queued since the last batch started; PersistXmlScheduling drains it only when
      /// ScheduleActionsPersisted is empty.
      /// </summary>
      private Dictionary<ActionData, ITask> PendingScheduleActions { get; set; }

      /// <summary>
      /// Requests already applied and waiting for the write that includes them. While it is
      /// non-empty, PersistXmlScheduling holds back the next batch; XmlSchedulePersistCompleted
      /// completes and clears it.
      /// </summary>
      private Dictionary<ActionData, ITask> ScheduleActionsPersisted { get; set; }


      #endregion

      /// <summary>
      /// The only factory that attaches an XmlStorer, built with the embedded schema, the given
      /// file path and its own task queue; the other two overloads leave XmlCache null.
      /// </summary>
      public static IScheduler Create(ITaskQueue schedulerTaskQueue, bool isPrimary, long startDelay, ITaskQueue xmlStorerTaskQueue, string persistFilePath)
      {
         var scheduler = new Scheduler(schedulerTaskQueue, isPrimary, startDelay)
                              {
                                 XmlCache = 
                                    new XmlStorer<XmlScheduling>(xmlStorerTaskQueue, XmlCacheSchema, persistFilePath)
                              };
         return scheduler;
      }

      public static IScheduler Create(ITaskQueue schedulerTaskQueue, bool isPrimary, long startDelay)
      {
         var scheduler = new Scheduler(schedulerTaskQueue, isPrimary, startDelay);

         return scheduler;
      }

      public static IScheduler Create(ITaskQueue schedulerTaskQueue, bool isPrimary)
      {
         var scheduler = new Scheduler(schedulerTaskQueue, isPrimary);

         return scheduler;
      }

      #region IScheduler
      /// <summary>
      /// Once enqueued, the handler reads the cache file and keeps this task open until the loaded
      /// data has been applied; without an XmlCache the handler does nothing.
      /// </summary>
      public virtual Task Initialise()
      {
         return new Task(_taskQueue, Initialise);
      }

      /// <summary>
      /// Once enqueued, the handler flushes any pending batch and keeps this task open until the
      /// storer reports that it has stopped.
      /// </summary>
      public virtual Task Deinitialise()
      {
         return new Task(_taskQueue, Deinitialise);
      }

      /// <summary>
      /// Handled on the queue. With both a server and a session, a RedundancyManager is created and
      /// start-up waits on its events; otherwise the scheduler purges deleted items and starts
      /// alone.
      /// </summary>
      public virtual Task<StartSynchronisationData> StartSynchronisation( 
         Torleren.Platform.Transport.IServer server, 
         Torleren.Platform.Transport.ISession redundantSession,
         bool isPrimary
      )
      {
         return new Task<StartSynchronisationData>(
            new StartSynchronisationData(server, redundantSession, isPrimary), 
            _taskQueue, 
            StartSynchronisation);
      }

      /// <summary>
      /// Stops transitions and any delayed start, then detaches and drops the RedundancyManager if
      /// one exists.
      /// </summary>
      public virtual Task<StopSynchronisationData> StopSynchronisation()
      {
         return new Task<StopSynchronisationData>(new StopSynchronisationData(), _taskQueue, StopSynchronisation);
      }

      /// <summary>
      /// A bare write request; it joins the current batch and completes when that batch's write
      /// finishes.
      /// </summary>
      public virtual Task<PersistXmlData> PersistXml()
      {
         return new Task<PersistXmlData>(new PersistXmlData(), _taskQueue, PersistXml);
      }

      /// <summary>
      /// Completes after the batch write that includes it. The new id is then in
      /// AddScheduleData.ScheduleId, which is -1 when a timestamp is out of range.
      /// </summary>
      public virtual Task<AddScheduleData, int> AddSchedule(string resource, string state, Timestamp start, Timestamp end, string description)
      {
         return new Task<AddScheduleData, int>(
            new AddScheduleData(resource, state, start, end, description), 
            0, 
            _taskQueue, 
            ConfigurationAction);
      }

      /// <summary>
      /// Packs the arguments into SetRecurrenceData. ProcessSetRecurrence later casts the int
      /// fields to Recurrence enums, and a rejected combination ends as InvalidRecurrence rather
      /// than as an exception.
      /// </summary>
      public virtual Task<SetRecurrenceData, int> SetRecurrence(
         int scheduleId, 
         int recurrenceFrequency, 
         int interval, 
         int dayOfWeek, 
         int daysOfWeekMask, 
         int maxRecurrences, 
         Timestamp recursUntil, 
         int dayOrdinal,
         int dayOfMonth,
         int monthOfYear,
         int specialDaysIncluded,
         string specialDaysCategories
      )
      {
         var setRecurrenceData = new SetRecurrenceData();
         setRecurrenceData.ScheduleId = scheduleId;
         setRecurrenceData.RecurrenceFrequency = recurrenceFrequency;
         setRecurrenceData.Interval = interval;
         setRecurrenceData.DayOfWeek = dayOfWeek;
         setRecurrenceData.DayOfWeekMask = daysOfWeekMask;
         setRecurrenceData.MaxRecurrences = maxRecurrences;
         setRecurrenceData.RecursUntil = recursUntil;
         setRecurrenceData.DayOrdinal = dayOrdinal;
         setRecurrenceData.DayOfMonth = dayOfMonth;
         setRecurrenceData.MonthOfYear = monthOfYear;
         setRecurrenceData.SpecialDaysIncluded = specialDaysIncluded;
         setRecurrenceData.SpecialDaysCategories = specialDaysCategories;

         return new Task<SetRecurrenceData, int>(setRecurrenceData, 0, _taskQueue, ConfigurationAction);
      }

      public virtual Task<ModifyScheduleData, int> ModifySchedule(int scheduleId, string state, Timestamp start, Timestamp end, string description)
      {
         return new Task<ModifyScheduleData, int>(new ModifyScheduleData(scheduleId, state, start, end, description), 0, _taskQueue, ConfigurationAction);
      }

      public virtual Task<DeleteScheduleData, int> DeleteSchedule(int scheduleId)
      {
         return new Task<DeleteScheduleData, int>(new DeleteScheduleData(scheduleId), 0, _taskQueue, ConfigurationAction);
      }

      /// <summary>
      /// Read-only query answered from memory on the queue; it is not batched with configuration
      /// writes.
      /// </summary>
      public virtual Task<GetScheduleData> GetSchedules(ScheduleEntryType type, bool ignoreDeleted, string resourceName, Timestamp start, Timestamp end)
      {
         return new Task<GetScheduleData>(new GetScheduleData(type, ignoreDeleted, resourceName, start, end), _taskQueue, GetSchedules);
      }

      /// <summary>
      /// Column names for rows returned by GetSchedules with the Config type;
      /// GetRuntimeScheduleFieldNames gives those for the Runtime type.
      /// </summary>
      public String[] GetConfigScheduleFieldNames()
      {
         return ScheduleConfigEntry.FieldNames;
      }

      public String[] GetRuntimeScheduleFieldNames()
      {
         return ResolvedScheduleEntry.FieldNames;
      }

      public virtual Task<GetResourceNameData> GetResourceName(int scheduleId)
      {
         return new Task<GetResourceNameData>(new GetResourceNameData(scheduleId), _taskQueue, GetResourceName);
      }

      /// <summary>
      /// AddState and AddResource go through ConfigurationActionScheduleCheck. Before the cache has
      /// been loaded, that handler applies them at once without writing the file.
      /// </summary>
      public Task<AddStateData> AddState(string resource, string stateName, string preState, string description, int delay, IScheduleCommand entryCommand, IScheduleCommand continuousCommand, int frequency, int priority, int drmode)
      {
         return new Task<AddStateData>(new AddStateData(resource, stateName, preState, description, delay, entryCommand, continuousCommand, frequency, priority, drmode), _taskQueue, ConfigurationActionScheduleCheck);
      }

      /// <summary>
      /// Batched like other configuration changes; the state is removed only if the named resource
      /// exists.
      /// </summary>
      public Task<DeleteStateData> DeleteState(string resource, string state, int drMode)
      {
         return new Task<DeleteStateData>(new DeleteStateData(resource, state, drMode), _taskQueue, ConfigurationAction);
      }

      /// <summary>
      /// Uses the same data type as AddState, but its handler applies the change directly, with no
      /// batching and no file write of its own.
      /// </summary>
      public Task<AddStateData> ModifyState(string resource, string stateName, string preState, string description, int delay, IScheduleCommand entryCommand, IScheduleCommand continuousCommand, int frequency, int priority, int drmode)
      {
         return new Task<AddStateData>(new AddStateData(resource, stateName, preState, description, delay, entryCommand, continuousCommand, frequency, priority, drmode), _taskQueue, ModifyState);
      }

      /// <summary>
      /// The full name decides where in the tree the resource is placed; AddByFullName returns the
      /// new node, whose Parent is then read.
      /// </summary>
      public Task<AddResourceData> AddResource(string name, string description, string defaultState)
      {
         return new Task<AddResourceData>(new AddResourceData(name, description, defaultState), _taskQueue, ConfigurationActionScheduleCheck);
      }

      public Task<DeleteResourceData> DeleteResource(string name)
      {
         return new Task<DeleteResourceData>(new DeleteResourceData(name), _taskQueue, ConfigurationAction);
      }

      public Task<ModifyResourceData> ModifyResource(string name, string description, string defaultState)
      {
         return new Task<ModifyResourceData>(new ModifyResourceData(name, description, defaultState), _taskQueue, ConfigurationAction);
      }

      /// <summary>
      /// Completes after the batch write; on success the new category id is in CategoryId, which is
      /// otherwise -1.
      /// </summary>
      public Task<AddCategoryData, int> AddCategory(string name)
      {
         return new Task<AddCategoryData, int>(new AddCategoryData(name), _taskQueue, ConfigurationAction);
      }

      public Task<ModifyCategoryData, int> ModifyCategory(int id, string newName)
      {
         return new Task<ModifyCategoryData, int>(new ModifyCategoryData(id, newName), _taskQueue, ConfigurationAction);
      }

      public Task<DeleteCategoryData, int> DeleteCategory(int id)
      {
         return new Task<DeleteCategoryData, int>(new DeleteCategoryData(id), _taskQueue, ConfigurationAction);
      }

      public Task<GetCategoryData> GetCategories(bool ignoreDeleted)
      {
         return new Task<GetCategoryData>(new GetCategoryData(ignoreDeleted), _taskQueue, GetCategories);
      }

      public String[] GetCategoryFieldNames()
      {
         return SpecialDayCategory.FieldNames;
      }

      /// <summary>
      /// The special day is added to the category with the given id; an unknown id gives
      /// UnknownKey.
      /// </summary>
      public Task<AddSpecialDayData, int> AddSpecialDay(int categoryId, string name, Timestamp day)
      {
         return new Task<AddSpecialDayData, int>(new AddSpecialDayData(categoryId, name, day), _taskQueue, ConfigurationAction);
      }

      public Task<ModifySpecialDayData, int> ModifySpecialDay(int id, string name)
      {
         return new Task<ModifySpecialDayData, int>(new ModifySpecialDayData(id, name), _taskQueue, ConfigurationAction);
      }

      public Task<DeleteSpecialDayData, int> DeleteSpecialDay(int id)
      {
         return new Task<DeleteSpecialDayData, int>(new DeleteSpecialDayData(id), _taskQueue, ConfigurationAction);
      }

      public Task<GetSpecialDayData> GetSpecialDays(bool ignoreDeleted)
      {
         return new Task<GetSpecialDayData>(new GetSpecialDayData(ignoreDeleted), _taskQueue, GetSpecialDays);
      }

      public String[] GetSpecialDayFieldNames()
      {
         return SpecialDay.FieldNames;
      }

      /// <summary>
      /// The property change is stamped with the current time and sent to a linked peer as an
      /// operating-mode change.
      /// </summary>
      public virtual Task<SetResourcePropertyData, int> SetResourceProperty(string resourceName, string fieldName, string fieldValue)
      {
         return new Task<SetResourcePropertyData, int>(new SetResourcePropertyData(resourceName, fieldName, fieldValue), 0, _taskQueue, ConfigurationAction);
      }

      /// <summary>
      /// For the field "state", the value may have to come from the peer server, so this task can
      /// complete later and asynchronously.
      /// </summary>
      public virtual Task<GetResourcePropertyData, int> GetResourceProperty(string resourceName, string fieldName)
      {
         return new Task<GetResourcePropertyData, int>(new GetResourcePropertyData(resourceName, fieldName), 0, _taskQueue, GetResourceProperty);
      }

      /// <summary>
      /// Returns the cache file's last write time; nothing is filled in when no cache is attached.
      /// </summary>
      public virtual Task<GetSchedulingFileDiskTimeData> GetSchedulingFileDiskTime()
      {
         return new Task<GetSchedulingFileDiskTimeData>(new GetSchedulingFileDiskTimeData(), _taskQueue, GetSchedulingFileDiskTime);
      }

      #endregion

      #region Misc
      /// <summary>
      /// Appends a newline, raises LogMessageReceived through OnLogMessage, and then writes the
      /// same text to Logger as information under the scheduler category.
      /// </summary>
      internal void LogMessage(string message)
      {
         message += "\n";
         OnLogMessage(message);
         Logger.Write(message, 0, TraceEventType.Information, ComponentNameScheduler);
      }
      #endregion

      #region Private members

      private void Initialise(Task task)
      {
         if (XmlCache != null)
         {
            // Read the cache file using the Xml Storer asynchronously
            var loadData = new XmlScheduling()
                              {
                                 ResourceSchedules = new XmlResourceScheduleCollection(),
                                 SpecialDayCategories = new XmlSpecialDayCategoryCollection()
                              };

            // Keeps the Initialise task open until the asynchronous read has been applied and the
            // callback calls Complete.
            task.CompleteManually = true;
            var readTask = XmlCache.Read(loadData);
            // The callback is registered on _taskQueue, so it runs as a scheduler task like every
            // other handler here.
            readTask.Completed.Register(_taskQueue, delegate(ITask completedTask)
            {
               XmlScheduleReadCompleted(completedTask);
               task.Complete();
            });
            readTask.Enqueue();
         }
      }

      private void Deinitialise(Task task)
      {
         if (XmlCache != null)
         {
            // Flushes any pending batch (when no write is in flight) before stopping the storer,
            // so queued changes reach it before Stop.
            PersistXmlScheduling();

            task.CompleteManually = true;
            var persistTask = XmlCache.Stop();
            persistTask.Completed.Register(_taskQueue, delegate(ITask writeTask)
                                     {
                                        task.Complete();
                                     });
            persistTask.Enqueue();
         }
      }

      //This is used at the start of synch to wipe out that pre sync scheduling file
      //If i do not wipe out the sch file, then after the server starts up with the sch file, altered during sync, effective time if StartTime has
      //a problem.  
      private void PurgeSchedulingFile()
      {
         // Deleted special days are purged category by category while their categories are still
         // present; deleted categories are purged last.
         LogicalScheduleEntries.PurgeDeleted();
         foreach (var category in SpecialDayCategories)
         {
            category.SpecialDays.PurgeDeleted();
         }
         SpecialDayCategories.PurgeDeleted();
         // The purge changes only memory; this queued write puts the purged model into the file.
         PersistXml().Enqueue();
         var handler = ScheduleEntriesListChanged;
         if (handler != null)
         {
            handler();
         }
      }

      private void StartSynchronisation(Task<StartSynchronisationData> task)
      {
         // Both are needed to reach the peer; if either one is missing, the scheduler runs
         // stand-alone.
         if (task.Prop1.Server != null && task.Prop1.RedundantSession != null)
         {
            // The manager receives the live entries, tree, categories and transitions manager, so
            // changes from the peer act directly on this scheduler's model.
            _redundancyManager = new RedundancyManager(Identifier, LogicalScheduleEntries, ResourceTree, SpecialDayCategories, _runtimeTransitionsManager, _taskQueue, task.Prop1.Server, task.Prop1.RedundantSession);
            _redundancyManager.RedundancyFailed += OnRedundancyFailed;
            _redundancyManager.SynchronisationStarted += OnSynchronisationStarted;
            _redundancyManager.SynchronisationCompleted += OnSynchronisationCompleted;
            _redundancyManager.SynchronisationNotificationCompleted += OnSynchronisationNotificationCompleted;
            _redundancyManager.PeerStatusReceived += OnPeerStatusReceived;
            _redundancyManager.ResourceRuntimeInfoReceived += OnResourceRuntimeInfoReceived;
            // From here, start-up is driven by the manager's events: SynchronisationStarted,
            // SynchronisationCompleted and RedundancyFailed each end in Start.
            _redundancyManager.Initialise();
         }
         else
         {
            // Stand-alone path: drop deleted items, write the file, then start through the
            // start-delay gate.
            PurgeSchedulingFile();
            Start();
         }
      }

      private void StopSynchronisation(Task<StopSynchronisationData> task)
      {
         // Stops first, so neither a delayed start nor running transitions outlive the manager
         // whose events are unhooked below.
         Stop();
         if (_redundancyManager != null)
         {
            _redundancyManager.RedundancyFailed -= OnRedundancyFailed;
            _redundancyManager.SynchronisationStarted -= OnSynchronisationStarted;
            _redundancyManager.SynchronisationCompleted -= OnSynchronisationCompleted;
            _redundancyManager.SynchronisationNotificationCompleted -= OnSynchronisationNotificationCompleted;
            _redundancyManager.PeerStatusReceived -= OnPeerStatusReceived;
            _redundancyManager.Uninitialise();
            _redundancyManager = null;
            // Queues a write of the current model once the manager has been released.
            PersistXml().Enqueue();
         }
      }
      /// <summary>
      /// A failed peer link still goes through Start. Because _redundancyManager remains set,
      /// Start(ITask) sends a peer status request rather than starting the transitions directly.
      /// </summary>
      private void OnRedundancyFailed( RedundancyFailedReason failureReason )
      {
         LogMessage(String.Format("{0} Synchronisation stopped due to {1} at {2} local time", ComponentNameRedundancy, failureReason.ToString(), DateTime.Now));
         LogMessage(String.Format("{0} Sync status = {1}, Peer  Sync status = {2}", ComponentNameRedundancy, _redundancyManager.SynchronisationStatus, _redundancyManager.PeerSynchronisationStatus));
         Start();
      }

      private void OnSynchronisationStarted(SchedulerIdentifier idendifier)
      {
         // The identifier is compared with this scheduler's own to label whether the local server
         // or the peer began the synchronisation.
         LogMessage(String.Format("{0} Synchronisation initiated from the {1} server at {2} local time", ComponentNameRedundancy, (idendifier == Identifier ? "Local" : "Peer"), DateTime.Now));
         LogMessage(String.Format("{0} Sync status = {1}, Peer  Sync status = {2}", ComponentNameRedundancy, _redundancyManager.SynchronisationStatus, _redundancyManager.PeerSynchronisationStatus));
         Start();
      }

      /// <summary>
      /// When both sides report SyncPending, the scheduling file is purged before Start runs the
      /// usual delay and peer-status path.
      /// </summary>
      private void OnSynchronisationCompleted(SchedulerIdentifier idendifier)
      {
         LogMessage(String.Format("{0} Synchronisation Completed for the {1} server at {2} local time", ComponentNameRedundancy, (idendifier == Identifier ? "Local" : "Peer"), DateTime.Now));
         LogMessage(String.Format("{0} Sync status = {1}, Peer  Sync status = {2}", ComponentNameRedundancy, _redundancyManager.SynchronisationStatus, _redundancyManager.PeerSynchronisationStatus));

         //Makes sure that the scheduling file content is actually 
         //synchronised when the synchronisation is finished on both servers.
         if (_redundancyManager.SynchronisationStatus == RedundancyManager.SynchronisationStages.SyncPending && 
             _redundancyManager.PeerSynchronisationStatus == RedundancyManager.SynchronisationStages.SyncPending)
         {
            PurgeSchedulingFile();
         }
         Start();
      }

      /// <summary>
      /// Called when the manager reports a notification round as done: the model is written and
      /// schedule-list listeners are refreshed.
      /// </summary>
      private void OnSynchronisationNotificationCompleted()
      {
         PersistXml().Enqueue();
         var handler = ScheduleEntriesListChanged;
         if (handler != null)
         {
            handler();
         }
      }

      /// <summary>
      /// Start gate. With a positive delay not yet over, it arms a TimerTask for the remaining
      /// time, rounded up to whole milliseconds, whose callback is Start; a second call while that
      /// timer exists does nothing. Once the deadline has passed, or when no delay is set,
      /// Start(ITask) runs at once. Example: 7.2 ms remaining gives an 8 ms timer.
      /// </summary>
      private void Start()
      {
         if (_startDelay > 0 && _isInStartDelay)
         {
            DateTime currentTime = DateTime.UtcNow;
            // Time left until the deadline; it is zero or negative once the delay has run out.
            double delay = (_startDelayTime - currentTime).TotalMilliseconds;
            if (delay > 0)
            {
               if (_startDelayTask == null)
               {
                  // Created only once per delay, so repeated Start calls (for example from several
                  // redundancy events) do not stack timers.
                  _startDelayTask = new TimerTask((int) Math.Ceiling(delay), -1, _taskQueue, Start);

                  DateTime localTime = DateTime.Now;
                  LogMessage(String.Format("{0} Start delayed for {1} ms at {2} local time", ComponentNameRTM, (int) Math.Ceiling(delay), localTime));
               }
            }
            else
            {
               // The deadline has already passed, so the delay phase ends right away.
               Start(null);
            }
         }
         else
         {
            Start(null);
         }
      }

      /// <summary>
      /// Ends the delay phase for good. With a peer, the decision to run is handed to
      /// OnPeerStatusReceived through a status request; alone, the transitions manager starts at
      /// once.
      /// </summary>
      private void Start(ITask task)
      {
         _isInStartDelay = false;
         if (_redundancyManager != null)
         {
            _redundancyManager.SendPeerStatusRequest();
         }
         else
         {
            _runtimeTransitionsManager.Start();
            DateTime localTime = DateTime.Now;
            LogMessage(String.Format("{0} Started at {1} local time", Scheduler.ComponentNameRTM, localTime));
         }
      }
      /// <summary>
      /// Decides from the peer's reported state whether this side runs. If local transitions are
      /// stopped: a stopped peer lets only the primary start, and only when neither side is
      /// mid-sync; an unknown peer lets either side start when both report SyncPending; a started
      /// peer keeps this side stopped. If local transitions are not stopped, only a standby that
      /// sees a started peer stops itself. Example: a standby with local Started and peer Started
      /// stops.
      /// </summary>
      private void OnPeerStatusReceived(RunState peerState)
      {
         LogMessage(String.Format("{0} OnPeerStatusReceived: Sync status = {1}, Peer  Sync status = {2}, Peer State = {3}", new Object[] { ComponentNameRedundancy, _redundancyManager.SynchronisationStatus, _redundancyManager.PeerSynchronisationStatus, peerState }));
         if (_runtimeTransitionsManager.State == RunState.Stopped)
         {
            bool bStart = false;
            if (peerState == RunState.Stopped)
            {
               if (_redundancyManager.SynchronisationStatus != RedundancyManager.SynchronisationStages.SyncInProgress && 
                   _redundancyManager.PeerSynchronisationStatus != RedundancyManager.SynchronisationStages.SyncInProgress && 
                   Identifier == SchedulerIdentifier.Primary)
               {
                  bStart = true;
               }
            }
            else if (peerState == RunState.Unknown )
            {
               //if primary and sync is stopped AND if secondary and sync is stopped
               if (_redundancyManager.SynchronisationStatus == RedundancyManager.SynchronisationStages.SyncPending && 
                   _redundancyManager.PeerSynchronisationStatus == RedundancyManager.SynchronisationStages.SyncPending)
               {
                  bStart = true;
               }
            }
   
            if (bStart)
            {
               _runtimeTransitionsManager.Start();
               DateTime localTime = DateTime.Now;
               LogMessage(String.Format("{0} Started at {1} local time", Scheduler.ComponentNameRTM, localTime));
            }
         }
         else if ( peerState == RunState.Started && 
                   Identifier == SchedulerIdentifier.Standby)
         {
            // A started primary is left alone here; only the standby steps down when both sides
            // are running.
            _runtimeTransitionsManager.Stop();
            DateTime localTime = DateTime.Now;
            LogMessage(String.Format("{0} Stopped at {1} local time", Scheduler.ComponentNameRTM, localTime));
         }

      }

      /// <summary>
      /// Cancels a pending delayed start, logging it only if the delay had not yet ended, and stops
      /// running transitions. _isInStartDelay is left unchanged.
      /// </summary>
      private void Stop()
      {
         if (_startDelay > 0 && _startDelayTask != null)
         {
            _startDelayTask.Stop();
            _startDelayTask.Dispose();
            _startDelayTask = null;

            DateTime localTime = DateTime.Now;
            if (_isInStartDelay)
            {
               LogMessage(String.Format("{0} Delayed start cancelled at {1} local time", ComponentNameRTM, localTime));
            }
         }

         if (_runtimeTransitionsManager.State == RunState.Started)
         {
            _runtimeTransitionsManager.Stop();
            DateTime localTime = DateTime.Now;
            LogMessage(String.Format("{0} Stopped at {1} local time", Scheduler.ComponentNameRTM, localTime));
         }
      }

      private void PersistXml(Task<PersistXmlData> task)
      {
         if (XmlCache != null)
         {
            task.CompleteManually = true;
            // The shared logging case in InvokeProcessAction records it in
            // ScheduleActionsPersisted, so the write's completion completes it.
            PendingScheduleActions[task.Prop1] = task;

            PersistXmlScheduling();
         }
         else
         {
            // Without a cache the task is not set for manual completion, so it ends with
            // PersistError.
            task.Prop1.Result = Error.PersistError;
         }
      }

      /// <summary>
      /// Answers one resource field. The field "state" (in any case) comes from the running
      /// transitions manager, or from the peer when the local manager is stopped; any other field
      /// is read from the resource itself. A null or unknown resource name gives UnknownResource,
      /// and a null field value gives InvalidResourceProperty.
      /// </summary>
      private void GetResourceProperty(Task<GetResourcePropertyData, int> task)
      {
         if (task.Prop1.ResourceName != null)
         {
            Resource thisResource = _resourceTree.FindByFullName(task.Prop1.ResourceName);
            if (thisResource != null)
            {
               String fieldValue = null;

               if (String.Compare("state", task.Prop1.FieldName, true) == 0)
               {
                  if (_runtimeTransitionsManager.State == RunState.Started)
                  {
                     fieldValue = _runtimeTransitionsManager.GetCurrentState(thisResource);
                  }
                  else
                  {
                     // On this path fieldValue stays null, so Result is set to
                     // InvalidResourceProperty below. When the peer answers,
                     // OnResourceRuntimeInfoReceived overwrites Result before completing the task;
                     // with no manager, the task ends with InvalidResourceProperty.
                     GetResourceCurrentStateFromPeerServer(thisResource, task);
                  }
               }
               else
               {
                  fieldValue = thisResource.GetfieldData(task.Prop1.FieldName);
               }

               if (fieldValue != null)
               {
                  task.Prop1.FieldValue = fieldValue;
               }
               else
               {
                  task.Prop1.Result = Error.InvalidResourceProperty;
               }
            }
            else
            {
               task.Prop1.Result = Error.UnknownResource;
            }
         }
         else
         {
            task.Prop1.Result = Error.UnknownResource;
         }

         // A task waiting on the peer is logged by OnResourceRuntimeInfoReceived once the answer
         // arrives, not here.
         if (task.CompleteManually == false)
         {
            Logger.Write(String.Format("Scheduler:Processing action, {0}", task.Prop1.ToString()), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
         }
      }

      /// <summary>
      /// Acts only while a peer link exists. Manual completion is set before sending, so the task
      /// stays open until OnResourceRuntimeInfoReceived or HandleAsyncMessageDisconnect completes
      /// it.
      /// </summary>
      private void GetResourceCurrentStateFromPeerServer(Resource resource, Task<GetResourcePropertyData, int> task)
      {
         if (_redundancyManager != null)
         {
            task.CompleteManually = true;
            if (_redundancyManager.SendResourceRuntimeInfoRequest(resource, task, HandleAsyncMessageDisconnect) == false)
            {
               task.Prop1.Result = Error.PeerServerNotAvailable;
               Logger.Write(String.Format("Scheduler:Processing action, {0}", task.Prop1.ToString()), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
               task.Complete();
            }
         }
      }

      /// <summary>
      /// The peer's reply carries back the task it answers. Only GetResourceProperty tasks are
      /// handled: the requested field name is looked up among the returned fields, and a missing
      /// field gives GeneralError and an error log.
      /// </summary>
      private void OnResourceRuntimeInfoReceived(ITask task, Dictionary<string, IConvertible> fields)
      {
         if (task is Task<GetResourcePropertyData, int>)
         {
            Task<GetResourcePropertyData, int> getResourcePropertyTask = task as Task<GetResourcePropertyData, int>;
            IConvertible resourceProperty = null;
            if (fields.TryGetValue(getResourcePropertyTask.Prop1.FieldName, out resourceProperty))
            {
               getResourcePropertyTask.Prop1.FieldValue = resourceProperty.ToString();
               getResourcePropertyTask.Prop1.Result = Error.NoError;
            }
            else
            {
               getResourcePropertyTask.Prop1.Result = Error.GeneralError;
               Logger.Write(String.Format("Equipment:{0}, The propery \"{1}\" was not returned by the peer server", getResourcePropertyTask.Prop1.ResourceName, getResourcePropertyTask.Prop1.FieldName), 0, TraceEventType.Error, Scheduler.ComponentNameScheduler);
            }

            Logger.Write(String.Format("Scheduler:Processing action, {0}", getResourcePropertyTask.Prop1.ToString()), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
            getResourcePropertyTask.Complete();
         }
      }

      /// <summary>
      /// Called when the link drops before a reply arrives; the waiting task completes with
      /// GeneralError instead of staying open.
      /// </summary>
      private void HandleAsyncMessageDisconnect(ITask task)
      {
         if (task is Task<GetResourcePropertyData, int>)
         {
            Task<GetResourcePropertyData, int> getResourcePropertyTask = task as Task<GetResourcePropertyData, int>;
            getResourcePropertyTask.Prop1.Result = Error.GeneralError;
            getResourcePropertyTask.Complete();
         }
      }

      /// <summary>
      /// Dispatches on entry type. Config expands stored entries into their occurrences in the
      /// window, and Runtime resolves effective entries per resource; any other type gives an empty
      /// list and InvalidScheduleEntryType.
      /// </summary>
      private void GetSchedules(Task<GetScheduleData> task)
      {
         List<IFields> scheduleEntries;

         switch (task.Prop1.Type)
         {
            case ScheduleEntryType.Config:
               GetConfigScheduleEntries(task.Prop1.ResourceName, task.Prop1.Start, task.Prop1.End, task.Prop1.IgnoreDeleted, out scheduleEntries);
               task.Prop1.ScheduleEntries = scheduleEntries;
               break;

            case ScheduleEntryType.Runtime:
               GetRuntimeScheduleEntries(task.Prop1.ResourceName, task.Prop1.Start, task.Prop1.End, out scheduleEntries);
               task.Prop1.ScheduleEntries = scheduleEntries;
               break;

            default:
               task.Prop1.Result = Error.InvalidScheduleEntryType;
               task.Prop1.ScheduleEntries = new List<IFields>();
               break;
         }

         // ShouldLog avoids formatting the request text when information logging is off.
         if ( Logger.ShouldLog(0, TraceEventType.Information, ComponentNameScheduler) )
         {
            Logger.Write(String.Format("Scheduler:Processing action, {0}", task.Prop1.ToString()), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
         }
      }

      /// <summary>
      /// An empty resourceName selects every entry; otherwise each entry's full resource name is
      /// compared ignoring case. The entries are copied into a list before the loop, and each match
      /// contributes its occurrences between start and end, converted to IFields.
      /// </summary>
      private void GetConfigScheduleEntries(string resourceName, Timestamp start, Timestamp end, bool ignoreDeleted, out List<IFields> scheduleEntries)
      {
         scheduleEntries = new List<IFields>();

         List<ScheduleConfigEntry> logicalSchedule;
         if (ignoreDeleted)
         {
            logicalSchedule = new List<ScheduleConfigEntry>(LogicalScheduleEntries.GetNonDeletedValues());
         }
         else
         {
            logicalSchedule = new List<ScheduleConfigEntry>(LogicalScheduleEntries);
         }

         foreach (ScheduleConfigEntry scheduleEntry in logicalSchedule)
         {
            if (resourceName.Length == 0 || (resourceName.Length >= 0 && String.Compare(resourceName, scheduleEntry.Resource.FullName(), true) == 0))
            {
               scheduleEntries.AddRange(new IEnumerableHelpers.ConvertEnumerable<ScheduleConfigEntry, IFields>(scheduleEntry.GetOccurrences(start, end)));
            }
         }
      }

      /// <summary>
      /// A named resource yields only its own resolved entries, and an unknown name gives an empty
      /// list with no error. An empty name walks the whole tree top to bottom and resolves every
      /// resource.
      /// </summary>
      public void GetRuntimeScheduleEntries(string resourceName, Timestamp start, Timestamp end, out List<IFields> scheduleEntries)
      {
         scheduleEntries = new List<IFields>();

         if (resourceName.Length > 0)
         {
            Resource equipment = _resourceTree.FindByFullName(resourceName);
            if (equipment != null)
            {
               scheduleEntries.AddRange(new IEnumerableHelpers.ConvertEnumerable<ResolvedScheduleEntry, IFields>(_scheduleEntriesResolver.ResolveScheduleEntries(equipment, start, end)));
            }
         }
         else
         {
            foreach (Resource equipment in _resourceTree.IterateTopToBottom())
            {
               if (equipment != null)
               {
                  scheduleEntries.AddRange(new IEnumerableHelpers.ConvertEnumerable<ResolvedScheduleEntry, IFields>(_scheduleEntriesResolver.ResolveScheduleEntries(equipment, start, end)));
               }
            }
         }
      }

      /// <summary>
      /// Unknown ids give an empty name together with UnknownKey.
      /// </summary>
      public void GetResourceName(Task<GetResourceNameData> task)
      {
         ScheduleConfigEntry entry;
         LogicalScheduleEntries.TryGetValue(task.Prop1.ScheduleId, out entry);

         if (entry != null)
         {
            task.Prop1.ResourceName = entry.Resource.FullName();
         }
         else
         {
            task.Prop1.ResourceName = "";
            task.Prop1.Result = Error.UnknownKey;
         }

         Logger.Write(String.Format("Scheduler:Processing action, {0}", task.Prop1.ToString()), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
      }

      /// <summary>
      /// IgnoreDeleted is passed straight through, so deleted special days are included unless it
      /// is set.
      /// </summary>
      public void GetSpecialDays(Task<GetSpecialDayData> task)
      {
         task.Prop1.SpecialDays = new List<IFields>();
         task.Prop1.SpecialDays.AddRange(new IEnumerableHelpers.ConvertEnumerable<SpecialDay, IFields>(SpecialDayCategories.GetSpecialDays(task.Prop1.IgnoreDeleted)));

         if ( Logger.ShouldLog(0, TraceEventType.Information, ComponentNameScheduler) )
         {
            Logger.Write(String.Format("Scheduler:Processing action, {0}", task.Prop1.ToString()), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
         }
      }

      /// <summary>
      /// Deleted categories are included unless IgnoreDeleted is set; each one is passed through
      /// SpecialDayCategory.Create before it is added to the result.
      /// </summary>
      public void GetCategories(Task<GetCategoryData> task)
      {
         task.Prop1.Categories = new List<IFields>();

         List<SpecialDayCategory> specialDayCategories;
         if (task.Prop1.IgnoreDeleted)
         {
            specialDayCategories = new List<SpecialDayCategory>(SpecialDayCategories.GetNonDeletedValues());
         }
         else
         {
            specialDayCategories = new List<SpecialDayCategory>(SpecialDayCategories);
         }

         foreach (SpecialDayCategory category in specialDayCategories)
         {
            SpecialDayCategory cat = SpecialDayCategory.Create(category);
            task.Prop1.Categories.Add(cat);
         }

         if ( Logger.ShouldLog(0, TraceEventType.Information, ComponentNameScheduler) )
         {
            Logger.Write(String.Format("Scheduler:Processing action, {0}", task.Prop1.ToString()), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
         }
      }

      /// <summary>
      /// Reports the cache file's last write time as a UTC file time. For a file that does not
      /// exist, FileInfo reports 1601-01-01 UTC, which converts to 0. Without a cache, DiskFileTime
      /// is not set.
      /// </summary>
      private void GetSchedulingFileDiskTime(Task<GetSchedulingFileDiskTimeData> task)
      {
         if (XmlCache != null)
         {
            FileInfo fileInfo = new FileInfo(XmlCache.FileName);
            task.Prop1.DiskFileTime = fileInfo.LastWriteTimeUtc.ToFileTimeUtc();
         }
      }

      /// <summary>
      /// Applies a finished cache read. A null result logs a validation failure and leaves
      /// ScheduleLoaded false. Otherwise categories are rebuilt first, then their special days,
      /// then per-resource modes and schedules, because days look up their category and entries are
      /// added with the category collection.
      /// </summary>
      private void XmlScheduleReadCompleted(ITask task)
      {
         var readTask = task as Task<XmlScheduling>;
         if (readTask.Prop1 != null)
         {
            foreach (var category in readTask.Prop1.SpecialDayCategories)
            {
               XmlSpecialDayCategory xmlCategory = category.Value;

               // Rebuilds the full id from its server part and sequence part, the same pair that
               // BuildXmlScheduling writes out with GetSequentialNumberParts.
               var id = UniqueSequenceNumberGenerator.BuildSequentialNumber(xmlCategory.ServerId, xmlCategory.Id);

               SpecialDayCategories.Add(id, xmlCategory.Name, xmlCategory.ModifiedTime, xmlCategory.Deleted);
            }

            foreach (var pair in readTask.Prop1.SpecialDayCategories.SpecialDays)
            {
               // CategoryId in the file holds the full combined id, which matches the keys added
               // just above.
               SpecialDayCategory parentCategory = SpecialDayCategories[pair.Value.CategoryId];

               SpecialDay day = new SpecialDay(pair.Key, pair.Value.Name, pair.Value.Start, pair.Value.End, pair.Value.ModifiedTime, pair.Value.Deleted, parentCategory);
               parentCategory.SpecialDays.Add(day);
            }

            foreach (var pair in readTask.Prop1.ResourceSchedules)
            {
               XmlResourceSchedule xmlSchedule = pair.Value;

               // Resources are not created from the file. Records for names not yet in the tree
               // are skipped, so the tree has to be built before the read completes.
               Resource resource = _resourceTree.FindByFullName(xmlSchedule.Name);

               if (resource != null)
               {
                  // Saved manual mode and state are restored only for non-virtual resources whose
                  // saved mode is not ManualInherited; DR mode is restored for every resource that
                  // was found.
                  if (xmlSchedule.OperatingMode.Mode != Resource.OperatingMode.ManualInherited && !resource.IsVirtual())
                  {
                     resource.SetMode(xmlSchedule.OperatingMode.Mode, xmlSchedule.OperatingMode.ModifiedTime);
                     resource.SetManualState(xmlSchedule.OperatingMode.State, xmlSchedule.OperatingMode.ModifiedTime);
                  }
                  resource.SetDRMode(xmlSchedule.OperatingMode.DRMode, xmlSchedule.OperatingMode.ModifiedTime);

                  foreach (XmlSchedule scheduleEntry in xmlSchedule.Schedules)
                  {
                     // A schedule whose state name is no longer known on the resource is dropped.
                     DRStates state = resource.GetDRStates(scheduleEntry.State);
                     if (state != null)
                     {
                        LogicalScheduleEntries.Add(resource, state, scheduleEntry, SpecialDayCategories);
                     }
                  }
               }
            }
            var handler = SpecialDaysListChanged;
            if (handler != null)
            {
               handler();
            }

            var scheduleEntriesHandler = ScheduleEntriesListChanged;
            if (scheduleEntriesHandler != null)
            {
               scheduleEntriesHandler();
            }
            // Set last, after listeners have been told; from now on AddState and AddResource are
            // batched too.
            ScheduleLoaded = true;
         }
         else
         {
            if ( Logger.ShouldLog(0, TraceEventType.Error, "Scheduling") )
            {
               Logger.Write("Cache Validation Failed", 0, TraceEventType.Error, "Scheduling");
            }
         }
      }

      /// <summary>
      /// Starts a batch only when requests are waiting and no write is in flight, meaning
      /// ScheduleActionsPersisted is empty. Each pending request is applied in turn, the whole
      /// model is serialised once and handed to the storer, and the pending map is cleared.
      /// Example: request A is applied and written; request B, arriving during that write, waits in
      /// PendingScheduleActions until XmlSchedulePersistCompleted calls back here.
      /// </summary>
      private void PersistXmlScheduling()
      {
         if (XmlCache != null)
         {
            if (PendingScheduleActions.Count > 0 && ScheduleActionsPersisted.Count == 0)
            {
               // Execute all pending schedule actions against their model
               foreach (var actionData in PendingScheduleActions)
               {
                  InvokeProcessAction(actionData.Key, actionData.Value);
               }

               // Write changes to the file
               var persistTask = XmlCache.Persist(BuildXmlScheduling());
               persistTask.Completed.Register(_taskQueue, delegate(ITask completedTask)
                                        {
                                           XmlSchedulePersistCompleted(completedTask);
                                        });
               persistTask.Enqueue();

               // Cleared only after the loop, because the map cannot change while it is being
               // enumerated.
               PendingScheduleActions.Clear();
            }
         }
      }

      /// <summary>
      /// Applies one request and then jumps by goto to the PersistXml case, which logs it. Only a
      /// bare PersistXml request records itself there; the Process methods record their own tasks
      /// in ScheduleActionsPersisted. An action type not listed throws InvalidOperationException.
      /// </summary>
      private void InvokeProcessAction(ActionData actionData, ITask task)
      {
         ActionData.ActionType actionType = actionData.Action;

         switch (actionType)
         {
           case ActionData.ActionType.AddSchedule:
               ProcessAddSchedule(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.SetRecurrence:
               ProcessSetRecurrence(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.ModifySchedule:
               ProcessModifySchedule(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.DeleteSchedule:
               ProcessDeleteSchedule(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.SetResourceProperty:
               ProcessSetResourceProperty(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.DeleteEquipment:
               ProcessDeleteResource(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.ModifyEquipment:
               ProcessModifyResource(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.DeleteState:
               ProcessDeleteState(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.AddEquipment:
               ProcessAddResource(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.AddState:
               ProcessAddState(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.AddCategory:
               ProcessAddCategory(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.ModifyCategory:
               ProcessModifyCategory(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.DeleteCategory:
               ProcessDeleteCategory(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.AddSpecialDay:
               ProcessAddSpecialDay(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.ModifySpecialDay:
               ProcessModifySpecialDay(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.DeleteSpecialDay:
               ProcessDeleteSpecialDay(task);
               goto case ActionData.ActionType.PersistXml;

            case ActionData.ActionType.PersistXml:
               if (actionType == ActionData.ActionType.PersistXml)
               {
                  ScheduleActionsPersisted[actionData] = task;
               }
               if (actionData != null)
               {
                  Logger.Write(String.Format("Scheduler:Processing action, {0}", actionData.ToString()), 0, TraceEventType.Information, Scheduler.ComponentNameScheduler);
               }
               break;

            default:
               throw new InvalidOperationException("Unknown schedule action when persisting the xml scheduling file");
         }
      }

      private void ProcessAddSchedule(ITask task)
      {
         var addScheduleTask = (Task<AddScheduleData, int>)task;

         //An exception will occur if the file time is less than 0
         //We need to check the file time is not greater than 0x7FFFFFFFFFFFFFFF
         if (addScheduleTask.Prop1.Start > 0 && addScheduleTask.Prop1.Start <= DateTime.MaxValue.ToFileTime() && addScheduleTask.Prop1.End > 0 && addScheduleTask.Prop1.End <= DateTime.MaxValue.ToFileTime())
         {
            // Checks run in order: the resource by full name, then the state on that resource;
            // only then is an entry added, and the result of Add becomes the request's Result.
            Resource resource = _resourceTree.FindByFullName(addScheduleTask.Prop1.Resource);

            if (resource == null)
            {
               addScheduleTask.Prop1.Result = Error.UnknownResource;
            }
            else if (resource.GetDRStates(addScheduleTask.Prop1.State) == null)
            {
               addScheduleTask.Prop1.Result = Error.UnknownState;
            }
            else
            {
               ScheduleConfigEntry entry;
               addScheduleTask.Prop1.Result = LogicalScheduleEntries.Add(resource, false, resource.GetDRStates(addScheduleTask.Prop1.State), addScheduleTask.Prop1.Start, addScheduleTask.Prop1.End, addScheduleTask.Prop1.Description, null, out entry);

               if (addScheduleTask.Prop1.Result == Error.NoError)
               {
                  // The generated id goes back to the caller, and the new entry is sent to a
                  // linked peer before ScheduleAdded is raised.
                  addScheduleTask.Prop1.ScheduleId = entry.Schedule.Id;
                  SynchroniseScheduleEntry(entry);
                  var handler = ScheduleAdded;
                  if (handler != null)
                  {
                     handler(entry.Resource, entry);
                  }
               }
            }
         }
         else
         {
            addScheduleTask.Prop1.Result = Error.InvalidTimestamp;
            addScheduleTask.Prop1.ScheduleId = -1;
         }

         // Recorded whatever the outcome, so even a failed request completes only after the batch
         // write.
         ScheduleActionsPersisted[addScheduleTask.Prop1] = addScheduleTask;
      }

      private void ProcessSetRecurrence(ITask task)
      {
         var setRecurrenceTask = (Task<SetRecurrenceData, int>)task;

         ScheduleConfigEntry entry;
         // An unknown schedule id fails with UnknownScheduleIdError and no recurrence is built.
         if (!LogicalScheduleEntries.TryGetValue(setRecurrenceTask.Prop1.ScheduleId, out entry))
         {
            setRecurrenceTask.Prop1.Result = Error.UnknownScheduleIdError;
         }
         else
         {
            Recurrence recurrence = null;

            try
            {
               // The int fields are cast to Recurrence enums without checks here; the
               // constructor's ArgumentException and ValidRecurrence against the entry's start are
               // what reject bad input.
               recurrence = new Recurrence((Recurrence.RecurrenceFrequency)setRecurrenceTask.Prop1.RecurrenceFrequency, 
                  setRecurrenceTask.Prop1.Interval, 
                  setRecurrenceTask.Prop1.DayOfWeek, 
                  (Recurrence.RecurrenceDays)setRecurrenceTask.Prop1.DayOfWeekMask, 
                  setRecurrenceTask.Prop1.MaxRecurrences, 
                  setRecurrenceTask.Prop1.RecursUntil, 
                  setRecurrenceTask.Prop1.DayOrdinal, 
                  setRecurrenceTask.Prop1.DayOfMonth, 
                  setRecurrenceTask.Prop1.MonthOfYear,
                  (Recurrence.RecurrenceSpecialDaysIncluded)setRecurrenceTask.Prop1.SpecialDaysIncluded, 
                  setRecurrenceTask.Prop1.SpecialDaysCategories,
                  SpecialDayCategories);
            }
            catch (ArgumentException)
            {
               recurrence = null;
            }

            if (recurrence != null && recurrence.ValidRecurrence(entry.Schedule.Start))
            {
               entry.SetRecurrence(recurrence);
               SynchroniseScheduleEntry(entry);
               var handler = ScheduleModified;
               if (handler != null)
               {
                  handler(entry.Resource, entry);
               }
            }
            else
            {
               setRecurrenceTask.Prop1.Result = Error.InvalidRecurrence;
            }
         }

         ScheduleActionsPersisted[setRecurrenceTask.Prop1] = setRecurrenceTask;
      }

      private void ProcessModifySchedule(ITask task)
      {
         var modifyScheduleTask = (Task<ModifyScheduleData, int>)task;

         ScheduleConfigEntry entry;
         // An unknown id fails with UnknownScheduleIdError; a found entry is changed in place,
         // sent to a linked peer, and ScheduleModified is raised.
         if (!LogicalScheduleEntries.TryGetValue(modifyScheduleTask.Prop1.ScheduleId, out entry))
         {
            modifyScheduleTask.Prop1.Result = Error.UnknownScheduleIdError;
         }
         else
         {
            entry.ModifySchedule(modifyScheduleTask.Prop1.State, modifyScheduleTask.Prop1.Start, modifyScheduleTask.Prop1.End, modifyScheduleTask.Prop1.Description, false);
            SynchroniseScheduleEntry(entry);
            var handler = ScheduleModified;
            if (handler != null)
            {
               handler(entry.Resource, entry);
            }
         }

         ScheduleActionsPersisted[modifyScheduleTask.Prop1] = modifyScheduleTask;
      }

      private void ProcessDeleteSchedule(ITask task)
      {
         var deleteScheduleTask = (Task<DeleteScheduleData, int>)task;

         // Delete's own result is returned to the caller; follow-up work happens only on NoError.
         deleteScheduleTask.Prop1.Result = LogicalScheduleEntries.Delete(deleteScheduleTask.Prop1.ScheduleId);
         if (deleteScheduleTask.Prop1.Result == Error.NoError)
         {
            // The entry is read back by id after Delete succeeded, so Delete leaves it in the
            // collection; this entry is what goes to the peer and to ScheduleDeleted handlers.
            ScheduleConfigEntry entry = LogicalScheduleEntries[deleteScheduleTask.Prop1.ScheduleId];
            SynchroniseScheduleEntry(entry);
            var handler = ScheduleDeleted;
            if (handler != null)
            {
               handler(entry.Resource, entry);
            }
         }

         ScheduleActionsPersisted[deleteScheduleTask.Prop1] = deleteScheduleTask;
      }

      private void ProcessSetResourceProperty(ITask task)
      {
         var setResourcePropertyTask = (Task<SetResourcePropertyData, int>)task;

         if (setResourcePropertyTask.Prop1.ResourceName != null)
         {
            Resource thisResource = _resourceTree.FindByFullName(setResourcePropertyTask.Prop1.ResourceName);
            if (thisResource != null)
            {
               // The change is stamped with the current time as a UTC file time. The resource's
               // operating mode is then sent to a linked peer, whatever SetProperty returned.
               setResourcePropertyTask.Prop1.Result = thisResource.SetProperty(setResourcePropertyTask.Prop1.FieldName, setResourcePropertyTask.Prop1.FieldValue, true, DateTime.Now.ToFileTimeUtc());
               SynchroniseIfRedundant(() =>
               {
                  _redundancyManager.SendResourceOperatingModeModification(thisResource);
               });
            }
            else
            {
               setResourcePropertyTask.Prop1.Result = Error.UnknownResource;
            }
         }
         else
         {
            setResourcePropertyTask.Prop1.Result = Error.UnknownResource;
         }

         ScheduleActionsPersisted[setResourcePropertyTask.Prop1] = setResourcePropertyTask;
      }

      /// <summary>
      /// Serialises the whole model into a new XmlScheduling: every resource in the tree, every
      /// schedule entry still valid, and every category by name with its special days. Entries
      /// whose resource or state no longer exists are removed from LogicalScheduleEntries as a side
      /// effect, so each write also prunes the model.
      /// </summary>
      private XmlScheduling BuildXmlScheduling()
      {
         var dataOut = new XmlScheduling();

         dataOut.ResourceSchedules = new XmlResourceScheduleCollection();
         dataOut.SpecialDayCategories = new XmlSpecialDayCategoryCollection();

         foreach (Resource resource in _resourceTree.IterateTopToBottom())
         {
            // Make sure all resources have an XmlResourceSchedule object in the cache.
            // We need to have the the complete resource tree in the cache file,
            // even if there are no schedules for some of the resources.
            string resourceName = resource.FullName();
            XmlResourceSchedule xmlResourceSchedule;
            // Keyed by full name; if two resources share a full name, the first one visited in
            // top-to-bottom order supplies the operating mode.
            if (!dataOut.ResourceSchedules.TryGetValue(resourceName, out xmlResourceSchedule))
            {
               xmlResourceSchedule = new XmlResourceSchedule();
               xmlResourceSchedule.Name = resourceName;
               xmlResourceSchedule.OperatingMode = new XmlOperatingMode();
               xmlResourceSchedule.OperatingMode.Mode = resource.Mode;
               xmlResourceSchedule.OperatingMode.DRMode = resource.DRMode;

               if (resource.ManualState != null)
               {
                  xmlResourceSchedule.OperatingMode.State = resource.ManualState.Name;
               }
               else
               {
                  // An empty string stands for no manual state in the file.
                  xmlResourceSchedule.OperatingMode.State = "";
               }
               xmlResourceSchedule.OperatingMode.ModifiedTime = resource.ModifiedTime;
               xmlResourceSchedule.Schedules = new XmlScheduleCollection();

               dataOut.ResourceSchedules[resourceName] = xmlResourceSchedule;
            }
         }
         List<int> removeScheduleEntries = new List<int>();

         foreach (ScheduleConfigEntry entry in LogicalScheduleEntries)
         {
            string resourceName = entry.Resource.FullName();

            // An entry is written only if a resource with its full name still exists and still has
            // the entry's state; any other entry is queued for removal.
            if (_resourceTree.FindByFullName(resourceName) != null && entry.Resource.ContainsState(entry.Schedule.DRStates.Name))
            {
               XmlResourceSchedule xmlResourceSchedule;
               // The record normally exists from the first pass; otherwise one is built here from
               // the entry's own resource.
               if (!dataOut.ResourceSchedules.TryGetValue(resourceName, out xmlResourceSchedule))
               {
                  xmlResourceSchedule = new XmlResourceSchedule();
                  xmlResourceSchedule.Name = resourceName;
                  xmlResourceSchedule.OperatingMode = new XmlOperatingMode();
                  xmlResourceSchedule.OperatingMode.Mode = entry.Resource.Mode;
                  xmlResourceSchedule.OperatingMode.DRMode = entry.Resource.DRMode;

                  if (entry.Resource.ManualState != null)
                  {
                     xmlResourceSchedule.OperatingMode.State = entry.Resource.ManualState.Name;
                  }
                  else
                  {
                     xmlResourceSchedule.OperatingMode.State = "";
                  }
                  xmlResourceSchedule.OperatingMode.ModifiedTime = entry.Resource.ModifiedTime;
                  xmlResourceSchedule.Schedules = new XmlScheduleCollection();

                  dataOut.ResourceSchedules[resourceName] = xmlResourceSchedule;
               }

               XmlScheduleRecurrence scheduleRecurrence = null;
               // Entries without a recurrence are written with a null Recurrence.
               if (entry.Schedule.Recurrence != null)
               {
                  scheduleRecurrence = new XmlScheduleRecurrence();
                  scheduleRecurrence.Frequency = (int)entry.Schedule.Recurrence.Frequency;
                  scheduleRecurrence.Interval = entry.Schedule.Recurrence.Interval;
                  scheduleRecurrence.DayOfWeek = entry.Schedule.Recurrence.DayOfWeek;
                  scheduleRecurrence.DayOfWeekMask = (int)entry.Schedule.Recurrence.DayOfWeekMask;
                  scheduleRecurrence.MaxRecurrences = entry.Schedule.Recurrence.MaxRecurrences;
                  scheduleRecurrence.RecursUntil = entry.Schedule.Recurrence.RecursUntil;
                  scheduleRecurrence.DayOrdinal = entry.Schedule.Recurrence.DayOrdinal;
                  scheduleRecurrence.DayOfMonth = entry.Schedule.Recurrence.DayOfMonth;
                  scheduleRecurrence.MonthOfYear = entry.Schedule.Recurrence.MonthOfYear;
                  scheduleRecurrence.SpecialDaysIncluded = entry.Schedule.Recurrence.SpecialDaysIncluded;
                  scheduleRecurrence.SpecialDaysCategories = entry.Schedule.Recurrence.GetSpecialDaysRecurrence();
               }

               XmlSchedule xmlSchedule = new XmlSchedule();
               int id = 0, serverId = 0;
               // The full id is split into server part and sequence part, which the file stores as
               // separate fields.
               UniqueSequenceNumberGenerator.GetSequentialNumberParts(entry.Schedule.Id, out serverId, out id);
               xmlSchedule.Id = id;
               xmlSchedule.ServerId = serverId;
               xmlSchedule.ModifiedTime = entry.Schedule.ModifiedTime;
               xmlSchedule.Deleted = entry.Schedule.Deleted;
               xmlSchedule.State = entry.Schedule.DRStates.Name;
               xmlSchedule.Start = entry.Schedule.Start;
               xmlSchedule.End = entry.Schedule.End;
               xmlSchedule.Description = entry.Schedule.Description;
               xmlSchedule.Recurrence = scheduleRecurrence;

               xmlResourceSchedule.Schedules.Add(xmlSchedule);
            }
            else
            {
               removeScheduleEntries.Add(entry.Schedule.Id);
            }
         }

         // Removal waits until after the loop because LogicalScheduleEntries was being enumerated
         // above.
         foreach (int scheduleId in removeScheduleEntries)
         {
            LogicalScheduleEntries.Remove(scheduleId);
         }

         foreach (SpecialDayCategory category in SpecialDayCategories)
         {
            XmlSpecialDayCategory xmlCategory = null;
            // Categories are keyed by name, as the file is read back by name. If two categories
            // share a name, for example a deleted one and a live one, the live one is written, else
            // the first; the other is left out with its special days.
            if (!dataOut.SpecialDayCategories.TryGetValue(category.Name, out xmlCategory) || (xmlCategory.Deleted && !category.Deleted))
            {
               int id = 0, serverId = 0;
               xmlCategory = new XmlSpecialDayCategory();
               UniqueSequenceNumberGenerator.GetSequentialNumberParts(category.Id, out serverId, out id);
               xmlCategory.ServerId = serverId;
               xmlCategory.Id = id;
               xmlCategory.Name = category.Name;
               xmlCategory.ModifiedTime = category.ModifiedTime;
               xmlCategory.Deleted = category.Deleted;

               dataOut.SpecialDayCategories[category.Name] = xmlCategory;
            }
            else
            {
               continue;
            }

            foreach (SpecialDay day in category.SpecialDays)
            {
               var xmlDay = new XmlSpecialDay();
               var id = 0;
               var serverId = 0;
               UniqueSequenceNumberGenerator.GetSequentialNumberParts(day.Id, out serverId, out id);
               xmlDay.ServerId = serverId;
               xmlDay.Id = id;
               xmlDay.Name = day.Name;
               // Written as the category's full id, not split, because the read path uses it
               // directly as the key into SpecialDayCategories.
               xmlDay.CategoryId = day.Category.Id;
               xmlDay.Start = day.Start;
               xmlDay.End = day.End;
               xmlDay.ModifiedTime = day.ModifiedTime;

               xmlDay.Deleted = day.Deleted;
               // Keyed by the day's full id within the category record chosen above.
               xmlCategory.SpecialDays[day.Id] = xmlDay;
            }
         }

         // And return the written schedule.
         return dataOut;
      }

      /// <summary>
      /// Runs on the scheduler queue when the storer finishes a write. Every request applied in
      /// that batch is completed now, so callers waiting on configuration requests resume only
      /// after the write they were part of; clearing the map reopens the gate in
      /// PersistXmlScheduling.
      /// </summary>
      private void XmlSchedulePersistCompleted(ITask task)
      {
         // Complete (and notify any waiters) on all "configuration"
         // actions that where included in this persist XML action.
         foreach (var actionIdAndData in ScheduleActionsPersisted)
         {
            // Every recorded task must be a BaseManualCompletionTask, or this cast throws.
            var innerTask = (BaseManualCompletionTask)actionIdAndData.Value;
            innerTask.Complete();
         }
         ScheduleActionsPersisted.Clear();

         // We dont have a success or fail notifcation for the schedule persist
         // at this point as its not really an action the external clients request
         // of the scheduler (its a side effect of other requests).
         var handler = SpecialDaysListChanged;
         // Raised after every write, even one that changed no special days.
         if (handler != null)
         {
            handler();
         }

         // If there are any extra action queued during the write, then action them now
         PersistXmlScheduling();
      }

      /// <summary>
      /// Adds the state to the named resource and raises StateAdded; an unknown resource is skipped
      /// with no error result set.
      /// </summary>
      private void ProcessAddState(ITask task)
      {
         var addStateTask = (Task<AddStateData>) task;

         var equipment = _resourceTree.FindByFullName(addStateTask.Prop1.Resource);
         if (equipment != null)
         {
            equipment.AddState(new ResourceState(equipment,
               addStateTask.Prop1.StateName,
               addStateTask.Prop1.PreState,
               addStateTask.Prop1.Description,
               addStateTask.Prop1.Delay,
               addStateTask.Prop1.EntryCommand,
               addStateTask.Prop1.ContinuousCommand,
               addStateTask.Prop1.Frequency,
               addStateTask.Prop1.Priority,
               addStateTask.Prop1.DRMode));

            var handler = StateAdded;
            if (handler != null)
            {
               handler(equipment, addStateTask.Prop1.StateName);
            }
         }

         // Before the file has loaded the task is not batched and completes on its own.
         if (addStateTask.CompleteManually)
         {
            ScheduleActionsPersisted[addStateTask.Prop1] = addStateTask;
         }
      }

      /// <summary>
      /// Removes the state for the given DR mode from the named resource; an unknown resource is
      /// skipped, but the task is still recorded.
      /// </summary>
      private void ProcessDeleteState(ITask task)
      {
         var deleteStateTask = (Task<DeleteStateData>) task;
         Resource equipment = _resourceTree.FindByFullName(deleteStateTask.Prop1.Resource);

         if ( equipment != null )
         {
            equipment.RemoveState(deleteStateTask.Prop1.State, deleteStateTask.Prop1.DRMode);
            var handler = StateDeleted;
            if (handler != null)
            {
               handler(equipment, deleteStateTask.Prop1.State);
            }
         }

         ScheduleActionsPersisted[deleteStateTask.Prop1] = deleteStateTask;
      }

      /// <summary>
      /// Handles ModifyState directly on the queue: the named state is replaced with a new
      /// ResourceState built from the request, and StateModified is raised. No batch or file write
      /// is triggered, and the resource name has to exist.
      /// </summary>
      private void ModifyState(Task<AddStateData> task)
      {
         Resource resource = _resourceTree.FindByFullName(task.Prop1.Resource);
         resource.ModifyState(task.Prop1.StateName, task.Prop1.DRMode, new ResourceState(resource, task.Prop1.StateName, task.Prop1.PreState, task.Prop1.Description, 
            task.Prop1.Delay, task.Prop1.EntryCommand, task.Prop1.ContinuousCommand, task.Prop1.Frequency, task.Prop1.Priority, task.Prop1.DRMode));

         var handler = StateModified;
         if (handler != null)
         {
            handler(resource, task.Prop1.StateName);
         }
      }

      /// <summary>
      /// AddByFullName returns the new resource. A child added under a parent in Manual or
      /// ManualInherited mode becomes ManualInherited and takes the state from GetInheritedState,
      /// stamped with the current UTC file time.
      /// </summary>
      private void ProcessAddResource(ITask task)
      {
         var addResourceTask = (Task<AddResourceData>) task;
         Resource equipment = _resourceTree.AddByFullName(addResourceTask.Prop1.Name, addResourceTask.Prop1.Description, addResourceTask.Prop1.DefaultState);
         Resource parent = equipment.Parent;

         if (parent != null)
         {
            if (parent.Mode == Resource.OperatingMode.Manual || parent.Mode == Resource.OperatingMode.ManualInherited)
            {
               equipment.SetMode(Resource.OperatingMode.ManualInherited, true, DateTime.Now.ToFileTimeUtc());
               equipment.SetManualState(equipment.GetInheritedState(parent), true, DateTime.Now.ToFileTimeUtc());
            }
         }

         var handler = ResourceAdded;
         if (handler != null)
         {
            handler(equipment);
         }

         // Before the file has loaded the task is not batched and completes on its own.
         if (addResourceTask.CompleteManually)
         {
            ScheduleActionsPersisted[addResourceTask.Prop1] = addResourceTask;
         }
      }

      private void ProcessDeleteResource(ITask task)
      {
         var deleteResourceTask = (Task<DeleteResourceData>) task;
         Resource equipment = _resourceTree.FindByFullName(deleteResourceTask.Prop1.Name);
         if (equipment != null)
         {
            // Removes the resource from the tree; its schedule entries are dropped from the model
            // by the next BuildXmlScheduling, which finds the resource gone.
            _resourceTree.DeleteResource(equipment);
            var handler = ResourceDeleted;
            if (handler != null)
            {
               handler(equipment);
            }
         }

         ScheduleActionsPersisted[deleteResourceTask.Prop1] = deleteResourceTask;
      }

      private void ProcessModifyResource(ITask task)
      {
         var modifyResourceTask = (Task<ModifyResourceData>) task;
         Resource equipment = _resourceTree.FindByFullName(modifyResourceTask.Prop1.Name);
         if (equipment != null)
         {
            // DefaultStateChanged is raised before SetDefaultState, so handlers still see the old
            // default on the resource and the new name in the argument.
            if (equipment.DefaultState.Name != modifyResourceTask.Prop1.DefaultState)
            {
               var handler = DefaultStateChanged;
               if (handler != null)
               {
                  handler(equipment, modifyResourceTask.Prop1.DefaultState);
               }

               equipment.SetDefaultState(modifyResourceTask.Prop1.DefaultState);
            }
            // The description is replaced even when the default state is unchanged.
            equipment.Description = modifyResourceTask.Prop1.Description;
         }

         ScheduleActionsPersisted[modifyResourceTask.Prop1] = modifyResourceTask;
      }

      private void ProcessAddCategory(ITask task)
      {
         var addTask = (Task<AddCategoryData, int>) task;
         // Preset to -1 and replaced with the new id only on success; the new category is sent to
         // a linked peer.
         addTask.Prop1.CategoryId = -1;

         SpecialDayCategory newCategory = null;
         addTask.Prop1.Result = SpecialDayCategories.Add(addTask.Prop1.Name, out newCategory);
         if (addTask.Prop1.Result == Error.NoError)
         {
            addTask.Prop1.CategoryId = newCategory.Id;
            SynchroniseIfRedundant(() =>
            {
               _redundancyManager.SendSpecialDayCategoryModification(newCategory);
            });
         }

         ScheduleActionsPersisted[addTask.Prop1] = addTask;
      }

      private void ProcessModifyCategory(ITask task)
      {
         var modifyTask = (Task<ModifyCategoryData, int>) task;
         // A live category already using the new name blocks the rename with
         // ValueAlreadyExistsInCollection, even when the category is renamed to its own name; a
         // deleted namesake does not block it. The same variable is then reused for the id lookup.
         // Example: renaming id 5 to "Holidays" while only a deleted "Holidays" exists succeeds.
         SpecialDayCategory category = SpecialDayCategories.GetByName(modifyTask.Prop1.NewName);
         if (category != null && !category.Deleted)
         {
            modifyTask.Prop1.Result = Error.ValueAlreadyExistsInCollection;
         }
         else if (SpecialDayCategories.TryGetValue(modifyTask.Prop1.Id, out category))
         {
            category.Modify(modifyTask.Prop1.NewName);
            modifyTask.Prop1.Result = Error.NoError;
            SynchroniseIfRedundant(() =>
            {
               _redundancyManager.SendSpecialDayCategoryModification(category);
            });
         }
         else
         {
            modifyTask.Prop1.Result = Error.UnknownKey;
         }

         ScheduleActionsPersisted[modifyTask.Prop1] = modifyTask;
      }

      private void ProcessDeleteCategory(ITask task)
      {
         var deleteTask = (Task<DeleteCategoryData, int>) task;
         deleteTask.Prop1.Result = SpecialDayCategories.Delete(deleteTask.Prop1.CategoryId);
         if (deleteTask.Prop1.Result == Error.NoError)
         {
            // As with schedules, the deleted category is read back by id afterwards and sent to
            // the peer; ScheduleEntriesListChanged follows because entries are built with the
            // category collection.
            SpecialDayCategory deletedCategory = SpecialDayCategories[deleteTask.Prop1.CategoryId];
            SynchroniseIfRedundant(() =>
            {
               _redundancyManager.SendSpecialDayCategoryModification(deletedCategory);
            });

            var handler = ScheduleEntriesListChanged;
            if (handler != null)
            {
               handler();
            }
         }

         ScheduleActionsPersisted[deleteTask.Prop1] = deleteTask;
      }

      /// <summary>
      /// The day is added to its category's own collection, and an unknown category gives
      /// UnknownKey. On success the new id is returned, a linked peer is told, and schedule-list
      /// listeners are refreshed.
      /// </summary>
      private void ProcessAddSpecialDay(ITask task)
      {
         var addTask = (Task<AddSpecialDayData, int>) task;
         SpecialDayCategory category;
         if (SpecialDayCategories.TryGetValue(addTask.Prop1.CategoryId, out category))
         {
            SpecialDay newSpecialDay;
            addTask.Prop1.Result = category.SpecialDays.Add(addTask.Prop1.Name, addTask.Prop1.Day, category, out newSpecialDay);
            if (addTask.Prop1.Result == Error.NoError)
            {
               addTask.Prop1.SpecialDayId = newSpecialDay.Id;
               SynchroniseIfRedundant(() =>
               {
                  _redundancyManager.SendSpecialDayModification(newSpecialDay);
               });

               var handler = ScheduleEntriesListChanged;
               if (handler != null)
               {
                  handler();
               }
            }
         }
         else
         {
            addTask.Prop1.Result = Error.UnknownKey;
         }

         ScheduleActionsPersisted[addTask.Prop1] = addTask;
      }

      private void ProcessModifySpecialDay(ITask task)
      {
         var modifyTask = (Task<ModifySpecialDayData, int>) task;

         // Looks the day up across all categories. A linked peer and the listeners are told even
         // if Modify returned an error.
         SpecialDay specialDay = SpecialDayCategories.GetSpecialDay(modifyTask.Prop1.SpecialDayId);
         if (specialDay != null)
         {
            modifyTask.Prop1.Result = specialDay.Modify(modifyTask.Prop1.Name);
            SynchroniseIfRedundant(() =>
            {
               _redundancyManager.SendSpecialDayModification(specialDay);
            });

            var handler = ScheduleEntriesListChanged;
            if (handler != null)
            {
               handler();
            }
         }
         else
         {
            modifyTask.Prop1.Result = Error.UnknownKey;
         }

         ScheduleActionsPersisted[modifyTask.Prop1] = modifyTask;
      }

      private void ProcessDeleteSpecialDay(ITask task)
      {
         var deleteTask = (Task<DeleteSpecialDayData, int>) task;

         SpecialDay specialDay = SpecialDayCategories.GetSpecialDay(deleteTask.Prop1.SpecialDayId);
         // Preset to UnknownKey and replaced only if the day is found; deletion goes through the
         // day's own category collection.
         deleteTask.Prop1.Result = Error.UnknownKey;
         if (specialDay != null)
         {
            deleteTask.Prop1.Result = specialDay.Category.SpecialDays.Delete(specialDay.Id);
            if (deleteTask.Prop1.Result == Error.NoError)
            {
               SynchroniseIfRedundant(() =>
               {
                  _redundancyManager.SendSpecialDayModification(specialDay);
               });

               var handler = ScheduleEntriesListChanged;
               if (handler != null)
               {
                  handler();
               }
            }
         }

         ScheduleActionsPersisted[deleteTask.Prop1] = deleteTask;
      }

      /// <summary>
      /// Sends a changed schedule entry to the peer only while redundancy is active; stand-alone,
      /// it does nothing.
      /// </summary>
      private void SynchroniseScheduleEntry(ScheduleConfigEntry modifiedEntry)
      {
         if (_redundancyManager != null)
         {
            _redundancyManager.SendScheduleModification(modifiedEntry);
         }
      }

      private void SynchroniseIfRedundant(SynchroniseIfRedundantDelegate func)
      {
         if (_redundancyManager != null)
         {
            func();
         }
      }

      /// <summary>
      /// Two overloads cover tasks with one property and tasks with two; both pass the task and its
      /// ActionData to ConfigurationActionCore.
      /// </summary>
      private void ConfigurationAction<TData>(Task<TData> task)
         where TData : ActionData
      {
         ConfigurationActionCore(task, task.Prop1);
      }

      private void ConfigurationAction<TData, TProp2>(Task<TData, TProp2> task)
         where TData : ActionData
      {
         ConfigurationActionCore(task, task.Prop1);
      }

      /// <summary>
      /// Used by AddState and AddResource. Once the cache is loaded they are batched like other
      /// changes. Before that, they are applied at once, left for automatic completion and not
      /// written to the file, so resources and states can exist before XmlScheduleReadCompleted
      /// looks them up by name.
      /// </summary>
      private void ConfigurationActionScheduleCheck<TData>(Task<TData> task) where TData : ActionData
      {
         if ( XmlCache != null )
         {
            if ( ScheduleLoaded )
            {
               ConfigurationActionCore(task, task.Prop1);
            }
            else
            {
               //purposefully complete manully is false
               InvokeProcessAction(task.Prop1, task);
            }
         }
         else
         {
            TData data = task.Prop1;
            data.Result = Error.PersistError;
         }
      }

      /// <summary>
      /// Marks the task for manual completion, queues it under its ActionData and tries to start a
      /// batch; XmlSchedulePersistCompleted completes it later. A second request with an equal
      /// ActionData key replaces the first in the map. Without a cache, the task completes normally
      /// with PersistError.
      /// </summary>
      private void ConfigurationActionCore<TData>(BaseManualCompletionTask task, TData data)
         where TData : ActionData
      {
         if ( XmlCache != null )
         {
            task.CompleteManually = true;
            PendingScheduleActions[data] = task;

            PersistXmlScheduling();
         }
         else
         {
            data.Result = Error.PersistError;
         }
      }

      /// <summary>
      /// Protected and virtual, so a derived class can override it; here it only raises
      /// LogMessageReceived when there are subscribers.
      /// </summary>
      protected virtual void OnLogMessage(string message)
      {
         var handler = LogMessageReceived;
         if (handler != null)
         {
            handler(message);
         }
      }
      #endregion
      #region Internal Types
      /// <summary>
      /// Cast to int as the server part of generated ids: Primary is 0, Standby is 1.
      /// </summary>
      public enum SchedulerIdentifier
      {
         Primary = 0,
         Standby = 1
      }
      #endregion
   }
}
