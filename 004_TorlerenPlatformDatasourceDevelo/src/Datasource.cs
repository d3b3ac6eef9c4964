/*
 * Keeps a lock-guarded dictionary of tags of type T and builds each tag on its first ResolveTag by
 * merging the definitions from resolvers, which are kept in ascending priority order. TagExists
 * first looks in that dictionary and then asks the registered existence checkers, without creating
 * anything. Change and deletion notices from resolvers update or delete known tags, but only while
 * the datasource is online. Derived classes report connectivity through updateTagStatus, which
 * marks tags bad when offline and raises OnStatusChanged. The memory and persist modes decide
 * whether each tag gets the invoker and the value storer.
 */
using System;
using System.Collections.Generic;

using Torleren.Platform.Logging;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;
using Torleren.Platform.Threading;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    /// <summary>
    /// Base class with some shared datasource implementation details
    /// </summary>
    /// <typeparam name="T"> Some implementation of the Tag class </typeparam>
    public abstract class Datasource<T> : ServiceProviderDescriptor, IDatasource, ITagResolver, IService where T : Tag, new()
    {
        /// <summary>
        /// Hook for derived classes, called from ResolveTag while the writer lock is still held,
        /// after the tag has its definition, storer, invoker and initial value and has been added
        /// to the dictionary.
        /// </summary>
        protected virtual void TagCreated(T tag)
        {
        }

        #region Constructors

        /// <summary>
        /// Starts offline at priority 0 with no tags, checkers, resolvers, invoker or storer, and
        /// with WriteLocal on; the deadband is wrapped once in a PSIValue so ResolveTag can attach
        /// it to new tags as a property value.
        /// </summary>
        public Datasource(string name, int tagsLockTimeout, double defaultTagsDeadband)
        {
            this.name = name;
            instanceName = name;
            onlineStatus = false;
            priority = 0;
            memoryModeStatus = false;
            persistModeStatus = false;
            tags = new Dictionary<TagReference, T>();
            statusChanged = null;
            this.defaultTagsDeadband = new PSIValue<double>(defaultTagsDeadband);
            writeLocal = true;
            tagExistsCheckers = new List<TagExistsChecker>();
            tagResolvers = new List<TagResolver>();
            invoker = null;
            tagValueStorer = null;

            tagsLock = new ReaderWriterLockWrapper();

            this.tagsLockTimeout = tagsLockTimeout;
        }

        /// <summary>
        /// Uses the class defaults for the lock timeout and the deadband.
        /// </summary>
        public Datasource(string name) : this(name, DEFAULT_TAGS_LOCK_TIMEOUT, DEFAULT_TAGS_DEADBAND)
        {
        }

        /// <summary>
        /// Leaves both name and InstanceName empty; DatasourceName can set name later, but
        /// InstanceName keeps the value given here.
        /// </summary>
        public Datasource() : this(string.Empty, DEFAULT_TAGS_LOCK_TIMEOUT, DEFAULT_TAGS_DEADBAND)
        {
        }

        #endregion

        #region Internal Interface ( for building derived classes )

        /// <summary>
        /// Fixed at construction, unlike Name, which follows DatasourceName.
        /// </summary>
        public string InstanceName
        {
            get { return instanceName; }
        }

        public bool PersistMode
        {
            get { return persistModeStatus; }
            // When turned on, pushes the current storer to every existing tag, and when turned
            // off, clears it; tags created later get the storer from ResolveTag only while this is
            // true.
            set 
            { 
                persistModeStatus = value; 

                setValueStorer(value);
            }
        }

        public bool MemoryMode
        {
            get { return memoryModeStatus; }
            // Turning memory mode on strips the invoker from every existing tag and, through
            // updateTagStatus, marks the datasource online at its current priority and raises
            // OnStatusChanged; turning it off restores the invoker on existing tags and raises no
            // status event.
            set 
            { 
                memoryModeStatus = value;
 
                setInvoker(! value);

                // If we had a callback we need to fire it to propagate the setting of invoker (which should coincide with there no longer being any comms required). 
                if (memoryModeStatus)
                {
                    updateTagStatus(new StatusChangedEventArgs(true, Priority));
                }
            }
        }

        public ITagValueStorer TagValueStorer
        {
            // Pushes the storer to every existing tag at once, whatever PersistMode is, while
            // ResolveTag gives it to new tags only in persist mode.
            set
            {
                tagValueStorer = value;

                setValueStorer(true);
            }
        }

        public MethodInvoker Invoker
        {
            // Pushes the invoker to every existing tag at once, whatever MemoryMode is, while
            // ResolveTag gives it to new tags only when memory mode is off.
            set
            {
                invoker = value;

                setInvoker(true);
            }
        }

        #endregion

        #region IService

        /// <summary>
        /// Nothing to set up; the service reports Running from construction onward.
        /// </summary>
        public void InitialiseService()
        {
        }

        public void FinaliseService()
        {
        }

        public ServiceState ServiceState
        {
            get { return ServiceState.Running; }
        }
         
        #endregion

        #region Service Properties

        /// <summary>
        /// Writes name directly, so Name and the name passed to resolvers and checkers follow the
        /// new value, while InstanceName stays as constructed.
        /// </summary>
        [ServicePropertyAttribute(datasourceNameProperty, IsRequired = true)]
        public string DatasourceName
        {
           get { return name; }
           set { name = value; }
        }

        /// <summary>
        /// This timeout is handed to every reader and writer lock acquisition on the tag
        /// dictionary, and a change affects only later acquisitions.
        /// </summary>
        [ServicePropertyAttribute(tagsLockTimeoutProperty, IsRequired = false)]
        public int TagsLockTimeout
        {
            get { return tagsLockTimeout; }
            set { tagsLockTimeout = value; }
        }

        /// <summary>
        /// The getter unwraps the stored PSIValue, and the setter replaces it with a new object, so
        /// tags already created keep the deadband they were given and only later ResolveTag calls
        /// pick up the new default.
        /// </summary>
        [ServicePropertyAttribute(defaultTagsDeadbandProperty, IsRequired = false)]
        public double DefaultTagsDeadband
        {
            get { return defaultTagsDeadband.ToDouble(null); }
            set { defaultTagsDeadband = new PSIValue<double>(value); }
        }

        #endregion

       #region ITagResolver

        /// <summary>
        /// Add a new external tag existence checker, used by the Datasource
        /// to determine the existence of a tag without necessarily creating a 
        /// local tag implementation. 
        /// </summary>
        public void AddTagExistsChecker(ITagExistsChecker tagExistsChecker, short priority)
        {
            // Counts every checker whose priority is lower or equal and inserts after them,
            // keeping the list ascending with ties in arrival order; for example, adding 3 to
            // 1,3,3,5 gives index 3 and the list 1,3,3,3,5. TagExists asks the checkers in this
            // order.
            int indexInsert = 0; ;

            foreach (TagExistsChecker element in tagExistsCheckers)
            {
                if (element.priority <= priority)
                {
                    indexInsert += 1;
                }
            }

            TagExistsChecker checker = new TagExistsChecker();
            checker.tagExistsChecker = tagExistsChecker;
            checker.priority = priority;

            tagExistsCheckers.Insert(indexInsert, checker);
        }

        /// <summary>
        /// Add an additional building block to a tag implementation, which describes
        /// behaviour to that tag.  The implication of this method is that tags 
        /// are composable entities, but also implies that tag creation is non-deterministic.
        /// </summary>
        public void AddTagResolver(ITagDefinitionResolver tagResolver, short priority)
        {
            // Uses the same ordering rule as the checkers; reconcileTagDefinitions walks this list
            // in order, so the lowest priority number supplies the base definition and wins on
            // shared properties.
            int indexInsert = 0; ;

            foreach (TagResolver element in tagResolvers)
            {
                if (element.priority <= priority)
                {
                    indexInsert += 1;
                }
            }

            TagResolver resolver = new TagResolver();
            resolver.tagResolver = tagResolver;
            resolver.priority = priority;

            tagResolvers.Insert(indexInsert, resolver);

            // These subscriptions send every later change or deletion notice from this resolver to
            // updateTagDefinition.
            tagResolver.OnTagDefinitionChange += new EventHandler<TagEventArgs>(tagDefinitionChangeCallback);

            tagResolver.OnTagDefinitionDeletion += new EventHandler<TagEventArgs>(tagDefinitionDeletionCallback);
        }
         
        #endregion

        #region IDatasource

        public string Name
        {
            get { return name; }
        }

        public bool OnlineStatus
        {
            get { return onlineStatus; }
        }

        public short Priority
        {
            get { return priority; }
        }

        public virtual bool SupportsDynamicTags
        {
            get { return true; }
        }

        public bool WriteLocal
        {
            get { return writeLocal; }
            set { writeLocal = value; }
        }

        /// <summary>
        /// A tag already in the dictionary answers true, and otherwise the first checker that
        /// returns true answers true; nothing is created. Any exception, including one from the
        /// lock calls, is logged and reported as false.
        /// </summary>
        public bool TagExists(TagReference reference)
        {
            try
            {
                if (Logger.ShouldLog(TraceLevel.Info, Category.Datasource))
                {
                    Logger.Trace(TraceLevel.Info, Category.Datasource, "", "trying to check for tag existence (ds, tag)", Name, reference);
                }

                // Normalise the name so we can compare against the tag name
                TagReference normalise = new TagReference(reference.TagName);

                bool result;

                // A reader lock is enough, because this method only reads the dictionary.
                tagsLock.AcquireReaderLock(tagsLockTimeout);

                try
                {
                    if (tags.ContainsKey(normalise))
                    {
                        if (Logger.ShouldLog(TraceLevel.Info, Category.Datasource))
                        {
                            Logger.Trace(TraceLevel.Info, Category.Datasource, "", "checked for tag existence again (ds, tag)", Name, reference);
                        }

                        result = true;
                    }
                    else
                    {
                        // Some API call
                        foreach (TagExistsChecker element in tagExistsCheckers)
                        {
                            // Each checker receives the normalised reference and the datasource
                            // name; the early return still passes through finally, which releases
                            // the reader lock.
                            if (element.tagExistsChecker.TagExists(normalise, name))
                            {
                                if (Logger.ShouldLog(TraceLevel.Info, Category.Datasource))
                                {
                                    Logger.Trace(TraceLevel.Info, Category.Datasource, "", "checked for tag existence for the first time (ds, tag)", Name, reference);
                                }

                                result = true;

                                return result;
                            }
                        }

                        if (Logger.ShouldLog(TraceLevel.Info, Category.Datasource))
                        {
                            Logger.Trace(TraceLevel.Info, Category.Datasource, "", "tag does not exist (ds, tag)", Name, reference);
                        }

                        result = false;
                    }
                }
                finally
                {
                    tagsLock.ReleaseReaderLock();
                }

                return result;
            }
            catch
            {
                Logger.Write("Giving up on TagExists call for tag " + reference, System.Diagnostics.TraceEventType.Warning, Category.Datasource);

                return false;
            }
        }

        /// <summary>
        /// Returns the cached tag, or builds and caches one on the first request. Returns null when
        /// no resolver supplies a definition or when any step throws, including the lock calls.
        /// </summary>
        public ITag ResolveTag(TagReference reference)
        {
            try
            {
                if (Logger.ShouldLog(TraceLevel.Info, Category.Datasource))
                {
                    Logger.Trace(TraceLevel.Info, Category.Datasource, "", "trying to resolve tag (ds, tag)", Name, reference);
                }

                // Normalise the name so we can compare against the tag name
                TagReference normalise = new TagReference(reference.TagName);

                tagsLock.AcquireReaderLock(tagsLockTimeout);

                try
                {
                    if (tags.ContainsKey(normalise))
                    {
                        if (Logger.ShouldLog(TraceLevel.Info, Category.Datasource))
                        {
                            Logger.Trace(TraceLevel.Info, Category.Datasource, "", "resolved tag again (ds, tag)", Name, reference);
                        }

                        return tags[normalise];
                    }

                    // Creating a tag needs exclusive access to the dictionary; the ReleaseLock in
                    // finally covers both the reader state and the upgraded state.
                    tagsLock.UpgradeToWriterLock(tagsLockTimeout);

                    // Was the tag being added since we upgraded?
                    if (tags.ContainsKey(normalise))
                    {
                        if (Logger.ShouldLog(TraceLevel.Info, Category.Datasource))
                        {
                            Logger.Trace(TraceLevel.Info, Category.Datasource, "", "resolved tag just before (ds, tag)", Name, reference);
                        }

                        return tags[normalise];
                    }

                    T tag = null;

                    // Now that we have the write lock, we can add the tag.
                    TagDefinition definition = reconcileTagDefinitions(normalise);

                    // A null definition means no resolver knew the tag; nothing is cached, so a
                    // later call asks the resolvers again.
                    if (definition != null)
                    {
                        tag = new T();

                        tag.Owner = this;

                        // Each tag has defafult deadband settings
                        if (!definition.Properties.Contains(PropertyId.DeviceSpecificDeadbandValue))
                        {
                            // Added only when no resolver supplied a deadband, so a resolver's
                            // value takes precedence over the datasource default.
                            TagProperty deadbandProperty = new TagProperty();

                            deadbandProperty.Id = PropertyId.DeviceSpecificDeadbandValue;
                            deadbandProperty.Value = defaultTagsDeadband;

                            definition.AddProperty(deadbandProperty);
                        }

                        tag.UpdateTagDefinition(definition);

                        // The storer and the invoker are cleared first and set only when the modes
                        // allow, so a new tag has no storer outside persist mode and no invoker in
                        // memory mode.
                        tag.TagValueStorer = null;

                        if (persistModeStatus)
                        {
                            tag.TagValueStorer = tagValueStorer;
                        }

                        tag.Invoker = null;

                        if (!memoryModeStatus)
                        {
                            tag.Invoker = invoker;
                        }

                        // Runs after the storer and invoker are attached and before the tag is
                        // published in the dictionary.
                        tag.InitialiseValue();
                        
                        // Stored under the normalised key, so later TagExists and ResolveTag calls
                        // find it.
                        tags[normalise] = tag;

                        TagCreated(tag);

                        if (Logger.ShouldLog(TraceLevel.Info, Category.Datasource))
                        {
                            Logger.Trace(TraceLevel.Info, Category.Datasource, "", "resolved tag for the first time (ds, tag)", Name, reference);
                        }
                    }
                    else
                    {
                        Logger.Write("Trying to resolve unknown tag " + reference, System.Diagnostics.TraceEventType.Warning, Category.Datasource);
                    }

                    return tag;
                }
                finally
                {
                    tagsLock.ReleaseLock();
                }
            }
            catch
            {
                Logger.Write("Giving up on ResolveTag call for " + reference, System.Diagnostics.TraceEventType.Warning, Category.Datasource);

                return null;
            }
        }

        /// <summary>
        /// Evict the tag referenced not currently used.
        /// </summary>
        public bool EvictTag(ITag tag)
        {
            // We don't know how to evict the tag because see memory reference count rules ... 
            return false;
        }

        /// <summary>
        /// Only when currently online, raises an offline status and deletes all tags; then drops
        /// every checker and resolver, so later lookups find no definitions.
        /// </summary>
        public void Shutdown (DatasourceShutdownMode mode) 
        {
            if (OnlineStatus) 
            {
                bringDatasourceOffline ();
            }

            tagExistsCheckers.Clear();

            tagResolvers.Clear();
        }

        /// <summary>
        /// Explicit add and remove over a private delegate, so the event is raised through
        /// fireStatusChangeEvent.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> OnStatusChanged
        {
            add { statusChanged += value; }
            remove { statusChanged -= value; }
        }

        #endregion

        #region Callbacks

        /// <summary>
        /// Handle the case where the tag changes properties (no longer mixed mode etc)
        /// </summary>
        /// <param name="obj"> Will be the ITagDefinitionResolver </param>
        /// <param name="args"> Specifies the reference that has changed its definition </param>
        private void tagDefinitionChangeCallback(object obj, TagEventArgs args)
        {
            // Change and deletion are handled the same way: updateTagDefinition reconciles again
            // and chooses between updating and removing the tag.
            updateTagDefinition(args.Reference);
        }

        /// <summary>
        /// Handle the case where the tag has been deleted and no longer supports our datasource (i.e resolver)
        /// </summary>
        /// <param name="obj"> Will be the ITagDefinitionResolver </param>
        /// <param name="args"> Specifies the reference that has been deleted </param>
        private void tagDefinitionDeletionCallback(object obj, TagEventArgs args)
        {
            updateTagDefinition(args.Reference);
        }

        private void fireStatusChangeEvent(object obj, StatusChangedEventArgs args)
        {
            // The null check skips raising the event when nobody has subscribed.
            if (statusChanged != null)
            {
                statusChanged (obj, args);
            }
        }

        #endregion
 
        #region Private Methods

        /// <summary>
        /// Update a known tag with its reconciled definition, or delete it when no definition remains. 
        /// </summary>
        private void updateTagDefinition(TagReference reference)
        {
            // While offline, resolver notices are dropped and no tag is touched.
            if (!onlineStatus)
            {
                return;
            }

            try
            {
                // Starts as a reader and upgrades only if the tag must be removed; the lookup uses
                // the reference exactly as the resolver sent it.
                tagsLock.AcquireReaderLock(tagsLockTimeout);

                try
                {
                    // Only update tags that we actually know about ...
                    if (tags.ContainsKey(reference))
                    {
                        TagDefinition definition = reconcileTagDefinitions(reference);

                        if (definition != null)
                        {
                            T tag = tags[reference];

                            // The existing tag object is updated in place with the merged
                            // definition, so holders of the tag keep the same instance.
                            tag.UpdateTagDefinition(definition);
                        }
                        else
                        {
                            // No resolver defines the tag any more, so it is deleted and removed
                            // under the writer lock.
                            tagsLock.UpgradeToWriterLock(tagsLockTimeout);

                            // Was the tag being deleted now gone ...
                            if (tags.ContainsKey(reference))
                            {
                                T tag = tags[reference];

                                tag.Delete();

                                tags.Remove(reference);
                            }
                        }
                    }
                }
                finally
                {
                    tagsLock.ReleaseLock();
                }
            }
            catch
            {
                // Errors from the lock, a resolver or the tag are logged and swallowed, so a
                // resolver event never throws back to its sender.
                Logger.Write("Failed to update tag definition for " + reference, System.Diagnostics.TraceEventType.Error, Category.Datasource);
            }
        }

        /// <summary>
        /// Create a tag definition for a tag with reference, and return it.
        /// </summary>
        /// <remarks>
        /// Take one approach here of simply concatenating all the tag properties together, it is 
        /// likely in future we will be more selective, but it is unwise to delete something
        /// that may be needed later. 
        /// </remarks>
        private TagDefinition reconcileTagDefinitions(TagReference reference)
        {
            // The first resolver that returns a definition supplies the base, and each later one
            // only adds properties still missing. For example, if priority 1 gives A and B and
            // priority 2 gives B and C, the result has A and B from priority 1 plus C. Returns
            // null if no resolver answers.
            TagDefinition definition = null;

            foreach (TagResolver element in tagResolvers)
            {
                TagDefinition dependency = null;

                try
                {
                    dependency = element.tagResolver.GetTagDefinition(reference, name);
                }
                catch
                {
                    Logger.Write("Invalid tag definition for " + reference + ", resolver " + element.priority, System.Diagnostics.TraceEventType.Warning, Category.Datasource);
                    
                    // A resolver that throws is logged with its priority and skipped, so the
                    // others can still define the tag.
                    continue;
                }

                if (dependency != null)
                {
                    if (definition == null)
                    {
                        definition = new TagDefinition(dependency);
                    }
                    else
                    {
                        foreach (PropertyId id in dependency.Properties)
                        {
                            if (!definition.Properties.Contains(id))
                            {
                                definition.AddProperty(dependency.ReadProperty(id));
                            }
                        }
                    }
                }
            }

            return definition;
        }

        private void bringDatasourceOffline()
        {
            // Announces offline first, which marks every tag bad quality and notifies listeners,
            // then deletes each tag and empties the dictionary.
            updateTagStatus(new StatusChangedEventArgs(false, Priority));

            // Remove any tags we have created
            foreach (KeyValuePair<TagReference, T> entry in tags)
            {
                T tag = entry.Value;

                tag.Delete();
            }

            tags.Clear();
        }

        /// <summary>
        /// Push the tag value storer into scope for each tag.
        /// </summary>
        private void setValueStorer(bool set)
        {
            // Touches only tags already in the dictionary; new tags pick up the storer in
            // ResolveTag.
            foreach(T tag in tags.Values)
            {
                if (set)
                {
                    tag.TagValueStorer = tagValueStorer;
                }
                else
                {
                    tag.TagValueStorer = null;
                }
            }
        }

        /// <summary>
        /// Push the invoker into scope for each tag.
        /// </summary>
        private void setInvoker(bool set)
        {
            // Touches only tags already in the dictionary; new tags pick up the invoker in
            // ResolveTag.
            foreach (T tag in tags.Values)
            {
                if (set)
                {
                    tag.Invoker = invoker;
                }
                else
                {
                    tag.Invoker = null;
                }
            }
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Lets derived classes report connectivity and priority: records both, marks every tag bad
        /// quality without a subscription update when offline, then raises OnStatusChanged with the
        /// same arguments.
        /// </summary>
        protected void updateTagStatus(StatusChangedEventArgs e)
        {
            onlineStatus = e.Online;

            // If we have gone offline, push all the tags into bad quality state.
            if (!onlineStatus)
            {
                Quality bad = Quality.BadGeneral;

                bad.Substatus = (byte) 3;

                foreach (T tag in tags.Values)
                {
                    tag.UpdateTagValueQuality(bad, SubscriptionUpdateMode.NoUpdate);
                }
            }

            // Priority is stored after the quality pass and before the event, so handlers that
            // read Priority see the new value.
            priority = e.Priority;

            fireStatusChangeEvent(this, e);
        }

        #endregion

        #region Private Attributes

        private string name;
        private string instanceName;
        private bool onlineStatus;
        private short priority;
        private bool memoryModeStatus;
        private bool persistModeStatus;
        /// <summary>
        /// ResolveTag stores tags here under normalised references; the lookup, creation and update
        /// paths read and change the dictionary under tagsLock.
        /// </summary>
        private Dictionary<TagReference, T> tags;
        private EventHandler<StatusChangedEventArgs> statusChanged;
        private IReaderWriterLock tagsLock;
        private int tagsLockTimeout;
        /// <summary>
        /// Held as IPSIValue so it can be assigned directly as a tag property value.
        /// </summary>
        private IPSIValue defaultTagsDeadband;

        private bool writeLocal;

        /// <summary>
        /// Pairs a checker with its priority, which is the sort key for the list.
        /// </summary>
        private struct TagExistsChecker
        {
            public short priority;
            public ITagExistsChecker tagExistsChecker;
        };
        /// <summary>
        /// Kept in ascending priority order by AddTagExistsChecker.
        /// </summary>
        private List<TagExistsChecker> tagExistsCheckers;

        private struct TagResolver
        {
            public short priority;
            public ITagDefinitionResolver tagResolver;
        };
        /// <summary>
        /// Kept in ascending priority order by AddTagResolver and read in that order by
        /// reconcileTagDefinitions.
        /// </summary>
        private List<TagResolver> tagResolvers;

        /// <summary>
        /// Names passed to ServicePropertyAttribute for the three service properties.
        /// </summary>
        private const string datasourceNameProperty = "DatasourceName";
        private const string tagsLockTimeoutProperty = "TagsLockTimeout";
        private const string defaultTagsDeadbandProperty = "DefaultTagsDeadband";
        private static int DEFAULT_TAGS_LOCK_TIMEOUT = 3000;
        private static double DEFAULT_TAGS_DEADBAND = 1;

        // If a delegate is provided, asynchronous write support may be enabled 
        private MethodInvoker invoker;
   
        // If this is set, then tag values will be persisted/restored
        private ITagValueStorer tagValueStorer;

        #endregion
    }
}
