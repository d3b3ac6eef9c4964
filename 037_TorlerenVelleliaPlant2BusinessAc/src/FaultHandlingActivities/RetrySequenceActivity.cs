using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Design;
using System.Workflow.Runtime;
using Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Exceptions;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// Runs its first enabled child and, when it fails, runs it again after a delay until it
    /// succeeds, the attempt limit is reached, the retry condition turns false, or the error is one
    /// that retrying cannot cure.
    /// </summary>
    [DefaultProperty("FailedAttemptDelay")]
    [DesignerCategory("Code")]
    [Designer(typeof(RetrySequenceDesigner))]
    [ToolboxBitmap(typeof(RetrySequenceActivity), "Resources.RetrySequenceActivity.png")]
    [DesignTimeVisible(true)]
    [ActivityValidator(typeof(RetrySequenceValidator))]
    [ToolboxItem(typeof(RetrySequenceToolboxItem))]
    public class RetrySequenceActivity : VelleliaCompositeActivity, IEventActivity, IActivityEventListener<ActivityExecutionStatusChangedEventArgs>, IActivityEventListener<QueueEventArgs>
    {
        public static DependencyProperty RetryConditionProperty = DependencyProperty.Register("RetryCondition", typeof(ActivityCondition), typeof(RetrySequenceActivity));
        /// <summary>
        /// The delay defaults to sixty seconds and the attempt limit to three.
        /// </summary>
        public static DependencyProperty FailedAttemptDelayProperty = DependencyProperty.Register("FailedAttemptDelay", typeof(TimeSpan), typeof(RetrySequenceActivity), new PropertyMetadata(TimeSpan.FromSeconds(60)));
        public static DependencyProperty MaxNumberOfAttemptsProperty = DependencyProperty.Register("MaxNumberOfAttempts", typeof(int), typeof(RetrySequenceActivity), new PropertyMetadata(3));
        /// <summary>
        /// This default is created once when the type loads, so every instance starts with the same
        /// value until Subscribe stores its own.
        /// </summary>
        public static DependencyProperty SubscriptionIDProperty = DependencyProperty.Register("SubscriptionID", typeof(Guid), typeof(RetrySequenceActivity), new PropertyMetadata(Guid.NewGuid()));
        public static DependencyProperty QueueNameProperty = DependencyProperty.Register("QueueName", typeof(IComparable), typeof(RetrySequenceActivity));

        /// <summary>
        /// Number of attempts already made
        /// </summary>
        private int attemptCount;

        /// <summary>
        /// Last error
        /// </summary>
        private Exception lastError;

        public RetrySequenceActivity()
        {
            InitializeComponent();
        }

        [DebuggerNonUserCode()]
        private void InitializeComponent()
        {
            this.Name = "RetrySequenceActivity";
        }

        /// <summary>
        /// Specifies the condition that must return true in order to retry.If no 
        /// condition is specified, the RetrySequenceActivity will retry.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("FaultHandlingActivities.RetrySequenceActivity.Configuration.Category")]
        [Browsable(true)]
        [SRDescription("FaultHandlingActivities.RetrySequenceActivity.RetryCondition.Description")]
        public ActivityCondition RetryCondition
        {
            get
            {
                return (ActivityCondition)base.GetValue(RetryConditionProperty);
            }
            set
            {
                base.SetValue(RetryConditionProperty, value);
            }
        }

        /// <summary>
        /// Specifies the time to wait before retrying a failed attempt
        /// </summary>
        [SRDescription("FaultHandlingActivities.RetrySequenceActivity.FailedAttemptDelay.Description")]
        [SRCategory("FaultHandlingActivities.RetrySequenceActivity.Configuration.Category")]
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public TimeSpan FailedAttemptDelay
        {
            get
            {
                return ((TimeSpan)(base.GetValue(RetrySequenceActivity.FailedAttemptDelayProperty)));
            }
            set
            {
                base.SetValue(RetrySequenceActivity.FailedAttemptDelayProperty, value);
            }
        }

        /// <summary>
        /// Specifies the maximum number of attempts made by the activity.
        /// Default value is 3.
        /// </summary>
        [SRCategory("FaultHandlingActivities.RetrySequenceActivity.Configuration.Category")]
        [Browsable(true)]
        [SRDescription("FaultHandlingActivities.RetrySequenceActivity.MaxNumberOfAttempts.Description")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public int MaxNumberOfAttempts
        {
            get
            {
                return ((int)(base.GetValue(RetrySequenceActivity.MaxNumberOfAttemptsProperty)));
            }
            set
            {
                base.SetValue(RetrySequenceActivity.MaxNumberOfAttemptsProperty, value);
            }
        }

        /// <summary>
        /// Subscription ID to use for timer events
        /// </summary>
        [SRCategory("FaultHandlingActivities.RetrySequenceActivity.Runtime.Category")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Guid SubscriptionID
        {
            get
            {
                return ((Guid)(base.GetValue(RetrySequenceActivity.SubscriptionIDProperty)));
            }
            set
            {
                base.SetValue(RetrySequenceActivity.SubscriptionIDProperty, value);
            }
        }

        /// <summary>
        /// Used by IEventActivity.Subscribe and IEventActivity.Unsubscribe implementations.
        /// </summary>
        [Browsable(false)]
        [SRCategory("FaultHandlingActivities.RetrySequenceActivity.Runtime.Category")]
        public IComparable QueueName
        {
            get
            {
                return ((IComparable)(base.GetValue(QueueNameProperty)));
            }
        }

        /// <summary>
        /// Gets the number of failed attempts.
        /// </summary>
        [Browsable(true)]
        [SRDescription("FaultHandlingActivities.RetrySequenceActivity.FailedAttempts.Description")]
        [SRCategory("FaultHandlingActivities.RetrySequenceActivity.Runtime.Category")]
        public int FailedAttempts
        {
            get
            {
                return attemptCount;
            }
        }

        /// <summary>
        /// Gets the last error captured by the last failed execution.
        /// </summary>
        [SRDescription("FaultHandlingActivities.RetrySequenceActivity.LastError.Description")]
        [Browsable(true)]
        [SRCategory("FaultHandlingActivities.RetrySequenceActivity.Runtime.Category")]
        public Exception LastError
        {
            get
            {
                // The design surface gets null here, so no error held from a run shows in the
                // grid.
                if (DesignMode) return null; // No-op on design surface
                return lastError;
            }
        }

        /// <summary>
        /// Registers a failed attempt. The sequence should rethrow the exception
        /// if it can no longer retry.
        /// </summary>
        /// <param name="exception">last exception thrown</param>
        public void RegisterFailedAttempt(Exception exception)
        {
            // Called on each failure; the count it raises is what TryNextIteration compares with
            // MaxNumberOfAttempts.
            Torleren.Common.ArgumentCheck.IsNotNull(exception, "exception");

            // Count attempt
            attemptCount++;

            // store last error
            lastError = exception;

            // Log error
            logFailure();
        }

        #region IEventActivity Members

        /// <summary>
        /// Child activity closed; complete its context and retry if required
        /// </summary>
        public void OnEvent(object sender, ActivityExecutionStatusChangedEventArgs e)
        {
            Torleren.Common.ArgumentCheck.IsNotNull(e, "e");
            Torleren.Common.ArgumentCheck.IsInstanceOfType(typeof(ActivityExecutionContext), sender, "sender");

            ActivityExecutionContext context = sender as ActivityExecutionContext;

            // Unregister for status change
            e.Activity.UnregisterForStatusChange(Activity.ClosedEvent, this);

            // Complete execution context unless it is faulting
            if (e.ExecutionStatus != ActivityExecutionStatus.Faulting)
            {
                ActivityExecutionContextManager manager = context.ExecutionContextManager;
                manager.CompleteExecutionContext(manager.GetExecutionContext(e.Activity));
            }

            // Success closes at once; otherwise the retry is tried and the activity closes only if
            // no further attempt starts.
            if (e.ExecutionResult == ActivityExecutionResult.Succeeded
                || !TryNextIteration(context))
            {
                // Close self
                context.CloseActivity();
            }
        }

        /// <summary>
        /// Start next iteration
        /// </summary>
        public void OnEvent(object sender, QueueEventArgs e)
        {
            Torleren.Common.ArgumentCheck.IsNotNull(e, "e");
            Torleren.Common.ArgumentCheck.IsInstanceOfType(typeof(ActivityExecutionContext), sender, "sender");

            ActivityExecutionContext context = sender as ActivityExecutionContext;

            // Dequeue its items only if Parent has not yet got cancelled or closed.
            if (ExecutionStatus != ActivityExecutionStatus.Closed)
            {
                WorkflowQueuingService qs = context.GetService<WorkflowQueuingService>();

                WorkflowQueue queue = qs.GetWorkflowQueue(e.QueueName);
                queue.Dequeue();

                //delete workflow queue so that there wont be orphan subscription in persistence db
                qs.DeleteWorkflowQueue(e.QueueName);

                executeChildActivity(context);
            }
        }

        /// <summary>
        /// Subscribes to IComparable
        /// </summary>
        /// <param name="parentContext">Execution parentContext</param>
        /// <param name="parentEventHandler">IActivityEventListener<QueueEventArgs></param>
        public void Subscribe(ActivityExecutionContext parentContext, IActivityEventListener<QueueEventArgs> parentEventHandler)
        {
            Torleren.Common.ArgumentCheck.IsNotNull(parentContext, "parentContext");
            Torleren.Common.ArgumentCheck.IsNotNull(parentEventHandler, "parentEventHandler");

            // Time at which we expire
            DateTime expiresAt = DateTime.UtcNow + FailedAttemptDelay;

            // Get the queuing service and the queue for the correct YMD.  
            WorkflowQueuingService queueService = parentContext.GetService<WorkflowQueuingService>();
            IComparable ymdQueueName = QueueName;

            // Timer Event subscription - automatically delivered to the correct queue when expired
            TimerEventSubscription timerSubscription = new TimerEventSubscription((Guid)ymdQueueName, WorkflowInstanceId, expiresAt);

            WorkflowQueue ymdQueue;

            // The queue is created and the listener attached only once, so repeat calls add no
            // second handler.
            if (!queueService.Exists(QueueName))
            {
                ymdQueue = queueService.CreateWorkflowQueue(ymdQueueName, false);
                ymdQueue.RegisterForQueueItemAvailable(parentEventHandler, QualifiedName);
            }

            // Store subscription ID for removal later
            SubscriptionID = timerSubscription.SubscriptionId;

            // Need to find the parent workflow so we can access the TimerSubscriptions for the entire workflow.
            Activity parent = this;
            while (parent.Parent != null) parent = parent.Parent;

            // Register for Timer events
            TimerEventSubscriptionCollection timers = (TimerEventSubscriptionCollection)parent.GetValue(TimerEventSubscriptionCollection.TimerCollectionProperty);
            timers.Add(timerSubscription);
        }

        /// <summary>
        /// Unsubscribe from IEventActivity interface
        /// </summary>
        /// <param name="parentContext">Execution parentContext</param>
        /// <param name="parentEventHandler">IActivityEventListener<QueueEventArgs></param>
        public void Unsubscribe(ActivityExecutionContext parentContext, IActivityEventListener<QueueEventArgs> parentEventHandler)
        {
            Torleren.Common.ArgumentCheck.IsNotNull(parentContext, "parentContext");
            Torleren.Common.ArgumentCheck.IsNotNull(parentEventHandler, "parentEventHandler");

            WorkflowQueuingService qs = parentContext.GetService<WorkflowQueuingService>();

            // The QueueName may not exist if the activity is running in a replicator (e.g. ForeachActivity)
            // and there are no iterations still queues (e.g. all iterations completed before we tried to unsubscribe).
            WorkflowQueue queue = null;
            try
            {
                // Lookup failures are logged and not thrown so that cancellation and cleanup still
                // go ahead.
                queue = qs.GetWorkflowQueue(SubscriptionID);
            }
            catch (Exception e)
            {
                Log.Error("Failed to remove queue subscription : {0}", e.ToString());
            }

            // If queue still exists (i.e. failed attempt delay has not expired)
            // remove any queue events that haven't been delivered yet.
            if (queue != null && queue.Count > 0) queue.Dequeue();

            // Need to find the parent workflow so we can remove TimerSubscriptions on the entire workflow.
            Activity parent = parentContext.Activity;
            while (parent.Parent != null) parent = parent.Parent;

            // Unregister Timer event
            TimerEventSubscriptionCollection timers = (TimerEventSubscriptionCollection)parent.GetValue(TimerEventSubscriptionCollection.TimerCollectionProperty);
            timers.Remove(SubscriptionID);

            // Unregister queue
            if (queue != null)
            {
                queue.UnregisterForQueueItemAvailable(parentEventHandler);
                qs.DeleteWorkflowQueue(SubscriptionID);
            }

            // An empty id marks that no timer is waiting, which is what Cancel checks.
            SubscriptionID = Guid.Empty;
        }
        #endregion

        protected override void Initialize(IServiceProvider provider)
        {
            base.Initialize(provider);

            // Initialize QueueName for Ymd queuing
            base.SetValue(QueueNameProperty, Guid.NewGuid());
            attemptCount = 0;
            lastError = null;
        }

        protected override ActivityExecutionStatus Cancel(ActivityExecutionContext executionContext)
        {
            Torleren.Common.ArgumentCheck.IsNotNull(executionContext, "executionContext");

            //We need to ensure that queue subscription is removed for when activity is cancelled.
            //We are not dequeuing the queue item as there will be orphan Service (Ymd queue) and TimerService subscription. 
            //This will throw deserialize exception on server restart.

            //When Cancelling executionContext, ensure the scheduled timer is also Cancelled.
            //SubscriptionID is only populated if we are waiting to retry e.g. failedAttemptDelay > 0
            //Unregistering Subscription
            if (SubscriptionID != Guid.Empty)
            {
                // Removing the pending timer and queue here keeps them from being left orphaned in
                // persistence.
                Unsubscribe(executionContext, this);
            }

            // Vellelia doesn't make use of clean up handlers. We use faults, so we don't want to
            // invoke the clean up handler in the CompositeActivity.
            return ActivityExecutionStatus.Closed;
        }

        protected override void OnClosed(IServiceProvider provider)
        {
            base.RemoveProperty(SubscriptionIDProperty);
        }

        protected override ActivityExecutionStatus Execute(ActivityExecutionContext executionContext)
        {
            Torleren.Common.ArgumentCheck.IsNotNull(executionContext, "executionContext");

            // If no first attempt starts, for example with a failed check or a limit of zero, the
            // activity closes right away.
            if (!TryNextIteration(executionContext))
            {
                //no more iterations or hv validation fail
                return ActivityExecutionStatus.Closed;
            }

            return ActivityExecutionStatus.Executing;
        }

        /// <summary>
        /// Method to try the next iteration, checking to ensure state is valid for execution.
        /// Any number of reasons could cause the iteration not to take place
        /// - No child activities are configured
        /// - iteration not enumerable
        /// - exit condition is true
        /// </summary>
        /// <param name="context">Execution context</param>
        /// <returns>True if the next iteration was tried (and hence we should wait for it to
        /// complete), false otherwise.</returns>
        private bool TryNextIteration(ActivityExecutionContext context)
        {
            //Throw Runtime Validation exception when required properties are not set.
            RuntimeValidation(context);

            // The order matters: runtime validation throws before any of these checks, and the
            // condition is checked before the attempt count.
            if (ExecutionStatus == ActivityExecutionStatus.Closed
                || ExecutionStatus == ActivityExecutionStatus.Canceling
                || !checkAndEvaluateCondition(context)
                || attemptCount >= MaxNumberOfAttempts
                || isConfigurationException())

            {  // No more iterations (no child activities, condition met, max attempts reached, configuration exception).
                return false;
            }

            //Execute child activities
            if (EnabledActivities.Count > 0)
            {
                // Only retries wait; the first attempt, and any retry with a zero delay, runs at
                // once.
                if (attemptCount > 0 && FailedAttemptDelay != TimeSpan.Zero)
                {
                    //Register for queue item available first then create a timer subscription.
                    //We need to do it in this order otherwise we will not receive timespan expired event
                    Subscribe(context, this);
                }
                else
                {
                    //Execute immediately
                    executeChildActivity(context);
                }
            }

            // iteration requested
            return true;
        }

        /// <summary>
        /// Determines if a LastException is a configuration error or runtime validation error
        /// </summary>
        private bool isConfigurationException()
        {
            // These errors come from setup or data, so a further try would fail the same way.
            return LastError != null &&
                (LastError is ActivityConfigurationException 
                || LastError is RuntimeValidationException
                || LastError is ActivityDataException);
        }

        /// <summary>
        /// Check and evaluates the given ActivityCondition context.
        /// </summary>
        /// <param name="context">Execution context</param>
        /// <returns>True if condition evaluation is null or return true, false otherwise.</returns>
        private bool checkAndEvaluateCondition(ActivityExecutionContext context)
        {
            // shouldn't retry, if condition is false
            return (RetryCondition == null || lastError == null) ? true : RetryCondition.Evaluate(this, context);
        }

        /// <summary>
        /// Executes child activity contained in the first EnabledActivities
        /// </summary>
        /// <param name="context">Execution context</param>
        private void executeChildActivity(ActivityExecutionContext context)
        {
            // Each attempt runs in a fresh execution context, so a new copy of the child starts
            // without earlier state.
            Activity childActivity = base.EnabledActivities[0];
            ActivityExecutionContext newContext = context.ExecutionContextManager.CreateExecutionContext(childActivity);
            newContext.Activity.RegisterForStatusChange(Activity.ClosedEvent, this);
            newContext.ExecuteActivity(newContext.Activity);
        }

        /// <summary>
        /// Logs the failure
        /// </summary>
        private void logFailure()
        {
            // The format is given the attempt number, the limit, a newline and the last error, for
            // example attempt 2 of 3.
            string message = string.Format(AssemblyResources.GetString("FaultHandlingActivities.RetrySequenceActivity.FailureFormat"), attemptCount, MaxNumberOfAttempts, Environment.NewLine, LastError);

            // Log error
            Log.Error(message);

            // Display message on the output panel
            TrackData(System.Diagnostics.TraceLevel.Error, message);
        }
    }
}
