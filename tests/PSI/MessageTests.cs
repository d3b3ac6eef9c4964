/*
 * Tests PSI V1 messages against their wire format at MessageVersion.V830_REV_0. Each message in
 * the theory data is serialized, read back into a fresh instance of the same type, and serialized
 * again. The two byte arrays must match, and the byte counts from Serialize, Size and Deserialize
 * must all agree. A second test checks the fields a client reads from a read-back resolve reply
 * and tag write request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Torleren.Platform.PSI.Messages.V1;
using Torleren.Platform.Transport;
using Xunit;

namespace Torleren.Platform.PSI.Tests
{
    public class MessageTests
    {
        private static readonly IList<PSIAttribute> Attributes = new List<PSIAttribute>
        {
            new PSIAttribute(AttributeId.Deadband, new PSIValue<double>(0.5), false),
        };

        /// <summary>
        /// An array of two shorts with a timestamp-like third argument. It is shared by the
        /// subscribe, notify and read reply messages.
        /// </summary>
        private static readonly TagValue Value = new TagValue(new PSIValueArray<short>(new short[] { 1, 2 }), Quality.GoodGeneral, 1000);

        /// <summary>
        /// The theory data covers replies, requests and peer messages. The cases include null,
        /// empty and non-empty attribute and index lists.
        /// </summary>
        public static TheoryData<IMessage> Messages => new TheoryData<IMessage>
        {
            new TagExistsReplyMessage(new TagReference("Cluster1", "Pump1"), 1, 77, true, PeerDataSourceState.Synchronized),
            new ResolveTagReplyMessage(new TagReference("Pump1"), 9, 2, 77, false, PeerDataSourceState.Unknown, "IOServer1",
                new TypeDescriptor(TypeCode.Int16, 2), new List<PropertyId> { PropertyId.Units, PropertyId.RawFull }, 5000),
            new DatasourceStatusMessage("IOServer1", 77, true, 1, PeerDataSourceState.PeerConnected),
            new SubscribeRequestMessage(5, 9, TagElementName.FIELD_VQT, Attributes, true),
            new SubscribeReplyMessage(5, Value, SubscriptionQuality.Subscribing),
            new SubscriptionNotifyMessage(5, Value),
            new TagReadRequestMessage(42, TagElementName.FIELD_VQT, null),
            new TagWriteRequestMessage(43, TagElementName.FIELD_VQT, new PSIValue<short>(7), new[] { 1 }, Attributes),
            new TagWriteReplyMessage(43, new TagWriteStatus(OperationStatus.Succeeded, new PSIValue<int>(0), true)),
            new ReadPropertiesReplyMessage(44, new List<TagProperty> { new TagProperty(PropertyId.Units, new PSIValue<string>("bar")) }),
            new PeerIdReplyMessage(3, 4),
            new DataSourceShutdownMessage(3, 4),
            new StandbyWritePeerMessage(3, 4, "Pump1", TagElementName.FIELD_VQT, new PSIValue<double>(1.5), new int[0], Attributes),
        };

        private static byte[] Write(IMessage message)
        {
            var stream = new MemoryStream();
            // Serialize's return value must equal the stream length and the value Size predicts,
            // so a receiver can size frames before writing.
            int written = message.Serialize(new BinaryWriter(stream), MessageVersion.V830_REV_0);
            Assert.Equal(stream.Length, written);
            Assert.Equal(message.Size(MessageVersion.V830_REV_0), written);
            return stream.ToArray();
        }

        [Theory]
        [MemberData(nameof(Messages))]
        public void MessagesRoundTripThroughTheirWireFormat(IMessage message)
        {
            byte[] bytes = Write(message);
            // Creating the instance this way needs each message type to have a parameterless
            // constructor.
            var back = (IMessage)Activator.CreateInstance(message.GetType());
            // Deserialize must consume exactly the bytes that were written.
            Assert.Equal(bytes.Length, back.Deserialize(new BinaryReader(new MemoryStream(bytes)), MessageVersion.V830_REV_0));
            // The round trip compares bytes rather than fields, so the messages do not need to
            // implement equality.
            Assert.Equal(bytes, Write(back));
        }

        [Fact]
        public void RepliesCarryWhatTheClientReads()
        {
            var reply = new ResolveTagReplyMessage(new TagReference("C", "T"), 9, 2, 77, true, PeerDataSourceState.Synchronized, "IO",
                new TypeDescriptor(TypeCode.Double, 1), null, 100);
            byte[] bytes = Write(reply);
            var back = new ResolveTagReplyMessage();
            back.Deserialize(new BinaryReader(new MemoryStream(bytes)), MessageVersion.V830_REV_0);
            // The expected reference is given in lower case, unlike the one written, so this
            // passes only if the read-back reference compares equal to the lower-case form.
            Assert.Equal(new TagReference("c", "t"), back.TagReference);
            Assert.Equal(9, back.TagHash);
            Assert.Equal(TypeCode.Double, back.DataType.ValueType);
            // Null properties survive the round trip as null rather than becoming an empty list.
            Assert.Null(back.Properties);
            Assert.True(back.DatasourceOnline);

            var write = new TagWriteRequestMessage(43, TagElementName.FIELD_VQT, new PSIValue<short>(7), null, null);
            var writeBack = new TagWriteRequestMessage();
            writeBack.Deserialize(new BinaryReader(new MemoryStream(Write(write))), MessageVersion.V830_REV_0);
            Assert.Equal(43, writeBack.TaskId);
            // Null indices also come back as null.
            Assert.Null(writeBack.Indices);
            Assert.Equal(new PSIValue<short>(7), writeBack.Value);
            // A read reply built this way is expected to report itself as asynchronous.
            Assert.True(new TagReadReplyMessage(1, Value).IsAsyncMessage);
        }
    }
}
