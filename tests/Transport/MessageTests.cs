/*
 * Checks two serialization rules of platform messages directly against a BinaryWriter. Both
 * TranEncapsulationMessage classes refuse data too long for a 16-bit length at VERSION_V700_REV_0
 * but accept it at VERSION_V720_REV_0. PeerValidation's Size matches what its Serialize writes.
 */
using System;
using System.IO;
using Torleren.PelnoVik.PlatformMessages;
using Torleren.Platform.Transport;
using Xunit;

namespace Torleren.Transport.Tests
{
    public class MessageTests
    {
        [Fact]
        public void TranEncapsulationRefusesDataTooLongForTheSixteenBitLengthOfOldPeers()
        {
            // 32768 bytes, one more than short.MaxValue.
            var data = new byte[short.MaxValue + 1];
            var platform = new TranEncapsulationMessage { Type = 1, Length = data.Length, Data = data };
            var message = new Torleren.Platform.Net.Message.TranEncapsulationMessage { Type = 1, Length = data.Length, Data = data };
            using (var writer = new BinaryWriter(new MemoryStream()))
            {
                Assert.Throws<InvalidOperationException>(() => platform.Serialize(writer, ProductVersion.VERSION_V700_REV_0));
                Assert.Throws<InvalidOperationException>(() => message.Serialize(writer, ProductVersion.VERSION_V700_REV_0));
                // At the newer version each writes six bytes on top of the data: 2 + 4 + 32768 =
                // 32774.
                Assert.Equal(2 + 4 + data.Length, platform.Serialize(writer, ProductVersion.VERSION_V720_REV_0));
                Assert.Equal(2 + 4 + data.Length, message.Serialize(writer, ProductVersion.VERSION_V720_REV_0));
            }
        }

        [Fact]
        public void PeerValidationSizeIsWhatItWrites()
        {
            // Names longer than 127 bytes take a two-byte length prefix on the wire.
            var validation = new PeerValidation(default(LogicalUnitID), new string('d', 200), "IODév");
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // Serialize's return value, the stream's length and Size must all agree.
                int written = validation.Serialize(writer, ProductVersion.VERSION_V830_REV_0);
                Assert.Equal(stream.Length, written);
                Assert.Equal(written, validation.Size(ProductVersion.VERSION_V830_REV_0));
            }
        }
    }
}
