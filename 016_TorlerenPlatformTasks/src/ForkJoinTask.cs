/*
 * Three arities of a fork-join task that binds a caller-supplied iterator method to
 * BaseForkJoinTask, carrying zero, one or two typed properties. The method reads those properties
 * through the task it is handed. Each ExecuteIterator calls the stored delegate with this instance
 * and returns its enumerator of subtasks; what happens to the subtasks is left to the base class.
 * Shorter constructors chain to the longest, filling omitted properties with default values and
 * the queue with null.
 */
using System.Collections.Generic;

namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Fork join iterative task with no properties.
    /// </summary>
    public class ForkJoinTask : BaseForkJoinTask
    {
        ForkJoinTaskMethod _method;

        public ForkJoinTask(ITaskQueue taskQueue, ForkJoinTaskMethod method)
            : base(taskQueue)
        {
            _method = method;
        }

        public ForkJoinTask(ForkJoinTaskMethod method) : this(null, method)
        {
        }

        public override string ToString()
        {
            // Target is null when the method is static; GetTaskDescription receives it as is.
            return GetTaskDescription("ForkJoinTask", _method.Target, _method.Method);
        }

        protected override IEnumerator<ITask> ExecuteIterator()
        {
            // The delegate is invoked again on each call, so every call gets a new enumerator. The
            // method reads the property values as they stand when it runs.
            return _method(this);
        }
    }

    /// <summary>
    /// Fork join task with 1 input property.
    /// </summary>
    /// <typeparam name="TProp1">type of property 1</typeparam>
    public class ForkJoinTask<TProp1> : BaseForkJoinTask, ITask<TProp1>
    {
        ForkJoinTaskMethod<TProp1> _method;

        public ForkJoinTask(TProp1 prop1, ITaskQueue taskQueue, ForkJoinTaskMethod<TProp1> method)
            : base(taskQueue)
        {
            Prop1 = prop1;
            _method = method;
        }

        /// <summary>
        /// Prop1 starts as default(TProp1), e.g. 0 or null, until it is set through the property.
        /// </summary>
        public ForkJoinTask(ITaskQueue taskQueue, ForkJoinTaskMethod<TProp1> method) : this(default(TProp1), taskQueue, method)
        {
        }

        public ForkJoinTask(ForkJoinTaskMethod<TProp1> method) : this(null, method)
        {
        }

        public TProp1 Prop1 
        {
            get;
            set;
        }

        public override string ToString()
        {
            return GetTaskDescription("ForkJoinTask", _method.Target, _method.Method);
        }

        protected override IEnumerator<ITask> ExecuteIterator()
        {
            return _method(this);
        }
    }

    /// <summary>
    /// Fork join iterative task with 2 input properties.
    /// </summary>
    /// <typeparam name="TProp1">type of property 1</typeparam>
    /// <typeparam name="TProp2">type of property 2</typeparam>
    public class ForkJoinTask<TProp1, TProp2> : BaseForkJoinTask, ITask<TProp1, TProp2>
    {
        ForkJoinTaskMethod<TProp1, TProp2> _method;

        public ForkJoinTask(TProp1 prop1, TProp2 prop2, ITaskQueue taskQueue, ForkJoinTaskMethod<TProp1, TProp2> method)
            : base(taskQueue)
        {
            Prop1 = prop1;
            Prop2 = prop2;
            _method = method;
        }

        /// <summary>
        /// Leaves Prop2 at default(TProp2).
        /// </summary>
        public ForkJoinTask(TProp1 prop1, ITaskQueue taskQueue, ForkJoinTaskMethod<TProp1, TProp2> method) : this(prop1, default(TProp2), taskQueue, method)
        {
        }

        /// <summary>
        /// Both properties start at their defaults.
        /// </summary>
        public ForkJoinTask(ITaskQueue taskQueue, ForkJoinTaskMethod<TProp1, TProp2> method) : this(default(TProp1), taskQueue, method)
        {
        }

        public ForkJoinTask(ForkJoinTaskMethod<TProp1, TProp2> method) : this(null, method)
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
            return GetTaskDescription("ForkJoinTask", _method.Target, _method.Method);
        }

        protected override IEnumerator<ITask> ExecuteIterator()
        {
            return _method(this);
        }
    }
}
