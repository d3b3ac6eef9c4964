// Stand-in for Windows Workflow Foundation 3 (System.Workflow.Runtime): Mono ships only an empty shell of
// this assembly. A plain runtime: services, validated creation of workflows, and one thread per started instance.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;

namespace System.Workflow.Runtime
{
    public class WorkflowEventArgs : EventArgs
    {
        internal WorkflowEventArgs(WorkflowInstance instance) { WorkflowInstance = instance; }
        public WorkflowInstance WorkflowInstance { get; private set; }
    }

    public class WorkflowCompletedEventArgs : WorkflowEventArgs
    {
        internal WorkflowCompletedEventArgs(WorkflowInstance instance, Dictionary<string, object> outputs) : base(instance) { OutputParameters = outputs; }
        public Dictionary<string, object> OutputParameters { get; private set; }
        public Activity WorkflowDefinition { get { return WorkflowInstance.GetWorkflowDefinition(); } }
    }

    public class WorkflowTerminatedEventArgs : WorkflowEventArgs
    {
        internal WorkflowTerminatedEventArgs(WorkflowInstance instance, Exception exception) : base(instance) { Exception = exception; }
        public Exception Exception { get; private set; }
    }

    [Serializable]
    public class WorkflowValidationFailedException : Exception
    {
        public WorkflowValidationFailedException() { }
        public WorkflowValidationFailedException(string message) : base(message) { }
        public WorkflowValidationFailedException(string message, ValidationErrorCollection errors) : base(message) { Errors = new ValidationErrorCollection(errors); }
        public ValidationErrorCollection Errors { get; private set; }
    }

    public sealed class WorkflowInstance
    {
        readonly WorkflowRuntime runtime;
        readonly WorkflowExecutor executor;
        internal WorkflowInstance(WorkflowRuntime runtime, Activity root, Guid id)
        {
            this.runtime = runtime;
            executor = new WorkflowExecutor(root, id, runtime);
        }
        public Guid InstanceId { get { return executor.InstanceId; } }
        public WorkflowRuntime WorkflowRuntime { get { return runtime; } }
        public Activity GetWorkflowDefinition() { return executor.Root; }

        /// <summary>Runs the workflow on its own thread; the runtime raises WorkflowCompleted or WorkflowTerminated at its end.</summary>
        public void Start()
        {
            var thread = new Thread(Run) { IsBackground = true, Name = "Workflow " + InstanceId };
            thread.Start();
        }

        void Run()
        {
            Exception error = null;
            try { executor.Run(); }
            catch (Exception ex) { error = ex; }
            error = error ?? executor.TerminationException;
            if (error == null && executor.Root.ExecutionStatus != ActivityExecutionStatus.Closed)
                error = new InvalidOperationException("The workflow is idle with nothing left to run.");
            if (error != null) runtime.OnTerminated(new WorkflowTerminatedEventArgs(this, error));
            else runtime.OnCompleted(new WorkflowCompletedEventArgs(this, Outputs()));
        }

        Dictionary<string, object> Outputs()
        {
            var outputs = new Dictionary<string, object>();
            foreach (var p in executor.Root.GetType().GetProperties())
                if (p.CanRead && p.GetIndexParameters().Length == 0 && p.DeclaringType != typeof(Activity) && p.DeclaringType.Assembly != typeof(Activity).Assembly)
                {
                    try { outputs[p.Name] = p.GetValue(executor.Root, null); } catch { }
                }
            return outputs;
        }
    }

    public class WorkflowRuntime : IServiceProvider, IDisposable
    {
        readonly List<object> services = new List<object>();
        public WorkflowRuntime() { }
        /// <summary>
        /// The configuration section name is ignored in this stub, unlike Workflow Foundation 3,
        /// which reads the runtime's settings and services from that section.
        /// </summary>
        public WorkflowRuntime(string configSectionName) { }

        public event EventHandler<WorkflowCompletedEventArgs> WorkflowCompleted;
        public event EventHandler<WorkflowTerminatedEventArgs> WorkflowTerminated;

        public bool IsStarted { get; private set; }
        public void StartRuntime() { IsStarted = true; }
        public void Dispose() { IsStarted = false; }

        public void AddService(object service) { lock (services) services.Add(service); }
        public T GetService<T>() { return (T)GetService(typeof(T)); }
        public object GetService(Type serviceType)
        {
            lock (services) foreach (object s in services) if (serviceType.IsInstanceOfType(s)) return s;
            return null;
        }

        public WorkflowInstance CreateWorkflow(Type workflowType) { return CreateWorkflow(workflowType, null, Guid.NewGuid()); }
        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues) { return CreateWorkflow(workflowType, namedArgumentValues, Guid.NewGuid()); }
        public WorkflowInstance CreateWorkflow(Type workflowType, Dictionary<string, object> namedArgumentValues, Guid instanceId)
        {
            var root = (Activity)Activator.CreateInstance(workflowType);
            if (namedArgumentValues != null)
                foreach (var pair in namedArgumentValues)
                {
                    var property = workflowType.GetProperty(pair.Key);
                    if (property == null || !property.CanWrite) throw new ArgumentException("The workflow has no settable property " + pair.Key + ".", "namedArgumentValues");
                    property.SetValue(root, pair.Value, null);
                }
            return CreateWorkflow(root, instanceId);
        }

        /// <summary>Validates a built activity tree and makes an instance of it (the real runtime loads markup here).</summary>
        public WorkflowInstance CreateWorkflow(Activity workflowDefinition) { return CreateWorkflow(workflowDefinition, Guid.NewGuid()); }

        WorkflowInstance CreateWorkflow(Activity root, Guid instanceId)
        {
            if (!IsStarted) StartRuntime();
            ValidationErrorCollection errors = ValidationManager.ValidateTree(root, this);
            if (errors.HasErrors) throw new WorkflowValidationFailedException("The workflow failed validation: " + string.Join("; ", Array.ConvertAll(errors.ToArray(), e => e.ToString())), errors);
            var instance = new WorkflowInstance(this, root, instanceId);
            return instance;
        }

        internal void OnCompleted(WorkflowCompletedEventArgs e) { var h = WorkflowCompleted; if (h != null) h(this, e); }
        internal void OnTerminated(WorkflowTerminatedEventArgs e) { var h = WorkflowTerminated; if (h != null) h(this, e); }

    }
}
