/*
 * Writes and reads the session-opening identify message as a fixed-size frame: a message header
 * with packet Id 0, an inner header integer, a type hash, a type name and the message body. The
 * constructor sizes one send buffer and one receive buffer to exactly that frame and wraps each in
 * a reused stream and writer or reader. PrepareIdentifyMessage fills SendBuffer.
 * ExtractIdentifyMessage parses either ReceiveBuffer or a given array, and both overloads share
 * ReadIdentifyMessage, which maps failures to IdentifyResult values. Because the streams are
 * reused, an instance handles one message at a time in each direction.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Torleren.Platform.Net.Message;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Class encapsulating serialization and deserialization of
    /// Identify Messages.
    /// The Identify Message is the first message exchanged when a session is established.
    /// </summary>
    public sealed class IdentifyMessageAdapter
    {
        readonly int        _bufferSize;
        byte[]              _sendBuffer;
        byte[]              _receiveBuffer;
        MemoryStream        _sendStream;
        MemoryStream        _receiveStream;
        BinaryWriter        _binaryWriter;
        BinaryReader        _binaryReader;

        // Identify message is sent over the network as regular message with packet Id set to 0. 
        const uint                      _packetId = 0;

        /// <summary>
        /// Only the V100 name and hash are written; when reading, the hash of either V100 or V101
        /// is accepted.
        /// </summary>
        const string                    _assemblyTypeNameV100	= "Torleren.Platform.Net.Message.IdentifyMessage, Torleren.Platform.Net.Message, Version=1.0.0.0, Culture=neutral, PublicKeyToken=13aaee2494f61799";
        const int                       _assemblyTypeHashV100	= -869183893;    
        const string                    _assemblyTypeNameV101	= "Torleren.Platform.Net.Message.IdentifyMessage, Torleren.Platform.Net.Message, Version=1.1.0.0, Culture=neutral, PublicKeyToken=13aaee2494f61799";
        const int                       _assemblyTypeHashV101	= -1976133962;

        /// <summary>
        /// Header and body are serialized with this fixed version, independent of the protocol
        /// version carried inside the header.
        /// </summary>
        static readonly MessageVersion  _version                = ProductVersion.VERSION_V700_REV_0;

        /// <summary>
        /// Constructs an IdentifyMessage Adapter from a message object.
        /// </summary>
        public IdentifyMessageAdapter()
        {
            // The frame length is the header, two 4-byte integers, the encoded type name and the
            // fixed message length; both buffers have exactly this size, and
            // PrepareIdentifyMessage rejects any other total.
            _bufferSize     = MessageHeader.HeaderLength + 4 /* InnerHeader */ + 
                                                                  4 /* AssemblyTypeHash */ +
                                                                  SerializationHelper.GetByteCount(_assemblyTypeNameV100, Encoding.UTF8) /* AssembleTypeName */ +
                                                                  IdentifyMessage.Length; /* IdentifyMessage length */

            _sendBuffer     = new byte[_bufferSize];

            _receiveBuffer  = new byte[_bufferSize];

            _sendStream     = new MemoryStream(_sendBuffer);

            _receiveStream  = new MemoryStream(_receiveBuffer);

            _binaryWriter   = new BinaryWriter(_sendStream);

            _binaryReader   = new BinaryReader(_receiveStream);
        }

        public byte[] SendBuffer { get { return _sendBuffer; } }

        public byte[] ReceiveBuffer { get { return _receiveBuffer; } }

        public int PrepareIdentifyMessage(IdentifyMessage identifyMessage, SecurityMode securityMode)
        {
            // Rewinding lets the same buffer be reused for every prepared message.
            _binaryWriter.BaseStream.Position   = 0;

            // DataLength counts everything after the header. For the security flags, Off sets
            // neither flag, Required sets both, ForceRequired sets only MustSecure, and any other
            // mode sets only CanSecure.
            int sizeWritten                     = new MessageHeader
                                                  {
                                                      DataLength    = _bufferSize - MessageHeader.HeaderLength,
                                                      MessageId     = _packetId,
                                                      MessageAck    = false,
                                                      Version       = identifyMessage.ProtocolVersion,
                                                      CanSecure     = securityMode != SecurityMode.Off && securityMode != SecurityMode.ForceRequired,
                                                      MustSecure    = securityMode == SecurityMode.Required || securityMode == SecurityMode.ForceRequired
                                                  }
                                                  .Serialize(_binaryWriter, _version);

            // Write identify message identifier.

            int innerHeader                     = 1;

            _binaryWriter.Write(innerHeader);   

            // Write out the full assemble type name fields over.
            int totalWritten                    = sizeWritten + 4;

            _binaryWriter.Write(_assemblyTypeHashV100);

            _binaryWriter.Write(_assemblyTypeNameV100);
                        
            // Write out the identify message over.
            identifyMessage.Serialize(_binaryWriter, _version);

            // The running total adds the body size, the 4-byte hash and the type name byte count
            // to header plus inner header, and it is checked against the precomputed frame length.
            totalWritten = totalWritten + ( identifyMessage.Size(_version) + 4) + SerializationHelper.GetByteCount(_assemblyTypeNameV100, Encoding.UTF8);
        
            // On a mismatch the method throws, and the buffer contents are not to be sent.
            if (totalWritten != _bufferSize)
            {
                throw new InvalidDataException("IdentifyMessageAdapter.PrepareIdentifyMessage IdentifyMessage was not serialized correctly.");
            }

            return totalWritten;
        }

        public IdentifyResult ExtractIdentifyMessage(int receivedBytes, out MessageHeader outMessageHeader, out IdentifyMessage outIdentifyMessage)
        {
            outIdentifyMessage                  = null;
            outMessageHeader                    = null;

            // The length of the full serialized message received must match the size of the expected buffer 
            // The version of this implementation.
            if (receivedBytes < _bufferSize)
            {
                // Fewer bytes than a full frame are rejected before any read; more bytes are
                // accepted, and only one frame's worth is parsed.
                return IdentifyResult.invalidLength;
            }

            // Reset reader stream
            _binaryReader.BaseStream.Position   = 0;

            // Reads from ReceiveBuffer, so the received bytes must be copied there before this
            // call.
            return ReadIdentifyMessage(_binaryReader, ref outMessageHeader, ref outIdentifyMessage);;
        }

        public IdentifyResult ExtractIdentifyMessage(byte[] buffer, out MessageHeader outMessageHeader, out IdentifyMessage outIdentifyMessage)
        {
            outIdentifyMessage                  = null;
            outMessageHeader                    = null;

            // This overload makes no length check; a short array runs out of data mid-read, and
            // the resulting exception is reported as invalidData.
            MemoryStream memoryStream           = new MemoryStream(buffer);

            BinaryReader br                     = new BinaryReader(memoryStream);
           
            return ReadIdentifyMessage(br, ref outMessageHeader, ref outIdentifyMessage);;            
        }

        /// <summary>
        /// Each exception in the read path is logged and turned into invalidData, so callers get a
        /// result value and no exception from parsing.
        /// </summary>
        private IdentifyResult ReadIdentifyMessage(BinaryReader binaryReader, ref MessageHeader outMessageHeader, ref IdentifyMessage outIdentifyMessage)
        {
            try
            {
                // First read the message header that in encapsulated by the messaging system.
                MessageHeader messageHeader     = new MessageHeader();
                messageHeader.Deserialize(binaryReader, _version);

                // Read the InnerHeader identifier - not required.
                binaryReader.ReadInt32();

                // Read in the string type ID and convert in ID.
                int hashCode                    = binaryReader.ReadInt32();
                // The type name is read only to move past it; the hash alone decides acceptance.
                string typeName                 = binaryReader.ReadString();

                // Check that the hash codes match identity message
                if ((hashCode != IdentifyMessageAdapter._assemblyTypeHashV100) && (hashCode != IdentifyMessageAdapter._assemblyTypeHashV101))
                {
                    return IdentifyResult.invalidData;
                }

                // Read in the actual identify message data.
                IdentifyMessage identifyMessage = (IdentifyMessage)FormatterServices.GetUninitializedObject(typeof(IdentifyMessage));
                // The object is created without running a constructor and is filled by
                // Deserialize; reading fewer than IdentifyMessage.Length bytes yields
                // invalidLength.
                if (identifyMessage.Deserialize(binaryReader, _version) < IdentifyMessage.Length)
                {
                    return IdentifyResult.invalidLength;
                }

                // Seems everything is okay ...
                outMessageHeader            = messageHeader;
                // The outputs are set only on success, so on any failure both stay null.
                outIdentifyMessage          = identifyMessage;

                return IdentifyResult.success;
            }
            catch (Exception e)
            {
                Logging.Logger.Write(this.ToString() + " - "  + e.Message, 0, System.Diagnostics.TraceEventType.Error, "Transport");
                return IdentifyResult.invalidData;
            }
        }
    }
}
