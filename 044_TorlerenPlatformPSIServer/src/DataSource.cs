using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Schema;
using Torleren.Platform.Instrumentation.PerformanceCounters;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.PSI.Server.Serialization.V1;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using Torleren.Platform.Xml;
using System.Diagnostics;

namespace Torleren.Platform.PSI.Server
{
	/// <summary>
	/// Base class for datasources.  Provides asynchronous interface to datasource operations.
	/// </summary>
	public abstract class DataSource : IDataSource
	{
		#region Constants

		private const string SchemaName = "Torleren.Platform.PSI.Server.XmlDataSourceSchema.xsd";

		#endregion

		#region Protected Fields

		/// <summary>
		/// Tag names are matched ignoring case under invariant culture, so names differing only in
		/// case collide.
		/// </summary>
		protected Dictionary<string, Tag> _tagNameMap = new Dictionary<string, Tag>(StringComparer.InvariantCultureIgnoreCase);

		protected List<PeerDataSource> _peerDataSources = new List<PeerDataSource>();

		#endregion

        #region Private Static Fields

        private static readonly MessageDispatcher<DataSource> _dispatcher = new MessageDispatcher<DataSource>();

        private static XmlSchema _xmlCacheSchema = null;

        private static object _xmlCacheSchemaSyncObj = new object();

        #endregion

        #region Private Fields
		private int _id;
        private string _name;
        protected int _version;
        protected string _type;
        protected bool _initialised;
        protected bool _online;
        protected short _priority;
        private ITaskQueue _taskQueue;
        private DelayedEnqueueManager _delayedEnqueueManager;
        private Dictionary<Type, ReceivedPeerRequestMessageHandler> _receivedMessageHandlers;
        private TimerTask _timerTask;
        private int _peerIdCounter;
        private bool _isXmlCacheDirty = false;
        private long _minimumUpdateRate;
        private TimerTask _minimumUpdateRateTask;
        private int _stalenessPeriod;
        private PSI.PeerDataSourceState _currentCollectivePeerDataSourcesState;
        private bool _isDirtyForReplication = false;
        private double _persistanceOffset;
        #endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="DataSource"/> class.
		/// </summary>
		protected DataSource()
		{
			_version = GetMajorVersion();
			_type = GetTypeFullName();
			_peerIdCounter = 0;
			_currentCollectivePeerDataSourcesState = PSI.PeerDataSourceState.Synchronised;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataSource"/> class.
		/// </summary>
		/// <param name="taskQueue">The task queue.</param>
		/// <param name="delayedEnqueueManager">The delayed enqueuer.</param>
		/// <param name="id">The id.</param>
		/// <param name="name">The name.</param>
		protected DataSource(ITaskQueue taskQueue, DelayedEnqueueManager delayedEnqueueManager, int id, string name)
		{
			_version = GetMajorVersion();
			_type = GetTypeFullName();
			Initialise(taskQueue, delayedEnqueueManager, id, name);
			_peerIdCounter = 0;
			_currentCollectivePeerDataSourcesState = PSI.PeerDataSourceState.Synchronised;
		}

		#region IDataSource Members

        /// <summary>
        /// Occurs when a Tag is about to be removed from the datasource.
        /// </summary>
        public event TagEventHandler TagRemoving;

        /// <summary>
        /// Occurs when a Tag has been removed from the datasource.
        /// </summary>
        public event TagEventHandler TagRemoved;

        /// <summary>
        /// Occurs when a Tag has been added to the datasource.
        /// </summary>
        public event TagEventHandler TagAdded;

		/// <summary>
		/// Gets the name of the data source.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Gets the id of the data source.
		/// </summary>
		/// <value>The id.</value>
		public int Id
		{
			get
			{
				return _id;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether writes to this datasource should be made in standby.
		/// </summary>
		/// <value><c>true</c> if standby write; otherwise, <c>false</c>.</value>
		public bool StandbyWrite { get; set; }

		/// <summary>
		/// Gets the cluster of the server that hosts this data source; the server sets it when the source is added.
		/// </summary>
		public string Cluster { get; internal set; }

		/// <summary>
		/// Gets the priority this data source reports to clients.
		/// </summary>
		public short DatasourcePriority
		{
			get { return _priority; }
		}

		/// <summary>
		/// Gets the tag collection.
		/// </summary>
		/// <value>The tag collection.</value>
		public ICollection<Tag> TagCollection
		{
			get
			{
				return _tagNameMap.Values;
			}
		}

        #region Protected Members

		/// <summary>
		/// Gets the task queue.
		/// </summary>
		/// <value>The task queue.</value>
		public ITaskQueue TaskQueue
		{
			get
			{
				return _taskQueue;
			}
		}

		/// <summary>
		/// Gets the delayed deueuer.
		/// </summary>
		/// <value>The delayed enqueuer.</value>
		public DelayedEnqueueManager DelayedEnqueueManager
		{
			get
			{
				return _delayedEnqueueManager;
			}
		}

        /// <summary>
        /// Specifies whether or ot tags are dynamic or not.
        /// </summary>
		public virtual bool UsesDynamicTagDefinitions
		{
			get { return false; }
		}

		/// <summary>
		/// Gets the major version of the data source
		/// </summary>
		/// <value>The version of the data source.</value>
		public virtual int Version
		{
			get
			{
				return _version;
			}
		}

		/// <summary>
		/// Gets the type of the data source
		/// </summary>
		/// <value>The type of the data source.</value>
		public virtual string Type
		{
			get
			{
				return _type;
			}
		}


		/// <summary>
		/// Gets or sets the XML cache.
		/// </summary>
		/// <value>The XML cache.</value>
		public XmlStorer<XmlDataSource> XmlCache { get; set; }

		/// <summary>
		/// Gets or sets the XML cache persist frequency.
		/// </summary>
		/// <value>The XML cache persist frequency.</value>
		public long XmlCachePersistFrequency { get; set; }

        /// <summary>
        /// Gets a value indicating whether the persist is enabled.
        /// </summary>
        /// <value><c>true</c> if persist; otherwise, <c>false</c>.</value>
        public bool Persist
        {
        	get { return XmlCache != null; }
        }

		/// <summary>
		/// Gets the XML cache schema.
		/// </summary>
		/// <value>The XML cache schema.</value>
		public static XmlSchema XmlCacheSchema
		{
			get
			{
				// The null check sits outside the lock, so two callers may both read the schema;
				// the last read wins.
				if (_xmlCacheSchema == null)
				{
					lock (_xmlCacheSchemaSyncObj)
					{
						Assembly assembly = Assembly.GetExecutingAssembly();
						Stream stream = assembly.GetManifestResourceStream(SchemaName);
						_xmlCacheSchema = XmlSchema.Read(new XmlTextReader(stream), null);
					}
				}
				
				return _xmlCacheSchema;
			}
		}

		/// <summary>
		/// Gets the minimum update rate in milliseconds.
		/// </summary>
		/// <value>The minimum update rate.</value>
		public long MinimumUpdateRate
		{
			get
			{
				return _minimumUpdateRate;
			}
			set
			{
				_minimumUpdateRate = value;
			}
		}

		/// <summary>
		/// Gets the default staleness period in seconds.
		/// </summary>
		/// <value>The default staleness period.</value>
		public int StalenessPeriod
		{
			get
			{
				return _stalenessPeriod;
			}
			set
			{
				_stalenessPeriod = value;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is memory mode.
		/// </summary>
		/// <value><c>true</c> if this instance is memory mode; otherwise, <c>false</c>.</value>
		public virtual bool IsMemoryMode
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this instance is online.
		/// </summary>
		/// <value><c>true</c> if this instance is online; otherwise, <c>false</c>.</value>
		public virtual bool IsOnline
		{
			get
			{
				return _online;
			}
		}

		/// <summary>
		/// Gets the current state of the collective peer datasources.
		/// </summary>
		public PSI.PeerDataSourceState PeerDataSourcesState
		{
			get
			{
				return _currentCollectivePeerDataSourcesState;
			}
		}
        #endregion

		/// <summary>
		/// Sends the update to peers.
		/// </summary>
		/// <param name="task">The task.</param>
		public void SendUpdateToPeers(Task<WriteTagData, TagWriteStatus> task)
		{
			for (int i = 0; i < _peerDataSources.Count; i++)
			{
				PeerDataSource peerDs = _peerDataSources[i];

				// Standby writes go only to connected peers configured for standby write.
				if (peerDs.IsConnected && peerDs.StandbyWrite)
				{
					StandbyWritePeerMessage standbyWritePeerMessage = new StandbyWritePeerMessage(peerDs.RemoteDataSourceId, Id, task.Prop1.TagName, 
						task.Prop1.ElementName, task.Prop1.Value, task.Prop1.Indices, task.Prop1.Attributes);

					peerDs.SendStandbyWritePeerMessage(standbyWritePeerMessage);
				}
			}
		}

		/// <summary>
		/// Nums the peers connected.
		/// </summary>
		/// <returns></returns>
		public int NumPeersConnected()
		{
			int numPeersConnected = 0;

			for (int i = 0; i < _peerDataSources.Count; i++)
			{
				PeerDataSource peerDs = _peerDataSources[i];

				if (peerDs.IsConnected)
					numPeersConnected++;
			}

			return numPeersConnected;
		}

		/// <summary>
		/// Updates the received from peer.
		/// </summary>
		/// <param name="tagName">Name of the tag.</param>
		/// <param name="msgData">The message data.</param>
		public void UpdateReceivedFromPeer(string tagName, List<KeyValuePair<string, TagValue>> msgData)
		{
			Tag tag;

			if (_tagNameMap.TryGetValue(tagName, out tag))
			{
				for (int i = 0; i < msgData.Count; i++)
				{
					KeyValuePair<string, TagValue> element = msgData[i];
					bool isField;
                    ITagElement tagElement = tag.GetElement(element.Key, out isField);
                    TagValue newValue;

					// A peer value is accepted when the element is a field, when it is strictly
					// newer, or when timestamps tie and the local value is only BadLastKnown.
					// Older values and ties against any other local quality are dropped, so
					// replicas settle on the latest timestamp.
					if (isField || element.Value.Timestamp > tagElement.Value.Timestamp
						|| (element.Value.Timestamp == tagElement.Value.Timestamp && tagElement.Value.Quality == Quality.BadLastKnown))
					{
                        newValue = element.Value;

                        if (tag.IsFieldValue(tagElement))
                        {
                            // While this source is offline, a bad field value from a peer is
                            // stored as BadLastKnown, keeping the peer's value and timestamp
                            // rather than its failure quality.
                            if (newValue.Quality.GeneralStatus == QualityGeneral.Bad && !_online)
                            {
                                newValue = new TagValue(newValue.Value, Quality.BadLastKnown, newValue.Timestamp);
                            }
                        }

                        tag.UpdateReceivedFromPeer(newValue, element.Key);
                        
                        if (Logger.ShouldLog(0, TraceEventType.Information, "DataSource"))
                        {
                            Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, "DataSource", new object[] { "Accepted remote update for " + tag.Name + "." + element.Key + ": old " + tagElement.Value.ToString() + ", new " + newValue.ToString() });
                        }
					}
                    else
                    {
                        if (Logger.ShouldLog(0, TraceEventType.Information, "DataSource"))
                        {
                            Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, "DataSource", new object[] { "Ignored remote update " + tag.Name + "." + element.Key + ": old " + tagElement.Value.ToString() + ", new " + element.Value.ToString() });
                        }
                    }
				}
			}
		}

		/// <summary>
		/// Initialises the data source.
		/// </summary>
		/// <param name="taskQueue">The task queue.</param>
		/// <param name="delayedEnqueueManager">The delayed enqueuer.</param>
		/// <param name="id">The id.</param>
		/// <param name="name">The name.</param>
		public virtual void Initialise(ITaskQueue taskQueue, DelayedEnqueueManager delayedEnqueueManager, int id, string name)
		{
			// Only the first call takes effect; later calls keep the original queue, id and name.
			if (!_initialised)
			{
				_taskQueue = taskQueue;
				_delayedEnqueueManager = delayedEnqueueManager;
				_id = id;
				_name = name;
				_initialised = true;
			}
		}
        #endregion

        #region IDataSource Members

        /// <summary>
		/// Starts the data source.
		/// </summary>
		/// <param name="persistanceOffset">The offset to stagger persistance</param>
		/// <returns></returns>
		public virtual Task<IDataSource, List<string>> Start(double persistanceOffset)
		{
			_persistanceOffset = persistanceOffset;
			return new Task<IDataSource, List<string>>(this, new List<string>(), _taskQueue, new TaskMethod<IDataSource, List<string>>(Start));
		}

		/// <summary>
		/// Stops the data source.
		/// </summary>
		/// <returns></returns>
		public virtual Task Stop()
		{
			return new Task(_taskQueue, new TaskMethod(Stop));
		}

		/// <summary>
		/// Resolves the tag.
		/// </summary>
		/// <param name="tagName">Name of the tag.</param>
		/// <returns></returns>
		public virtual Task<string, ResolveTagData> ResolveTag(string tagName)
		{
			return new Task<string, ResolveTagData>(tagName, _taskQueue, new TaskMethod<string, ResolveTagData>(ResolveTag));
		}

		/// <summary>
		/// Subscribes to the specified tag.
		/// </summary>
		/// <param name="proxy">The proxy.</param>
		/// <param name="attributes">The attributes.</param>
		/// <param name="active">if set to <c>true</c> [active].</param>
		/// <returns></returns>
		public virtual Task<SubscribeData, SubscriptionProxy> Subscribe(SubscriptionProxy proxy, IList<PSIAttribute> attributes, bool active)
		{
			return new Task<SubscribeData, SubscriptionProxy>(new SubscribeData(attributes, active), proxy, _taskQueue, new TaskMethod<SubscribeData, SubscriptionProxy>(Subscribe));
		}

		/// <summary>
		/// Unsubscribes the specified proxy.
		/// </summary>
		/// <param name="proxy">The proxy.</param>
		/// <returns></returns>
		public virtual Task<SubscriptionProxy> Unsubscribe(SubscriptionProxy proxy)
		{
			return new Task<SubscriptionProxy>(proxy, _taskQueue, new TaskMethod<SubscriptionProxy>(Unsubscribe));
		}

		/// <summary>
		/// Reads the tag.
		/// </summary>
		/// <param name="tagName">Name of the tag.</param>
		/// <param name="elementName">Name of the element.</param>
		/// <param name="attributes">The attributes.</param>
		/// <returns></returns>
		public virtual Task<ReadTagData, TagValue> ReadTag(string tagName, string elementName, IList<PSIAttribute> attributes)
		{
			return new Task<ReadTagData, TagValue>(new ReadTagData(tagName, elementName, attributes), _taskQueue, new TaskMethod<ReadTagData, TagValue>(ReadTag));
		}

		/// <summary>
		/// Writes the tag.
		/// </summary>
		/// <param name="tagName">Name of the tag.</param>
		/// <param name="elementName">Name of the element.</param>
		/// <param name="value">The value.</param>
		/// <param name="indices">The indices.</param>
		/// <param name="attributes">The attributes.</param>
		/// <param name="sender">The sender.</param>
		/// <returns></returns>
		public virtual Task<WriteTagData, TagWriteStatus> WriteTag(string tagName, string elementName, IPSIValue value, int[] indices, IList<PSIAttribute> attributes, ISession sender)
		{
			return new Task<WriteTagData, TagWriteStatus>(new WriteTagData(tagName, elementName, value, indices, attributes, sender, ValueUpdateMode.Normal), _taskQueue, new TaskMethod<WriteTagData, TagWriteStatus>(WriteTag));
		}

		/// <summary>
		/// Reads the tag properties.
		/// </summary>
		/// <param name="tagName">Name of the tag.</param>
		/// <param name="propertyIds">The property ids.</param>
		/// <returns></returns>
		public virtual Task<ReadTagPropertiesData, IList<TagProperty>> ReadTagProperties(string tagName, IList<PropertyId> propertyIds)
		{
			return new Task<ReadTagPropertiesData, IList<TagProperty>>(new ReadTagPropertiesData(tagName, propertyIds), _taskQueue, new TaskMethod<ReadTagPropertiesData, IList<TagProperty>>(ReadTagProperties));
		}

        #endregion

        #region Protected Members

		/// <summary>
		/// Adds a peer data source.
		/// </summary>
		/// <param name="server">The server.</param>
		/// <param name="standbyWrite">if set to <c>true</c> [standby write].</param>
		/// <param name="session">The session.</param>
		/// <returns>the id of the peer datasource</returns>
		public virtual int AddPeerDataSource(string server, bool standbyWrite, ISession session)
		{
			if (Logger.ShouldLog(0, TraceEventType.Information, "DataSource"))
			{
				Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, "DataSource", new object[] { "Adding peer data source information: name "+ server + "."+ _name + ", standbyWrite " + standbyWrite });
			}
			// Peer ids start at 1 and rise by one per added peer; they are never reused within
			// this instance.
			PeerDataSource peerDs = new PeerDataSource(this, ++_peerIdCounter, _taskQueue, _name, standbyWrite, server, session);
			_peerDataSources.Add(peerDs);

			peerDs.StateChanged += HandlePeerDataSourceStateChangedEvent;
			// Adding a peer always drops the collective state to Synchronising until the peer
			// reports its state.
			_currentCollectivePeerDataSourcesState = PSI.PeerDataSourceState.Synchronising;
			return peerDs.Id;
		}
		
		/// <summary>
		/// Receives the peer request message.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="message">The message.</param>
		/// <returns></returns>
		public virtual Task<ISession, IMessage> ReceivePeerRequestMessage(ISession sender, IMessage message)
		{
			return new Task<ISession, IMessage>(sender, message, _taskQueue, new TaskMethod<ISession, IMessage>(ReceivePeerRequestMessage));
		}

		/// <summary>
		/// Receives the peer reply message.
		/// </summary>
		/// <param name="peerId">The peer id.</param>
		/// <param name="message">The message.</param>
		/// <returns></returns>
		public virtual Task<int, IMessage> ReceivePeerReplyMessage(int peerId, IMessage message)
		{
			return new Task<int, IMessage>(peerId, message, _taskQueue, new TaskMethod<int, IMessage>(ReceivePeerReplyMessage));
		}

		/// <summary>
		/// Replicates the changes to peers.
		/// </summary>
		/// <returns></returns>
		public virtual Task ReplicateChangesToPeers()
		{
			return new Task(_taskQueue, new TaskMethod(ReplicateChangesToPeers));
		}

		/// <summary>
		/// Signals the shutdown to peers.
		/// </summary>
		/// <returns></returns>
		public virtual ForkJoinTask SignalShutdownToPeers()
		{
			return new ForkJoinTask(_taskQueue, SignalShutdownToPeers);
		}

		/// <summary>
		/// Occurs when this datasource changes its connectivity status or its priority.
		/// </summary>
		public event StatusChangedEventHandler StatusChanged;

		#endregion

        #region Public Members
		/// <summary>
		/// Handles the OnValueChanged event for tag elements
		/// </summary>
		/// <param name="element">The element.</param>
		/// <param name="oldValue">The old value.</param>
		/// <param name="newValue">The new value.</param>
		/// <param name="valueUpdateMode">The value update mode.</param>
		public void OnValueChanged(ITagElement element, TagValue oldValue, TagValue newValue, ValueUpdateMode valueUpdateMode)
		{
			_isXmlCacheDirty = true;

			// Replication is flagged only when at least one peer exists; changes made with no
			// peers never set the flag, so they are only sent later through a full replication.
			if (!this._isDirtyForReplication && element.IsDirtyForReplication && _peerDataSources.Count > 0)
			{
				_isDirtyForReplication = true;
			}
		}
		#endregion

        #region Protected Methods

		/// <summary>
		/// Performs the Start operation.
		/// </summary>
		/// <param name="task">The task.</param>
		protected virtual void Start(Task<IDataSource, List<string>> task)
		{
			foreach (KeyValuePair<string, Tag> nameTagPair in _tagNameMap)
			{
				Tag tag = nameTagPair.Value;
                tag.Initialize();

				if (!UsesDynamicTagDefinitions)
				{
					task.Prop2.Add(nameTagPair.Key);
				}
			}

			if (XmlCache != null)
			{
				// Start completes only after the cache read finishes, so tags hold cached values
				// before the source is reported started.
				task.CompleteManually = true;

				XmlDataSource xmlDataSource = new XmlDataSource();
				xmlDataSource.Properties = new XmlPropertyCollection();
				xmlDataSource.Tags = new XmlTagCollection();

				Task<XmlDataSource> readTask = XmlCache.Read(xmlDataSource);
				// The read callback runs on this source's task queue, keeping cache restore on the
				// same queue as all other tag access.
				readTask.Completed.Register(_taskQueue, delegate(ITask completedReadTask) { XmlCacheReadCompleted(completedReadTask); task.Complete(); });
				readTask.Enqueue();

				// The offset staggers the first save across sources; for example a frequency of
				// 10000 ms and an offset of 0.5 give a first save after 15000 ms, then every 10000
				// ms.
				int persistOffset = (int)(XmlCachePersistFrequency * _persistanceOffset);

				_timerTask = new TimerTask((int)XmlCachePersistFrequency + persistOffset, (int)XmlCachePersistFrequency, _taskQueue, delegate(Task t) { PersistXmlCache(); });
			}

			// A refresh timer exists only for a positive rate; zero or negative disables it.
			if (_minimumUpdateRate > 0)
			{
				_minimumUpdateRateTask = new TimerTask((int)_minimumUpdateRate, (int)_minimumUpdateRate, _taskQueue, MinimumUpdateRateRefresh);
			}
		}

        /// <summary>
        /// Performs the Stop operation.
        /// </summary>
        /// <param name="task">The task.</param>
		protected virtual void Stop(Task task)
		{
            // Peers are detached first so no state change events reach this source while it shuts
            // down.
            RemoveAllPeerDataSources();

			if (_minimumUpdateRateTask != null)
			{
				_minimumUpdateRateTask.Stop();
				_minimumUpdateRateTask.Dispose();
				_minimumUpdateRateTask = null;
			}

            if (XmlCache != null)
            {
				if (_timerTask != null)
				{
					_timerTask.Stop();
					_timerTask.Dispose();
					_timerTask = null;
				}

                // A final save runs after the timer stops and before the cache is stopped, so the
                // last dirty values are written once and not raced by the timer.
                PersistXmlCache();

                // Stop then completes only when the cache has finished stopping.
                task.CompleteManually = true;

                Task persistTask = XmlCache.Stop();
                persistTask.Completed.Register(_taskQueue, delegate(ITask completedPersistTask) { task.Complete(); });
                persistTask.Enqueue();
            }
		}

		/// <summary>
		/// Gets the tag.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns></returns>
		protected internal virtual Tag GetTag(string name)
		{
			Tag tag = null;
			_tagNameMap.TryGetValue(name, out tag);
			return tag;
		}

		/// <summary>
		/// Adds a tag instance.
		/// </summary>
		/// <param name="tag">The tag.</param>
		protected void AddTagInstance(Tag tag)
		{
			// force dynamic tag dictionary creation
			ITagElement[] tes = tag.ExistingTagElements;

			_tagNameMap.Add(tag.Name, tag);
		}

		/// <summary>
		/// Begins removal of a tag.
		/// </summary>
		/// <param name="tagName">Name of the tag.</param>
		protected virtual void BeginRemoveTag(string tagName)
		{
			OnTagRemoving(tagName);

			_tagNameMap[tagName].MarkForRemoval();

			// A tag with subscriptions stays in the map, marked for removal, until its last
			// subscriber leaves through Unsubscribe.
			if (!_tagNameMap[tagName].HasSubscription())
			{
				EndRemoveTag(tagName);
			}
		}

		protected virtual void OnTagRemoving(string tagName)
		{
			var handler = TagRemoving;

			if(handler != null)
			{
				handler(tagName);
			}
		}

		/// <summary>
		/// Ends the removal of a tag.
		/// </summary>
		/// <param name="tagName">Name of the tag.</param>
		protected virtual void EndRemoveTag(string tagName)
		{
			Tag tag = _tagNameMap[tagName];

			// force dynamic tag dictionary creation
			ITagElement[] tes = tag.ExistingTagElements;

			_tagNameMap.Remove(tag.Name);

			tag.Cleanup();

			OnTagRemoved(tagName);
		}

		protected virtual void OnTagRemoved(string tagName)
		{
			var handler = TagRemoved;

			if(handler != null)
			{
				handler(tagName);
			}
		}

		protected virtual void OnTagAdded(string tagName)
		{
			var handler = TagAdded;

			if(handler != null)
			{
				handler(tagName);
			}
		}

		/// <summary>
		/// Performs the ReadTagProperties operation.
		/// </summary>
		/// <param name="task">The task.</param>
		protected virtual void ReadTagProperties(Task<ReadTagPropertiesData, IList<TagProperty>> task)
		{
			// A null tag is not checked here, so the name must already resolve.
			Tag tag = GetTag(task.Prop1.TagName);
            task.Prop2 = new List<TagProperty>();
            
            foreach (PropertyId id in task.Prop1.PropertyIds)
            {
                task.Prop2.Add(tag.GetProperty(id));
            }
		}

		/// <summary>
		/// Resolves the tag.
		/// </summary>
		/// <param name="task">The task.</param>
        protected void ResolveTag(Task<string, ResolveTagData> task)
        {
            Tag tag = GetTag(task.Prop1);

            // A null result means the name is not defined in this source.
            if (tag != null)
            {
                task.Prop2 = new ResolveTagData(task.Prop1, this, _priority, _id, _online, _currentCollectivePeerDataSourcesState, tag.DataType, tag.Properties);
            }
            else
            {
                task.Prop2 = null;
            }
        }

		/// <summary>
		/// Performs the Subscribe operation.
		/// </summary>
		/// <param name="task">The task.</param>
        protected virtual void Subscribe(Task<SubscribeData, SubscriptionProxy> task)
        {
			ISubscription subscription = null;
			Tag tag = GetTag(task.Prop2.TagName);

			// An unknown tag name gives the proxy a BadInvalidTag value stamped with the current
			// UTC file time instead of failing the task.
			if (tag == null)
			{
				task.Prop2.SetValue(new TagValue(null, Quality.BadInvalidTag, DateTime.UtcNow.ToFileTime()), true);
			}
			else
			{
				tag.Subscribe(task.Prop2, task.Prop1.Attributes, task.Prop1.Active, out subscription);
			}
   		}

		/// <summary>
		/// Performs the Unsubscribe operation.
		/// </summary>
		/// <param name="task">The task.</param>
		protected virtual void Unsubscribe(Task<SubscriptionProxy> task)
		{
			ISubscription subscription = null;
			ITag tag = task.Prop1.Subscription.Tag;
			tag.Unsubscribe(task.Prop1, out subscription);

			// This completes a removal deferred by BeginRemoveTag once the last subscription is
			// gone.
			if (tag.IsMarkedForRemoval && !tag.HasSubscription())
			{
				EndRemoveTag(tag.Name);
			}
		}

		/// <summary>
		/// Activates a subscription.
		/// </summary>
		/// <param name="task">The task.</param>
		protected void ActivateSubscription(Task<SubscriptionProxy> task)
		{
			task.Prop1.Subscription.Activate();
		}

		/// <summary>
		/// Deactivates a subscription
		/// </summary>
		/// <param name="task">The task.</param>
		protected void DeactivateSubscription(Task<SubscriptionProxy> task)
		{
			task.Prop1.Subscription.Deactivate();
		}

		/// <summary>
		/// Called when status changed.
		/// </summary>
		/// <param name="online">if set to <c>true</c>, datasource has come online.</param>
		/// <param name="priority">The priority.</param>
		protected void OnStatusChanged(bool online, short priority)
		{
			bool doMemoryModeValues = false;
			Quality quality = Quality.BadDeviceFailure;
			ValueUpdateMode updateMode = ValueUpdateMode.SkipValidation;

			// Going offline marks every tag with a bad device quality without validation. Coming
			// online only updates tags in memory mode, setting good quality through normal
			// validation.
			if (_online && !online)
			{
				// was online, now offline
				// need to set qualities to bad
				doMemoryModeValues = true;
			}
			else if (!_online)
			{
				// was offline
				if (online)
				{
					// was offline, now online
					if(IsMemoryMode)
					{
						// memory mode anly, need to set qualities to good
						doMemoryModeValues = true;
						quality = Quality.GoodGeneral;
						updateMode = ValueUpdateMode.Normal;
					}
				}
			}

			if (doMemoryModeValues)
			{
				foreach(KeyValuePair<string, Tag> nameTagPair in _tagNameMap)
				{
					Tag tag = nameTagPair.Value;
					tag.DatasourceStatusChangedUpdate(online, quality, updateMode);
				}
			}

			// The new status is stored after the tags are updated, so tag updates run while
			// _online still holds the old value.
			_online = online;
			_priority = priority;

			if (StatusChanged != null)
				StatusChanged(new DSStatusChangedData(_name, _id, _online, _priority, _currentCollectivePeerDataSourcesState));
		}

		/// <summary>
		/// Handles the control mode change events.
		/// </summary>
		/// <param name="on">if set to <c>true</c> the goal is ON.</param>
		protected void OnControlModeChange(bool on)
		{
			foreach (KeyValuePair<string, Tag> nameTagPair in _tagNameMap)
			{
				Tag tag = nameTagPair.Value;
				tag.ControlModeChangedUpdate(on);
			}
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Activates a subscription.
		/// </summary>
		/// <param name="proxy">The proxy</param>
		/// <returns></returns>
		internal Task<SubscriptionProxy> ActivateSubscription(SubscriptionProxy proxy)
		{
			return new Task<SubscriptionProxy>(proxy, _taskQueue, ActivateSubscription);
		}

		/// <summary>
		/// Deactivates a subscription.
		/// </summary>
		/// <param name="proxy">The proxy</param>
		/// <returns></returns>
		internal Task<SubscriptionProxy> DeactivateSubscription(SubscriptionProxy proxy)
		{
			return new Task<SubscriptionProxy>(proxy, _taskQueue, DeactivateSubscription);
		}

		/// <summary>
		/// XMLs the rehydration read completed.
		/// </summary>
		/// <param name="task">The task.</param>
		private void XmlCacheReadCompleted(ITask task)
		{
            Task<XmlDataSource> readXmlTask = task as Task<XmlDataSource>;
            // The cache is marked dirty even after a failed read so the next save rewrites it from
            // current tag values.
            _isXmlCacheDirty = true;

			// A null result means the cached file failed validation; tags then keep their initial
			// values.
			if (readXmlTask.Prop1 != null)
			{
				foreach (Tag tag in _tagNameMap.Values)
				{
                    XmlTag xmlTag = null;

					// Cached entries for tag names no longer defined are ignored, and tags missing
					// from the cache are left unchanged.
					if (readXmlTask.Prop1.Tags.TryGetValue(tag.Name, out xmlTag))
					{
						foreach (XmlTagElement xmlTagElement in xmlTag.TagElements.Values)
						{
                            TagValue val = xmlTagElement.Value;
							TagValue tagValue = new TagValue(val.Value, xmlTagElement.Value.Quality, xmlTagElement.Value.Timestamp, xmlTagElement.Value.QualityTimestamp, xmlTagElement.Value.ValueTimestamp);
							tag.UpdateReceivedFromCache(tagValue, xmlTagElement.Name);
						}
					}
				}
			}
			else if (Logger.ShouldLog(0, TraceEventType.Error, "DataSource"))
			{
				Logger.Write("Cache Validation Failed", 0, TraceEventType.Error, "DataSource");
			}
		}

		/// <summary>
		/// Receives a peer request message.
		/// </summary>
		/// <param name="task">The task.</param>
        private void ReceivePeerRequestMessage(Task<ISession, IMessage> task)
        {
            BaseDataSourcePeerMessage message = task.Prop2 as BaseDataSourcePeerMessage;

			if (message != null)
			{
				// The handler table is built on the first peer request, binding each method marked
				// with MessageHandlerAttribute to this instance.
				if (_receivedMessageHandlers == null)
				{
					_receivedMessageHandlers = new Dictionary<Type, ReceivedPeerRequestMessageHandler>();
					this.RegisterMessageDispatcher(this, _dispatcher);
				}

				Type type = message.GetType();
				ReceivedPeerRequestMessageHandler handler = null;

				// Message types with no registered handler are logged and dropped.
				if (_receivedMessageHandlers.TryGetValue(type, out handler))
				{
					handler(task.Prop1, task.Prop2);
				}
				else
				{
					if (Logger.ShouldLog(0, TraceEventType.Error, "DataSource"))
					{
						Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Error, "DataSource", new object[] { type.Name + " is not supported" });
					}
				}
			}
        }

		/// <summary>
		/// Processes a message that is sent in response to a request
		/// which includes a reply.
		/// </summary>
		/// <param name="task">The task.</param>
		private void ReceivePeerReplyMessage(Task<int, IMessage> task)
		{
			bool ret = false;
            BaseDataSourcePeerMessage message = task.Prop2 as BaseDataSourcePeerMessage;

			if (message != null)
			{
				for (int i = 0; i < _peerDataSources.Count; i++)
				{
					PeerDataSource peerDs = _peerDataSources[i];

					if (peerDs.Id == task.Prop1)
					{
						ret = peerDs.ReceivePeerReplyMessage(task.Prop2);
						break;
					}
				}
			}

			// A reply is logged as unsupported when no peer has the given id or the peer rejects
			// it.
			if (!ret && Logger.ShouldLog(0, TraceEventType.Error, "DataSource"))
			{
				Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Error, "DataSource", new object[] { message.GetType().Name + " is not supported" });
			}
		}

		/// <summary>
		/// Handles the peer data source state changed event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="oldState">The old state.</param>
		/// <param name="newState">The new state.</param>
		private void HandlePeerDataSourceStateChangedEvent(PeerDataSource sender, PeerDataSourceState oldState, PeerDataSourceState newState)
		{
			PSI.PeerDataSourceState collectiveState = PSI.PeerDataSourceState.Synchronised;

			if (_peerDataSources.Count > 0)
			{
				for (int i = 0; i < _peerDataSources.Count; i++)
				{
					PeerDataSource peerDs = _peerDataSources[i];

					// The collective state is the lowest state of any peer, starting from
					// Synchronised, so one lagging peer pulls the whole source down. With no peers
					// it stays Synchronised.
					PSI.PeerDataSourceState peerState = peerDs.State == PeerDataSourceState.InSync ? PSI.PeerDataSourceState.Synchronised
						: peerDs.State == PeerDataSourceState.Online ? PSI.PeerDataSourceState.Synchronising : PSI.PeerDataSourceState.Unavailable;
					if (peerState < collectiveState)
					{
						collectiveState = peerState;
					}
				}
			}

			if (collectiveState != _currentCollectivePeerDataSourcesState)
			{
				// Only the step from Synchronising straight to Unavailable counts as the first
				// peer disconnecting; a pending manual signal task for that peer is completed so a
				// shutdown wait is not left hanging.
				if (_currentCollectivePeerDataSourcesState == PSI.PeerDataSourceState.Synchronising && collectiveState == PSI.PeerDataSourceState.Unavailable)
				{
					if (Logger.ShouldLog(0, TraceEventType.Information, "DataSource"))
					{
						Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, "DataSource", new object[] { "PeerDataSource " + sender.Server + "." + sender.Name + " disconnected." });
					}

					if (sender.SignalTask != null && sender.SignalTask.CompleteManually)
					{
						sender.SignalTask.Complete();
					}
					
					// Let all the tag elements know that we have lost syncing
					foreach (Tag tag in _tagNameMap.Values)
					{
						tag.NotifyFirstPeerDisconnected();
					}
				}
				else if (collectiveState == PSI.PeerDataSourceState.Synchronised)
				{
					if (Logger.ShouldLog(0, TraceEventType.Information, "DataSource"))
					{
						Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, "DataSource", new object[] { "PeerDataSource " + sender.Server + "." + sender.Name + " synchronized." });
					}

					// Let all the tag elements know we have synchronised
					foreach (Tag tag in _tagNameMap.Values)
					{
						tag.NotifyLastPeerSynchronised();
					}
				}

				// Any change away from Synchronising ends a sync attempt, whichever state it moved
				// to, so tags are told after the per-state notifications above.
				if (_currentCollectivePeerDataSourcesState == PSI.PeerDataSourceState.Synchronising)
				{
					foreach (KeyValuePair<string, Tag> nameTagPair in _tagNameMap)
					{
						Tag tag = nameTagPair.Value;
						tag.NotifySyncAttemptCompleted();
					}
				}

				PSI.PeerDataSourceState oldCollectiveState = _currentCollectivePeerDataSourcesState;
				// The stored state is replaced before StatusChanged is raised so handlers that
				// query PeerDataSourcesState see the new value.
				_currentCollectivePeerDataSourcesState = collectiveState;

				if (oldCollectiveState != _currentCollectivePeerDataSourcesState && StatusChanged != null)
					StatusChanged(new DSStatusChangedData(_name, _id, _online, _priority, _currentCollectivePeerDataSourcesState));
			}
		}

		/// <summary>
		/// Removes all peer data sources.
		/// </summary>
		private void RemoveAllPeerDataSources()
		{
			foreach (PeerDataSource peerDs in _peerDataSources)
			{
				peerDs.Clear();
				peerDs.StateChanged -= HandlePeerDataSourceStateChangedEvent;
			}

			_peerDataSources.Clear();
		}

        /// <summary>
		/// Gets the major version.
		/// </summary>
		/// <returns>current version of the datasource.</returns>
        private int GetMajorVersion()
        {
            Assembly assembly = this.GetType().Assembly;
            AssemblyName assemblyName = new AssemblyName(assembly.FullName);
			// The version reported is the major part of the assembly holding the concrete
			// subclass.
			return assemblyName.Version.Major;
        }

		/// <summary>
		/// Gets the type full name.
		/// </summary>
		/// <returns>the type full name</returns>
		private string GetTypeFullName()
		{
			return this.GetType().FullName;
		}

		/// <summary>
		/// Registers the message dispatcher.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="obj">The obj.</param>
		/// <param name="dispatcher">The dispatcher.</param>
        private void RegisterMessageDispatcher<T>(T obj, MessageDispatcher<T> dispatcher)
        {
        	foreach (KeyValuePair<Type, MethodInfo> pair in dispatcher.DispatchTable)
			{
				ReceivedPeerRequestMessageHandler handler = (ReceivedPeerRequestMessageHandler)Delegate.CreateDelegate(typeof(ReceivedPeerRequestMessageHandler), obj, pair.Value);
				_receivedMessageHandlers.Add(pair.Key, handler);
			}
        }

		/// <summary>
		/// Unregisters the message dispatcher.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="dispatcher">The dispatcher.</param>
        private void UnRegisterMessageDispatcher<T>(MessageDispatcher<T> dispatcher)
        {
			if (dispatcher.DispatchTable.Count > 0)
			{
				foreach (Type type in dispatcher.DispatchTable.Keys)
				{
					_receivedMessageHandlers.Remove(type);
				}
			}
        }

		/// <summary>
		/// Handles the cache replication peer message.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="message">The message.</param>
        [MessageHandlerAttribute(typeof(CacheReplicationPeerMessage))]
        private void HandleCacheReplicationPeerMessage(ISession sender, IMessage message)
        {
            // Only sessions authenticated as peer servers may push cache data; others are logged
            // and ignored.
            if (sender.AuthenticationLevel != SessionAuthenticationLevel.PeerServer)
            {
                if (Logger.ShouldLog(0, TraceEventType.Error, "PSIServer"))
                {
                    Logger.Write("Unauthorised CacheReplicationPeerMessage received", 0, TraceEventType.Error, "PSIServer");
                }
            }
			else
			{
				CacheReplicationPeerMessage crm = (CacheReplicationPeerMessage)message;

				if (Logger.ShouldLog(0, TraceEventType.Information, "DataSource"))
				{
					Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, "DataSource", new object[] { "CacheReplicationPeerMessage received sender " + crm.Sender + " receiver " + crm.Receiver });
				}

				UpdateReceivedFromPeer(crm.Name, crm.Data);
			}
		}

		/// <summary>
		/// Handles the standby write peer message.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="message">The message.</param>
		[MessageHandlerAttribute(typeof(StandbyWritePeerMessage))]
		private void HandleStandbyWritePeerMessage(ISession sender, IMessage message)
		{
            // Standby writes are accepted only from peer server sessions.
            if (sender.AuthenticationLevel != SessionAuthenticationLevel.PeerServer)
            {
                if (Logger.ShouldLog(0, TraceEventType.Error, "PSIServer"))
                {
                    Logger.Write("Unauthorised StandbyWritePeerMessage received", 0, TraceEventType.Error, "PSIServer");
                }
            }
			else
			{
				StandbyWritePeerMessage swm = (StandbyWritePeerMessage)message;

				if (Logger.ShouldLog(0, TraceEventType.Information, "DataSource"))
				{
					Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, "DataSource", new object[] { "StandbyWritePeerMessage received sender " + swm.Sender + " receiver " + swm.Receiver });
				}

                // A standby write carries no sender session and uses StandbyWrite mode; its
                // completion is only logged.
                Task<WriteTagData, TagWriteStatus> task = new Task<WriteTagData, TagWriteStatus>(new WriteTagData(swm.Name, swm.ElementName, swm.Value, swm.Indices, swm.Attributes, null, ValueUpdateMode.StandbyWrite), this._taskQueue, new TaskMethod<WriteTagData, TagWriteStatus>(StandbyWriteCompleted));

                StandbyWriteReceived(task);
			}
		}

		/// <summary>
		/// Handles the request cache replication peer message.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="message">The message.</param>
		[MessageHandlerAttribute(typeof(RequestCacheReplicationPeerMessage))]
		private void HandleRequestCacheReplicationPeerMessage(ISession sender, IMessage message)
		{
            // Full cache dumps are served only to peer server sessions.
            if (sender.AuthenticationLevel != SessionAuthenticationLevel.PeerServer)
            {
                if (Logger.ShouldLog(0, TraceEventType.Error, "PSIServer"))
                {
                    Logger.Write("Unauthorised RequestCacheReplicationPeerMessage received", 0, TraceEventType.Error, "PSIServer");
                }
            }
			else
			{
				RequestCacheReplicationPeerMessage rcrm = (RequestCacheReplicationPeerMessage)message;

				foreach (Tag tag in _tagNameMap.Values)
				{
					ITagElement[] tagElements = tag.ExistingTagElements;

					List<KeyValuePair<string, TagValue>> list = new List<KeyValuePair<string, TagValue>>();

					foreach (ITagElement tagElement in tagElements)
					{
						if (tagElement.ReplicateToPeers)
						{
							list.Add(new KeyValuePair<string, TagValue>(tagElement.Name, tagElement.Value));
						}
					}

					if (list.Count > 0)
					{
						CacheReplicationPeerMessage crm = new CacheReplicationPeerMessage(rcrm.Sender, rcrm.Receiver, tag.Name, list);
						sender.Send(crm, true);

						if (Logger.ShouldLog(0, TraceEventType.Information, "DataSource"))
						{
							Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, "DataSource", new object[] { "CacheReplicationPeerMessage sent sender " + crm.Sender + " receiver " + crm.Receiver });
						}
					}
				}

				// Send CacheReplicationCompletionPeerMessage
                CacheReplicationCompletionPeerMessage crcm = new CacheReplicationCompletionPeerMessage(rcrm.Sender, rcrm.Receiver);
				sender.Send(crcm, true);
			}
		}

        /// <summary>
        /// Handles the datasource shut down message.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="message">The message.</param>
        [MessageHandlerAttribute(typeof(DataSourceShutdownMessage))]
        private void HandleDataSourceShutdownMessage(ISession sender, IMessage message)
        {
            DataSourceShutdownMessage dssm = (DataSourceShutdownMessage)message;
            
            if (Logger.ShouldLog(0, TraceEventType.Information, "DataSource"))
            {
                Logger.Write("DataSource Cache", "DatasourceShutdown", 0, TraceEventType.Information, "DataSource", new object[] { "Handling data source shutdown message: DataSourceShutdownMessage sender " + dssm.Sender + " receiver " + dssm.Receiver });
            }

            // The acknowledgement echoes the sender and receiver ids from the shutdown message.
            DataSourceShutdownAcknowledgeMessage dssam = new DataSourceShutdownAcknowledgeMessage(dssm.Sender, dssm.Receiver);
            sender.Send(dssam, true);
        }
		/// <summary>
		/// Writes the tag values to persistence
		/// </summary>
		private void PersistXmlCache()
		{
			// The dirty flag is cleared before the snapshot is built, so a value change during the
			// write marks the cache dirty again for the next timer tick.
			if(_isXmlCacheDirty)
			{
				_isXmlCacheDirty = false;

				XmlDataSource xmlDataSource = new XmlDataSource();
				xmlDataSource.Properties = new XmlPropertyCollection();
				xmlDataSource.Tags = new XmlTagCollection();

				foreach (Tag tag in _tagNameMap.Values)
				{
					XmlTag xmlTag = new XmlTag();
					xmlTag.Name = tag.Name;

					foreach (ITagElement tagElement in tag.ExistingTagElements)
					{
						if(tagElement.Persist)
						{
							XmlTagElement xmlTagElement = new XmlTagElement();
							xmlTagElement.Name = tagElement.Name;
							xmlTagElement.Value = tagElement.Value;

							xmlTag.TagElements.Add(xmlTagElement);
						}
					}

					xmlDataSource.Tags.Add(xmlTag);
				}

				// Every tag is written, including tags with no persisted elements, so the cache
				// keeps an entry per tag name.
				XmlCache.Persist(xmlDataSource).Enqueue();
			}
		}

		/// <summary>
		/// Performs the ReadTag operation.
		/// </summary>
		/// <param name="task"></param>
		protected abstract void ReadTag(Task<ReadTagData, TagValue> task);

		/// <summary>
		/// Performs the WriteTag operation.
		/// </summary>
		/// <param name="task">The task.</param>
		protected abstract void WriteTag(Task<WriteTagData, TagWriteStatus> task);

		/// <summary>
		/// Receives the standby write.
		/// </summary>
		/// <param name="task"></param>
		protected abstract void StandbyWriteReceived(Task<WriteTagData, TagWriteStatus> task);

		/// <summary>
		/// Standbies the write completed.
		/// </summary>
		/// <param name="task">The task.</param>
		private void StandbyWriteCompleted(Task<WriteTagData, TagWriteStatus> task)
		{
			if (Logger.ShouldLog(0, TraceEventType.Information, "DataSource"))
			{
				Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, "DataSource", new object[] { "Standby Write Completed with status: general " + task.Prop2.GeneralStatus + ", device " + task.Prop2.DeviceStatus });
			}
		}

		/// <summary>
		/// Performs the MinimumUpdateRateRefreshed operation.
		/// </summary>
		/// <param name="iTask">The task.</param>
		private void MinimumUpdateRateRefresh(ITask iTask)
		{
			foreach (KeyValuePair<string, Tag> nameTagPair in _tagNameMap)
			{
				// Only field tags are refreshed on the minimum update timer.
				FieldTag tag = nameTagPair.Value as FieldTag;

				if (tag != null)
				{
					tag.UpdateValues();
				}
			}
		}

		/// <summary>
		/// Replicates changes to peers.
		/// </summary>
		/// <param name="replicateTask">The replicate task.</param>
		private void ReplicateChangesToPeers(Task replicateTask)
		{
			// The flag is cleared before the scan so changes raised while building the lists set
			// it again and are picked up next run.
			if (!_isDirtyForReplication)
				return;

			_isDirtyForReplication = false;

			List<KeyValuePair<string, List<KeyValuePair<string, TagValue>>>> tagElementUpdates = new List<KeyValuePair<string, List<KeyValuePair<string, TagValue>>>>();

			foreach (KeyValuePair<string, Tag> nameTagPair in _tagNameMap)
			{
				List<KeyValuePair<string, TagValue>> list = null;

				foreach (ITagElement tagElement in nameTagPair.Value.ExistingTagElements)
				{
					if (tagElement.IsDirtyForReplication)
					{
						if(list == null)
						{
							list = new List<KeyValuePair<string, TagValue>>();
						}

						list.Add(new KeyValuePair<string, TagValue>(tagElement.Name, tagElement.Value));
						// Each element's dirty flag is cleared as soon as its value is captured,
						// even if no peer is connected below, so those changes are not resent to
						// peers that connect later.
						tagElement.IsDirtyForReplication = false;
					}
				}

				if (list != null)
				{
					tagElementUpdates.Add(new KeyValuePair<string, List<KeyValuePair<string, TagValue>>>(nameTagPair.Key, list));
				}
			}

			// Disconnected peers are skipped without queuing; they depend on a full replication to
			// catch up.
			foreach (PeerDataSource peerDS in _peerDataSources)
			{
				if (peerDS.IsConnected)
				{
					foreach (KeyValuePair<string, List<KeyValuePair<string, TagValue>>> update in tagElementUpdates)
					{
						peerDS.SendValueUpdateToPeer(update.Key, update.Value);
					}
				}
			}
		}

        /// <summary>
        /// Replicates all elements to peer.
        /// </summary>
        /// <param name="peerDS">The peer DS.</param>
		public void ReplicateAllToPeer(PeerDataSource peerDS)
		{
			List<KeyValuePair<string, List<KeyValuePair<string, TagValue>>>> tagElementUpdates = new List<KeyValuePair<string, List<KeyValuePair<string, TagValue>>>>();

			foreach (KeyValuePair<string, Tag> nameTagPair in _tagNameMap)
			{
				List<KeyValuePair<string, TagValue>> tagValues = null;
				ITagElement[] tagElements = nameTagPair.Value.ExistingTagElements;

				for (int i = 0; i < tagElements.Length; i++)
				{
					ITagElement element = tagElements[i];
					
					if (element.ReplicateToPeers)
					{
						if(tagValues == null)
						{
							tagValues = new List<KeyValuePair<string, TagValue>>();
						}

						tagValues.Add(new KeyValuePair<string,TagValue>(element.Name, element.Value));
					}

				}

				if (tagValues != null)
				{
					tagElementUpdates.Add(new KeyValuePair<string, List<KeyValuePair<string, TagValue>>>(nameTagPair.Key, tagValues));
				}
			}
			// The full update list is built before the connection check, so a disconnected peer
			// only costs the scan and an error log.
			if (peerDS.IsConnected)
			{
				if (Logger.ShouldLog(0, TraceEventType.Information, "DataSource"))
				{
					Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Information, "DataSource", new object[] { "ReplicateAllToPeer - PeerDataSource[" + peerDS.Name + "] is connected" });
				}

				foreach (KeyValuePair<string, List<KeyValuePair<string, TagValue>>> update in tagElementUpdates)
				{
					peerDS.SendValueUpdateToPeer(update.Key, update.Value);
				}
			}
            else
            {
                Logger.Write("DataSource Cache", "CacheReplication", 0, TraceEventType.Error, "DataSource", new object[] { "ReplicateAllToPeer - PeerDataSource[" + peerDS.Name + "] is not connected" });
            }
		}
		
		/// <summary>
		/// Signals the shutdown to peers.
		/// </summary>
		/// <param name="signalTask">The signal task.</param>
		private IEnumerator<ITask> SignalShutdownToPeers(ForkJoinTask signalTask)
		{
			foreach (PeerDataSource peerDS in _peerDataSources)
			{
				// Shutdown is signalled to peers one after another, each yielded signal task being
				// awaited before the next.
				yield return peerDS.SignalShutdownToPeer();
			}
		}
		#endregion
	}
}
