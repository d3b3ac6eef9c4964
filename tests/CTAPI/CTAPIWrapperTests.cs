using System.Linq;
using System.Text;
using JaldeMex.CTAPIWrapper;
using Xunit;

namespace CTAPI.Tests
{
    public class CTAPIWrapperTests : System.IDisposable
    {
        readonly Runtime _runtime = new Runtime();

        public void Dispose()
        {
            _runtime.Dispose();
        }

        CTAPIBackgroundWorker Started()
        {
            Assert.True(_runtime.Run(_runtime.Worker.Start(null, null, null, TorlerenDisplayMode.TorlerenMode_PelnoVik_DisplayClient)).Result);
            return _runtime.Worker;
        }

        [Fact]
        public void ReadsTheRecordsOfARuntimeTableThatMatchFilterAndCluster()
        {
            var task = _runtime.Run(Started().GetTable("EQUIP", "SCHEDULED=1", "Cluster1", "STATE", "NAME"));

            Assert.True(task.Result);
            Assert.Equal(0, task.Error);
            Assert.Equal(new[] { "Off|Site.Line1.Pump1", "On|Site.Line1.Pump2", "On|Site.Line1" }, task.Table.Select(r => string.Join("|", r.Columns)));
        }
    }
}
