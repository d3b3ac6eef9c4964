/*
 * Delegates for fork-join task bodies: each gets its parent task, with zero, one or two typed
 * properties, and returns an ITask enumerator.
 */
using System.Collections;
using System.Collections.Generic;

namespace Torleren.Platform.Tasks
{
    public delegate IEnumerator<ITask> ForkJoinTaskMethod(ForkJoinTask parentTask);

    public delegate IEnumerator<ITask> ForkJoinTaskMethod<TProp1>(ForkJoinTask<TProp1> parentTask);

    public delegate IEnumerator<ITask> ForkJoinTaskMethod<TProp1, TProp2>(ForkJoinTask<TProp1, TProp2> parentTask);
}
