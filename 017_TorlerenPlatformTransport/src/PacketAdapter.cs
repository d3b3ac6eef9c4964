/*
 * Frames outgoing messages into packets and parses incoming packets back into messages. For each
 * connection it keeps sequence numbers, acknowledgement state and a type-name dictionary for each
 * direction. PrepareSendBuffer fills SendBuffer with an owed acknowledgement plus as many queued
 * messages as fit, moves each sent message into PendingMessages and then writes the header.
 * ExtractMessages walks ReceiveBuffer packet by packet, checks each header and, from protocol 2.2
 * on, a CRC, drops the pending messages the peer acknowledged and returns the rest. A message
 * type's name is sent once, as a type record ahead of its first message, and after that only its
 * integer id; the receiver learns the id-to-type mapping from that record. Both buffers are
 * replaced by larger ones when a single item or packet does not fit, so callers must read
 * SendBuffer and ReceiveBuffer again after each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using Torleren.Platform.Logging;
using Torleren.Platform.Net.Message;

namespace Torleren.Platform.Transport
{
	/// <summary>
	/// Packet Adapter takes care of creating and parsing protocol messages
	/// using a common protocol approach using a basic packet
	/// {Head} {MessageData}
	/// Where {Head} carries a CRC if the {Protocol Version} &gt;= 2.2
	/// Which the PacketAdapter cares of creating and parsing.
	/// </summary>
	public class PacketAdapter : IProtocolAdapter, IDisposable
	{
		/// <summary>
		/// Polynomial for the lookup table built in the constructor; InitializeTable shifts right
		/// and XORs it in when a 1 bit falls out, so the CRC processes bits low bit first.
		/// </summary>
		public const uint DefaultPolynomial = 0xedb88320;
		/// <summary>
		/// Start value of every CRC in Compute, on both the send and the receive side; both peers
		/// must use the same value, or every packet from protocol 2.2 on fails the check.
		/// </summary>
		public const uint DefaultSeed = 0x7db49658;
		private readonly uint _seed;
		/// <summary>
		/// 256 precomputed entries, indexed by one data byte XOR the low byte of the running CRC.
		/// </summary>
		private readonly uint[] _table;

		private const int ErrorLogPriority = 0;
		private const int InformationLogPriority = 20;
		private const int VerboseLogPriority = 30;
		private const string LogCategory = "Transport";

		private readonly int _preferredSendSize;
		private byte[] _sendBuffer;
		/// <summary>
		/// Replaced rather than grown in place by ResizeReceiveBuffer; ExtractMessages always
		/// starts reading it at position 0.
		/// </summary>
		private byte[] _receiveBuffer;

		private int _sendSize; // Allocated size of send buffer
		private int _receiveSize; // Allocated size of receive buffer
		/// <summary>
		/// A type is added only after its type record has been written, so a type whose record did
		/// not fit is announced again in the next packet.
		/// </summary>
		private IDictionary<Type, int> _sendTypes; // Types sent so far
		/// <summary>
		/// Keyed by the id the sender transmitted, so the receiver never computes type ids itself.
		/// </summary>
		private IDictionary<int, Type> _receiveTypes; // Types received so far
		private BinaryWriter _binaryWriter; // Bound to _sendBuffer
		private BinaryReader _binaryReader; // Bound to _receiveBuffer

		/// <summary>
		/// Id of the last data message accepted; an acknowledgement carrying it is owed while it
		/// differs from _acknowledgedReceivedMessageId.
		/// </summary>
		private uint _receivedMessageId;
		/// <summary>
		/// Id of the last message written to a packet; it is incremented per message and skips 0,
		/// which marks a packet without data messages.
		/// </summary>
		private uint _sentMessageId;
		/// <summary>
		/// Highest id the peer has acknowledged; PendingMessages holds the messages after it, up to
		/// _sentMessageId.
		/// </summary>
		private uint _acknowledgedSentMessageId;
		private uint _acknowledgedReceivedMessageId;

		/// <summary>
		/// Messages sent but not yet acknowledged, in send order; ExtractMessages dequeues them
		/// from the front as acknowledgements arrive.
		/// </summary>
		private Queue<IMessage> _pendingMessagesQueue;
		private MessageVersion _messageVersion;
		private ProtocolVersion _protocolVersion;
		/// <summary>
		/// Serialized size of an acknowledgement, measured once from a sample so that
		/// FullPacketToSend can count it without building one.
		/// </summary>
		private int _ackMessageSize;

		public PacketAdapter(int preferredSendSize, int receiveBufferSize,
			MessageVersion messageVersion, ProtocolVersion protocolVersion)
		{
			_table = InitializeTable(DefaultPolynomial);
			_seed = DefaultSeed;

			_receivedMessageId = 0;
			_sentMessageId = 0;
			_acknowledgedSentMessageId = 0;
			_acknowledgedReceivedMessageId = 0;

			_preferredSendSize = preferredSendSize;
			// With the settings factor of 2, a preferred size of 1024 gives a 2048-byte send
			// buffer; it only grows later when a single item exceeds it.
			_sendSize = _preferredSendSize * PacketAdapterSettings.Default.SendBufferFactor;
			_receiveSize = receiveBufferSize * PacketAdapterSettings.Default.ReceiveBufferFactor;

			_sendBuffer = new byte[_sendSize];
			_receiveBuffer = new byte[_receiveSize];

			_sendTypes = new Dictionary<Type, int>();
			_receiveTypes = new Dictionary<int, Type>();
			_binaryWriter = new BinaryWriter(new MemoryStream(_sendBuffer));
			_binaryReader = new BinaryReader(new MemoryStream(_receiveBuffer));
			_pendingMessagesQueue = new Queue<IMessage>();

			_messageVersion = messageVersion;
			_protocolVersion = protocolVersion;

			AcknowledgementMessage ackMessage = new AcknowledgementMessage(0);
			_ackMessageSize = ackMessage.Size(_messageVersion);
		}

		public byte[] SendBuffer
		{
			get { return _sendBuffer; }
		}

		public byte[] ReceiveBuffer
		{
			get { return _receiveBuffer; }
		}

		public static ProtocolVersion ProtocolVersion
		{
			// Returns the 2.2 constant, not the version this instance was constructed with.
			get { return _protocolVersion2_2; }
		}

		public Queue<IMessage> PendingMessages
		{
			get { return _pendingMessagesQueue; }
		}

		public uint SentMessageId
		{
			get { return _sentMessageId; }
			// Sets the acknowledged id as well, so every id up to the new value counts as
			// acknowledged; PendingMessages is left unchanged.
			set
			{
				_sentMessageId = value;
				_acknowledgedSentMessageId = value;
				// Resetting to 0 while messages are still pending is logged as an error through an
				// exception object, but nothing is thrown to the caller.
				if (_sentMessageId == 0 && _pendingMessagesQueue.Count > 0)
				{
					try
					{
						throw new InvalidOperationException(
							"PacketAdapter::SentMessageId has been set to 0, but pending message queue count = " +
							_pendingMessagesQueue.Count);
					}
					catch (InvalidOperationException ex)
					{
						Logger.Write(ex, ErrorLogPriority, TraceEventType.Error, LogCategory);
					}
				}
			}
		}

		public uint ReceivedMessageId
		{
			get { return _receivedMessageId; }
		}

		public int HeartBeatPeriod
		{
			get { return PacketAdapterSettings.Default.HeartBeatPeriod; }
		}

		public int HeartBeatTimeout
		{
			get { return PacketAdapterSettings.Default.HeartBeatTimeout; }
		}

		public bool MessagesToSend
		{
			// True while an acknowledgement for received messages is owed, even when no other
			// message is queued.
			get { return !(_receivedMessageId == _acknowledgedReceivedMessageId); }
		}

		public static uint PacketMarker
		{
			get { return _packetMarker; }
		}

		public int PreferredSendSize
		{
			get { return _preferredSendSize; }
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Returns the size of the packet header based on the version number used
		/// </summary>
		/// <param name="protocolVersion"></param>
		/// <returns></returns>
		internal static int GetPacketHeaderSize(ProtocolVersion protocolVersion)
		{
			// 12 bytes for protocol 2.1; version 2.2 and later add a 4-byte CRC as the last header
			// field, giving 16.
			int packetHeaderSize = sizeof (uint) + // Packet Marker
			                       sizeof (uint) + // Sequence id
			                       sizeof (int); // Payload size
			if (protocolVersion >= _protocolVersion2_2)
				packetHeaderSize += sizeof (uint); // CRC

			return packetHeaderSize;
		}

		internal int PacketHeaderSize => GetPacketHeaderSize(_protocolVersion);

		/// <summary>
		/// Size in the network buffer of a message type name stored as a string.
		/// </summary>
		/// 
		/// <param name="typeName">type name</param>
		/// 
		/// <returns>byte count</returns>
		internal static int MessageTypeSizeInNetworkBuffer(string typeName)
		{
			// Four extra bytes for the int type id written before the name.
			return SerializationHelper.GetByteCount(typeName, Encoding.UTF8) + sizeof (int);
		}

		internal static int MessageSizeInNetworkBuffer(IMessage message, MessageVersion version)
		{
			// Four extra bytes for the type id prefix that WriteMessageToBuffer writes.
			return ((ISelfSerializable) message).Size(version) + sizeof (int);
		}

		public bool FullPacketToSend(Queue<IMessage> sendQueue, int sendQueueSize)
		{
			// An estimate in which each queued message costs its size plus a 4-byte type id and
			// type records are not counted. Example with protocol 2.2, two messages totalling 900
			// bytes and a preferred size of 1000: 16 + 900 + 8 = 924, so false. An owed
			// acknowledgement adds its size plus 4.
			int newPacketSize =
				PacketHeaderSize + sendQueueSize +
				sendQueue.Count * sizeof (int);
			if (_receivedMessageId != _acknowledgedReceivedMessageId)
				newPacketSize += _ackMessageSize + sizeof (int);

			return newPacketSize >= PreferredSendSize;
		}

		public int PrepareSendBuffer(Queue<IMessage> sendQueue, ref int sendQueueSize)
		{
			// With no messages and no acknowledgement owed, the method returns 0 without touching
			// the buffer.
			if (sendQueue == null && _receivedMessageId == _acknowledgedReceivedMessageId ||
			    sendQueue != null && sendQueue.Count == 0 &&
			    _receivedMessageId == _acknowledgedReceivedMessageId)
				return 0;

			// The payload is written first, after a gap left for the header, because the header
			// needs the first id, the payload size and the CRC.
			_binaryWriter.BaseStream.Position = PacketHeaderSize;
			int bytesSent = PacketHeaderSize;
			bool writtenOk = true;
			uint firstSentId = 0;
			// An owed acknowledgement goes first and carries the last received id; it takes no
			// sequence id of its own.
			if (_receivedMessageId != _acknowledgedReceivedMessageId)
			{
				IMessage acKnowledgementMessage = new AcknowledgementMessage(_receivedMessageId);
				writtenOk = WriteMessage(acKnowledgementMessage, ref bytesSent);
				// It is marked acknowledged only once it is in the buffer, so a failed write
				// leaves it owed for the next packet.
				if (writtenOk)
					_acknowledgedReceivedMessageId = _receivedMessageId;
			}

			if (writtenOk && sendQueue != null)
			{
				while (sendQueue.Count > 0)
				{
					IMessage message = sendQueue.Peek();
					// A heartbeat is only sent alone: it is dropped when the packet already has
					// content or more messages follow it in the queue.
					if (message is HeartbeatMessage)
					{
						if (bytesSent != PacketHeaderSize || sendQueue.Count > 1)
						{
							sendQueue.Dequeue();
							sendQueueSize -= ((ISelfSerializable) message).Size(_messageVersion);
							continue;
						}
					}
					// Ids wrap around but skip 0, so after uint.MaxValue the next id is 1.
					if (++_sentMessageId == 0)
						++_sentMessageId;
					writtenOk = WriteMessage(message, ref bytesSent);
					if (writtenOk)
					{
						// Kept until the peer acknowledges it; the dequeue count in
						// ExtractMessages relies on this queue staying in id order.
						_pendingMessagesQueue.Enqueue(message);
						sendQueue.Dequeue();
						sendQueueSize -= ((ISelfSerializable) message).Size(_messageVersion);
						// The header carries only the first id; the receiver derives the others
						// from message order.
						if (firstSentId == 0)
							firstSentId = _sentMessageId;
					}
					else
					{
						// Undoes the increment, including its skip of 0: if the id went from
						// uint.MaxValue to 1, this brings it back to uint.MaxValue. The message
						// stays queued for the next packet.
						if (--_sentMessageId == 0)
							--_sentMessageId;
						break;
					}
				}
			}

			// Nothing beyond the header was written, so no packet is produced and 0 is returned.
			if (bytesSent == PacketHeaderSize)
			{
				Logger.Write(
					"PacketAdapter::PrepareSendBuffer(" + GetHashCode() + "): 0 bytes serialized, last message id: " +
					_sentMessageId,
					ErrorLogPriority, TraceEventType.Error, LogCategory);
				bytesSent = 0;
			}
			else
			{
				_binaryWriter.BaseStream.Position = 0;
				_binaryWriter.Write(_packetMarker);
				// This is 0 when the packet holds only an acknowledgement; ReadPacketHeader
				// accepts sequence 0 without checking order.
				_binaryWriter.Write(firstSentId);
				int payloadSize = bytesSent - PacketHeaderSize;
				_binaryWriter.Write(payloadSize);

				if (_protocolVersion == _protocolVersion2_1)
				{
					// no extra stuff, overhead , so we run  faster :) 
				}
				else if (_protocolVersion >= _protocolVersion2_2)
				{
					uint crc = _seed;
					// After the three header writes the position is at the CRC field, so position
					// plus 4 is where the payload starts. The payload is hashed first, then the
					// header bytes before the CRC, chaining the running value. With protocol 2.2
					// that means bytes 16 onward, then bytes 0 to 11. ExtractMessages must follow
					// the same order.
					crc = Compute(crc, _sendBuffer, _binaryWriter.BaseStream.Position + sizeof (uint), payloadSize);
					crc = Compute(crc, _sendBuffer, 0, PacketHeaderSize - sizeof (uint));
					_binaryWriter.Write(crc);

					if (Logger.ShouldLog(VerboseLogPriority, TraceEventType.Verbose, LogCategory))
					{
						Logger.Write(
							"PacketAdapter::PrepareSendBuffer - crc=" + crc.ToString("X8"),
							VerboseLogPriority, TraceEventType.Verbose, LogCategory);
					}
				}
				else
				{
					throw new InvalidOperationException(
						string.Format("PacketAdapter::PrepareSendBuffer - Unhandled Protocol version : _protocolVersion={0}", _protocolVersion));
				}
			}

			return bytesSent;
		}

		/// <summary>
		/// Reads ReceiveBuffer from position 0, where it holds offset bytes left over from the last
		/// call followed by receivedBytes new ones. On return, offset is the number of unparsed
		/// bytes, which have been moved to the start of the buffer (possibly a new array). Returns
		/// null when nothing was received or offset lies beyond the buffer.
		/// </summary>
		public Queue<IMessage> ExtractMessages(int receivedBytes, ref int offset)
		{
			if (Logger.ShouldLog(VerboseLogPriority, TraceEventType.Verbose, LogCategory))
			{
				Logger.Write(
					"PacketAdapter::ExtractMessages(" + GetHashCode() + "):\treceived\t" + receivedBytes + "\toffset\t" +
					offset,
					VerboseLogPriority, TraceEventType.Verbose, LogCategory);
			}

			if (offset > _receiveBuffer.Length)
				return null;

			if (receivedBytes <= 0)
				return null;

			_binaryReader.BaseStream.Position = 0;
			int bytesProcessed = 0;
			int bytesToProcess = offset + receivedBytes;
			Queue<IMessage> result = new Queue<IMessage>();
			// Loops only while more than a header's worth of bytes remains; a shorter tail is kept
			// for the next call.
			while (bytesToProcess > PacketHeaderSize)
			{
				int packetPayloadSize;
				uint packetFirstMessageSequence;
				uint messageCRC = 0;
				if (ReadPacketHeader(out packetPayloadSize, out packetFirstMessageSequence, out messageCRC))
				{
					int packetSize = PacketHeaderSize + packetPayloadSize;
					// The packet is larger than the whole buffer. The unparsed bytes, starting at
					// this packet's header, are copied into a buffer of exactly the packet size,
					// and parsing resumes on the next call. Because ResizeReceiveBuffer returns 0,
					// the copy after the loop is skipped.
					if (packetSize > _receiveSize)
					{
						bytesProcessed = ResizeReceiveBuffer(bytesProcessed, bytesToProcess, packetSize);
						break;
					}

					// Incomplete packet; its header is read again on the next call.
					if (packetSize > bytesToProcess)
					{
						if (Logger.ShouldLog(InformationLogPriority, TraceEventType.Information, LogCategory))
						{
							Logger.Write(
								"PacketAdapter::ExtractMessages(" + GetHashCode() + "), packet size " + packetSize +
								" > received " + bytesToProcess + ", offset " + offset + ", bytesProcessed " +
								bytesProcessed + ", receivedBytes " + receivedBytes,
								InformationLogPriority, TraceEventType.Information, LogCategory);
						}
						break;
					}

					if (_protocolVersion == _protocolVersion2_1)
					{
						// no extra checks
					}
					else if (_protocolVersion >= _protocolVersion2_2)
					{
						uint crc = _seed;
						// After ReadPacketHeader the reader sits at the payload start, and the
						// header begins PacketHeaderSize bytes earlier. The order matches
						// PrepareSendBuffer: payload first, then the header without its CRC.
						crc = Compute(crc, _receiveBuffer, _binaryReader.BaseStream.Position, packetPayloadSize);
						crc = Compute(crc, _receiveBuffer, _binaryReader.BaseStream.Position - PacketHeaderSize,
							PacketHeaderSize - sizeof (uint));

						if (Logger.ShouldLog(VerboseLogPriority, TraceEventType.Verbose, LogCategory))
						{
							Logger.Write("PacketAdapter::ExtractMessages - crc=" + crc.ToString("X8"),
								VerboseLogPriority, TraceEventType.Verbose, LogCategory);
						}

						// A mismatch throws InvalidDataException and aborts the whole call, so
						// messages already gathered in this call are not returned.
						if (crc != messageCRC)
						{
							Logger.Write(
								string.Format(
									"PacketAdapter::ExtractMessages(): invalid crc detected. crc={0}, messageCRC={1}, length={2}",
									crc, messageCRC, packetPayloadSize), ErrorLogPriority, TraceEventType.Error,
								LogCategory);

							throw new InvalidDataException(
								string.Format(
									"PacketAdapter::ExtractMessages(): invalid crc detected. crc={0}, messageCRC={1}, length={2}",
									crc, messageCRC, packetPayloadSize));
						}
					}
					else
					{
						Logger.Write(
							string.Format(
								"PacketAdapter::ExtractMessages - Unhandled Protocol version : _protocolVersion={0}",
								_protocolVersion), ErrorLogPriority, TraceEventType.Error, LogCategory);

						throw new InvalidDataException(
							string.Format(
								"PacketAdapter::ExtractMessages - Unhandled Protocol version : _protocolVersion={0}",
								_protocolVersion));
					}

					uint packedMessagesCount = 0;
					// Records are read until the payload end given in the header.
					long expectedPacketEnd = _binaryReader.BaseStream.Position + packetPayloadSize;
					while (_binaryReader.BaseStream.Position < expectedPacketEnd)
					{
						// ReadMessage returns null for a type record, which only registers a type.
						IMessage message = ReadMessage();
						if (message != null)
						{
							AcknowledgementMessage acknowledgementMessage = message as AcknowledgementMessage;
							if (acknowledgementMessage != null)
							{
								// Accepted only when the id is non-zero, new, and no further ahead
								// than what has been sent; unsigned subtraction keeps this correct
								// across wrap-around. Example: acknowledged 5, sent 8, id 7 gives
								// 2 <= 3, so two pending messages are dequeued.
								if (acknowledgementMessage.AcknowledgementId != 0 &&
								    acknowledgementMessage.AcknowledgementId !=
								    _acknowledgedSentMessageId &&
								    acknowledgementMessage.AcknowledgementId -
								    _acknowledgedSentMessageId <=
								    _sentMessageId - _acknowledgedSentMessageId)
								{
									// An id smaller than the last acknowledged one means the ids
									// wrapped, and since the increment never produces 0, one fewer
									// message lies between them. Example: acknowledged
									// uint.MaxValue - 1 and id 2 give a difference of 4, but only
									// MaxValue, 1 and 2 are covered, so 3 are dequeued.
									bool decrement = (acknowledgementMessage.AcknowledgementId <
									                  _acknowledgedSentMessageId);
									uint numberOfMessagesToBeDequeued =
										acknowledgementMessage.AcknowledgementId -
										_acknowledgedSentMessageId;
									if (decrement)
										--numberOfMessagesToBeDequeued;
									while (numberOfMessagesToBeDequeued > 0)
									{
										_pendingMessagesQueue.Dequeue();
										--numberOfMessagesToBeDequeued;
									}
									_acknowledgedSentMessageId = acknowledgementMessage.AcknowledgementId;
								}
								else
								{
									Logger.Write(
										"PacketAdapter::ExtractMessages(" + GetHashCode() +
										"): Acknowledged message identifier is outside the range. Acknowledged identifier: " +
										acknowledgementMessage.AcknowledgementId + " Range: From " +
										(_acknowledgedSentMessageId + 1) + " To " + _sentMessageId,
										ErrorLogPriority, TraceEventType.Error, LogCategory);

									throw new InvalidDataException(
										"Invalid acknowledged message identifier received.");
								}
							}
							else
							{
								result.Enqueue(message);
								// Only data messages are counted, since acknowledgements take no
								// sequence id.
								++packedMessagesCount;
							}
						}
					}

					if (packedMessagesCount > 0)
					{
						// The last id in the packet is first + count - 1, skipping 0 as the sender
						// does: a first id of uint.MaxValue with 2 messages yields 0, which
						// becomes 1. Packets holding only acknowledgements leave the id unchanged.
						_receivedMessageId = packetFirstMessageSequence + packedMessagesCount - (uint) 1;
						if (_receivedMessageId < packetFirstMessageSequence)
							++_receivedMessageId;
					}

					bytesProcessed += packetSize;
					bytesToProcess -= packetSize;
					// Written through the ref parameter, so the caller sees the progress even if a
					// later packet in this call throws.
					offset = bytesProcessed;
				}
				else
				{
					Logger.Write(
						"PacketAdapter::ExtractMessages(" + GetHashCode() + "): Read garbage from buffer",
						ErrorLogPriority, TraceEventType.Error, LogCategory);

					// A wrong packet marker means the stream is out of step; there is no
					// resynchronisation, and the call throws.
					throw new InvalidDataException("Read garbage from buffer");
				}
			}

			// Moves the unparsed tail to the start of the buffer, matching the read from position
			// 0 on the next call.
			if (bytesProcessed > 0 && bytesToProcess > 0)
				Buffer.BlockCopy(_receiveBuffer, bytesProcessed, _receiveBuffer, 0, bytesToProcess);
			offset = bytesToProcess;

			if (Logger.ShouldLog(VerboseLogPriority, TraceEventType.Verbose, LogCategory))
			{
				Logger.Write(
					"PacketAdapter::ExtractMessages(" + GetHashCode() + "): \t\t\t\t\tmessages count:\t" + result.Count,
					VerboseLogPriority, TraceEventType.Verbose, LogCategory);
			}

			return result;
		}

		/// <summary>
		/// Disposes the reader and the writer, along with the memory streams they wrap.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				SetBinaryReader(null);
				SetBinaryWriter(null);
			}
		}

		private void SetBinaryReader(BinaryReader binaryReader)
		{
			// The previous reader is disposed only when it is replaced by a different instance;
			// passing null releases it.
			if (_binaryReader != null && _binaryReader != binaryReader)
				_binaryReader.Dispose();
			_binaryReader = binaryReader;
		}

		private void SetBinaryWriter(BinaryWriter binaryWriter)
		{
			if (_binaryWriter != null && _binaryWriter != binaryWriter)
				_binaryWriter.Dispose();
			_binaryWriter = binaryWriter;
		}

		/// <summary>
		/// Get type id. If the type has not been sent yet, returns the hash code
		/// of its legacy type name and outputs that name.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="assemblyTypeName"></param>
		/// <returns></returns>
		private int GetTypeId(IMessage message, out string assemblyTypeName)
		{
			int result = 0;
			Type type = message.GetType();
			if (!_sendTypes.TryGetValue(type, out result))
			{
				// The type name is converted to its legacy form for the message version before
				// sending, and the type id is that string's hash code.
				assemblyTypeName = ConvertTypeNameToLegacy(_messageVersion, type.AssemblyQualifiedName);
				return assemblyTypeName.GetHashCode();
			}
			assemblyTypeName = null;
			return result;
		}

		private bool ReadPacketHeader(out int packetPayloadSize, out uint messageSequenceId, out uint messageCRC)
		{
			packetPayloadSize = 0;
			messageSequenceId = 0;
			messageCRC = 0;
			try
			{
				bool result = false;
				// Consumes exactly the header fields for this protocol version, leaving the reader
				// at the payload start.
				uint packetMarker = _binaryReader.ReadUInt32();
				if (packetMarker == _packetMarker)
				{
					messageSequenceId = _binaryReader.ReadUInt32();
					packetPayloadSize = _binaryReader.ReadInt32();

					if (_protocolVersion >= _protocolVersion2_2)
						messageCRC = _binaryReader.ReadUInt32();

					// Sequence 0 marks a packet with no data messages and is always accepted.
					if (messageSequenceId == 0)
					{
						result = true;
					}
					else if (_receivedMessageId + 1 == 0 && messageSequenceId == 1)
					{
						result = true;
					}
					else
					{
						// A repeated or older id throws, and so does a gap, except when nothing
						// has been received yet (_receivedMessageId is 0); in that case any first
						// id is taken.
						if (messageSequenceId <= _receivedMessageId)
						{
							Logger.Write(
								"PacketAdapter::ReadPacketHeader(" + GetHashCode() +
								"): Received is an old message. Received message Id: " + messageSequenceId +
								", Expected message Id: " + (_receivedMessageId + 1),
								ErrorLogPriority, TraceEventType.Error, LogCategory);

							throw new InvalidDataException(
								"Received is an old message as the message identifier is less than expected.");
						}
						else if (messageSequenceId == _receivedMessageId + 1)
						{
							result = true;
						}
						else if (_receivedMessageId == 0)
						{
							result = true;
						}
						else
						{
							Logger.Write(
								"PacketAdapter::ReadPacketHeader(" + GetHashCode() +
								"): Data is missing as messages are not sequential. Received message id: " +
								messageSequenceId + ", Expected message Id: " + (_receivedMessageId + 1),
								ErrorLogPriority, TraceEventType.Error, LogCategory);

							throw new InvalidDataException(
								"Data is missing as message identifiers are not sequential.");
						}
					}
				}
				else
				{
					Logger.Write(
						"PacketAdapter::ReadPacketHeader(" + GetHashCode() + "): head read " + packetMarker +
						" <> expected packet marker " + _packetMarker,
						ErrorLogPriority, TraceEventType.Error, LogCategory);
				}
				// False only when the marker does not match; ExtractMessages then throws.
				return result;
			}
			catch (Exception ex)
			{
				Logger.Write("PacketAdapter::ReadPacketHeader(" + GetHashCode() + "): " + ex,
					ErrorLogPriority, TraceEventType.Error, LogCategory);

				// Every failure, including the checks above and reads past the end of the stream,
				// surfaces as InvalidDataException carrying the original exception text.
				throw new InvalidDataException(ex.ToString());
			}
		}

		private IMessage ReadMessage()
		{
			try
			{
				IMessage message = null;
				// Every record starts with a type id; a known id is followed by a message body,
				// and an unknown one by a type name string.
				int typeHashCode = _binaryReader.ReadInt32();
				Type messageType;
				if (_receiveTypes.TryGetValue(typeHashCode, out messageType))
				{
					// Creates the object without running any constructor, so Deserialize must set
					// all of its state.
					message = (IMessage) FormatterServices.GetUninitializedObject(messageType);
					((ISelfSerializable) message).Deserialize(_binaryReader, _messageVersion);
				}
				else
				{
					// The name is converted from the sender's legacy form for this message version
					// before it is looked up.
					string typeString = ConvertTypeNameToModern(_messageVersion, _binaryReader.ReadString());
					if (_receiveTypes.ContainsKey(typeHashCode))
					{
						throw new InvalidDataException(
							string.Format("Message hash collision was detected. HashCode: {0}\nExisting message type: {1}\nNew message type: {2}\n",
								typeHashCode, _receiveTypes[typeHashCode].AssemblyQualifiedName, typeString));
					}

					try
					{
						messageType = Type.GetType(typeString);
					}
						// sometimes get bad assem info in the message,
						// perhaps due to tracers running on a wrong assembly version
						// so try to fix that
					catch (FileLoadException)
					{
					}

					if (messageType == null)
					{
						typeString = Regex.Replace(typeString, ",\\s*Version=[\\d\\.]*", "");
						typeString = Regex.Replace(typeString, ",\\s*Culture=\\w*", "");
						typeString = Regex.Replace(typeString, ",\\s*PublicKeyToken=\\w*", "");
						messageType = Type.GetType(typeString);
						if (messageType == null)
							throw new InvalidDataException("Could not find type: " + typeString);
					}
					// Only concrete types that implement both IMessage and ISelfSerializable are
					// registered, so the cast and GetUninitializedObject above only see such
					// types.
					if (messageType.IsAbstract ||
					    !typeof (IMessage).IsAssignableFrom(messageType) ||
					    !typeof (ISelfSerializable).IsAssignableFrom(messageType))
						throw new InvalidDataException("Type is not a message type: " + typeString);
					// A type record carries no message, so after registering the type the method
					// returns null.
					_receiveTypes.Add(typeHashCode, messageType);
				}

				return message;
			}
			catch (Exception ex)
			{
				Logger.Write("PacketAdapter::ReadMessage(): " + ex,
					ErrorLogPriority, TraceEventType.Error, LogCategory);

				throw new InvalidDataException(ex.ToString());
			}
		}

		/// <summary>
		/// Keeps the first bytesToCopy bytes (the header gap plus anything already written) and
		/// positions the new writer after them, so writing continues where it left off.
		/// </summary>
		private void ResizeSendBuffer(int bytesToCopy, int requestedSize)
		{
			_sendSize = requestedSize;
			byte[] newBuffer = new byte[_sendSize];
			Buffer.BlockCopy(_sendBuffer, 0, newBuffer, 0, bytesToCopy);
			_sendBuffer = newBuffer;
			SetBinaryWriter(new BinaryWriter(new MemoryStream(_sendBuffer)));
			_binaryWriter.BaseStream.Position = bytesToCopy;
		}

		/// <summary>
		/// Copies the unparsed tail, starting at bytesProcessed, to the start of the new buffer;
		/// the return value of 0 tells the caller nothing comes before it.
		/// </summary>
		private int ResizeReceiveBuffer(int bytesProcessed, int bytesToCopy, int requestedSize)
		{
			_receiveSize = requestedSize;
			byte[] newBuffer = new byte[_receiveSize];
			Buffer.BlockCopy(_receiveBuffer, bytesProcessed, newBuffer, 0, bytesToCopy);
			_receiveBuffer = newBuffer;
			SetBinaryReader(new BinaryReader(new MemoryStream(_receiveBuffer)));
			return 0;
		}

		private bool WriteMessage(IMessage message, ref int bytesSent)
		{
			bool result = true;
			string assemblyTypeName;
			int typeHashCode = 0;
			if (result)
			{
				typeHashCode = GetTypeId(message, out assemblyTypeName);

				if (assemblyTypeName != null)
				{
					result = WriteTypeToBuffer(typeHashCode, assemblyTypeName, ref bytesSent);
					// The type is recorded only after its record is in the buffer; if the message
					// itself then does not fit, the receiver still registers the type from that
					// record.
					if (result)
						_sendTypes.Add(message.GetType(), typeHashCode);
				}
			}

			if (result)
				result = WriteMessageToBuffer(typeHashCode, message, ref bytesSent);
			return result;
		}

		private bool WriteTypeToBuffer(int typeHashCode, string assemblyTypeName, ref int bytesSent)
		{
			int messageTypeSize = SerializationHelper.GetByteCount(assemblyTypeName, Encoding.UTF8) +
			                      sizeof (int);
			int endOfMessage = messageTypeSize + bytesSent;
			// When the record would pass the preferred size, it is refused if the packet already
			// has content and goes into the next packet. As the first item it may exceed the
			// preferred size, and the buffer grows to the exact end if needed.
			if (endOfMessage > _preferredSendSize)
			{
				if (bytesSent > PacketHeaderSize)
					return false;
				if (endOfMessage > _sendSize)
					ResizeSendBuffer(bytesSent, endOfMessage);
			}
			_binaryWriter.Write(typeHashCode);
			_binaryWriter.Write(assemblyTypeName);
			bytesSent += messageTypeSize;
			return true;
		}

		private bool WriteMessageToBuffer(int typeHashCode, IMessage message, ref int bytesSent)
		{
			// Size plus the 4-byte type id; the same fitting rule as in WriteTypeToBuffer applies.
			int messageSize = ((ISelfSerializable) message).Size(_messageVersion) + sizeof (int);
			int endOfMessage = messageSize + bytesSent;
			if (endOfMessage > _preferredSendSize)
			{
				if (bytesSent > PacketHeaderSize)
					return false;
				if (endOfMessage > _sendSize)
					ResizeSendBuffer(bytesSent, endOfMessage);
			}
			_binaryWriter.Write(typeHashCode);
			((ISelfSerializable) message).Serialize(_binaryWriter, _messageVersion);
			bytesSent += messageSize;
			return true;
		}

		private uint Compute(uint crc, byte[] buffer, long start, long length)
		{
			// A reflected, table-driven update, one byte at a time, with no final XOR; the
			// returned value can seed a further call to chain ranges together.
			for (long i = start; i < start + length; ++i)
			{
				crc = (crc >> 8) ^ _table[buffer[i] ^ (int)(crc & 0xff)];
			}

			return crc;
		}

		private uint[] InitializeTable(uint polynomial)
		{
			uint[] createTable = new uint[256];
			for (int i = 0; i < 256; i++)
			{
				// Each entry is the byte value shifted right through eight steps, XORing in the
				// polynomial whenever a 1 bit is shifted out.
				uint entry = (uint)i;
				for (int j = 0; j < 8; j++)
				{
					if ((entry & 1) == 1)
						entry = (entry >> 1) ^ polynomial;
					else
						entry = entry >> 1;
				}
				createTable[i] = entry;
			}
			return createTable;
		}

		/// <summary>
		/// Each entry pairs a product version with an older and a newer type name prefix;
		/// ConvertTypeNameToModern and ConvertTypeNameToLegacy pass them with the message version
		/// and opposite direction flags.
		/// </summary>
		private static readonly CumulativeStringReplace.Entry[] AllTypeConversions = new CumulativeStringReplace.Entry[]
		{
			new CumulativeStringReplace.Entry((short) ProductVersion.VERSION_V820_REV_0,
				"Torleren.PelnoVik.PlatformMessages.TranEncapsulationMessage, Torleren.PelnoVik.PlatformMessages,",
				"Torleren.PelnoVik.PlatformHostBase.TranEncapsulationMessage, Torleren.PelnoVik.PlatformHostBase,"),

			new CumulativeStringReplace.Entry((short) ProductVersion.VERSION_V830_REV_0,
				"Torleren.PelnoVik.PlatformHostBase.TranEncapsulationMessage, Torleren.PelnoVik.PlatformHostBase,",
				"Torleren.Platform.Net.Message.TranEncapsulationMessage, Torleren.Platform.Net.Message,"),
		};

		/// <summary>
		/// Converts from legacy type name to a new type
		/// </summary>
		/// <param name="version"></param>
		/// <param name="typeName"></param>
		/// <returns></returns>
		private static string ConvertTypeNameToModern(MessageVersion version, string typeName)
		{
			return CumulativeStringReplace.CumulativeReplace(AllTypeConversions, (short) version, typeName, true);
		}

		/// <summary>
		/// Converts from new type name to a legacy type
		/// </summary>
		/// <param name="version"></param>
		/// <param name="typeName"></param>
		/// <returns></returns>
		private static string ConvertTypeNameToLegacy(MessageVersion version, string typeName)
		{
			return CumulativeStringReplace.CumulativeReplace(AllTypeConversions, (short) version, typeName, false);
		}

		/// <summary>
		/// First header field of every packet; ReadPacketHeader rejects any packet that does not
		/// start with it.
		/// </summary>
		private static readonly uint _packetMarker = 0xffff0201;

		private static readonly ProtocolVersion _protocolVersion2_1 = new ProtocolVersion(2, 1);

		private static readonly ProtocolVersion _protocolVersion2_2 = new ProtocolVersion(2, 2);
	}
}
