/*
 * Checks the typed values carried in tag values. Each value wrapped in a TagValue goes through the
 * binary form of one message version and comes back equal, with every byte count in agreement. A
 * null device status survives the same trip. Values parse by culture and convert between types,
 * arrays compare element by element, and raw bytes rebuild the same value from a type code.
 */
using System;
using System.Globalization;
using System.IO;
using Torleren.Platform.Transport;
using Xunit;

namespace Torleren.Platform.PSI.Tests
{
    public class ValueTests
    {
        /// <summary>
        /// Writes, rewinds and reads. Size, the count Serialize returns, the stream length and the
        /// count Deserialize returns must all be equal, so a value that writes or reads a different
        /// amount than Size reports fails here.
        /// </summary>
        private static TagValue RoundTrip(TagValue value)
        {
            var stream = new MemoryStream();
            var bw = new BinaryWriter(stream);
            int written = value.Serialize(bw, MessageVersion.V830_REV_0);
            Assert.Equal(value.Size(MessageVersion.V830_REV_0), written);
            Assert.Equal(stream.Length, written);
            stream.Position = 0;
            var back = new TagValue();
            Assert.Equal(written, back.Deserialize(new BinaryReader(stream), MessageVersion.V830_REV_0));
            return back;
        }

        /// <summary>
        /// Covers each scalar and array kind once, with edge values such as ulong.MaxValue, a
        /// non-ASCII character, an empty string element and UTC times. The property builds a new
        /// set each time it is read.
        /// </summary>
        public static TheoryData<IPSIValue> Values => new TheoryData<IPSIValue>
        {
            new PSIValue<bool>(true),
            new PSIValue<short>(-1234),
            new PSIValue<ulong>(ulong.MaxValue),
            new PSIValue<double>(2.5),
            new PSIValue<decimal>(12.34m),
            new PSIValue<char>('x'),
            new PSIValue<string>("Tank level \u00e9"),
            new PSIValue<DateTime>(new DateTime(2026, 12, 13, 10, 0, 0, DateTimeKind.Utc)),
            new PSIValueArray<int>(new[] { 1, -2, 3 }),
            new PSIValueArray<float>(new[] { 1.5f, 2.5f }),
            new PSIValueArray<string>(new[] { "a", "", "long text" }),
            new PSIValueArray<DateTime>(new[] { new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc) }),
        };

        [Theory]
        [MemberData(nameof(Values))]
        public void TypedValuesRoundTripThroughTheWireFormat(IPSIValue value)
        {
            // Good quality and a fixed timestamp of 42 keep the rest of the TagValue the same, so
            // only the value varies between cases.
            var tagValue = new TagValue(value, Quality.GoodGeneral, 42);
            TagValue back = RoundTrip(tagValue);

            // Type code and array flag are checked apart from Equals, so a value that comes back
            // as another type or shape fails on a check that names the difference.
            Assert.Equal(value.TypeInformation, back.Value.TypeInformation);
            Assert.Equal(value.IsArray, back.Value.IsArray);
            Assert.Equal(value, back.Value);
            Assert.Equal(tagValue, back);
        }

        [Fact]
        public void MissingValueRoundTripsAsNull()
        {
            // The device status is null, and reading it back must give null again.
            var status = new TagWriteStatus(OperationStatus.FailedCommBad, null, true);
            var stream = new MemoryStream();
            int written = status.Serialize(new BinaryWriter(stream), MessageVersion.V830_REV_0);
            Assert.Equal(status.Size(MessageVersion.V830_REV_0), written);
            stream.Position = 0;
            var back = new TagWriteStatus();
            back.Deserialize(new BinaryReader(stream), MessageVersion.V830_REV_0);
            Assert.Null(back.DeviceStatus);
            Assert.Equal(OperationStatus.FailedCommBad, back.GeneralStatus);
        }

        [Fact]
        public void ValuesParseAndConvertBetweenTypes()
        {
            // German culture reads the comma as the decimal separator, so "1,5" parses to 1.5.
            IPSIValue parsed = IPSIValue.ParsePSIValue(TypeCode.Double, "1,5", new CultureInfo("de-DE"));
            Assert.Equal(1.5, parsed.GetAsDouble(0));

            // Converts a string value into an Int32 value, so "7" becomes 7.
            IPSIValue asInt = IPSIValue.CreatePSIValue(TypeCode.Int32, new PSIValue<string>("7"));
            Assert.Equal(TypeCode.Int32, asInt.TypeInformation);
            Assert.Equal(7L, asInt.ToInt64(null));
            // 65 stored as UInt16 converts to the character 'A'.
            Assert.Equal('A', IPSIValue.CreatePSIValue(TypeCode.UInt16, (IConvertible)65).ToChar(null));

            // Creates three Int16 elements, each set to 9.
            IPSIValue array = IPSIValue.CreatePSIValueArray(TypeCode.Int16, 3, (IConvertible)9);
            // Sets index 1 to 4 in a new array, and the next check shows the original still reads
            // 9,9,9.
            IPSIValue updated = IPSIValue.CreatePSIValueArray(array, new[] { 1 }, new PSIValue<int>(4));
            Assert.Equal("9,4,9", updated.ToString());
            Assert.Equal("9,9,9", array.ToString());
            // A three-element array cannot convert to a single Int64.
            Assert.Throws<InvalidCastException>(() => updated.ToInt64(null));

            // Converts each element to Double, so index 1 gives 4.0.
            IPSIValue widened = IPSIValue.CreatePSIValueArray(TypeCode.Double, updated);
            Assert.Equal(4.0, widened.GetAsDouble(1));
        }

        [Fact]
        public void ArraysCompareElementByElement()
        {
            var a = new PSIValueArray<int>(new[] { 1, 2, 3 });
            Assert.True(a.Equals(new PSIValueArray<int>(new[] { 1, 2, 3 })));
            Assert.False(a.Equals(new PSIValueArray<int>(new[] { 1, 2 })));
            // The first differing element decides before length: at index 1, 2 < 3, so a is less
            // even though it is longer.
            Assert.True(a.CompareTo(new PSIValueArray<int>(new[] { 1, 3 })) < 0);
            // When {1,2} is a prefix of a, the longer array is greater.
            Assert.True(a.CompareTo(new PSIValueArray<int>(new[] { 1, 2 })) > 0);
            // Any array compares greater than null.
            Assert.True(a.CompareTo(null) > 0);
        }

        [Fact]
        public void RawBytesReadBackAsTheSameValue()
        {
            var strings = new PSIValueArray<string>(new[] { "ab", "c" });
            // These static factories go by the type code passed, not by the int type argument, so
            // here they rebuild a string array from its bytes.
            Assert.Equal(strings, PSIValueArray<int>.CreateArray(TypeCode.String, strings.GetAsBytes()));
            var number = new PSIValue<decimal>(-3.25m);
            Assert.Equal(number, PSIValue<int>.CreateValueObject(TypeCode.Decimal, number.GetAsBytes()));
            var counts = new PSIValueArray<uint>(new uint[] { 1, 2, 3 });
            Assert.Equal(counts, PSIValueArray<int>.CreateArray(TypeCode.UInt32, counts.GetAsBytes()));
            var letters = new PSIValueArray<char>(new[] { 'a', 'b', 'c' });
            Assert.Equal(letters, PSIValueArray<int>.CreateArray(TypeCode.Char, letters.GetAsBytes()));
        }
    }
}
