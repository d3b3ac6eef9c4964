using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JaldeMex.CTAPIWrapper;
using JaldeMex.TimeSchedulerControls;
using JaldeMex.TimeSchedulerControls.DataModels;
using Xunit;

namespace CTAPI.Tests
{
    public class ResourceTreeTests : IDisposable
    {
        readonly Runtime _runtime = new Runtime();
        readonly ResourceTree _tree;
        readonly List<List<SchedulerResource>> _trees = new List<List<SchedulerResource>>();
        readonly SemaphoreSlim _treeBuilt = new SemaphoreSlim(0);
        readonly TaskCompletionSource<List<string>> _clusters = new TaskCompletionSource<List<string>>();

        public ResourceTreeTests()
        {
            // As the scheduler screen starts it: CTAPI first, then the pollers, then the cluster.
            _tree = new ResourceTree(_runtime.Worker, _runtime.CallbackQueue);
            _tree.ResourceTreeChanged += root => { lock (_trees) _trees.Add(root); _treeBuilt.Release(); };
            _tree.StartCTAPI(TorlerenDisplayMode.TorlerenMode_PelnoVik_DisplayClient);
            _tree.StartRDBMemoryTimeAndSchedulingDiskTimeChecking();
            _tree.StartGetUserInfo();
            _tree.StartGetClusters(clusters => _clusters.TrySetResult(clusters));
        }

        public void Dispose()
        {
            _tree.Dispose();
            _runtime.Dispose();
        }

        static T Wait<T>(Action<Action<T>> call)
        {
            T result = default(T);
            var done = new ManualResetEventSlim();
            call(r => { result = r; done.Set(); });
            Assert.True(done.Wait(10000), "no answer");
            return result;
        }

        static string Show(IEnumerable<SchedulerResource> nodes)
        {
            return string.Join(",", nodes.Select(n => n.Name + (n.IsVirtual ? "*" : "") + (n.Children.Any() ? "(" + Show(n.Children) + ")" : "")));
        }

        [Fact]
        public void BuildsTheResourceTreeOfTheScheduledEquipmentOfTheCluster()
        {
            _tree.SetCluster("Cluster1");

            Assert.True(_treeBuilt.Wait(10000));
            Assert.Equal("Site*(Line1(Pump1,Pump2))", Show(_trees[0]));
            Assert.True(_clusters.Task.Wait(10000));
            Assert.Equal(new[] { "Cluster1", "Cluster2" }, _clusters.Task.Result);
            Assert.InRange(_tree.RDBMemTime, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
        }
    }
}
