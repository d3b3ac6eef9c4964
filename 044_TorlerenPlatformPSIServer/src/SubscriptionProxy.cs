using Torleren.Platform.Tasks;

namespace Torleren.Platform.PSI.Server
{
	/// <summary>
	/// Subscription specific data required by the server used to communicate value 
	/// changes to the datasource.
	/// </summary>
	public class SubscriptionProxy
	{
		/// <summary>
		/// The underlying subscription object.
		/// </summary>
		ISubscription _sub;

		/// <summary>
		/// The subscribed tag name
		/// </summary>
		string _tagName;

		/// <summary>
		/// The subscribed element name
		/// </summary>
		string _elementName;

		/// <summary>
		/// The current subscription value
		/// </summary>
		TagValue _value;

		/// <summary>
		/// Whether the current subscription value is lightweight.
		/// </summary>
		bool _isLightweight;

		/// <summary>
		/// The task queue used for async notification
		/// </summary>
		ITaskQueue _taskQueue;

		/// <summary>
		/// The data source
		/// </summary>
		IDataSource _dataSource;

		/// <summary>
		/// Construct the subscription proxy
		/// </summary>
		/// <param name="tagName"></param>
		/// <param name="elementName"></param>
		/// <param name="dataSource"></param>
		/// <param name="taskQueue">The task queue to be used for async notification.</param>
		public SubscriptionProxy(string tagName, string elementName, IDataSource dataSource, ITaskQueue taskQueue)
		{
			_tagName = tagName;
			_elementName = elementName;
			_dataSource = dataSource;
			_taskQueue = taskQueue;
		}

		/// <summary>
		/// Notify a value change event to listeners
		/// </summary>
		public event ProxyEventHandler ValueChanged;

		/// <summary>
		/// Clear this subscription proxy from the underlying subscription
		/// </summary>
		public void Clear()
		{
			// Unsubscribe is async because DataSource thread is trying to raise client events
			// while client is trying to lock DataSource preventing unsubscribes. 
			(_dataSource.Unsubscribe(this)).Enqueue();
		}

		/// <summary>
		/// Hook the proxy up to the specified subscrption
		/// </summary>
		/// <param name="sub">The subscription</param>
		public void HookSub(ISubscription sub)
		{
			_sub = sub;
			// The initial value and lightweight flag are copied from the subscription before the
			// handler is attached. Changes after that point arrive through the event.
			_value = sub.Value;
			_isLightweight = sub.IsLightweight;
			sub.ValueChanged += HandleValueChangedEvent;
		}

		/// <summary>
		/// Unhook the proxy from the subscription
		/// </summary>
		public void UnhookSub()
		{
			// UnhookSub can be called when no subscription is hooked. It then only resets the
			// fields, and _value keeps the last value it received.
			if (_sub != null)
			{
				_sub.ValueChanged -= HandleValueChangedEvent;
			}
			_sub = null;
			_isLightweight = false;
		}

		/// <summary>
		/// Activate the subscription
		/// </summary>
		/// <returns>A task</returns>
		public Task<SubscriptionProxy> Activate()
		{
			// This cast assumes the data source passed to the constructor is a DataSource. Any
			// other IDataSource throws InvalidCastException here.
			return ((DataSource)_dataSource).ActivateSubscription(this);
		}

		/// <summary>
		/// Deactivate the subscription
		/// </summary>
		/// <returns></returns>
		public Task<SubscriptionProxy> Deactivate()
		{
			return ((DataSource)_dataSource).DeactivateSubscription(this);
		}
		
		/// <summary>
		/// Set the subscription proxy value
		/// </summary>
		/// <param name="value">The new value</param>
		/// <param name="qualityChanged">Whether this change is a quality only change or not.</param>
		public void SetValue(TagValue value, bool qualityChanged)
		{
            // With no task queue, value changes are dropped silently. _value is not updated and
            // ValueChanged is never raised.
            if (_taskQueue != null )
            {
                // Delivery goes through the task queue, so ValueChanged listeners run on the
                // queue's thread rather than the subscription's thread, in enqueue order.
                Task<TagValue, bool> task = new Task<TagValue, bool>(value, qualityChanged, _taskQueue, HandleValueChangedEvent);
                task.Enqueue();
            }													
		}

		/// <summary>
		/// Attached IO Driver subscription
		/// </summary>
		internal ISubscription Subscription
		{
			get { return _sub; }
		}

		/// <summary>
		/// Handle the tag value changed event from the subscription
		/// </summary>
		/// <param name="newValue">The new subscription tag value</param>
		/// <param name="qualityChanged">Whether this is a quality only change.</param>
		/// <param name="transactionId">The transaction ID</param>
		/// <param name="serverClientUpdateMode">The active update mode for communication between PSI Server and Clients.</param>
		protected virtual void HandleValueChangedEvent(
				TagValue newValue,
				bool qualityChanged,
				ulong transactionId,
				ValueUpdateModeServerClient serverClientUpdateMode)
		{
			// Every change goes to the clients except one published on the server only, which
			// leaves Value as it is and raises no event.
			if (serverClientUpdateMode != ValueUpdateModeServerClient.Server)
			{
				// Send all updates
				SetValue(newValue, qualityChanged);
			}
		}

		/// <summary>
		/// Handle the task to raise the value changed event on a task queue
		/// </summary>
		/// <param name="task"></param>
		protected void HandleValueChangedEvent(Task<TagValue, bool> task)
		{
			// _value is updated only when the queued task runs. Until then, Value still returns
			// the previous value, even after SetValue has returned.
			_value = task.Prop1;

			if (ValueChanged != null)
				ValueChanged(this, task.Prop2, IsLightweight);
		}

		/// <summary>
		/// Subscription tag name
		/// </summary>
		public string TagName { get { return _tagName; } }

		/// <summary>
		/// Subscription element name
		/// </summary>
		public string ElementName { get { return _elementName; } }

		/// <summary>
		/// Current subscription tag value
		/// </summary>
		public TagValue Value { get { return _value; } }

		/// <summary>
		/// Subscription lightweight value
		/// </summary>
		public bool IsLightweight { get { return _isLightweight; } }
	}

	/// <summary>
	/// Represents a subscription in a specific session
	/// </summary>
	internal class SessionSubscriptionProxy : SubscriptionProxy
	{
		/// <summary>
		/// Subscription id for this session
		/// </summary>
		long _id;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="tagName">Subscription tag name</param>
		/// <param name="elementName">Subscription element name</param>
		/// <param name="dataSource">The datasource</param>
		/// <param name="id">The session specific-id of this subscription</param>
		/// <param name="taskQueue">The task queue to be used for async notification.</param>
		public SessionSubscriptionProxy(string tagName, string elementName, IDataSource dataSource, long id, ITaskQueue taskQueue)
			: base(tagName, elementName, dataSource, taskQueue)
		{
			// The id is chosen by the client and is unique only within one session. The session
			// uses it as the key in its subscription maps.
			_id = id;
		}

		/// <summary>
		/// Id for this subscription for this session
		/// </summary>
		public long Id { get { return _id; } }
	}
}
