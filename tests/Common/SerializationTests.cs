/*
 * Round-trips values through the binary and SOAP serializers, the invariant-string type converter
 * helpers and the string collection converter, and checks each value comes back equal. The
 * conversion helpers are checked against fixed inputs. A small extension at the end copies a
 * StringCollection into an array so it can be compared with a string array.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using Torleren.Common;
using Xunit;

namespace Torleren.Common.Tests
{
    public class SerializationTests
    {
        [Fact]
        public void BinaryAndSoapRoundTrip()
        {
            Hashtable table = new Hashtable { { "a", 1 }, { "b", new TimePeriod(new DateTime(2020, 1, 1), new DateTime(2020, 1, 2)) } };
            Hashtable binary = (Hashtable)Serialization.Deserialize(Serialization.Serialize(table));
            Assert.Equal(1, binary["a"]);
            // TimePeriod is compared after the round trip, so it must serialize and compare by
            // value.
            Assert.Equal(table["b"], binary["b"]);

            string soap = Serialization.SerializeSoap(table);
            Assert.Contains("SOAP-ENV:Envelope", soap);
            Hashtable fromSoap = (Hashtable)Serialization.DeserializeSoap(Serialization.SerializeSoap(new Hashtable { { "a", 1 }, { "v", new Version(1, 2) } }));
            Assert.Equal(new Version(1, 2), fromSoap["v"]);
            // An empty string is refused with an exception instead of giving null.
            Assert.Throws<ArgumentEmptyStringException>(() => Serialization.DeserializeSoap(""));
        }

        [Fact]
        public void InvariantStringsKeepFullPrecisionAndFallBackToSoap()
        {
            // The added ticks are a fraction of a second, so the invariant text must keep full
            // tick precision, not just whole seconds.
            DateTime precise = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc).AddTicks(1234567);
            string text = TypeConverterHelper.ConvertToInvariantString(precise);
            Assert.Equal(precise, TypeConverterHelper.ConvertFromInvariantString(typeof(DateTime), text));

            TimePeriod period = new TimePeriod(precise, precise.AddHours(1));
            string periodText = TypeConverterHelper.ConvertToInvariantString(period);
            // TimePeriod comes out as markup beginning with "<", the SOAP form used for it instead
            // of a plain string.
            Assert.StartsWith("<", periodText);
            Assert.Equal(period, TypeConverterHelper.ConvertFromInvariantString(typeof(TimePeriod), periodText));

            Version version = new Version(1, 2, 3);
            Assert.Equal(version, TypeConverterHelper.ConvertFromInvariantString(typeof(Version), TypeConverterHelper.ConvertToInvariantString(version)));
            // Hashtable reports no string conversion, yet the next line still round-trips it
            // through the same helpers.
            Assert.False(TypeConverterHelper.IsConvertibleToFromString(typeof(Hashtable)));
            Hashtable table = new Hashtable { { "k", "v" } };
            Assert.Equal("v", ((Hashtable)TypeConverterHelper.ConvertFromInvariantString(typeof(Hashtable), TypeConverterHelper.ConvertToInvariantString(table)))["k"]);
        }

        [Fact]
        public void UndefinedTimePeriodRoundTripsThroughItsConverter()
        {
            string text = TypeConverterHelper.ConvertToInvariantString(TimePeriod.Undefined);
            Assert.Equal(TimePeriod.Undefined, TypeConverterHelper.ConvertFromInvariantString(typeof(TimePeriod), text));
        }

        [Fact]
        public void ComparableStringCollectionEscapesItsSeparator()
        {
            ComparableStringCollection names = new ComparableStringCollection();
            // Items hold the separator, an ampersand and surrounding spaces; Split(',') giving
            // exactly three parts shows the comma inside "a,b" is escaped.
            names.AddRange(new[] { "a,b", "c&d", " e " });
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(ComparableStringCollection));
            string text = converter.ConvertToInvariantString(names);
            Assert.Equal(3, text.Split(',').Length);
            ComparableStringCollection back = (ComparableStringCollection)converter.ConvertFromInvariantString(text);
            Assert.Equal(names, back);
            // Trim(true) removes the spaces around " e " and leaves the other items as they were.
            Assert.Equal(new[] { "a,b", "c&d", "e" }, back.Trim(true).Cast());
        }

        [Fact]
        public void ConvertHelpersChangeTypesAndEnums()
        {
            Assert.Equal(12.5, ConvertHelper.ChangeType("12.5", typeof(double), CultureInfo.InvariantCulture));
            Assert.Equal(DayOfWeek.Friday, ConvertHelper.EnumFromString<DayOfWeek>("Friday"));
            Assert.Equal(42, ExtendedConvert.ChangeType("42", typeof(int)));
            Assert.True(ConvertHelper.ToBoolean(ConvertHelper.ConvertValueForStorage(true), CultureInfo.InvariantCulture));
            // The 750 milliseconds are dropped: storage text keeps whole seconds in sortable ISO
            // form.
            Assert.Equal("2010-07-03T14:05:09", ConvertHelper.ConvertValueForStorage(new DateTime(2010, 7, 3, 14, 5, 9, 750)));
            // NaN is stored as a database null.
            Assert.Equal(DBNull.Value, ConvertHelper.ConvertValueForStorage(double.NaN));
        }
    }

    internal static class StringCollectionExtensions
    {
        public static string[] Cast(this System.Collections.Specialized.StringCollection collection)
        {
            // Copies the items in order into a new array sized to Count.
            string[] items = new string[collection.Count];
            collection.CopyTo(items, 0);
            return items;
        }
    }
}
