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
    public sealed class SetStateActivity : Activity { }
    public sealed class StateInitializationActivity : SequenceActivity { }
    public sealed class StateFinalizationActivity : SequenceActivity { }
    public sealed class EventHandlersActivity : CompositeActivity { }
}
