using Torleren.Platform.Logging;
using Torleren.Platform.Net.Message;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Torleren.Platform.Transport
{
    public class PacketAdapterV100 : IProtocolAdapter, IDisposable
    {
        private byte[] _sendBuffer;
        private byte[] _receiveBuffer;
        private readonly int _preferredSendSize;
        private IDictionary<Type, int> _sendTypes;
        private IDictionary<int, Type> _receiveTypes;
        private BinaryWriter _binaryWriter;
        private BinaryReader _binaryReader;

        private uint _currentReceivedPacketId = 0;
        private uint _nextPacketId = 0;

        private int _heartBeatPeriod;
        private int _heartBeatTimeout;

        private Queue<IMessage> _acknowledgementMessages;
        private uint _lastMessageSentMs;
        private bool _isLastSentAckPacket;

        private Dictionary<uint, IMessage[]> _pendingPacketsMap;

        // QTS 156437. version name for the protocol version 1.0.0.0
        static readonly string _currentVersion = $"{Assembly.GetExecutingAssembly().GetName().Version.ToString(2)}.0.0";
        const string _legacyVersion = "1.0.0.0";
        private MessageVersion _messageVersion;

        public PacketAdapterV100(int preferredSendSize, int receiveBufferSize, MessageVersion messageVersion)
        {
            this._preferredSendSize = preferredSendSize;

            // Both buffers are multiples of their base sizes, so packets can exceed the preferred
            // size without resizing.
            var sendBufferSize = this._preferredSendSize * PacketAdapterSettings.Default.SendBufferFactor;
            var receiveBuffererSize = receiveBufferSize * PacketAdapterSettings.Default.ReceiveBufferFactor;

            this._sendBuffer = new byte[sendBufferSize];
            this._receiveBuffer = new byte[receiveBuffererSize];
            this._sendTypes = new Dictionary<Type, int>();
            this._receiveTypes = new Dictionary<int, Type>();
            this._binaryWriter = new BinaryWriter(new MemoryStream(this._sendBuffer));
            this._binaryReader = new BinaryReader(new MemoryStream(this._receiveBuffer));
            this._heartBeatPeriod = PacketAdapterSettings.Default.HeartBeatPeriod;
            this._heartBeatTimeout = PacketAdapterSettings.Default.HeartBeatTimeout;

            this._acknowledgementMessages = new Queue<IMessage>();
            this._lastMessageSentMs = 0;
            this._isLastSentAckPacket = false;

            this._pendingPacketsMap = new Dictionary<uint, IMessage[]>();
            this._messageVersion = messageVersion; // QTS695982
        }

        /// <summary>
        /// Gets the sending buffer.
        /// </summary>
        public byte[] SendBuffer
        {
            get { return this._sendBuffer; }
        }

        /// <summary>
        /// Gets the receiving buffer.
        /// </summary>
        public byte[] ReceiveBuffer
        {
            get { return this._receiveBuffer; }
        }

        /// <summary>
        /// Gets the protocol version this protocol adapter is servicing.
        /// </summary>
        public static ProtocolVersion ProtocolVersion
        {
            get { return new ProtocolVersion(1, 0); }
        }

        /// <summary>
        /// Get all pending (unacknowledged) messages sent to the receiver (ordered by packet ID).
        /// </summary>
        public Queue<IMessage> PendingMessages
        {
            get
            {
                var queue = new Queue<IMessage>();

                // Sort packets by sent-order
                var sortedList = new List<uint>(_pendingPacketsMap.Keys);
                // Ascending id equals send order until the uint packet id wraps.
                sortedList.Sort();

                // Add in the messages of the packets
                foreach (uint packetId in sortedList)
                {
                    var messages = _pendingPacketsMap[packetId];
                    for (int i = 0; i < messages.GetLength(0); i++)
                    {
                        queue.Enqueue(messages[i]);
                    }
                }
                return queue;
            }
        }

        /// <summary>
        /// Gets the time to wait before sending a heartbeat packet to ensure that the
        /// connection is still active. This value is specified in milliseconds.
        /// </summary>
        public int HeartBeatPeriod
        {
            get { return _heartBeatPeriod; }
        }

        /// <summary>
        /// Gets the time to wait before timing out the connection when no heartbeat
        /// packets have been received. This value is specified in milliseconds.
        /// </summary>
        public int HeartBeatTimeout
        {
            get { return _heartBeatTimeout; }
        }

        /// <summary>
        /// Gets a value indicating whether or not there are any messages available to send.
        /// Note that to force sending a heartbeat or acknowledgment message, this needs to return true.
        /// </summary>
        public bool MessagesToSend
        {
            // Counts only queued acknowledgements; data in the caller's send queue is not
            // reflected here.
            get { return _acknowledgementMessages.Count > 0; }
        }

        public int PreferredSendSize => _preferredSendSize;

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Returns true if the sendQueue contains enough data for a full packet.
        /// </summary>
        /// <param name="sendQueue">A queue of pre-sized packets that need to be sent</param>
        /// <param name="sendQueueSize">The size of the queue</param>
        public bool FullPacketToSend(Queue<IMessage> sendQueue, int sendQueueSize)
        {
            // we want to perform this check all the time to allow TCP/IP networking stack sends faster
            return true;
        }

        /// <summary>
        /// Prepares the buffer of bytes to be sent by taking the packets from the specified queue and serializing them.
        /// </summary>
        /// <param name="sendQueue">The queue of messages that potentially need to be sent.</param>
        /// <param name="sendQueueSize">Number of bytes in the send queue..</param>
        /// <returns>The number of bytes ready to send.</returns>
        public int PrepareSendBuffer(Queue<IMessage> sendQueue, ref int sendQueueSize)
        {
            var ackPacket = false;
            var messagesSent = 0;
            // Space for the packet header and the Int32 message count is reserved first. Messages
            // are written after it, and the header is filled in last once the size is known.
            // Example: messages taking 10 and 20 bytes give bytesSent = HeaderLength + 34 and a
            // DataLength of 34.
            var bytesSent = MessageHeader.HeaderLength + 4; // Initial packet header length + no. messages length
            var pendingMessages = new Queue<IMessage>();

            this._binaryWriter.BaseStream.Position = bytesSent;

            // Are there ack/heartbeat packets to send?
            if (_acknowledgementMessages.Count > 0 && sendQueue != null && sendQueue.Count > 0)
            {
                // Yes but send ours first? If last packet was also an ack or heartbeat then don't worry.
                if (!_isLastSentAckPacket) ackPacket = true;
            }
            else // Send ack/heartbeat only because nothing else to send.
            {
                // Also reached when acks are pending but the send queue is null or empty.
                ackPacket = _acknowledgementMessages.Count > 0; // Only send if such packets exist.
            }


            // Acks override everything - then send, then finally heartbeats.
            if (ackPacket)
            {
                while (_acknowledgementMessages.Count > 0)
                {
                    IMessage ackMessage = _acknowledgementMessages.Peek();
                    // Old protocol only allows MessageHeaders but just check here to verify
                    if (!(ackMessage is MessageHeader))
                    {
                        // Only ReadPacket fills this queue, and only with received packet headers.
                        throw new InvalidDataException("PacketAdapterV100.PrepareSendBuffer, Incorrect message type in the ACK queue.");
                    }
                    else if (WriteMessage(ackMessage, ref bytesSent) == false)
                    {
                        // Acks that did not fit stay queued for the next packet.
                        break;
                    }
                    else
                    {
                        messagesSent++;
                        _acknowledgementMessages.Dequeue();
                    }
                }
            }
            else
            {
                // Send packets from the send queue (or until buffer is full)
                while (sendQueue.Count > 0)
                {
                    IMessage message = sendQueue.Peek();
                    if (message is HeartbeatMessage)
                    {
                        // Only send if there's other messages sent (No need to have multiple heartbeat msgs in one packet)
                        // Don't clear queue - if no messages at all - the heartbeat is there!
                        if (messagesSent > 0 || sendQueue.Count > 1)
                        {
                            sendQueue.Dequeue();
                            sendQueueSize -= message.Size(this._messageVersion); // QTS695982
                            continue;
                        }
                    }
                    if (WriteMessage(message, ref bytesSent) == false)
                    {
                        // The message that did not fit stays at the head of the queue and goes
                        // first in the next packet.
                        break;
                    }
                    sendQueue.Dequeue();
                    sendQueueSize -= message.Size(this._messageVersion); // QTS695982
                    pendingMessages.Enqueue(message);
                    messagesSent++;
                }
            }

            if (bytesSent <= MessageHeader.HeaderLength)
            {
                Torleren.Platform.Logging.Logger.Write(("PacketAdapter::PrepareSendBuffer(" + GetHashCode() + "): 0 bytes sent, packet id: " + (_nextPacketId + 1)), 0, TraceEventType.Error, "Transport");
            }

            // If nothing was written, 0 is returned and no packet id is consumed, so ids stay
            // consecutive.
            if (messagesSent > 0 && bytesSent > (MessageHeader.HeaderLength + 4))
            {
                var endOfPayload = this._binaryWriter.BaseStream.Position;
                this._binaryWriter.BaseStream.Position = 0;
                var payloadSize = bytesSent - MessageHeader.HeaderLength;
                // Pre-increment makes the first packet id 1, which differs from the initial
                // last-seen id of 0 in a receiver of this class, so the duplicate check does not
                // reject it. Ack packets draw from the same sequence.
                this.WritePacketHeader(payloadSize, ++this._nextPacketId, messagesSent, ackPacket);
                // Leaves the writer at the end of the payload, so its position again equals
                // bytesSent.
                this._binaryWriter.BaseStream.Position = endOfPayload;
                _isLastSentAckPacket = ackPacket;
                // TickCount is cast to uint, so the stored value wraps instead of going negative.
                _lastMessageSentMs = (uint)Environment.TickCount;
                // Only data packets are kept for resending, because ack packets are never
                // acknowledged and would never leave the map. Add throws if an id is reused while
                // still pending, which can happen only after the uint id wraps.
                if (!ackPacket)
                {
                    _pendingPacketsMap.Add(_nextPacketId, pendingMessages.ToArray());
                }
            }
            else
            {
                bytesSent = 0;
            }

            return bytesSent;
        }

        /// <summary>
        /// Extracts messages from the specified number of bytes held in the receive buffer.
        /// </summary>
        /// <param name="receivedBytes">The number of bytes to process in the receive buffer.</param>
        /// <param name="offset">Offset of the received bytes in the receive buffer; on return, the new offset to place 
        /// any new received bytes in the receive buffer. If zero is returned then
        /// no data as been processed and all the data should be right shifted to
        /// offset zero.</param>
        /// <returns>A queue of messages received.</returns>
        public Queue<IMessage> ExtractMessages(int receivedBytes, ref int offset)
        {
            if (Torleren.Platform.Logging.Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
            {
                Torleren.Platform.Logging.Logger.Write(("PacketAdapter::ExtractMessages(" + GetHashCode() + "):\treceived\t" + receivedBytes + "\toffset\t" + offset), 30, TraceEventType.Verbose, "Transport");
            }

            // An offset equal to the buffer length is allowed and means the buffer is full.
            if (offset > this._receiveBuffer.Length)
            {
                throw new ArgumentException("offset parameter must not be greater than _receiveBuffer length.");
            }

            // Process messages in the byte array.
            this._binaryReader.BaseStream.Position = 0;

            // Reading always restarts at position 0 because any unfinished packet from the
            // previous call was shifted to the front of the buffer, so byte 0 is always the start
            // of a packet.
            int endOfBuffer = offset + receivedBytes;
            Queue<IMessage> messages = new Queue<IMessage>();
            // ReadPacket rewrites offset on every pass. It is 0 after each complete packet. If it
            // stops on a partial packet, it is the count of leftover bytes, which have already
            // been moved to the front of the buffer. If offset and receivedBytes are both zero,
            // the loop never runs and offset stays zero.
            while (this._binaryReader.BaseStream.Position < endOfBuffer && this.ReadPacket(messages, endOfBuffer, out offset))
            {
            }

            return messages;
        }

        /// <summary>
        /// Invoked by the Dispose method to do the actual dis-posing of the object.
        /// </summary>
        /// <param name="disposing">
        /// Indicates that called by dis-posing owner (true - deterministic dispose),
        /// or the finaliser (false - non-deterministic cleanup = unmanaged resources cleanup).
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.SetBinaryReader(null);
                this.SetBinaryWriter(null);
            }
        }

        /// <summary>
        /// Sets the BinaryReader, disposing of any existing reader.
        /// </summary>
        /// <param name="binaryReader">The new BinaryReader.</param>
        private void SetBinaryReader(BinaryReader binaryReader)
        {
            // The identity check stops a reader from disposing itself when set again. Passing null
            // from Dispose releases the current reader and leaves the field null, after which the
            // adapter cannot read.
            if (this._binaryReader != null && this._binaryReader != binaryReader)
            {
                this._binaryReader.Dispose();
            }

            this._binaryReader = binaryReader;
        }

        /// <summary>
        /// Sets the BinaryWriter, disposing of any existing writer.
        /// </summary>
        /// <param name="binaryWriter">The new BinaryWriter.</param>
        private void SetBinaryWriter(BinaryWriter binaryWriter)
        {
            if (this._binaryWriter != null && this._binaryWriter != binaryWriter)
            {
                this._binaryWriter.Dispose();
            }

            this._binaryWriter = binaryWriter;
        }

        /// <summary>
        /// Reads the packet from the specified buffer of bytes.
        /// </summary>
        /// <param name="messages">Queue to place messages onto.</param>
        /// <param name="receivedEnd">Position of the received bytes.</param>
        /// <param name="offset">Offset to write data into the receive buffer.</param>
        /// <returns>True if a full packet was processed - false otherwise.</returns>
        private bool ReadPacket(Queue<IMessage> messages, int receivedEnd, out int offset)
        {
            int packetStart = (int)this._binaryReader.BaseStream.Position;
            int bytesToProcess = receivedEnd - packetStart;

            // Read the packet header.
            int numMessages;
            MessageHeader packetHeader;
            bool headerValid = ReadPacketHeader(bytesToProcess, out packetHeader, out numMessages);
            // If the header itself was incomplete, packetHeader is an unpopulated MessageHeader,
            // so this size is not a received one. If only the body was short, this is the real
            // packet size and it drives the resize below.
            var packetSize = packetHeader.DataLength + MessageHeader.HeaderLength;
            int endOfPacket = packetStart + packetSize;

            // Does the process buffer contain a whole packet?
            if (headerValid)
            {
                bool ackPacket = packetHeader.MessageAck;
                bool ackablePacket = false; // Does this packet contain non-ack type messages

                // Process as many messages as possible.
                while ((int)this._binaryReader.BaseStream.Position < endOfPacket)
                {
                    var message = this.ReadMessage();

                    if (ackPacket)
                    {
                        // Msgs in acks must only be packet headers
                        if (!(message is MessageHeader))
                        {
                            throw new InvalidDataException("PacketAdapterV100.ReadPacket, The ACK flag is set, but the packet contains data messages.");
                        }

                        uint ackPacketId = ((MessageHeader)message).MessageId;
                        IMessage[] ackedPackets = null;

                        // The id must be one this side sent that is still unacknowledged. A
                        // repeated or unknown ack is treated as corrupt data.
                        if (_pendingPacketsMap.TryGetValue(ackPacketId, out ackedPackets))
                        {
                            _pendingPacketsMap.Remove(ackPacketId);
                        }
                        else
                        {
                            throw new InvalidDataException("PacketAdapterV100.ReadPacket, Received is an unknown Ack message.");
                        }
                        // Don't count the acks as msgs.
                        numMessages--;

                        continue; // Keep processing
                    }

                    // Don't forward HeartbeatMessages but treat them as packets.
                    if (message is HeartbeatMessage)
                    {
                        // Heartbeats are not forwarded but still set ackablePacket, so the peer
                        // gets an acknowledgement for them.
                        numMessages--;
                    }
                    else
                    {
                        messages.Enqueue(message);
                    }
                    ackablePacket = true;
                }

                // Submit the messages read from this packet.
                if (Torleren.Platform.Logging.Logger.ShouldLog(30, TraceEventType.Verbose, "Transport"))
                {
                    Torleren.Platform.Logging.Logger.Write(("PacketAdapter::ReadPacket(" + GetHashCode() + "): \t\t\t\t\tmessages count:\t" + messages.Count), 30, TraceEventType.Verbose, "Transport");
                }

                // Any data or heartbeat message makes the packet acknowledgeable, but pure ack
                // packets never are, so acks are never acknowledged in turn. The queued header
                // carries the received packet id, which the sender looks up in its pending map.
                if (ackablePacket) // Queue acks for data/heartbeat packets
                {
                    _acknowledgementMessages.Enqueue(packetHeader);
                }

                offset = 0;

                return headerValid;
            }

            // Shift any bytes not processed to the start of the buffer.
            if (packetStart != 0)
            {
                // Example: 85 bytes are in the buffer and a complete 60-byte packet has been
                // consumed. packetStart is 60 and bytesToProcess is 25, so those 25 bytes move to
                // index 0 and offset becomes 25. The next receive then appends after them.
                Buffer.BlockCopy(_receiveBuffer, packetStart, _receiveBuffer, 0, bytesToProcess);
                receivedEnd -= packetStart;
                packetStart = 0;
            }

            // Ensure buffer is big enough.
            if (packetSize > _receiveBuffer.Length)
            {
                // Grows only when the whole packet cannot fit in the current buffer. The kept
                // bytes are copied and a new reader replaces the old one, so callers must fetch
                // ReceiveBuffer again after ExtractMessages rather than hold the old array.
                ResizeReceiveBuffer(bytesToProcess, packetSize);
            }

            // Write the new received bytes at the shifted position.
            offset = receivedEnd;

            return false;
        }

        /// <summary>
        /// Get, or add and return, the type identifier for the specified message.
        /// If the type is not known to the sender, then the full type name is appended
        /// to the packet following the type ID. 
        /// 
        /// NOTE: This code assumes that attempts to add a duplicate key will result
        /// in the exception being thrown.
        /// </summary>
        /// <param name="message">Message of the message to obtain the type id for.</param>
        /// <param name="assemblyTypeName">Assembly qualified name of the message.</param>
        private int GetTypeId(IMessage message, out string assemblyTypeName)
        {
            int typeId = 0;
            var type = message.GetType();
            // A known type returns its cached id and a null name. A new type's id is not cached
            // here; WriteMessage does that.
            var isNewType = !_sendTypes.TryGetValue(type, out typeId);
            assemblyTypeName = null;

            if (isNewType)
            {
                assemblyTypeName = type.AssemblyQualifiedName;
                // QTS 156437: outcoming messages replace version in name
                if (assemblyTypeName.Contains("Torleren.PelnoVik"))
                {
                    // For names containing the checked marker, the first "Version=" part and its
                    // trailing ", " are cut out, so the receiver resolves the type without a
                    // version. Searching for the comma from startIdx keeps the cut within that one
                    // part.
                    int startIdx = assemblyTypeName.IndexOf("Version");
                    if (startIdx > 0)
                    {
                        // for checking case with double names (Message surrogates)
                        int endIdx = assemblyTypeName.IndexOf(',', startIdx);
                        if (endIdx > 0)
                        {
                            endIdx += 2; // skip ", " (coma and space)
                        }
                        else
                        {
                            endIdx = assemblyTypeName.Length - 1;
                        }
                        assemblyTypeName = assemblyTypeName.Remove(startIdx, endIdx - startIdx);
                    }
                }
                else // replace current version with 1.0.0.0 for receivers that can not read the new version
                {
                    assemblyTypeName = assemblyTypeName.Replace(_currentVersion, _legacyVersion);
                }

                // The id is the hash of the rewritten name. The receiver never recomputes it; it
                // maps the id to the name that follows it on the wire, so the hash must be
                // consistent only within this sender.
                typeId = assemblyTypeName.GetHashCode();
            }

            return typeId;
        }

        /// <summary>
        /// Packet Header = { Data Size int32 . PacketID int32 . MessageCount (This is 
        /// actually the second field of the packet!) int32 }
        /// </summary>
        /// <param name="payloadSize"></param>
        /// <param name="packetId"></param>
        /// <param name="numMessages"></param>
        /// <returns></returns>
        private int WritePacketHeader(int payloadSize, uint packetId, int numMessages, bool ackPacket)
        {
            MessageHeader header = new MessageHeader();
            header.DataLength = payloadSize;
            header.MessageId = packetId;
            header.MessageAck = ackPacket;
            header.Version = ProtocolVersion;
            int bytes = header.Serialize(this._binaryWriter, this._messageVersion); // QTS695982

            // The message count follows the serialized header directly and is counted in
            // DataLength, not HeaderLength.
            this._binaryWriter.Write(numMessages);
            bytes += 4;

            return bytes; // Total no. of bytes written
        }

        /// <summary>
        /// Reads the packet header. The B Specification (not implemented) 32 byte packet header:
        /// { Unique Packet ID (To detect duplicates) 8 bytes . Version 4 bytes . Header 2 bytes .
        /// Type Flags ack/broadcast/multi 8 bytes . reserved 10 bytes 
        /// </summary>
        /// <returns>Returns true if had enough data to process the packet header, false otherwise.</returns>
        private bool ReadPacketHeader(int bytesToProcess, out MessageHeader packetHeader, out int numMessages)
        {
            packetHeader = new MessageHeader();
            numMessages = 0;

            if (bytesToProcess < MessageHeader.HeaderLength)
            {
                return false;
            }

            try
            {
                packetHeader.Deserialize(this._binaryReader, this._messageVersion); // QTS695982
                var packetSize = packetHeader.DataLength + MessageHeader.HeaderLength;

                // The header has been consumed but the body is incomplete. The reader position no
                // longer matters, because ExtractMessages restarts from 0 after the shift.
                if (bytesToProcess < packetSize)
                {
                    return false;
                }

                // Minimum packet size is packet header + no. of messages header (the int32 at least).
                if (packetHeader.DataLength < 4)
                {
                    throw new InvalidDataException("Packet must contain number of messages field.");
                }

                numMessages = this._binaryReader.ReadInt32();

                // Only a repeat of the immediately preceding id is caught; ids are not otherwise
                // checked for order.
                if (packetHeader.MessageId == _currentReceivedPacketId)
                {
                    Torleren.Platform.Logging.Logger.Write(("PacketAdapterV100::ReadMessageHeader(" + GetHashCode() + "): Packet Id was not incremented, packet id: " + packetHeader.MessageId), 0, TraceEventType.Error, "Transport");
                    throw new InvalidDataException("Duplicate packet received ID: " + packetHeader.MessageId);
                }

                _currentReceivedPacketId = packetHeader.MessageId;
                return true;
            }
            catch (Exception ex)
            {
                Torleren.Platform.Logging.Logger.Write(("PacketAdapterV100::ReadPacketHeader(" + GetHashCode() + "): " + ex.ToString()), 0, TraceEventType.Error, "Transport");
                // Incomplete data returns false above. Every other error, including the duplicate
                // check, is rethrown as InvalidDataException.
                throw new InvalidDataException(ex.ToString());
            }
        }

        /// <summary>
        /// Reads a message from the binary reader.
        /// </summary>
        /// <returns>The read message.</returns>
        private IMessage ReadMessage()
        {
            try
            {
                Type messageType;

                // Get the message type, if the existing type can not be found, try to instantiate a type from the assembly qualified name
                int typeId = this._binaryReader.ReadInt32();
                // An id not yet seen on this connection is followed by the type name; a known id
                // is followed directly by the message data.
                if (!this._receiveTypes.TryGetValue(typeId, out messageType))
                {
                    string assemblyQualifiedName = this._binaryReader.ReadString();
                    // QTS 156437: keep compatibility for version "1.0.0.0" of 14.2 and with older products
                    if (assemblyQualifiedName.Contains("Torleren.PelnoVik"))
                    {
                        int startIdx = assemblyQualifiedName.IndexOf("Version");
                        if (startIdx > 0)
                        {
                            // for checking case with double names (Message surrogates)
                            int endIdx = assemblyQualifiedName.IndexOf(',', startIdx);
                            if (endIdx > 0)
                            {
                                endIdx += 2; // skip ", " (coma and space)
                            }
                            else
                            {
                                endIdx = assemblyQualifiedName.Length - 1;
                            }
                            assemblyQualifiedName = assemblyQualifiedName.Remove(startIdx, endIdx - startIdx);
                        }
                    }
                    else // replace version 1.0.0.0 with the current version
                    {
                        assemblyQualifiedName = assemblyQualifiedName.Replace(_legacyVersion, _currentVersion);
                    }

                    Type receivedMessageType = Type.GetType(assemblyQualifiedName);
                    // Only concrete IMessage types may be created from a name read off the wire.
                    if (receivedMessageType == null || receivedMessageType.IsAbstract || !typeof(IMessage).IsAssignableFrom(receivedMessageType))
                    {
                        Torleren.Platform.Logging.Logger.Write(("PacketAdapter::ReadMessage(" + GetHashCode() + "): Invalid message type <" + assemblyQualifiedName + ">"), 0, TraceEventType.Error, "Transport");
                        throw new InvalidDataException("Unable to determine message type in packet.");
                    }
                    this._receiveTypes.Add(typeId, receivedMessageType);
                    messageType = receivedMessageType;
                }

                // Create an instance of the message without invoking the constructor.
                IMessage message = (IMessage)FormatterServices.GetUninitializedObject(messageType);

                // Call message.Deserialize
                message.Deserialize(this._binaryReader, this._messageVersion); // QTS695982
                // The instance was created without running constructors or field initializers, so
                // Deserialize must set all state the message uses.
                return message;
            }
            catch (Exception ex)
            {
                Torleren.Platform.Logging.Logger.Write(("PacketAdapterV100::ReadMessage(): " + ex.ToString()), 0, TraceEventType.Error, "Transport");
                // Every failure, including the type checks above, surfaces as InvalidDataException
                // carrying the original exception text.
                throw new InvalidDataException(ex.ToString());
            }
        }

        /// <summary>
        /// Resizes the sending buffer to the size specified, and then copies across any data that was in the old buffer.
        /// </summary>
        /// <param name="bytesToCopy">Number of bytes to copy from the source buffer.</param>
        /// <param name="requestedSize">Size required for the new buffer.</param>
        private void ResizeSendBuffer(int bytesToCopy, int requestedSize)
        {
            byte[] oldBuffer = this._sendBuffer;

            this._sendBuffer = new byte[requestedSize];
            // Copies the reserved header area and everything written so far, then continues
            // writing at the same position in the new array.
            Buffer.BlockCopy(oldBuffer, 0, this._sendBuffer, 0, bytesToCopy);
            SetBinaryWriter(new BinaryWriter(new MemoryStream(this._sendBuffer)));
            this._binaryWriter.BaseStream.Position = bytesToCopy;
        }

        /// <summary>
        /// Resizes the receiving buffer to the size specified, and then copies across any data that was in the old buffer.
        /// </summary>
        /// <param name="bytesToCopy">Number of bytes to copy from the source buffer.</param>
        /// <param name="requestedSize">Size required for the new buffer.</param>
        private void ResizeReceiveBuffer(int bytesToCopy, int requestedSize)
        {
            byte[] oldBuffer = this._receiveBuffer;

            this._receiveBuffer = new byte[requestedSize];
            Buffer.BlockCopy(oldBuffer, 0, this._receiveBuffer, 0, bytesToCopy);
            SetBinaryReader(new BinaryReader(new MemoryStream(this._receiveBuffer)));
        }

        /// <summary>
        /// Writes a message to the serializer.
        /// </summary>
        /// <param name="message">Message to write to the serializer.</param>
        /// <param name="bytesSent">The current number of bytes written to the buffer.</param>
        /// <returns>True if the message was successfully written, false otherwise.</returns>
        private bool WriteMessage(IMessage message, ref int bytesSent)
        {
            string assemblyTypeName = null;

            // Size excludes the Int32 type id written before each message, hence the extra 4.
            int messageSize = message.Size(this._messageVersion) + 4; // QTS695982: Include the size of an Int32 to represent the type.
            int typeId = GetTypeId(message, out assemblyTypeName);

            // Add message type string size if type needs to be added to dictionary
            if (assemblyTypeName != null)
            {
                messageSize += SerializationHelper.GetByteCount(assemblyTypeName, Encoding.UTF8);

                // The type is registered before the fit check, and the registration is undone if
                // the message is sent back. This keeps the type name going out with the first
                // message of that type actually written. The receiver learns an id only from a
                // name on the wire, so this set must match what was written.
                this._sendTypes.Add(message.GetType(), typeId);
            }

            // Copy to sending buffer if size is OK.
            if (messageSize + bytesSent > this._preferredSendSize)
            {
                // If bytes sent is more than the header and no. messages (3 int32's) then just return
                // so that we dispatch the packets as we currently have in the buffer; otherwise, allow
                // the buffer to resize to accommodate the larger packet.
                if (bytesSent > MessageHeader.HeaderLength + 4)
                {
                    // Undo the added type
                    if (assemblyTypeName != null)
                    {
                        this._sendTypes.Remove(message.GetType());
                    }

                    // Returning false sends the packet as it stands; the message is retried in the
                    // next packet.
                    return false;
                }
                else
                {
                    // preferredSendSize is a soft limit: the first message of a packet is always
                    // written, and the buffer grows to exactly bytesSent + messageSize if needed.
                    // Example: a preferred size of 1000 with a factor of 2 gives a 2000-byte
                    // buffer, so a lone 1500-byte message fits but a 2500-byte one forces a
                    // resize. The larger buffer is kept, so callers must read SendBuffer after
                    // each PrepareSendBuffer.
                    if (messageSize + bytesSent > this._sendBuffer.Length)
                    {
                        ResizeSendBuffer(bytesSent, messageSize + bytesSent);
                    }
                }
            }

            // Write Message type int32 followed by type name string and finally message data.
            this._binaryWriter.Write(typeId);

            if (assemblyTypeName != null)
            {
                this._binaryWriter.Write(assemblyTypeName);
            }

            message.Serialize(this._binaryWriter, this._messageVersion); // QTS695982
            bytesSent += messageSize;

            return true;
        }
    }
}
