using System.Collections.Concurrent;
using System.Collections.Generic;
using Torleren.Platform.Tasks;
using Xunit;
using static Torleren.Platform.PSI.Client.Tests.PsiLoopback;

namespace Torleren.Platform.PSI.Client.Tests
{
    public class RemoteTagTests
    {
        [Fact]
        public void ResolvesATagOfTheClusterAndMarksAnUnknownOneInvalid()
        {
            using (var loop = new PsiLoopback())
            {
                loop.DataSource.Add("Pump1.Speed", 12.5);
                var statuses = new BlockingCollection<RemoteTagStatus>();
                var known = new RemoteTagProxy(loop.UserQueue, new TagReference("plant", "Pump1.Speed"), loop.Client);
                known.StatusChanged += tag => statuses.Add(tag.Status);
                known.Resolve();
                while (Take(statuses) != RemoteTagStatus.ResolvedOnline) { }
                Assert.Equal(System.TypeCode.Double, known.DataType.ValueType);

                var unknownStatuses = new BlockingCollection<RemoteTagStatus>();
                var unknown = new RemoteTagProxy(loop.UserQueue, new TagReference("plant", "Nope"), loop.Client);
                unknown.StatusChanged += tag => unknownStatuses.Add(tag.Status);
                unknown.Resolve();
                while (Take(unknownStatuses) != RemoteTagStatus.Unresolved) { }
                var read = unknown.TagRead(TagElementName.FIELD_VQT, new List<PSIAttribute>());
                Run(read);
                Assert.Equal(Quality.BadInvalidTag, read.Prop1.Quality);
            }
        }
    }
}
