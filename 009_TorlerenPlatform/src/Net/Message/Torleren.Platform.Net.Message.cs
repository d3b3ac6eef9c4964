using System;
using System.IO;
using System.Runtime.Serialization;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Net.Message
{
	/// <summary>
	/// Class <c>AcknowledgementMessage</c> represents the message sent in response to a service request.
	/// </summary>
	public class AcknowledgementMessage : IMessage
	{
		const int _messageSize = 4;
		uint _acknowledgementId;

		public uint AcknowledgementId { get { return _acknowledgementId; } }

		public AcknowledgementMessage( uint acknowledgementId )
		{
			_acknowledgementId = acknowledgementId;
		}

		/// <summary>
		/// write out the elements making up the message to the provided
		/// output stream.
		/// </summary>
		/// <param name="bw">
		/// BinaryWriter object to write the results to.
		/// </param>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
            // The message body is only the 4-byte acknowledgement id, whatever the version.
            bw.Write( _acknowledgementId );
            
			return _messageSize;
		}

		/// <summary>
		/// populate the contents of the message by reading from the input
		/// stream.  The provided byte array contains the data of the message.
		/// Leading header information is not included.
		/// </summary>
		/// <param name="br">
		/// BinaryReader object to read the message contents from.
		/// </param>
		/// <returns>
		/// The length of the message.  -1 is returned if the message
		/// is invalid.
		/// </returns>
		public int Deserialize( BinaryReader br, MessageVersion version )
		{
            _acknowledgementId = br.ReadUInt32();

			return _messageSize;
		}

		/// <summary>
		/// Gets the length of the message.
		/// </summary>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Size( MessageVersion version )
		{
			return _messageSize;
		}
	}
	/// <summary>
	/// Class <c>AddUserMessage</c> represents a message for adding users.
	/// </summary>
	public class AddUserMessage : IMessage
	{
		public AddUserMessage()
		{
		}

		/// <summary>
		/// write out the elements making up the message to the provided
		/// output stream.
		/// </summary>
		/// <param name="bw">
		/// BinaryWriter object to write the results to.
		/// </param>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
			// This message has no body, so nothing is written and its length is 0.
			return 0;
		}

		/// <summary>
		/// populate the contents of the message by reading from the input
		/// stream.  The provided byte array contains the data of the message.
		/// Leading header information is not included.
		/// </summary>
		/// <param name="br">
		/// BinaryReader object to read the message contents from.
		/// </param>
		/// <returns>
		/// The length of the message.  -1 is returned if the message
		/// is invalid.
		/// </returns>
		public int Deserialize( BinaryReader br, MessageVersion version )
		{
			return 0;
		}

		/// <summary>
		/// Gets the length of the message.
		/// </summary>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Size( MessageVersion version )
		{
			return 0;
		}
	}
	/// <summary>
	/// Class <c>CipherSuiteMessage</c> represents a list of CipherSuite that may be used in encrypting endpoint to secure a connection.
	/// </summary>
	public sealed class CipherSuiteMessage
	{
		private const int CanSecureIdx = 0;
		private const int MustSecureIdx = 1;

		/// <summary>
		/// The first byte holds CanSecure and the second holds MustSecure, each stored as 0 or 1.
		/// </summary>
		public byte[] Buffer { get; } = new byte[ByteCount];

		public CipherSuiteMessage()
		{

		}

		/// <summary>
		/// The buffer must hold at least ByteCount (2) bytes or indexing throws; its values are
		/// copied into this instance's own Buffer, not kept by reference.
		/// </summary>
		public CipherSuiteMessage( byte[] buffer )
		{
			// Only a byte equal to 1 counts as true here, while the getters treat any nonzero byte
			// as true; the setters store the result back into Buffer as 0 or 1.
			CanSecure = buffer[CanSecureIdx] == 1;
			MustSecure = buffer[MustSecureIdx] == 1;
		}

		public static int ByteCount { get { return 2; } }

		public bool CanSecure 
		{ 
			get {

				return Buffer[CanSecureIdx] != 0;
			}
			set
			{
				Buffer[CanSecureIdx] = (byte) ( value ? 1 : 0);
			}
		}

		public bool MustSecure
		{
			get
			{

				return Buffer[MustSecureIdx] != 0;
			}
			set
			{
				Buffer[MustSecureIdx] = (byte) (value ? 1 : 0);
			}
		}
	}
	/// <summary>
	/// Wrapper message object that allows for the combination of two different
	/// ISelfSerializable messages into one message.  The combined message is serialized
	/// and deserialized using the wrapped item's input message type.
	/// </summary>
	public class CombinedMessage<T, U> : IMessage, ICombinedMessage
		where T : ISelfSerializable
		where U : ISelfSerializable
	{
		private ISelfSerializable _msg1;
		private ISelfSerializable _msg2;

		public CombinedMessage( ISelfSerializable msg1, ISelfSerializable msg2 )
		{
			_msg1 = msg1;
			_msg2 = msg2;
		}
		
		public ISelfSerializable FirstMessage
		{
			get
			{
				return _msg1;
			}
		}

		public ISelfSerializable SecondMessage
		{
			get
			{
				return _msg2;
			}
		}

		public int Serialize(BinaryWriter bw, MessageVersion version )
		{
			// The two parts are written back to back with no separator or length between them, so
			// the reader must know T and U to split them; the result is the sum of both written
			// lengths.
			return _msg1.Serialize( bw, version ) + _msg2.Serialize( bw, version );
		}

		public int Deserialize(BinaryReader br, MessageVersion version )
		{
			// GetUninitializedObject creates T without running any constructor, so T's fields
			// start at their defaults and Deserialize must set every field it relies on.
			_msg1 = (ISelfSerializable)FormatterServices.GetUninitializedObject( typeof( T ) );
			// The first part is read in full before the second is created, so the second part
			// starts at the byte right after the first part's last byte.
			var len1 = _msg1.Deserialize( br, version );
			_msg2 = (ISelfSerializable)FormatterServices.GetUninitializedObject( typeof( U ) );
			var len2 = _msg2.Deserialize( br, version );
			return len1 + len2;
		}

		public int Size(MessageVersion version )
		{
			return _msg1.Size( version ) + _msg2.Size( version );
		}
	}
	/// <summary>
	/// Class <c>HeartbeatMessage</c> represents a message sent by one service on
	/// a regular basis so that the other service can determine if the connection
	/// has been broken.
	/// </summary>
	public class HeartbeatMessage : IMessage
	{
		public HeartbeatMessage()
		{
		}

		/// <summary>
		/// writes out the elements making up this message to the provided
		/// output stream.
		/// </summary>
		/// <param name="bw">
		/// BinaryWriter object to write the results to.
		/// </param>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
			// A heartbeat has no body; the header alone is enough to show the connection is still
			// alive.
			return 0;
		}

		/// <summary>
		/// populate the contents of the message by reading from the input
		/// stream.  The provided byte array contains the data of the message.
		/// Leading header information is not included.
		/// </summary>
		/// <param name="br">
		/// BinaryReader object to read the message contents from.
		/// </param>
		/// <returns>
		/// The length of the message.  -1 is returned if the message
		/// is invalid.
		/// </returns>
		public int Deserialize( BinaryReader br, MessageVersion version )
		{
			return 0;
		}

		/// <summary>
		/// Gets the length of the message.
		/// </summary>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Size( MessageVersion version )
		{
			return 0;
		}
	}
	/// <summary>
	/// Class <c>IdentifyMessage</c> represents a message should be sent immediately after opening 
	/// a new connection and will allow the target endpoint to determinze what type of service opened 
	/// the connection.
	/// </summary>
	public class IdentifyMessage : IMessage
	{
		const int _messageSize = 14;

		public IdentifyMessage( int serviceId )
		{
			ServiceId = serviceId;
		}

		public IdentifyMessage(int serviceId, short protocolVersion, short messageVersion):
			this( serviceId )
		{
			ProtocolVersion = (ProtocolVersion)protocolVersion;
			MessageVersion = (MessageVersion)messageVersion;
		}

		public static int Length
		{
			get { return IdentifyMessage._messageSize; }
		}

		public int ServiceId { get; private set; }

		/// <summary>
		/// Version of the protocol being used by the service.
		/// </summary>
		public ProtocolVersion ProtocolVersion { get; private set; }

		/// <summary>
		/// Version of the message being sent in this message.
		/// </summary>
		public MessageVersion MessageVersion { get; private set; }

		public override string ToString()
		{
			return string.Format("#_, Type={0:x}", GetType());
		}

		/// <summary>
		/// write out the elements making up the IdentifyMessage to the provided
		/// output stream.
		/// </summary>
		/// <param name="bw">
		/// BinaryWriter object to write the results to.
		/// </param>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
			// The 14 bytes are laid out as: service id (4), a 32-bit zero (4), a 16-bit zero (2),
			// message version (2), protocol version (2).
			bw.Write(ServiceId);		// 4
			bw.Write(0);				// 4
			bw.Write((short)0);			// 2
			bw.Write((short)MessageVersion);			// 2
			bw.Write((short)ProtocolVersion);			// 2

			return IdentifyMessage._messageSize;
		}

		/// <summary>
		/// populate the contents of the message by reading from the input
		/// stream.  The provided byte array contains the data of the message.
		/// Leading header information is not included.
		/// </summary>
		/// <param name="br">
		/// BinaryReader object to read the message contents from.
		/// </param>
		/// <returns>
		/// The length of the message.  -1 is returned if the message
		/// is invalid.
		/// </returns>
		public int Deserialize( BinaryReader br, MessageVersion version )
		{
			ServiceId = br.ReadInt32();
			// The two zero fields written by Serialize are read here only to move the reader past
			// them; their values are not used.
			var len = br.ReadInt32();
			var skip1 = br.ReadUInt16();
			// Read as a signed short to avoid changing behavior with existing
			// side versions <= 7.20
			MessageVersion = (MessageVersion)br.ReadInt16();
			// Protocol version comes after message version on the wire, the reverse of the
			// constructor's parameter order.
			ProtocolVersion = (ProtocolVersion) br.ReadInt16();

			return IdentifyMessage._messageSize;
		}

		/// <summary>
		/// Gets the length of this message.
		/// </summary>
		/// <returns>
		/// The length of the this message.
		/// </returns>
		public int Size( MessageVersion version )
		{
			return IdentifyMessage._messageSize;
		}
	}
	/// <summary>
	/// Each flag is its own bit, so several can be set together in the header's 16-bit flags field.
	/// </summary>
	[Flags]
	enum DataFlags : short
	{
		RequestAck			= 0x01,
		MessageAck			= 0x02,
		UseCompression		= 0x04,
		CanSecure			= 0x08,
		MustSecure			= 0x10,
	};
	/// <summary>
	/// Header for all messages sent on any connection.
	/// </summary>
	public class MessageHeader : IMessage
	{
		public static int HeaderLength
		{
			get { return MessageHeader._messageSize; }
		}
		int _dataLength;

		public int DataLength
		{
			get { return _dataLength; }
			set { _dataLength = value; }
		}

		DataFlags _dataFlags;

		public bool MessageAck
		{
			get
			{
				return ((_dataFlags &  DataFlags.MessageAck) != 0);
			}
			set
			{
				// Setting a flag changes only its own bit and leaves the other flags as they were.
				_dataFlags = value ? _dataFlags | DataFlags.MessageAck : _dataFlags &~DataFlags.MessageAck;
			}
		}

		public bool RequestAck
		{
			get
			{
				return ((_dataFlags &  DataFlags.RequestAck) != 0);
			}
			set
			{
				_dataFlags = value ? _dataFlags | DataFlags.RequestAck : _dataFlags &~DataFlags.RequestAck;
			}
		}

        public bool UseCompression
        {
            get
            {
                return ((_dataFlags & DataFlags.UseCompression) != 0);
            }
            set
            {
                _dataFlags = value ? _dataFlags | DataFlags.UseCompression : _dataFlags &~DataFlags.UseCompression;
            }
        }

		public bool CanSecure
		{
			get
			{
				return ((_dataFlags & DataFlags.CanSecure) != 0);
			}
			set
			{
				_dataFlags = value ? _dataFlags | DataFlags.CanSecure : _dataFlags &~DataFlags.CanSecure;
			}
		}

		public bool MustSecure
		{
			get
			{
				return ((_dataFlags & DataFlags.MustSecure) != 0);
			}
			set
			{
				_dataFlags = value ? _dataFlags | DataFlags.MustSecure : _dataFlags &~DataFlags.MustSecure;
			}
		}


		protected int _serviceId;
		protected int _priority;
		protected uint _messageId;
		public int Priority
		{
			get { return _priority; }
		}
		public uint MessageId
		{
			get { return _messageId; }
			set { _messageId = value; }
		}
		ProtocolVersion _version;
		public ProtocolVersion Version
		{
			get { return _version; }
			set { _version = value; }
		}

		const int _messageSize = 20;

		/// <summary>
		/// write out the elements making up the message header to the provided
		/// output stream.
		/// </summary>
		/// <param name="bw">
		/// BinaryWriter object to write the results to.
		/// </param>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
			// The fields are 4 + 2 + 4 + 4 + 4 + 2 = 20 bytes, which matches _messageSize; any new
			// field must change both.
			bw.Write(_dataLength);
			// The flags travel as a 16-bit value, so every bit defined in DataFlags must fit in a
			// short.
			bw.Write((short)_dataFlags);
			bw.Write(_serviceId);
			bw.Write(_priority);
			bw.Write(_messageId);
			bw.Write((short)_version);

			return MessageHeader._messageSize;
		}

		/// <summary>
		/// populate the contents of the message by reading from the input
		/// stream.  The provided byte array contains the data of the message.
		/// Leading header information is not included.
		/// </summary>
		/// <param name="br">
		/// BinaryReader object to read the message contents from.
		/// </param>
		/// <returns>
		/// The length of the message.  -1 is returned if the message
		/// is invalid.
		/// </returns>
		public int Deserialize( BinaryReader br, MessageVersion version )
		{
			_dataLength = br.ReadInt32();
			// The flags are cast without a check, so bits that DataFlags does not define are kept
			// and written back unchanged.
			_dataFlags = (DataFlags)br.ReadInt16();
			_serviceId = br.ReadInt32();
			_priority = br.ReadInt32();
			_messageId = br.ReadUInt32();
			_version = (ProtocolVersion)br.ReadInt16();

			return MessageHeader._messageSize;
		}

		/// <summary>
		/// Gets the length of the message.
		/// </summary>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Size( MessageVersion version )
		{
			return MessageHeader._messageSize;
		}
	}
	/// <summary>
	/// Class <c>RemoveUserMessage</c> represents a list of users that a service should stop notifying
	/// if changes are made.
	/// </summary>
	public class RemoveUserMessage : IMessage
	{
		public RemoveUserMessage()
		{
		}

		/// <summary>
		/// writes out the elements making up this message to the provided
		/// output stream.
		/// </summary>
		/// <param name="bw">
		/// BinaryWriter object to write the results to.
		/// </param>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
			return 0;
		}

		/// <summary>
		/// populate the contents of the message by reading from the input
		/// stream.  The provided byte array contains the data of the message.
		/// Leading header information is not included.
		/// </summary>
		/// <param name="br">
		/// BinaryReader object to read the message contents from.
		/// </param>
		/// <returns>
		/// The length of the message.  -1 is returned if the message
		/// is invalid.
		/// </returns>
		public int Deserialize( BinaryReader br, MessageVersion version )
		{
			return 0;
		}

		/// <summary>
		/// Gets the length of this message.
		/// </summary>
		/// <returns>
		/// The length of the this message.
		/// </returns>
		public int Size( MessageVersion version )
		{
			return 0;
		}
	}
  	/// <summary>
	/// Class <c>TranEncapsulationMessage</c> is used to encapsulate TranMessages
	/// into a serializable message.  The TranMessage is serialized as binary data.
	/// </summary>
	public class TranEncapsulationMessage : IMessage
	{
		public TranEncapsulationMessage()
		{
		}

		public int Length { get; set; }

		public short Type { get; set; }

		public Byte[] Data { get; set; }

		/// <summary>
		/// write out the elements making up the message to the provided
		/// output stream.
		/// </summary>
		/// <param name="bw">
		/// BinaryWriter object to write the results to.
		/// </param>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
			int size = 0;
			bw.Write(Type); size += 2;

            // Peers older than 7.20 carry the data length in a 16-bit field, so payloads longer
            // than short.MaxValue (32767 bytes) are rejected before anything past the type is
            // written.
            if ( version < ProductVersion.VERSION_V720_REV_0 )
            {
                if ( Data != null && Data.Length > short.MaxValue )
                {
                    throw new InvalidOperationException( string.Format( "Error sending a TranEncapsulationMessage size greater than {0} is not supported for connections with version less than {1}", short.MaxValue, ProductVersion.VERSION_V720_REV_0 ) );
                }
                // A null Data is written as length 0 and no payload bytes follow, so the reader
                // sees the same bytes as for an empty array.
                bw.Write(Data == null ? (short)0 : (short)Data.Length); size += 2;
            }
            else
            {
                // From 7.20 on, the length is a 32-bit field; for example a 40000-byte payload
                // gives 2 + 4 + 40000 = 40006 bytes written.
                bw.Write(Data == null ? 0 : Data.Length); size += 4;
            }
				
			if (Data != null && Data.Length > 0 )
			{
				bw.Write(Data); size += Data.Length;
			}

			return size;
		}

		/// <summary>
		/// populate the contents of the message by reading from the input
		/// stream.  The provided byte array contains the data of the message.
		/// Leading header information is not included.
		/// </summary>
		/// <param name="br">
		/// BinaryReader object to read the message contents from.
		/// </param>
		/// <returns>
		/// The length of the message.  -1 is returned if the message
		/// is invalid.
		/// </returns>
		public int Deserialize( BinaryReader br, MessageVersion version )
		{
			int size = 0;

			Type = br.ReadInt16(); size += 2;

            if ( version < ProductVersion.VERSION_V720_REV_0 )
            {
                // The 16-bit length is read as signed, so the older encoding can only describe
                // lengths up to 32767; a negative value leaves Data untouched and adds nothing to
                // size.
                Length = (int) br.ReadInt16(); size += 2;
            }
            else
            {
                Length = br.ReadInt32(); size += 4;
            }

			// When Length is zero or less, Data keeps whatever it held before this call.
			if ( Length > 0 )
			{
				// ReadBytes may return fewer bytes than Length at the end of the stream, so size
				// counts the bytes actually read rather than Length.
				Data = br.ReadBytes( Length ); size += Data.Length;
			}
			return size;
		}

		/// <summary>
		/// Gets the length of the message.
		/// </summary>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Size( MessageVersion version )
		{
            // Length of type (2 bytes) 
            // + length variable size (2 bytes when reading a message from a connection with version below 7.20, or 4 bytes for a connection with version higher or equals than 7.20) 
            // + data
            return 2 + ( version < ProductVersion.VERSION_V720_REV_0 ? 2 : 4 ) + Length;
		}
	}
	/// <summary>
	/// This class represents a user token which is what the protocol uses to 
	/// uniquely identify users on the server.
	/// </summary>
	public class UserToken : IUserToken, ISelfSerializable, IComparable, IEquatable<IUserToken>
	{
		private uint _userToken;

		public UserToken()
		{
	    }

		private UserToken( UserToken token )
		{
            // The next token is this token's value plus one and the original is left unchanged; at
            // uint.MaxValue the value wraps to 0 in the default unchecked context.
            _userToken = token._userToken + 1;
		}

        public uint CurrentUserToken
		{
			get { return _userToken; }
		}

		public override string ToString()
		{
			return _userToken.ToString();
		}

		/// <summary>
		/// Since the only contents of the UserToken is an integer, this method just
		/// increments the count and returns a new instance of the class.
		/// </summary>
		/// <returns>
		/// The next UserToken
		/// </returns>
		public IUserToken GetNextToken()
		{
			// because our message contents is an integer, just
			// keep count
			return new UserToken(this);
		}

		/// <summary>
		/// write out the elements making up the message to the provided
		/// output stream.
		/// </summary>
		/// <param name="bw">
		/// BinaryWriter object to write the results to.
		/// </param>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
            // The token is always written as a fixed 4-byte unsigned value, independent of the
            // message version.
            bw.Write( _userToken );
            
			return 4;
		}

		/// <summary>
		/// populate the contents of the message by reading from the input
		/// stream.  The provided byte array contains the data of the message.
		/// Leading header information is not included.
		/// </summary>
		/// <param name="br">
		/// BinaryReader object to read the message contents from.
		/// </param>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Deserialize( BinaryReader br, MessageVersion version )
		{
            _userToken = br.ReadUInt32();

			return 4;
		}

		/// <summary>
		/// Gets the length of the message.
		/// </summary>
		/// <returns>
		/// The length of the message.
		/// </returns>
		public int Size( MessageVersion version )
		{
			return 4;
		}

		/// <summary>
		/// Tokens are ordered by their numeric value; comparing with null or any other type throws
		/// ArgumentException.
		/// </summary>
		public int CompareTo( object obj )
		{
			if (obj is UserToken)
			{
				UserToken ut = (UserToken)obj;
                return _userToken.CompareTo( ut._userToken );
			}

			throw new ArgumentException( "object is not a UserToken" );
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="token">The token to compare with.</param>
		/// <returns>true if both tokens hold the same value; otherwise false.</returns>
		public bool Equals( IUserToken token )
		{

			// Only another UserToken with the same value is equal; null and other IUserToken types
			// give false.
			if ( token is UserToken )
			{
				UserToken ut = (UserToken)token;
				return _userToken.Equals( ut._userToken );
			}

			return false;
		}

        public override int GetHashCode()
        {
            // The hash comes from the same value that Equals compares, so equal tokens always hash
            // alike.
            return _userToken.GetHashCode();
        }
    }
}
