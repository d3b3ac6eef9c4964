/*
 * Three arities of a single-shot task on BaseManualCompletionTask that run a caller-supplied
 * method with this instance as its argument, carrying zero, one or two typed properties.
 * ExecuteTask invokes the method; when HandleExecuteException is true, any exception is stored in
 * the Exception property rather than propagated. The Enqueue overloads set the properties on this
 * instance and queue it. CloneAndEnqueue instead builds a separate instance with the same queue
 * and method, leaving the original's properties alone.
 */
using System;

namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Task with no properties.
    /// </summary>
    public class Task : BaseManualCompletionTask
    {
        TaskMethod _method;

        public Task(ITaskQueue taskQueue, TaskMethod method) 
            : base(taskQueue)
        {
            _method = method;
        }

        public Task(TaskMethod method) : this(null, method)
        {
        }

        public override string ToString()
        {
            return GetTaskDescription("Task", _method.Target, _method.Method);
        }

        public void CloneAndEnqueue()
        {
            // The clone receives only the queue and method; other settings on this instance, such
            // as HandleExecuteException, are not copied here.
            new Task(TaskQueue, _method).Enqueue();
        }

        protected override void ExecuteTask()
        {
            // When true, a method that throws is recorded in Exception and ExecuteTask returns
            // normally; when false, the exception leaves ExecuteTask to its caller in the base
            // class.
            if (HandleExecuteException)
            {
                try
                {
                    _method(this);
                }
                catch (Exception ex)
                {
                    Exception = ex;
                }
            }
            else
            {
                _method(this);
            }
        }
    }

    /// <summary>
    /// Task with 1 input property.
    /// </summary>
    /// <typeparam name="TProp1">type of property 1</typeparam>
    public class Task<TProp1> : BaseManualCompletionTask, ITask<TProp1>
    {
        TaskMethod<TProp1> _method;

        public Task(TProp1 prop1, ITaskQueue taskQueue, TaskMethod<TProp1> method)
            : base(taskQueue)
        {
            Prop1 = prop1;
            _method = method;
        }

        public Task(ITaskQueue taskQueue, TaskMethod<TProp1> method) : this(default(TProp1), taskQueue, method)
        {
        }

        public Task(TaskMethod<TProp1> method) : this(null, method)
        {
        }

        public TProp1 Prop1
        {
            get;
            set;
        }

        public override string ToString()
        {
            return GetTaskDescription("Task", _method.Target, _method.Method);
        }

        public void Enqueue(TProp1 prop1)
        {
            // Changes Prop1 on this same instance, which the method reads only when it runs.
            Prop1 = prop1;
            Enqueue();
        }

        public void CloneAndEnqueue(TProp1 prop1)
        {
            // Unlike Enqueue(prop1), builds a new task, so several values can be pending at once
            // without overwriting each other.
            new Task<TProp1>(prop1, TaskQueue, _method).Enqueue();
        }

        protected override void ExecuteTask()
        {
            if (HandleExecuteException)
            {
                try
                {
                    _method(this);
                }
                catch (Exception ex)
                {
                    Exception = ex;
                }
            }
            else
            {
                _method(this);
            }
        }
    }

    /// <summary>
    /// Task with 2 input properties.
    /// </summary>
    /// <typeparam name="TProp1">type of property 1</typeparam>
    /// <typeparam name="TProp2">type of property 2</typeparam>
    public class Task<TProp1, TProp2> : BaseManualCompletionTask, ITask<TProp1, TProp2>
    {
        TaskMethod<TProp1, TProp2> _method;

        public Task(TProp1 prop1, TProp2 prop2, ITaskQueue taskQueue, TaskMethod<TProp1, TProp2> method)
            : base(taskQueue)
        {
            Prop1 = prop1;
            Prop2 = prop2;
            _method = method;
        }

        public Task(TProp1 prop1, ITaskQueue taskQueue, TaskMethod<TProp1, TProp2> method) : this(prop1, default(TProp2), taskQueue, method)
        {
        }

        /// <summary>
        /// Both properties start at their defaults.
        /// </summary>
        public Task(ITaskQueue taskQueue, TaskMethod<TProp1, TProp2> method) : this(default(TProp1),  taskQueue, method)
        {
        }

        public Task(TaskMethod<TProp1, TProp2> method) : this(null, method)
        {
        }

        public TProp1 Prop1
        {
            get;
            set;
        }

        public TProp2 Prop2
        {
            get;
            set;
        }

        public override string ToString()
        {
            return GetTaskDescription("Task", _method.Target, _method.Method);
        }

        public void Enqueue(TProp1 prop1, TProp2 prop2)
        {
            // Sets both properties, then queues this instance.
            Prop1 = prop1;
            Prop2 = prop2;
            Enqueue();
        }

        public void CloneAndEnqueue(TProp1 prop1, TProp2 prop2)
        {
            // Each call produces an independent task carrying its own pair of values.
            new Task<TProp1, TProp2>(prop1, prop2, TaskQueue, _method).Enqueue();
        }

        protected override void ExecuteTask()
        {
            if (HandleExecuteException)
            {
                try
                {
                    _method(this);
                }
                catch (Exception ex)
                {
                    Exception = ex;
                }
            }
            else
            {
                _method(this);
            }
        }
    }
}
