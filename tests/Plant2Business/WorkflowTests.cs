/*
 * Tests how a runtime validation fault moves through a workflow tree and how an invalid tree is
 * refused. CountingActivity runs its validator's runtime check and then records its name in a
 * shared list. CountingValidator adds a design-time rule that the name is set and a runtime rule
 * that Limit is not negative. Host starts a workflow and blocks until it completes or terminates,
 * returning the termination exception. Each test builds a tree, clears the shared list, runs the
 * tree and compares the recorded names and outcomes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Runtime;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Exceptions;
using Xunit;

namespace Plant2Business.Tests
{
    [ActivityValidator(typeof(CountingValidator))]
    public class CountingActivity : VelleliaActivity
    {
        /// <summary>
        /// Shared by every instance and every test, so a test must clear it before a run. Adds are
        /// locked because the runtime executes activities on its own threads.
        /// </summary>
        public static readonly List<string> Runs = new List<string>();
        public int Limit { get; set; }
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            // Runs before the name is recorded, so an activity that fails the check (Limit -1)
            // faults and never appears in Runs.
            RuntimeValidation(executionContext);
            lock (Runs) Runs.Add(Name);
            return ActivityExecutionStatus.Closed;
        }
    }

    public class CountingValidator : VelleliaActivityValidator
    {
        public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
        {
            var errors = base.Validate(manager, obj);
            // Design-time rule: an activity built without a name fails here, and the second test
            // expects CreateWorkflow to report the property "Name".
            if (((Activity)obj).Name == null) errors.Add(ValidationError.GetNotSetValidationError("Name"));
            return errors;
        }

        public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
        {
            var errors = base.ValidateRuntime(executionContext, obj);
            // Runtime rule: only a negative Limit fails. Zero and any positive value pass, and the
            // default is 0.
            if (((CountingActivity)obj).Limit < 0) errors.Add(ValidationError.GetNotSetValidationError("Limit"));
            return errors;
        }
    }

    public static class Host
    {
        /// <summary>Runs the workflow in the runtime and returns its termination exception, or null when it completed.</summary>
        public static Exception Run(WorkflowRuntime runtime, Activity root) { return Run(runtime, r => r.CreateWorkflow(root)); }

        /// <summary>Starts the instance that create makes in the runtime, and returns as Run above.</summary>
        public static Exception Run(WorkflowRuntime runtime, Func<WorkflowRuntime, WorkflowInstance> create)
        {
            var done = new ManualResetEvent(false);
            Exception error = null;
            // Each call adds these handlers to the runtime and never removes them, so every call
            // uses a new runtime.
            runtime.WorkflowCompleted += (s, e) => done.Set();
            // The exception is stored before the event is set, so the caller reads it after the
            // wait. A completed workflow leaves it null.
            runtime.WorkflowTerminated += (s, e) => { error = e.Exception; done.Set(); };
            create(runtime).Start();
            // A workflow that never ends fails the test after 60 seconds instead of blocking it.
            Assert.True(done.WaitOne(TimeSpan.FromSeconds(60)), "workflow did not end");
            return error;
        }
    }

    public class WorkflowTests
    {
        [Fact]
        public void RuntimeValidationFaultGoesToTheMatchingFaultHandler()
        {
            // Trace: "first" runs, then "bad" faults inside inner, so "skipped" never runs.
            // Inner's handler for RuntimeValidationException runs "handled". Because the fault is
            // handled, root goes on to "last" and the workflow completes.
            var root = new SequentialWorkflowActivity("root");
            root.Activities.Add(new CountingActivity { Name = "first" });
            var inner = new SequenceActivity("inner");
            inner.Activities.Add(new CountingActivity { Name = "bad", Limit = -1 });
            inner.Activities.Add(new CountingActivity { Name = "skipped" });
            var handlers = new FaultHandlersActivity("handlers");
            var handler = new FaultHandlerActivity("onValidation") { FaultType = typeof(RuntimeValidationException) };
            handler.Activities.Add(new CountingActivity { Name = "handled" });
            handlers.Activities.Add(handler);
            inner.Activities.Add(handlers);
            root.Activities.Add(inner);
            root.Activities.Add(new CountingActivity { Name = "last" });

            CountingActivity.Runs.Clear();
            Assert.Null(Host.Run(new WorkflowRuntime(), root));
            Assert.Equal(new[] { "first", "handled", "last" }, CountingActivity.Runs);
            Assert.IsType<RuntimeValidationException>(handler.Fault);
            Assert.Equal(ActivityExecutionResult.Faulted, inner.ExecutionResult);
        }

        [Fact]
        public void UnhandledFaultTerminatesAndInvalidTreeIsRefused()
        {
            var root = new SequentialWorkflowActivity("root");
            root.Activities.Add(new CountingActivity { Name = "bad", Limit = -1 });
            // With no fault handler, the fault reaches the root and terminates the workflow, and
            // Host returns that exception.
            Assert.IsType<RuntimeValidationException>(Host.Run(new WorkflowRuntime(), root));

            var invalid = new SequentialWorkflowActivity("root");
            invalid.Activities.Add(new CountingActivity());
            // CreateWorkflow validates the whole tree first and throws, and the first error names
            // the unset property.
            var ex = Assert.Throws<WorkflowValidationFailedException>(() => new WorkflowRuntime().CreateWorkflow(invalid));
            Assert.Equal("Name", ex.Errors[0].PropertyName);
        }
    }
}
