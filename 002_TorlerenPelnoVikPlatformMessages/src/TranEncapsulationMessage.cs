/*
 * Wraps a typed byte payload whose length field width depends on MessageVersion: Int16 below
 * VERSION_V720_REV_0, Int32 from it on. The wire layout is an Int16 type, the length, then the
 * payload. Deserialize, Serialize and Size each pick the width with the same comparison, so all
 * three must stay in step.
 */
using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.PelnoVik.PlatformMessages
{
	[Serializable]
	public class TranEncapsulationMessage : IMessage, ISelfSerializable
	{
		private int _length;
		public int Length
		{
			get
			{
				return this._length;
			}
			set
			{
				this._length = value;
			}
		}

		private Int16 _type;
		public Int16 Type
		{
			get
			{
				return this._type;
			}
			set
			{
				this._type = value;
			}
		}

		private Byte[] _data;
		public byte[] Data
		{
			get
			{
				return this._data;
			}
			set
			{
				this._data = value;
			}
		}

		/// <summary>
		/// Data must be assigned before Serialize or Size, since both read its Length.
		/// </summary>
		public TranEncapsulationMessage()
		{
		}

		public Int32 Deserialize( BinaryReader br, MessageVersion version )
		{
			Int32 bytesRead = 0;

			_type = br.ReadInt16();
			bytesRead += 2;

			// Versions below 720 use a 16-bit length
			if( version < ProductVersion.VERSION_V720_REV_0 )
			{
				// ReadInt16 sign-extends, so a wire value above 32767 comes back negative and
				// CheckLength rejects it.
				_length = br.ReadInt16();
				bytesRead += 2;
			}
			else
			{
				_length = br.ReadInt32();
				bytesRead += 4;
			}

			CheckLength( br, _length );
			_data = br.ReadBytes( _length );
			bytesRead += _data.Length;

			return bytesRead;
		}

		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
			Int32 bytesWritten = 0;

			bw.Write( _type );
			bytesWritten += 2;

			// Old ver
			if( version < ProductVersion.VERSION_V720_REV_0 )
			{
				// An older peer can only hold lengths up to Int16.MaxValue. A length of 40000
				// throws here instead of being cast to a negative Int16.
				if( _length > 32767 || _length < 0 )
				{
					throw new InvalidOperationException( "Error sending a TranEncapsulationMessage size greater than " + Int16.MaxValue + " is not supported for connections with version less than " + ProductVersion.VERSION_V720_REV_0 );
				}

				bw.Write( (Int16)_length );
				bytesWritten += 2;
			}
			else
			{
				bw.Write( _length );
				bytesWritten += 4;
			}

			bw.Write( _data );
			bytesWritten += _data.Length;

			return bytesWritten;
		}

		private static void CheckLength( BinaryReader br, Int32 length )
		{
			Stream stream = br.BaseStream;
			if( length < 0 || ( stream.CanSeek && length > stream.Length - stream.Position ) )
			{
				throw new InvalidDataException( "TranEncapsulationMessage data length " + length + " is not valid." );
			}
		}

		public int Size( MessageVersion version )
		{
			// A 100-byte payload sizes to 104 for an older peer and 106 for a newer one.
			return ( 2 + _data.Length + ( ( version < ProductVersion.VERSION_V720_REV_0 ) ? 2 : 4 ) );
		}
	}
}
