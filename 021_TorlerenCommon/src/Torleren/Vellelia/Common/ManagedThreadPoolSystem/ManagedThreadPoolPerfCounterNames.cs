namespace Torleren.Vellelia.Common.ManagedThreadPoolSystem
{
    using System;

    /// <summary>
    /// Perfomance counter category and names for the managed thread pool.
    /// </summary>
    public static class ManagedThreadPoolPerfCounterNames
    {
        /// <summary>
        /// The category - should have same value as category name in installer.
        /// </summary>
        public static readonly string Category = "Vellelia Managed Thread Pool";

        /// <summary>
        /// Performance counter - number of tasks pending.
        /// </summary>
        public static readonly string PendingCount = "# of Tasks Pending";

        /// <summary>
        /// Performance counter - rate of tasks pending.
        /// </summary>
        public static readonly string PendingRate = "# of Tasks Pending / sec";

        /// <summary>
        /// Performance counter - duration of longest pending task.
        /// </summary>
        public static readonly string LongestPendingDuration = "Longest Pending Duration (ms)";

        /// <summary>
        /// Performance counter - number of tasks pending active.
        /// </summary>
        public static readonly string PendingActiveCount = "# of Tasks Pending Active";

        /// <summary>
        /// Performance counter - rate of tasks pending active.
        /// </summary>
        public static readonly string PendingActiveRate = "# of Tasks Pending Active / sec";

        /// <summary>
        /// Performance counter - number of tasks in active state.
        /// </summary>
        public static readonly string ActiveCount = "# of Tasks Executing";

        /// <summary>
        /// Performance counter - rate of tasks in active state.
        /// </summary>
        public static readonly string ActiveRate = "# of Tasks Executing / sec";

        /// <summary>
        /// Performance counter - number of aborted tasks.
        /// </summary>
        public static readonly string AbortedCount = "Total Tasks Aborted by Exception";

        /// <summary>
        /// Performance counter - number of completed tasks.
        /// </summary>
        public static readonly string CompleteCount = "Total Tasks Completed Without Exception";

        /// <summary>
        /// Performance counter - duration since longest task entered the pending active state.
        /// </summary>
        public static readonly string LongestPendingActiveDuration = "Longest Pending Active Duration (ms)";

        /// <summary>
        /// Performance counter - duration since longest active task entered the active state.
        /// </summary>
        public static readonly string LongestActiveDuration = "Longest Active Duration (ms)";
    }
}
