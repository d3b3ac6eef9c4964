/*
 * Defines the managed thread pool's single-instance performance counter category with eleven
 * counters, and creates it in one of two ways. The constructor wraps the definitions in a
 * PerformanceCounterInstaller for installer tooling to run. InstallCategory creates the category
 * directly at run time when it is missing. Both paths take their counters from CreateCounterData,
 * so they produce the same category.
 */
namespace Torleren.Vellelia.Common.ManagedThreadPoolSystem
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.Diagnostics;

    /// <summary>
    /// Installs the performance counter category of the <see cref="ManagedThreadPool"/>.
    /// </summary>
    [RunInstaller(true)]
    public class ManagedThreadPoolPerfCounterInstaller : Installer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManagedThreadPoolPerfCounterInstaller"/> class.
        /// </summary>
        public ManagedThreadPoolPerfCounterInstaller()
        {
            PerformanceCounterInstaller installer = new PerformanceCounterInstaller();
            // The category's help text is the same string as its name.
            installer.CategoryName = installer.CategoryHelp = ManagedThreadPoolPerfCounterNames.Category;
            // Single-instance counters carry no instance names. This must match the type that
            // InstallCategory passes, so both paths build the same category.
            installer.CategoryType = PerformanceCounterCategoryType.SingleInstance;
            // CreateCounterData builds a new array on each call, so this installer shares no
            // CounterCreationData objects with InstallCategory.
            installer.Counters.AddRange(CreateCounterData());
            // Because the class is marked RunInstaller(true), installer tooling finds it and runs
            // every installer in this collection.
            Installers.Add(installer);
        }

        /// <summary>
        /// Creates the category in this process's view of the system when it is not installed, as
        /// the installer would have done. The pool calls it before it opens its counters.
        /// </summary>
        /// <returns>Always true.</returns>
        public static bool InstallCategory()
        {
            // PerformanceCounterCategory.Create throws when the category already exists, so an
            // existing category is left as it is, even if its counters differ from
            // CreateCounterData.
            if (!PerformanceCounterCategory.Exists(ManagedThreadPoolPerfCounterNames.Category))
            {
                PerformanceCounterCategory.Create(ManagedThreadPoolPerfCounterNames.Category, ManagedThreadPoolPerfCounterNames.Category,
                    PerformanceCounterCategoryType.SingleInstance, new CounterCreationDataCollection(CreateCounterData()));
            }
            // The result is true whether the category was created here or already existed.
            return true;
        }

        private static CounterCreationData[] CreateCounterData()
        {
            // The eleven counters fall into three kinds. Counts are 32-bit NumberOfItems32, rates
            // are RateOfCountsPerSecond32, and durations and running totals are 64-bit
            // NumberOfItems64.
            return new CounterCreationData[]
            {
                new CounterCreationData(ManagedThreadPoolPerfCounterNames.PendingCount, "Number of tasks pending.", PerformanceCounterType.NumberOfItems32),
                new CounterCreationData(ManagedThreadPoolPerfCounterNames.PendingRate, "Rate of tasks pending.", PerformanceCounterType.RateOfCountsPerSecond32),
                new CounterCreationData(ManagedThreadPoolPerfCounterNames.LongestPendingDuration, "Duration of the longest pending task.", PerformanceCounterType.NumberOfItems64),
                new CounterCreationData(ManagedThreadPoolPerfCounterNames.PendingActiveCount, "Number of tasks pending active.", PerformanceCounterType.NumberOfItems32),
                new CounterCreationData(ManagedThreadPoolPerfCounterNames.PendingActiveRate, "Rate of tasks pending active.", PerformanceCounterType.RateOfCountsPerSecond32),
                new CounterCreationData(ManagedThreadPoolPerfCounterNames.LongestPendingActiveDuration, "Duration of the longest pending active task.", PerformanceCounterType.NumberOfItems64),
                new CounterCreationData(ManagedThreadPoolPerfCounterNames.ActiveCount, "Number of tasks executing.", PerformanceCounterType.NumberOfItems32),
                new CounterCreationData(ManagedThreadPoolPerfCounterNames.ActiveRate, "Rate of tasks executing.", PerformanceCounterType.RateOfCountsPerSecond32),
                new CounterCreationData(ManagedThreadPoolPerfCounterNames.LongestActiveDuration, "Duration of the longest executing task.", PerformanceCounterType.NumberOfItems64),
                new CounterCreationData(ManagedThreadPoolPerfCounterNames.AbortedCount, "Total tasks aborted by an exception.", PerformanceCounterType.NumberOfItems64),
                new CounterCreationData(ManagedThreadPoolPerfCounterNames.CompleteCount, "Total tasks completed without an exception.", PerformanceCounterType.NumberOfItems64)
            };
        }
    }
}
