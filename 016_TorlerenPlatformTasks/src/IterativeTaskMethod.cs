/*
 * Delegates for iterative task bodies: each gets its parent task and yields ITasks one at a time,
 * as DiagnosticTable.GetRecordsTask does.
 */
using System.Collections;
using System.Collections.Generic;

namespace Torleren.Platform.Tasks
{
    public delegate IEnumerator<ITask> IterativeTaskMethod(IterativeTask parentTask);

    public delegate IEnumerator<ITask> IterativeTaskMethod<TProp1>(IterativeTask<TProp1> parentTask);

    public delegate IEnumerator<ITask> IterativeTaskMethod<TProp1, TProp2>(IterativeTask<TProp1, TProp2> parentTask);
}
