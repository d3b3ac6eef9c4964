// Stand-in for Windows Workflow Foundation 3 (System.Workflow.ComponentModel): Mono ships only an empty
// shell of this assembly. Activities, composites, execution contexts and events, run by WorkflowExecutor.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("System.Workflow.Activities")]
[assembly: InternalsVisibleTo("System.Workflow.Runtime")]

namespace System.Workflow.ComponentModel
{
    public enum ActivityExecutionStatus { Initialized, Executing, Canceling, Closed, Compensating, Faulting }
    public enum ActivityExecutionResult { None, Succeeded, Canceled, Compensated, Faulted, Uninitialized }

    public interface IActivityEventListener<T> where T : EventArgs
    {
        void OnEvent(object sender, T e);
    }

    public class ActivityExecutionStatusChangedEventArgs : EventArgs
    {
        internal ActivityExecutionStatusChangedEventArgs(Activity activity)
        {
            Activity = activity; ExecutionStatus = activity.ExecutionStatus; ExecutionResult = activity.ExecutionResult;
        }
        public Activity Activity { get; private set; }
        public ActivityExecutionStatus ExecutionStatus { get; private set; }
        public ActivityExecutionResult ExecutionResult { get; private set; }
        public override string ToString() { return Activity.QualifiedName + " " + ExecutionStatus + " " + ExecutionResult; }
    }

    public abstract class ActivityCondition : DependencyObject
    {
        public abstract bool Evaluate(Activity activity, IServiceProvider provider);
    }

    public class Activity : DependencyObject
    {
        public static readonly DependencyProperty ExecutingEvent = DependencyProperty.Register("Executing", typeof(EventHandler<ActivityExecutionStatusChangedEventArgs>), typeof(Activity));
        public static readonly DependencyProperty CancelingEvent = DependencyProperty.Register("Canceling", typeof(EventHandler<ActivityExecutionStatusChangedEventArgs>), typeof(Activity));
        public static readonly DependencyProperty ClosedEvent = DependencyProperty.Register("Closed", typeof(EventHandler<ActivityExecutionStatusChangedEventArgs>), typeof(Activity));
        public static readonly DependencyProperty FaultingEvent = DependencyProperty.Register("Faulting", typeof(EventHandler<ActivityExecutionStatusChangedEventArgs>), typeof(Activity));
        public static readonly DependencyProperty StatusChangedEvent = DependencyProperty.Register("StatusChanged", typeof(EventHandler<ActivityExecutionStatusChangedEventArgs>), typeof(Activity));

        readonly Dictionary<DependencyProperty, List<IActivityEventListener<ActivityExecutionStatusChangedEventArgs>>> listeners =
            new Dictionary<DependencyProperty, List<IActivityEventListener<ActivityExecutionStatusChangedEventArgs>>>();

        public Activity() { Enabled = true; }
        public Activity(string name) : this() { Name = name; }

        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enabled { get; set; }
        public string QualifiedName { get { return Name; } }
        public CompositeActivity Parent { get; internal set; }
        public ActivityExecutionStatus ExecutionStatus { get; internal set; }
        public ActivityExecutionResult ExecutionResult { get; internal set; }
        /// <summary>
        /// Always false in this stub, even for an activity running in a context made by
        /// CreateExecutionContext. In WF3 it is true for an activity in such a dynamically created
        /// context.
        /// </summary>
        public bool IsDynamicActivity { get { return false; } }
        public IDictionary UserData { get { return userData; } }
        readonly IDictionary userData = new Hashtable();
        public Guid WorkflowInstanceId { get { return Executor != null ? Executor.InstanceId : Guid.Empty; } }

        internal WorkflowExecutor Executor
        {
            get { Activity a = this; while (a.Parent != null) a = a.Parent; return a.executor; }
        }
        internal WorkflowExecutor executor;
        internal override Activity BindOwner { get { return this; } }

        public event EventHandler<ActivityExecutionStatusChangedEventArgs> Closed { add { AddHandler(ClosedEvent, value); } remove { RemoveHandler(ClosedEvent, value); } }
        public event EventHandler<ActivityExecutionStatusChangedEventArgs> Executing { add { AddHandler(ExecutingEvent, value); } remove { RemoveHandler(ExecutingEvent, value); } }
        public event EventHandler<ActivityExecutionStatusChangedEventArgs> Faulting { add { AddHandler(FaultingEvent, value); } remove { RemoveHandler(FaultingEvent, value); } }
        public event EventHandler<ActivityExecutionStatusChangedEventArgs> Canceling { add { AddHandler(CancelingEvent, value); } remove { RemoveHandler(CancelingEvent, value); } }

        public void RegisterForStatusChange(DependencyProperty dependencyProp, IActivityEventListener<ActivityExecutionStatusChangedEventArgs> activityStatusChangeListener)
        {
            List<IActivityEventListener<ActivityExecutionStatusChangedEventArgs>> list;
            if (!listeners.TryGetValue(dependencyProp, out list)) listeners[dependencyProp] = list = new List<IActivityEventListener<ActivityExecutionStatusChangedEventArgs>>();
            list.Add(activityStatusChangeListener);
        }

        public void UnregisterForStatusChange(DependencyProperty dependencyProp, IActivityEventListener<ActivityExecutionStatusChangedEventArgs> activityStatusChangeListener)
        {
            List<IActivityEventListener<ActivityExecutionStatusChangedEventArgs>> list;
            if (listeners.TryGetValue(dependencyProp, out list)) list.Remove(activityStatusChangeListener);
        }

        internal IEnumerable<IActivityEventListener<ActivityExecutionStatusChangedEventArgs>> Listeners(DependencyProperty ev)
        {
            List<IActivityEventListener<ActivityExecutionStatusChangedEventArgs>> list;
            return listeners.TryGetValue(ev, out list) ? list.ToArray() : new IActivityEventListener<ActivityExecutionStatusChangedEventArgs>[0];
        }

        public Activity GetActivityByName(string activityQualifiedName) { return GetActivityByName(activityQualifiedName, false); }
        public Activity GetActivityByName(string activityQualifiedName, bool withinThisActivityOnly)
        {
            Activity start = this;
            if (!withinThisActivityOnly) while (start.Parent != null) start = start.Parent;
            foreach (Activity a in start.Descendants()) if (a.Name == activityQualifiedName) return a;
            return null;
        }

        internal IEnumerable<Activity> Descendants()
        {
            yield return this;
            CompositeActivity c = this as CompositeActivity;
            if (c != null) foreach (Activity child in c.Activities) foreach (Activity d in child.Descendants()) yield return d;
        }

        protected internal virtual void Initialize(IServiceProvider provider) { }
        protected internal virtual void Uninitialize(IServiceProvider provider) { }
        protected virtual void OnClosed(IServiceProvider provider) { }
        internal void CallOnClosed(IServiceProvider provider) { OnClosed(provider); }
        protected internal virtual ActivityExecutionStatus Execute(ActivityExecutionContext executionContext) { return ActivityExecutionStatus.Closed; }
        protected internal virtual ActivityExecutionStatus Cancel(ActivityExecutionContext executionContext) { return ActivityExecutionStatus.Closed; }
        protected internal virtual ActivityExecutionStatus HandleFault(ActivityExecutionContext executionContext, Exception exception) { return ActivityExecutionStatus.Closed; }

        protected internal void RaiseEvent(DependencyProperty dependencyEvent, object sender, EventArgs e)
        {
            Delegate d = GetValueBase(dependencyEvent) as Delegate;
            if (d == null) return;
            try { d.DynamicInvoke(sender, e); }
            catch (System.Reflection.TargetInvocationException ex) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw(); }
        }

        protected void TrackData(object userData) { TrackData(null, userData); }
        protected void TrackData(string userDataKey, object userData)
        {
            WorkflowExecutor x = Executor;
            if (x != null) x.Track(this, userDataKey, userData);
        }

        public override string ToString() { return QualifiedName + " [" + GetType().FullName + "]"; }
    }

    public sealed class ActivityCollection : Collection<Activity>
    {
        readonly CompositeActivity owner;
        public ActivityCollection(Activity owner) { this.owner = (CompositeActivity)owner; }
        protected override void InsertItem(int index, Activity item) { item.Parent = owner; base.InsertItem(index, item); }
        protected override void SetItem(int index, Activity item) { item.Parent = owner; base.SetItem(index, item); }
        protected override void RemoveItem(int index) { this[index].Parent = null; base.RemoveItem(index); }
        public Activity this[string key] { get { foreach (Activity a in this) if (a.Name == key) return a; return null; } }
    }

    public class CompositeActivity : Activity
    {
        readonly ActivityCollection activities;
        public CompositeActivity() { activities = new ActivityCollection(this); }
        public CompositeActivity(string name) : this() { Name = name; }
        public CompositeActivity(IEnumerable<Activity> children) : this() { foreach (Activity a in children) activities.Add(a); }

        public ActivityCollection Activities { get { return activities; } }
        /// <summary>
        /// Nothing in this stub reads this flag, so children can be added or removed at any time.
        /// In WF3, changing a composite's Activities while CanModifyActivities is false throws.
        /// </summary>
        protected internal bool CanModifyActivities { get; set; }

        /// <summary>The children that run: enabled ones, without fault and cancellation handlers.</summary>
        public ReadOnlyCollection<Activity> EnabledActivities
        {
            get
            {
                var list = new List<Activity>();
                foreach (Activity a in activities)
                    if (a.Enabled && !(a is FaultHandlersActivity) && !(a is CancellationHandlerActivity)) list.Add(a);
                return list.AsReadOnly();
            }
        }

        protected internal override ActivityExecutionStatus Cancel(ActivityExecutionContext executionContext)
        {
            foreach (Activity a in EnabledActivities)
                if (a.ExecutionStatus == ActivityExecutionStatus.Executing) executionContext.CancelActivity(a);
            return ActivityExecutionStatus.Closed;
        }

        protected internal override ActivityExecutionStatus HandleFault(ActivityExecutionContext executionContext, Exception exception)
        {
            return Cancel(executionContext);
        }

        /// <summary>The child while it runs in an execution context made by CreateExecutionContext (this runtime reuses the child rather than cloning it).</summary>
        public Activity[] GetDynamicActivities(Activity activity)
        {
            WorkflowExecutor x = Executor;
            return x != null && x.IsDynamic(activity) ? new[] { activity } : new Activity[0];
        }

    }

    /// <summary>Holds the fault handlers of its parent; the executor picks one by exception type.</summary>
    public sealed class FaultHandlersActivity : CompositeActivity
    {
        public FaultHandlersActivity() { }
        public FaultHandlersActivity(string name) : base(name) { }
    }

    /// <summary>Compile-only shell: compensation is not run by this runtime.</summary>
    public sealed class CompensationHandlerActivity : CompositeActivity { }

    public sealed class CancellationHandlerActivity : CompositeActivity
    {
        public CancellationHandlerActivity() { }
        public CancellationHandlerActivity(string name) : base(name) { }
    }

    /// <summary>Runs its children in order when its FaultType matches the fault of the activity that holds it.</summary>
    public sealed class FaultHandlerActivity : CompositeActivity, IActivityEventListener<ActivityExecutionStatusChangedEventArgs>
    {
        public static readonly DependencyProperty FaultTypeProperty = DependencyProperty.Register("FaultType", typeof(Type), typeof(FaultHandlerActivity));
        internal static readonly DependencyProperty FaultProperty = DependencyProperty.Register("Fault", typeof(Exception), typeof(FaultHandlerActivity));
        public FaultHandlerActivity() { }
        public FaultHandlerActivity(string name) : base(name) { }
        public Type FaultType { get { return (Type)GetValue(FaultTypeProperty); } set { SetValue(FaultTypeProperty, value); } }
        public Exception Fault { get { return (Exception)GetValue(FaultProperty); } internal set { SetValue(FaultProperty, value); } }

        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return SequenceHelper.Start(this, executionContext, this);
        }
        void IActivityEventListener<ActivityExecutionStatusChangedEventArgs>.OnEvent(object sender, ActivityExecutionStatusChangedEventArgs e)
        {
            SequenceHelper.Next(this, (ActivityExecutionContext)sender, e, this);
        }
    }

    /// <summary>Runs the enabled children of a composite one after another.</summary>
    internal static class SequenceHelper
    {
        public static ActivityExecutionStatus Start(CompositeActivity owner, ActivityExecutionContext context, IActivityEventListener<ActivityExecutionStatusChangedEventArgs> listener)
        {
            if (owner.EnabledActivities.Count == 0) return ActivityExecutionStatus.Closed;
            Activity first = owner.EnabledActivities[0];
            first.RegisterForStatusChange(Activity.ClosedEvent, listener);
            context.ExecuteActivity(first);
            return ActivityExecutionStatus.Executing;
        }

        public static void Next(CompositeActivity owner, ActivityExecutionContext context, ActivityExecutionStatusChangedEventArgs e, IActivityEventListener<ActivityExecutionStatusChangedEventArgs> listener)
        {
            e.Activity.UnregisterForStatusChange(Activity.ClosedEvent, listener);
            if (owner.ExecutionStatus == ActivityExecutionStatus.Closed || owner.ExecutionStatus == ActivityExecutionStatus.Faulting) return;
            if (owner.ExecutionStatus == ActivityExecutionStatus.Canceling) { context.CloseActivity(); return; }
            var children = owner.EnabledActivities;
            int index = children.IndexOf(e.Activity);
            if (index + 1 < children.Count)
            {
                Activity next = children[index + 1];
                next.RegisterForStatusChange(Activity.ClosedEvent, listener);
                context.ExecuteActivity(next);
            }
            else context.CloseActivity();
        }
    }

    public sealed class ActivityExecutionContext : IServiceProvider, IDisposable
    {
        public static readonly DependencyProperty CurrentExceptionProperty = DependencyProperty.Register("CurrentException", typeof(Exception), typeof(ActivityExecutionContext));
        readonly WorkflowExecutor executor;

        internal ActivityExecutionContext(WorkflowExecutor executor, Activity activity)
        {
            this.executor = executor; Activity = activity; ContextGuid = executor.ContextGuid(activity);
        }

        public Activity Activity { get; private set; }
        public Guid ContextGuid { get; private set; }
        public ActivityExecutionContextManager ExecutionContextManager { get { return new ActivityExecutionContextManager(executor); } }

        public void ExecuteActivity(Activity activity) { executor.ScheduleExecute(activity); }
        public void CancelActivity(Activity activity) { executor.CancelNow(activity); }
        public void CloseActivity() { executor.Close(Activity); }
        public void TrackData(object userData) { executor.Track(Activity, null, userData); }
        public void TrackData(string userDataKey, object userData) { executor.Track(Activity, userDataKey, userData); }
        public T GetService<T>() { return (T)GetService(typeof(T)); }
        public object GetService(Type serviceType) { return executor.GetService(serviceType); }
        public void Dispose() { }
    }

    public sealed class ActivityExecutionContextManager
    {
        readonly WorkflowExecutor executor;
        internal ActivityExecutionContextManager(WorkflowExecutor executor) { this.executor = executor; }

        /// <summary>A new context for another run of the activity: it and its children start afresh.</summary>
        public ActivityExecutionContext CreateExecutionContext(Activity activity)
        {
            foreach (Activity a in activity.Descendants())
            {
                a.ExecutionStatus = ActivityExecutionStatus.Initialized;
                a.ExecutionResult = ActivityExecutionResult.None;
                executor.RestoreTemplate(a);
            }
            executor.NewContextGuid(activity);
            executor.SetDynamic(activity, true);
            return new ActivityExecutionContext(executor, activity);
        }
        public ActivityExecutionContext GetExecutionContext(Activity activity) { return new ActivityExecutionContext(executor, activity); }
        public void CompleteExecutionContext(ActivityExecutionContext childContext) { executor.SetDynamic(childContext.Activity, false); }
        /// <summary>
        /// The forcePersist argument is ignored in this stub. In WF3, true forces the workflow to
        /// be persisted when the context completes.
        /// </summary>
        public void CompleteExecutionContext(ActivityExecutionContext childContext, bool forcePersist) { CompleteExecutionContext(childContext); }
    }
}
