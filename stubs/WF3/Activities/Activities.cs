// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Activities): Mono ships only an empty
// shell of this assembly. The standard activities that the product's workflows use.
using System;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;

namespace System.Workflow.Activities
{
    public interface IEventActivity
    {
        IComparable QueueName { get; }
        void Subscribe(ActivityExecutionContext parentContext, IActivityEventListener<QueueEventArgs> parentEventHandler);
        void Unsubscribe(ActivityExecutionContext parentContext, IActivityEventListener<QueueEventArgs> parentEventHandler);
    }

    /// <summary>Runs its enabled children one after another.</summary>
    public class SequenceActivity : CompositeActivity, IActivityEventListener<ActivityExecutionStatusChangedEventArgs>
    {
        public SequenceActivity() { }
        public SequenceActivity(string name) : base(name) { }

        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            return SequenceHelper.Start(this, executionContext, this);
        }

        void IActivityEventListener<ActivityExecutionStatusChangedEventArgs>.OnEvent(object sender, ActivityExecutionStatusChangedEventArgs e)
        {
            SequenceHelper.Next(this, (ActivityExecutionContext)sender, e, this);
        }
    }

    /// <summary>The root of a sequential workflow: raises Initialized before its children run and Completed after.</summary>
    public class SequentialWorkflowActivity : SequenceActivity
    {
        public static readonly DependencyProperty InitializedEvent = DependencyProperty.Register("Initialized", typeof(EventHandler), typeof(SequentialWorkflowActivity));
        public static readonly DependencyProperty CompletedEvent = DependencyProperty.Register("Completed", typeof(EventHandler), typeof(SequentialWorkflowActivity));
        public SequentialWorkflowActivity() { }
        public SequentialWorkflowActivity(string name) : base(name) { }
        public event EventHandler Initialized { add { AddHandler(InitializedEvent, value); } remove { RemoveHandler(InitializedEvent, value); } }
        public event EventHandler Completed { add { AddHandler(CompletedEvent, value); } remove { RemoveHandler(CompletedEvent, value); } }

        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            RaiseEvent(InitializedEvent, this, EventArgs.Empty);
            return base.Execute(executionContext);
        }
        protected override void OnClosed(IServiceProvider provider)
        {
            RaiseEvent(CompletedEvent, this, EventArgs.Empty);
            base.OnClosed(provider);
        }
    }

    /// <summary>Starts all its enabled branches at once and closes when the last one closes.</summary>
    public class ParallelActivity : CompositeActivity, IActivityEventListener<ActivityExecutionStatusChangedEventArgs>
    {
        public ParallelActivity() { }
        public ParallelActivity(string name) : base(name) { }
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            if (EnabledActivities.Count == 0) return ActivityExecutionStatus.Closed;
            foreach (Activity branch in EnabledActivities)
            {
                branch.RegisterForStatusChange(ClosedEvent, this);
                executionContext.ExecuteActivity(branch);
            }
            return ActivityExecutionStatus.Executing;
        }
        void IActivityEventListener<ActivityExecutionStatusChangedEventArgs>.OnEvent(object sender, ActivityExecutionStatusChangedEventArgs e)
        {
            e.Activity.UnregisterForStatusChange(ClosedEvent, this);
            if (ExecutionStatus == ActivityExecutionStatus.Faulting || ExecutionStatus == ActivityExecutionStatus.Closed) return;
            foreach (Activity branch in EnabledActivities)
                if (branch.ExecutionStatus != ActivityExecutionStatus.Closed && branch.ExecutionStatus != ActivityExecutionStatus.Initialized) return;
            ((ActivityExecutionContext)sender).CloseActivity();
        }
    }

    /// <summary>Runs the first branch whose Condition holds (a branch without one always holds).</summary>
    public class IfElseActivity : CompositeActivity, IActivityEventListener<ActivityExecutionStatusChangedEventArgs>
    {
        public IfElseActivity() { }
        public IfElseActivity(string name) : base(name) { }
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            foreach (Activity a in EnabledActivities)
            {
                IfElseBranchActivity branch = a as IfElseBranchActivity;
                if (branch == null) continue;
                if (branch.Condition == null || branch.Condition.Evaluate(branch, executionContext))
                {
                    branch.RegisterForStatusChange(ClosedEvent, this);
                    executionContext.ExecuteActivity(branch);
                    return ActivityExecutionStatus.Executing;
                }
            }
            return ActivityExecutionStatus.Closed;
        }
        void IActivityEventListener<ActivityExecutionStatusChangedEventArgs>.OnEvent(object sender, ActivityExecutionStatusChangedEventArgs e)
        {
            e.Activity.UnregisterForStatusChange(ClosedEvent, this);
            if (ExecutionStatus == ActivityExecutionStatus.Executing || ExecutionStatus == ActivityExecutionStatus.Canceling)
                ((ActivityExecutionContext)sender).CloseActivity();
        }
    }

    public sealed class IfElseBranchActivity : SequenceActivity
    {
        public static readonly DependencyProperty ConditionProperty = DependencyProperty.Register("Condition", typeof(ActivityCondition), typeof(IfElseBranchActivity));
        public IfElseBranchActivity() { }
        public IfElseBranchActivity(string name) : base(name) { }
        public ActivityCondition Condition { get { return (ActivityCondition)GetValue(ConditionProperty); } set { SetValue(ConditionProperty, value); } }
    }

    /// <summary>Throws Fault, or a new exception of FaultType.</summary>
    public sealed class ThrowActivity : Activity
    {
        public static readonly DependencyProperty FaultProperty = DependencyProperty.Register("Fault", typeof(Exception), typeof(ThrowActivity));
        public static readonly DependencyProperty FaultTypeProperty = DependencyProperty.Register("FaultType", typeof(Type), typeof(ThrowActivity));
        public ThrowActivity() { }
        public ThrowActivity(string name) : base(name) { }
        public Exception Fault { get { return (Exception)GetValue(FaultProperty); } set { SetValue(FaultProperty, value); } }
        public Type FaultType { get { return (Type)GetValue(FaultTypeProperty); } set { SetValue(FaultTypeProperty, value); } }
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Exception fault = Fault;
            if (fault == null && FaultType != null) fault = (Exception)Activator.CreateInstance(FaultType);
            throw fault ?? new InvalidOperationException("ThrowActivity " + Name + " has no fault.");
        }
    }

    /// <summary>Raises ExecuteCode.</summary>
    public sealed class CodeActivity : Activity
    {
        public static readonly DependencyProperty ExecuteCodeEvent = DependencyProperty.Register("ExecuteCode", typeof(EventHandler), typeof(CodeActivity));
        public CodeActivity() { }
        public CodeActivity(string name) : base(name) { }
        public event EventHandler ExecuteCode { add { AddHandler(ExecuteCodeEvent, value); } remove { RemoveHandler(ExecuteCodeEvent, value); } }
        protected internal override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            RaiseEvent(ExecuteCodeEvent, this, EventArgs.Empty);
            return ActivityExecutionStatus.Closed;
        }
    }

    // Compile-only shells: state machines and event handlers are not run by this runtime; the product
    // names them only to keep them out of its sequential workflows.
    public class StateActivity : CompositeActivity { }
    /// <summary>
    /// Unlike WF3, where SetStateActivity has a TargetStateName and moves its state machine to that
    /// state, and the state initialization and finalization activities run when a state is entered
    /// or left, these classes declare no members of their own, so no target state can be set and
    /// nothing here changes state.
    /// </summary>
    public sealed class SetStateActivity : Activity { }
    public sealed class StateInitializationActivity : SequenceActivity { }
    public sealed class StateFinalizationActivity : SequenceActivity { }
    /// <summary>
    /// In WF3, EventHandlersActivity holds EventDrivenActivity children and handles their events
    /// while its parent runs. Here it adds nothing to CompositeActivity.
    /// </summary>
    public sealed class EventHandlersActivity : CompositeActivity { }
}
