using System.Collections.Generic;
using Xunit;

namespace Torleren.Platform.PSI.Client.Tests
{
    public class LocalTagTests
    {
        private static readonly IList<PSIAttribute> Percent = new List<PSIAttribute> { new PSIAttribute(AttributeId.ScalingMode, new PSIValue<byte>((byte)ScalingMode.Percent), false) };

        [Fact]
        public void ALocalTagKeepsItsValueAndScalesItBetweenEngineeringUnitsAndPercent()
        {
            var resolver = new LocalTagResolver();
            var reference = new TagReference("local", "Setpoint");
            resolver.AddTags(new List<LocalTagDefinition>
            {
                new LocalTagDefinition(reference, new TypeDescriptor(System.TypeCode.Double, 1), new List<TagProperty>
                {
                    new TagProperty(PropertyId.PermanentRangeLow, new PSIValue<double>(0.0)),
                    new TagProperty(PropertyId.PermanentRangeHigh, new PSIValue<double>(200.0)),
                }),
            });
            Assert.Null(resolver.ResolveTag(new TagReference("local", "Other")));
            LocalTag tag = resolver.ResolveTag(reference);

            Assert.Equal(OperationStatus.Succeeded, tag.TagWrite(TagElementName.FIELD_VQT, new PSIValue<double>(50.0), null, new List<PSIAttribute>()).GeneralStatus);
            Assert.Equal(50.0, tag.TagRead(TagElementName.FIELD_VQT, new List<PSIAttribute>()).Value.GetAsDouble(0));
            Assert.Equal(25.0, tag.TagRead(TagElementName.FIELD_VQT, Percent).Value.GetAsDouble(0));

            Assert.Equal(OperationStatus.Succeeded, tag.TagWrite(TagElementName.FIELD_VQT, new PSIValue<double>(75.0), null, Percent).GeneralStatus);
            Assert.Equal(150.0, tag.TagRead(TagElementName.FIELD_VQT, new List<PSIAttribute>()).Value.GetAsDouble(0));
        }
    }
}
