/*
 * Three arities of an iterative task that bind a caller-supplied iterator method to
 * BaseIterativeTask, with zero, one or two typed properties. ExecuteIterator calls the stored
 * delegate with this instance, so the method reads Prop1 and Prop2 from the task it is given and
 * yields subtasks for the base class. Constructors without a property argument leave it at its
 * default value; those without a queue pass null.
 */
using System.Collections.Generic;

namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Iterative task with no properties.
    /// </summary>
    public class IterativeTask : BaseIterativeTask
    {
        IterativeTaskMethod _method;

        public IterativeTask(ITaskQueue taskQueue, IterativeTaskMethod method) : base(taskQueue)
        {
            _method = method;
        }

        public IterativeTask(IterativeTaskMethod method) : this(null, method)
        {
        }

        public override string ToString()
        {
            // Target is null for a static method and is handed to GetTaskDescription unchanged.
            return GetTaskDescription("IterativeTask", _method.Target, _method.Method);
        }

        protected override IEnumerator<ITask> ExecuteIterator()
        {
            // Each call runs the delegate anew and returns a fresh enumerator.
            return _method(this);
        }
    }

    /// <summary>
    /// Iterative task with 1 input property.
    /// </summary>
    /// <typeparam name="TProp1">type of property 1</typeparam>
    public class IterativeTask<TProp1> : BaseIterativeTask, ITask<TProp1>
    {
        IterativeTaskMethod<TProp1> _method;

        public IterativeTask(TProp1 prop1, ITaskQueue taskQueue, IterativeTaskMethod<TProp1> method)
            : base(taskQueue)
        {
            Prop1 = prop1;
            _method = method;
        }

        /// <summary>
        /// Prop1 keeps default(TProp1), e.g. null for reference types, until assigned.
        /// </summary>
        public IterativeTask(ITaskQueue taskQueue, IterativeTaskMethod<TProp1> method) : this(default(TProp1), taskQueue, method)
        {
        }

        public IterativeTask(IterativeTaskMethod<TProp1> method) : this(null, method)
        {
        }

        public TProp1 Prop1
        {
            get;
            set;
        }

        public override string ToString()
        {
            return GetTaskDescription("IterativeTask", _method.Target, _method.Method);
        }

        protected override IEnumerator<ITask> ExecuteIterator()
        {
            return _method(this);
        }
    }

    /// <summary>
    /// Iterative task with 2 input properties.
    /// </summary>
    /// <typeparam name="TProp1">type of property 1</typeparam>
    /// <typeparam name="TProp2">type of property 2</typeparam>
    public class IterativeTask<TProp1, TProp2> : BaseIterativeTask, ITask<TProp1, TProp2>
    {
        IterativeTaskMethod<TProp1, TProp2> _method;

        public IterativeTask(TProp1 prop1, TProp2 prop2, ITaskQueue taskQueue, IterativeTaskMethod<TProp1, TProp2> method)
            : base(taskQueue)
        {
            Prop1 = prop1;
            Prop2 = prop2;
            _method = method;
        }

        /// <summary>
        /// Leaves Prop2 at default(TProp2).
        /// </summary>
        public IterativeTask(TProp1 prop1, ITaskQueue taskQueue, IterativeTaskMethod<TProp1, TProp2> method) : this(prop1, default(TProp2), taskQueue, method)
        {
        }

        public IterativeTask(ITaskQueue taskQueue, IterativeTaskMethod<TProp1, TProp2> method) : this(default(TProp1), taskQueue, method)
        {
        }

        /// <summary>
        /// Passes a null queue and leaves both properties at their defaults.
        /// </summary>
        public IterativeTask(IterativeTaskMethod<TProp1, TProp2> method) : this(null, method)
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
            return GetTaskDescription("IterativeTask", _method.Target, _method.Method);
        }

        protected override IEnumerator<ITask> ExecuteIterator()
        {
            return _method(this);
        }
    }
}
