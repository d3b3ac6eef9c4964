/*
 * Checks tags held by the client itself. A LocalTagResolver gives back a LocalTag only for a
 * defined reference. The tag keeps the last value written to it. A ScalingMode attribute makes it
 * convert between engineering units and percent of its permanent range. It refuses writes beyond
 * that range unless a CheckRange attribute turns checking off.
 */
using System.Collections.Generic;
using Xunit;

namespace Torleren.Platform.PSI.Client.Tests
{
    public class LocalTagTests
    {
        /// <summary>
        /// This attribute list asks for percent scaling and is not marked required. It is shared by
        /// the tests, which only read it.
        /// </summary>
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
            // A reference that was never defined resolves to null.
            Assert.Null(resolver.ResolveTag(new TagReference("local", "Other")));
            LocalTag tag = resolver.ResolveTag(reference);

            Assert.Equal(OperationStatus.Succeeded, tag.TagWrite(TagElementName.FIELD_VQT, new PSIValue<double>(50.0), null, new List<PSIAttribute>()).GeneralStatus);
            Assert.Equal(50.0, tag.TagRead(TagElementName.FIELD_VQT, new List<PSIAttribute>()).Value.GetAsDouble(0));
            // With a range of 0 to 200, the stored 50 reads as 25 percent.
            Assert.Equal(25.0, tag.TagRead(TagElementName.FIELD_VQT, Percent).Value.GetAsDouble(0));

            // Writing 75 percent stores 150 in engineering units, as the read without attributes
            // then shows.
            Assert.Equal(OperationStatus.Succeeded, tag.TagWrite(TagElementName.FIELD_VQT, new PSIValue<double>(75.0), null, Percent).GeneralStatus);
            Assert.Equal(150.0, tag.TagRead(TagElementName.FIELD_VQT, new List<PSIAttribute>()).Value.GetAsDouble(0));
        }

        [Fact]
        public void AWriteOutsideTheRangeIsRefusedWhileCheckRangeIsOn()
        {
            var tag = new LocalTag(new TagReference("local", "Limit"), new TypeDescriptor(System.TypeCode.Double, 1), new List<TagProperty>
            {
                new TagProperty(PropertyId.PermanentRangeLow, new PSIValue<double>(0.0)),
                new TagProperty(PropertyId.PermanentRangeHigh, new PSIValue<double>(10.0)),
            });
            // Turns range checking off for the one write that passes it.
            var noCheck = new List<PSIAttribute> { new PSIAttribute(AttributeId.CheckRange, new PSIValue<bool>(false), false) };

            Assert.Equal(OperationStatus.Succeeded, tag.TagWrite(TagElementName.FIELD_VQT, new PSIValue<double>(4.0), null, new List<PSIAttribute>()).GeneralStatus);
            // 11 lies above the high limit of 10, so the write is refused and the next read still
            // gives 4.
            Assert.Equal(OperationStatus.PSIParameterOutOfRange, tag.TagWrite(TagElementName.FIELD_VQT, new PSIValue<double>(11.0), null, new List<PSIAttribute>()).GeneralStatus);
            Assert.Equal(4.0, tag.TagRead(TagElementName.FIELD_VQT, new List<PSIAttribute>()).Value.GetAsDouble(0));
            // Past the range with checking off, the value is taken but no longer good.
            Assert.Equal(OperationStatus.Succeeded, tag.TagWrite(TagElementName.FIELD_VQT, new PSIValue<double>(11.0), null, noCheck).GeneralStatus);
            TagValue value = tag.TagRead(TagElementName.FIELD_VQT, new List<PSIAttribute>());
            Assert.Equal(11.0, value.Value.GetAsDouble(0));
            Assert.NotEqual(QualityGeneral.Good, value.Quality.GeneralStatus);
        }
    }
}
