/*
 * Checks that the update manager sends changes of alarmed tags to the alarm server's tran and
 * changes of trended tags to the trend server's, and that a tag with neither flag reaches neither.
 * Native listeners stand in for the Alarm1 and Trend1 servers. The data source, subscription and
 * events kernel thread run against a native IO device whose values the test changes.
 */
using System.Collections.Concurrent;
using System.Threading;
using NativeInterop;
using Torleren.PelnoVik.DSServers;
using Torleren.Platform.Tasks;
using Xunit;
using static DSServers.Tests.IOServer;
using static Torleren.Platform.PSI.Server.Tests.Host;

namespace DSServers.Tests
{
    public unsafe class UpdateManagerTests
    {
        [System.Runtime.InteropServices.DllImport("DSServers.dll")]
        private static extern int TranListen(string cluster, string server, TranCallback callback, void* inst);

        /// <summary>The far end of a kernel tran: each event item that arrives, as "tag=value".</summary>
        private static BlockingCollection<string> Listen(string server)
        {
            var items = new BlockingCollection<string>();
            // Only event items are recorded, and the delegate goes through Fn so native code can
            // keep calling it after Listen returns.
            TranCallback receive = (hTran, type, data, length, inst) =>
            {
                if (type == UpdateManager.TranEventItem)
                    items.Add(new string(((EVENT_ITEM*)data)->tagName) + "=" + new string(((EVENT_ITEM*)data)->value));
            };
            Fn(receive);
            Assert.Equal(0, TranListen("Cluster1", server, receive, null));
            return items;
        }

        private static void Expect(BlockingCollection<string> items, string item)
        {
            string next;
            // Items before the expected one, such as a tag's earlier value, are skipped, but any
            // item for Speed fails the test at once.
            do { next = Take(items); Assert.DoesNotContain("Speed", next); } while (next != item);
        }

        [Fact]
        public void AlarmedAndTrendedChangesGoToTheAlarmAndTrendServers()
        {
            IIODevice* device = Device();
            AddTag(device, "Level", ITagDefinition.DataType.dataType_Long, "10", alarmed: true);
            AddTag(device, "Flow", ITagDefinition.DataType.dataType_Long, "20", trended: true);
            AddTag(device, "Speed", ITagDefinition.DataType.dataType_Long, "30");
            ITaskQueue queue = Start("IOServer1", false);
            IODataSource dataSource = DataSource(device, "PLC1");
            Run(dataSource.Start(0));
            var alarms = Listen("Alarm1");
            var trends = Listen("Trend1");

            UpdateManager manager = UpdateManager.CreateInstance("Cluster1", "Alarm1", "", "Trend1", "", 100);
            manager.AddTags(dataSource, queue);
            Run(new Task(queue, t => manager.Subscribe()));
            var kernelTask = new Thread(() => Module1.EventsKernelTaskWrapper(7));
            kernelTask.Start();
            IODeviceSetValue(device, "Level", "80");
            IODeviceSetValue(device, "Flow", "12");
            IODeviceSetValue(device, "Speed", "5");
            Expect(alarms, "Level=80");
            Expect(trends, "Flow=12");

            Run(new Task(queue, t => manager.Unsubscribe()));
            UpdateManager.DestroyInstance();
            // The kernel thread must end within five seconds of the instance being destroyed.
            Assert.True(kernelTask.Join(5000));
            // What is left in each collection must hold no item sent to the wrong server.
            Assert.DoesNotContain(alarms, item => item.StartsWith("Flow"));
            Assert.DoesNotContain(trends, item => item.StartsWith("Level"));
        }
    }
}
