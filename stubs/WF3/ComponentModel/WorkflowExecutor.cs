// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): Mono ships only an empty
// shell of this assembly. The scheduler that runs one workflow instance: work items in order, faults,
// fault handlers, cancellation, workflow queues and timers.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Workflow.Runtime;

namespace System.Workflow.ComponentModel
{
    internal sealed class WorkflowExecutor : IServiceProvider
    {
        readonly Queue<Action> work = new Queue<Action>();
        readonly Dictionary<Activity, Guid> contexts = new Dictionary<Activity, Guid>();
        readonly IServiceProvider services;
        readonly WorkflowQueuingService queuing;

        public WorkflowExecutor(Activity root, Guid instanceId, IServiceProvider services)
        {
            Root = root; InstanceId = instanceId; this.services = services;
            root.executor = this;
            queuing = new WorkflowQueuingService(this);
            root.SetValue(TimerEventSubscriptionCollection.TimerCollectionProperty, new TimerEventSubscriptionCollection());
        }

        public Activity Root { get; private set; }
        public Guid InstanceId { get; private set; }
        public Exception TerminationException { get; private set; }

        public object GetService(Type serviceType)
        {
            if (serviceType == typeof(WorkflowQueuingService)) return queuing;
            return services != null ? services.GetService(serviceType) : null;
        }

        public Guid ContextGuid(Activity activity)
        {
            Guid g;
            lock (contexts) if (!contexts.TryGetValue(activity, out g)) contexts[activity] = g = Guid.NewGuid();
            return g;
        }
        readonly Dictionary<Activity, Dictionary<DependencyProperty, object>> templates = new Dictionary<Activity, Dictionary<DependencyProperty, object>>();

        /// <summary>Gives the activity the property values it had when its first execution context was made, as a fresh copy of the template would have.</summary>
        public void RestoreTemplate(Activity activity)
        {
            Dictionary<DependencyProperty, object> template;
            if (!templates.TryGetValue(activity, out template))
            {
                activity.RemoveProperty(ActivityExecutionContext.CurrentExceptionProperty);
                templates[activity] = new Dictionary<DependencyProperty, object>(activity.Values);
                return;
            }
            activity.Values.Clear();
            foreach (var pair in template) activity.Values[pair.Key] = pair.Value;
        }

        readonly HashSet<Activity> dynamic = new HashSet<Activity>();
        public bool IsDynamic(Activity activity) { lock (dynamic) return dynamic.Contains(activity); }
        public void SetDynamic(Activity activity, bool running) { lock (dynamic) { if (running) dynamic.Add(activity); else dynamic.Remove(activity); } }
        public void NewContextGuid(Activity activity) { lock (contexts) contexts[activity] = Guid.NewGuid(); }

        ActivityExecutionContext Context(Activity a) { return new ActivityExecutionContext(this, a); }

        public void Track(Activity activity, string key, object data)
        {
            Trace.WriteLine(string.Format("{0}: {1}{2}", activity.QualifiedName, key == null ? "" : key + " = ", data));
        }

        /// <summary>Initializes the tree, runs the root and everything it schedules, waiting for timers; returns when the root closes.</summary>
        public void Run()
        {
            foreach (Activity a in Root.Descendants()) a.Initialize(this);
            ScheduleExecute(Root);
            while (true)
            {
                Action next = null;
                lock (work) if (work.Count > 0) next = work.Dequeue();
                if (next != null) { next(); continue; }
                if (Root.ExecutionStatus == ActivityExecutionStatus.Closed) break;
                if (!FireNextTimer()) break;
            }
            foreach (Activity a in Root.Descendants()) a.Uninitialize(this);
        }

        bool FireNextTimer()
        {
            var timers = (TimerEventSubscriptionCollection)Root.GetValue(TimerEventSubscriptionCollection.TimerCollectionProperty);
            TimerEventSubscription first = timers.Peek();
            if (first == null) return false;
            TimeSpan wait = first.ExpiresAt - DateTime.UtcNow;
            if (wait > TimeSpan.Zero) Thread.Sleep(wait);
            timers.Remove(first.SubscriptionId);
            if (queuing.Exists(first.QueueName)) queuing.GetWorkflowQueue(first.QueueName).Enqueue(first.SubscriptionId);
            return true;
        }

        public void Post(Action action) { lock (work) work.Enqueue(action); }

        public void ScheduleExecute(Activity activity)
        {
            if (activity.ExecutionStatus != ActivityExecutionStatus.Initialized)
                throw new InvalidOperationException("Activity " + activity.QualifiedName + " is not in the Initialized state.");
            activity.ExecutionStatus = ActivityExecutionStatus.Executing;
            Notify(activity, Activity.ExecutingEvent);
            Post(() => Guard(activity, () =>
            {
                if (activity.ExecutionStatus != ActivityExecutionStatus.Executing) return;
                if (activity.Execute(Context(activity)) == ActivityExecutionStatus.Closed) Close(activity);
            }));
        }

        public void CancelNow(Activity activity)
        {
            if (activity.ExecutionStatus != ActivityExecutionStatus.Executing) return;
            activity.ExecutionStatus = ActivityExecutionStatus.Canceling;
            Notify(activity, Activity.CancelingEvent);
            Guard(activity, () => { if (activity.Cancel(Context(activity)) == ActivityExecutionStatus.Closed) Close(activity); });
        }

        void Guard(Activity activity, Action action)
        {
            try { action(); }
            catch (Exception ex) { Fault(activity, ex); }
        }

        /// <summary>The activity faults: its HandleFault runs, and when it closes its fault handlers are looked for.</summary>
        public void Fault(Activity activity, Exception ex)
        {
            if (activity.ExecutionStatus == ActivityExecutionStatus.Closed) { if (activity.Parent != null) Fault(activity.Parent, ex); else Terminate(ex); return; }
            activity.ExecutionStatus = ActivityExecutionStatus.Faulting;
            activity.SetValue(ActivityExecutionContext.CurrentExceptionProperty, ex);
            Notify(activity, Activity.FaultingEvent);
            ActivityExecutionStatus status;
            try { status = activity.HandleFault(Context(activity), ex); }
            catch (Exception inner) { ex = inner; activity.SetValue(ActivityExecutionContext.CurrentExceptionProperty, ex); status = ActivityExecutionStatus.Closed; }
            if (status == ActivityExecutionStatus.Closed) Close(activity);
        }

        void Terminate(Exception ex)
        {
            if (TerminationException == null) TerminationException = ex;
            foreach (Activity a in Root.Descendants())
                if (a.ExecutionStatus != ActivityExecutionStatus.Closed && a.ExecutionStatus != ActivityExecutionStatus.Initialized)
                { a.ExecutionStatus = ActivityExecutionStatus.Closed; a.ExecutionResult = ActivityExecutionResult.Faulted; }
            lock (work) work.Clear();
        }

        public void Close(Activity activity)
        {
            if (activity.ExecutionStatus == ActivityExecutionStatus.Closed) return;
            Exception fault = null;
            if (activity.ExecutionStatus == ActivityExecutionStatus.Faulting)
            {
                fault = (Exception)activity.GetValue(ActivityExecutionContext.CurrentExceptionProperty);
                activity.RemoveProperty(ActivityExecutionContext.CurrentExceptionProperty);
                if (fault != null)
                {
                    FaultHandlerActivity handler = FindHandler(activity, fault);
                    if (handler != null) { RunHandler(activity, handler, fault); return; }
                }
                activity.ExecutionResult = ActivityExecutionResult.Faulted;
            }
            else if (activity.ExecutionStatus == ActivityExecutionStatus.Canceling) activity.ExecutionResult = ActivityExecutionResult.Canceled;
            else if (activity.ExecutionResult == ActivityExecutionResult.None) activity.ExecutionResult = ActivityExecutionResult.Succeeded;
            Finish(activity);
            if (fault != null)
            {
                Activity target = activity.Parent;
                if (activity is FaultHandlersActivity && target != null)
                {
                    // A fault inside a fault handler passes the activity that held it.
                    target.ExecutionResult = ActivityExecutionResult.Faulted;
                    Finish(target);
                    target = target.Parent;
                }
                if (target != null) Fault(target, fault); else Terminate(fault);
            }
        }

        void Finish(Activity activity)
        {
            activity.ExecutionStatus = ActivityExecutionStatus.Closed;
            activity.CallOnClosed(this);
            Notify(activity, Activity.ClosedEvent);
        }

        static FaultHandlerActivity FindHandler(Activity activity, Exception fault)
        {
            CompositeActivity composite = activity as CompositeActivity;
            if (composite == null) return null;
            foreach (Activity child in composite.Activities)
            {
                FaultHandlersActivity handlers = child as FaultHandlersActivity;
                if (handlers == null || !handlers.Enabled) continue;
                foreach (Activity h in handlers.Activities)
                {
                    FaultHandlerActivity handler = h as FaultHandlerActivity;
                    if (handler != null && handler.Enabled && handler.FaultType != null && handler.FaultType.IsInstanceOfType(fault)) return handler;
                }
            }
            return null;
        }

        /// <summary>Runs the matching fault handler; the faulted activity closes as Faulted when it is done, or the handler's own fault goes on up.</summary>
        void RunHandler(Activity faulted, FaultHandlerActivity handler, Exception fault)
        {
            foreach (Activity a in handler.Descendants()) { a.ExecutionStatus = ActivityExecutionStatus.Initialized; a.ExecutionResult = ActivityExecutionResult.None; }
            handler.Parent.ExecutionStatus = ActivityExecutionStatus.Executing;
            handler.Fault = fault;
            handler.Closed += (s, e) =>
            {
                handler.Parent.ExecutionStatus = ActivityExecutionStatus.Closed;
                if (handler.ExecutionResult == ActivityExecutionResult.Faulted) return;
                faulted.ExecutionResult = ActivityExecutionResult.Faulted;
                Finish(faulted);
            };
            ScheduleExecute(handler);
        }

        void Notify(Activity activity, DependencyProperty ev)
        {
            var args = new ActivityExecutionStatusChangedEventArgs(activity);
            var handlers = activity.GetInvocationList<EventHandler<ActivityExecutionStatusChangedEventArgs>>(ev);
            var listeners = activity.Listeners(ev);
            foreach (var h in handlers)
            {
                Activity owner = (h.Target as Activity) ?? activity.Parent ?? activity;
                Post(() => Guard(owner, () => h(Context(owner), args)));
            }
            foreach (var l in listeners)
            {
                Activity owner = (l as Activity) ?? activity.Parent ?? activity;
                Post(() => Guard(owner, () => l.OnEvent(Context(owner), args)));
            }
        }

        public void Deliver(IActivityEventListener<QueueEventArgs> listener, string subscriber, IComparable queueName)
        {
            Activity owner = (subscriber != null ? Root.GetActivityByName(subscriber) : null) ?? (listener as Activity) ?? Root;
            Post(() => Guard(owner, () => listener.OnEvent(Context(owner), new QueueEventArgs(queueName))));
        }
    }
}

namespace System.Workflow.Runtime
{
    using System.Workflow.ComponentModel;

    public class QueueEventArgs : EventArgs
    {
        internal QueueEventArgs(IComparable queueName) { QueueName = queueName; }
        public IComparable QueueName { get; private set; }
    }

    public class WorkflowQueue
    {
        readonly Queue<object> items = new Queue<object>();
        readonly List<KeyValuePair<IActivityEventListener<QueueEventArgs>, string>> listeners = new List<KeyValuePair<IActivityEventListener<QueueEventArgs>, string>>();
        readonly WorkflowExecutor executor;
        internal WorkflowQueue(WorkflowExecutor executor, IComparable queueName) { this.executor = executor; QueueName = queueName; Enabled = true; }
        public IComparable QueueName { get; private set; }
        public bool Enabled { get; set; }
        public int Count { get { return items.Count; } }
        public object Dequeue() { if (items.Count == 0) throw new InvalidOperationException("The queue " + QueueName + " is empty."); return items.Dequeue(); }
        public object Peek() { return items.Peek(); }
        public void Enqueue(object item)
        {
            items.Enqueue(item);
            foreach (var l in listeners.ToArray()) executor.Deliver(l.Key, l.Value, QueueName);
        }
        public void RegisterForQueueItemAvailable(IActivityEventListener<QueueEventArgs> eventListener) { RegisterForQueueItemAvailable(eventListener, null); }
        public void RegisterForQueueItemAvailable(IActivityEventListener<QueueEventArgs> eventListener, string subscriberQualifiedName)
        { listeners.Add(new KeyValuePair<IActivityEventListener<QueueEventArgs>, string>(eventListener, subscriberQualifiedName)); }
        public void UnregisterForQueueItemAvailable(IActivityEventListener<QueueEventArgs> eventListener)
        { listeners.RemoveAll(l => l.Key == eventListener); }
    }

    public class WorkflowQueuingService
    {
        readonly Dictionary<IComparable, WorkflowQueue> queues = new Dictionary<IComparable, WorkflowQueue>();
        readonly WorkflowExecutor executor;
        internal WorkflowQueuingService(WorkflowExecutor executor) { this.executor = executor; }
        /// <summary>
        /// The transactional argument is ignored here, unlike Workflow Foundation 3, where a
        /// transactional queue takes part in the workflow's transactions.
        /// </summary>
        public WorkflowQueue CreateWorkflowQueue(IComparable queueName, bool transactional)
        {
            if (queues.ContainsKey(queueName)) throw new InvalidOperationException("The queue " + queueName + " exists already.");
            return queues[queueName] = new WorkflowQueue(executor, queueName);
        }
        public bool Exists(IComparable queueName) { return queueName != null && queues.ContainsKey(queueName); }
        public WorkflowQueue GetWorkflowQueue(IComparable queueName)
        {
            WorkflowQueue q;
            if (queueName == null || !queues.TryGetValue(queueName, out q)) throw new InvalidOperationException("There is no queue " + queueName + ".");
            return q;
        }
        public void DeleteWorkflowQueue(IComparable queueName) { if (queueName != null) queues.Remove(queueName); }
    }

    public class TimerEventSubscription
    {
        public TimerEventSubscription(Guid workflowInstanceId, DateTime expiresAt) : this(Guid.NewGuid(), workflowInstanceId, expiresAt) { }
        public TimerEventSubscription(Guid timerId, Guid workflowInstanceId, DateTime expiresAt)
        { SubscriptionId = timerId; QueueName = timerId; WorkflowInstanceId = workflowInstanceId; ExpiresAt = expiresAt; }
        public Guid SubscriptionId { get; private set; }
        public IComparable QueueName { get; protected set; }
        public Guid WorkflowInstanceId { get; private set; }
        public DateTime ExpiresAt { get; private set; }
    }

    /// <summary>The timers of a workflow instance, earliest first; the executor fires them when nothing else is to be done.</summary>
    public class TimerEventSubscriptionCollection
    {
        public static readonly DependencyProperty TimerCollectionProperty = DependencyProperty.RegisterAttached("TimerCollection", typeof(TimerEventSubscriptionCollection), typeof(TimerEventSubscriptionCollection));
        readonly List<TimerEventSubscription> timers = new List<TimerEventSubscription>();
        public int Count { get { lock (timers) return timers.Count; } }
        public void Add(TimerEventSubscription item) { lock (timers) { timers.Add(item); timers.Sort((a, b) => a.ExpiresAt.CompareTo(b.ExpiresAt)); } }
        public void Remove(Guid timerSubscriptionId) { lock (timers) timers.RemoveAll(t => t.SubscriptionId == timerSubscriptionId); }
        public void Remove(TimerEventSubscription item) { Remove(item.SubscriptionId); }
        public TimerEventSubscription Peek() { lock (timers) return timers.Count > 0 ? timers[0] : null; }
    }
}
