/*
 * Tests the kernel-side scheduler proxy end to end. SchedulingKernel builds a task manager, a
 * temporary folder, a kernel task queue, a scheduler that keeps its file in that folder, and a
 * proxy over the queue and scheduler. It then registers one resource with two states, whose
 * command and error-log delegates are passed through Fn to get an IntPtr, and starts the proxy.
 * The test starts synchronisation, adds a schedule, a category and a special day through the
 * scheduler, and reads them back through the proxy, while the delegates feed the Log and Commands
 * collections that Take reads from. Dispose shuts the proxy down, releases the queue, disposes the
 * manager and then deletes the folder.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Torleren.PelnoVik.Kernel;
using Torleren.PelnoVik.PlatformScheduling;
using Torleren.Platform.Scheduling;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Scheduling.Interfaces;
using Torleren.Platform.Tasks;
using Xunit;
using static PelnoVikHost.Tests.Kernel;

namespace PelnoVikHost.Tests
{
    /// <summary>
    /// The kernel's scheduling: its own kernel task queue, a scheduler on a file of its own behind
    /// the proxy, a resource with two states whose commands call the kernel.
    /// </summary>
    internal sealed unsafe class SchedulingKernel : IDisposable
    {
        public readonly TaskManager Manager = new TaskManager();
        /// <summary>
        /// A fresh folder name per instance, so two kernels never share a schedule file.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "pelnovik-" + Guid.NewGuid().ToString("N"));
        public readonly KernelTaskQueue Queue = KernelTaskQueue.Initialise("scheduling");
        public readonly IScheduler Scheduler;
        public readonly PlatformSchedulerProxy Proxy;
        /// <summary>
        /// Filled by the kernel callbacks: Log gets each error-log message, and Commands gets
        /// "resource=state" for each state command that runs.
        /// </summary>
        public readonly BlockingCollection<string> Log = new BlockingCollection<string>();
        public readonly BlockingCollection<string> Commands = new BlockingCollection<string>();

        public SchedulingKernel()
        {
            Directory.CreateDirectory(Dir);
            // The scheduler gets its own queue and a second queue named xml from the same manager,
            // and keeps its data in plant.sch inside Dir.
            Scheduler = Torleren.Platform.Scheduling.Scheduler.Create(Manager.CreateQueue("scheduler"), true, 0, Manager.CreateQueue("xml"), Path.Combine(Dir, "plant.sch"));
            Proxy = new PlatformSchedulerProxy(Queue, Scheduler);
            Proxy.SetErrorLogFunction(Fn(new ErrorLogFunction(message => Log.Add(new string(message)))));
            // One command function serves both states. It ignores drMode and records only the
            // resource and state, which is enough to tell the Idle and Run entries apart.
            IntPtr command = Fn(new StateCommandFunction((resource, state, drMode) => Commands.Add(new string(resource) + "=" + new string(state))));
            Proxy.AddResource("Plant.Line1", "line one", "Idle");
            Proxy.AddState("Plant.Line1", "Idle", "", "stopped", 0, new StateCommand(Queue, "Plant.Line1", "Idle", 0, command), null, 0, 0, 0);
            Proxy.AddState("Plant.Line1", "Run", "", "running", 0, new StateCommand(Queue, "Plant.Line1", "Run", 0, command), null, 0, 0, 0);
            Proxy.Startup();
        }

        /// <summary>
        /// Runs the task on the kernel and hands the same task back, so a caller can read its
        /// result inline, as in Run(...).Prop1.ScheduleId.
        /// </summary>
        public static T Run<T>(T task) where T : ITask
        {
            Kernel.Run(task);
            return task;
        }

        public void Dispose()
        {
            Proxy.Shutdown();
            KernelTaskQueue.Release(Queue);
            Manager.Dispose();
            // An IOException while deleting the folder is swallowed, so cleanup doesn't fail the
            // test.
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }

    public unsafe class SchedulerTests
    {
        [Fact]
        public void TheKernelDrivesTheSchedulerThroughTheProxy()
        {
            using (var kernel = new SchedulingKernel())
            {
                // Without a redundant peer, synchronisation starts switching at once.
                kernel.Proxy.StartSynchronisation(null, null, true);
                // Startup reports through the error-log function, and the initial Idle state's
                // command has run by the time Commands is read.
                Assert.Contains("Started", Take(kernel.Log));
                Assert.Equal("Plant.Line1=Idle", Take(kernel.Commands));
                long now = DateTime.Now.ToFileTime();
                // The window runs from a minute ago to an hour ahead, so the schedule is active at
                // once. FILETIME values count 100 ns ticks, the same unit as TimeSpan ticks, so
                // the offsets add directly.
                int id = SchedulingKernel.Run(kernel.Scheduler.AddSchedule("Plant.Line1", "Run", now - TimeSpan.TicksPerMinute, now + TimeSpan.TicksPerHour, "shift")).Prop1.ScheduleId;
                // The state the schedule switches to runs its entry command in the kernel.
                Assert.Equal("Plant.Line1=Run", Take(kernel.Commands));

                // A 16-byte buffer holds "Plant.Line1" (11 chars) and its terminator. A 5-byte
                // buffer can't hold the name and returns 256, the same result as an id nobody
                // added (id + 100).
                sbyte* name = stackalloc sbyte[16];
                Assert.Equal(0, kernel.Proxy.GetResourceName(id, name, 16));
                Assert.Equal("Plant.Line1", new string(name));
                Assert.Equal(256, kernel.Proxy.GetResourceName(id, name, 5));
                Assert.Equal(256, kernel.Proxy.GetResourceName(id + 100, name, 16));

                var done = new BlockingCollection<ITask>();
                // Asks for config entries on Plant.Line1 from a day before to a day after now. The
                // result arrives as a task through the done.Add callback rather than as a return
                // value.
                kernel.Proxy.GetSchedules(ScheduleEntryType.Config, true, "Plant.Line1", now - TimeSpan.TicksPerDay, now + TimeSpan.TicksPerDay, done.Add);
                var schedule = Assert.Single(((Task<GetScheduleData>)Take(done)).Prop1.ScheduleEntries);
                Assert.Equal("shift", schedule.GetfieldData("desc"));

                // AddCategory's result carries the new category id, which AddSpecialDay then files
                // the special day under.
                int category = SchedulingKernel.Run(kernel.Scheduler.AddCategory("Holidays")).Prop1.CategoryId;
                SchedulingKernel.Run(kernel.Scheduler.AddSpecialDay(category, "Founders day", new DateTime(2030, 5, 1).ToFileTime()));
                kernel.Proxy.GetCategories(true, done.Add);
                Assert.Equal("Holidays", Assert.Single(((Task<GetCategoryData>)Take(done)).Prop1.Categories).GetfieldData("name"));
                kernel.Proxy.GetSpecialDays(false, done.Add);
                Assert.Equal("Founders day", Assert.Single(((Task<GetSpecialDayData>)Take(done)).Prop1.SpecialDays).GetfieldData("name"));
                Assert.True(kernel.Proxy.GetSchedulingFileDiskTime() > 0);
                kernel.Proxy.StopSynchronisation();
            }
        }
    }
}
