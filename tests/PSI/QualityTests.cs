/*
 * Checks the transport's status and value types. Tag values must survive an XmlSerializer round
 * trip. A Quality and a SubscriptionQuality each pack their parts into one number that rebuilds an
 * equal value. Attributes report their setting or a default and write as many bytes as Size
 * reports. Tag references compare and hash without regard to case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Torleren.Platform.Transport;
using Xunit;

namespace Torleren.Platform.PSI.Tests
{
    public class QualityTests
    {
        /// <summary>
        /// Writes the value to a string and reads it back with the same serializer, so any part the
        /// XML form drops or changes makes the result unequal.
        /// </summary>
        private static TagValue XmlRoundTrip(TagValue value)
        {
            var serializer = new XmlSerializer(typeof(TagValue));
            var writer = new StringWriter();
            serializer.Serialize(writer, value);
            return (TagValue)serializer.Deserialize(new StringReader(writer.ToString()));
        }

        [Fact]
        public void TagValueRoundTripsThroughItsXmlForm()
        {
            // Sets every part of the quality, including the override flag, so a part lost in the
            // XML form shows up as inequality.
            var quality = new Quality(QualityGeneral.Uncertain, (ushort)QualitySubstatusUncertain.EngUnitsExceeded, QualityLimit.AboveHigh);
            quality.IsOverride = true;
            var scalar = new TagValue(new PSIValue<double>(-12.5), quality, 100, 90, 80);
            Assert.Equal(scalar, XmlRoundTrip(scalar));

            // The elements include a space, XML markup characters and an empty string, which tests
            // escaping and empty text; only the values are compared for this one.
            var texts = new TagValue(new PSIValueArray<string>(new[] { "a b", "<x&y>", "" }), Quality.GoodGeneral, 5);
            TagValue back = XmlRoundTrip(texts);
            Assert.Equal(texts.Value, back.Value);
        }

        [Fact]
        public void QualityPacksItsPartsIntoOneNumber()
        {
            // Bad general status, comm-failure substatus, a below-low limit, data source error
            // code 77 and the control-inhibit flag all have to come back from QualityValue alone.
            var quality = new Quality(QualityGeneral.Bad, (ushort)QualitySubstatusBad.CommFailure, QualityLimit.BelowLow, 77);
            quality.IsControlInhibit = true;
            var back = new Quality(quality.QualityValue);

            Assert.Equal(quality, back);
            Assert.Equal(QualityGeneral.Bad, back.GeneralStatus);
            Assert.Equal((byte)QualitySubstatusBad.CommFailure, back.Substatus);
            // The limit set as BelowLow reads back as LowerLimit.
            Assert.Equal(QualityLimit.LowerLimit, back.LimitStatus);
            Assert.Equal(77u, back.DatasourceErrorCode);
            Assert.True(back.IsControlInhibit);
            Assert.False(back.IsOverride);
            // The tag status follows from the control-inhibit flag set before packing.
            Assert.Equal(TagStatus.TagUnderControl, back.TagStatus);
        }

        [Fact]
        public void AttributesGiveTheirSettingsOrTheDefaults()
        {
            var attributes = new List<PSIAttribute>
            {
                new PSIAttribute(AttributeId.ScalingMode, new PSIValue<byte>((byte)ScalingMode.Percent), true),
            };
            Assert.Equal(ScalingMode.Percent, PSIAttribute.GetScalingMode(attributes));
            // With no scaling attribute in the list, the scaling mode defaults to Scaled.
            Assert.Equal(ScalingMode.Scaled, PSIAttribute.GetScalingMode(new List<PSIAttribute>()));

            var stream = new MemoryStream();
            // Serialize returns the count of bytes it wrote, and that count must equal Size for
            // the same message version.
            int written = attributes[0].Serialize(new BinaryWriter(stream), MessageVersion.V830_REV_0);
            Assert.Equal(attributes[0].Size(MessageVersion.V830_REV_0), written);
            // Rewinds so that Deserialize starts at the first written byte.
            stream.Position = 0;
            var back = new PSIAttribute();
            back.Deserialize(new BinaryReader(stream), MessageVersion.V830_REV_0);
            Assert.Equal(AttributeId.ScalingMode, back.Id);
            // The third constructor argument, true here, comes back as Required.
            Assert.True(back.Required);
            Assert.Equal(attributes[0].Value, back.Value);
        }

        [Fact]
        public void SubscriptionQualityTravelsAsOneNumber()
        {
            var error = new SubscriptionQuality(SubscriptionQualityGeneral.Bad, (byte)SubscriptionQualitySubstatusError.TagNotResolved);
            // Rebuilds the quality from its combined number alone.
            var back = new SubscriptionQuality(error.Combined);
            Assert.Equal(error, back);
            // The general part built as Bad reads back equal to Error.
            Assert.Equal(SubscriptionQualityGeneral.Error, back.General);
            Assert.NotEqual(SubscriptionQuality.Subscribed, SubscriptionQuality.Subscribing);
        }

        [Fact]
        public void TagReferencesMatchWithoutRegardToCase()
        {
            var map = new Dictionary<TagReference, int> { { new TagReference("Cluster1", "Pump1.Speed"), 1 } };
            // The lookup succeeds with the case changed in both cluster and tag name, so equality
            // and the hash code both ignore case.
            Assert.True(map.ContainsKey(new TagReference("CLUSTER1", "pump1.speed")));
            // A reference without a cluster name does not match one that has it, even with the
            // same tag name.
            Assert.False(map.ContainsKey(new TagReference("Pump1.Speed")));
            Assert.False(new TagReference("Pump1.Speed").HasClusterName);
            // ToString joins the cluster name and the tag name with a dot.
            Assert.Equal("Cluster1.Pump1.Speed", new TagReference("Cluster1", "Pump1.Speed").ToString());
        }
    }
}
