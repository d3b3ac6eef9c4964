/*
 * Carries an opaque byte payload between two logical units. Each unit is written as two Int16
 * fields. The wire layout is the sender's network and priority, the receiver's network and
 * priority, an Int32 payload length, then the payload. Deserialize and Serialize walk that order
 * and return the bytes moved, and Size predicts the same count.
 */
using System;
using System.IO;
using Torleren.Platform.Transport;

namespace Torleren.PelnoVik.PlatformMessages
{
	[Serializable]
	public class PeerDriverMessage : IMessage, ISelfSerializable
	{
		public LogicalUnitID FromUnit { get; set; }
		public LogicalUnitID ToUnit { get; set; }
		public int Length { get; set; }
		public Byte[] Data { get; set; }

		public PeerDriverMessage( LogicalUnitID fromUnit, LogicalUnitID toUnit, byte[] msgData )
		{
			FromUnit	= fromUnit;
			ToUnit		= toUnit;
			Data		= msgData;
			// msgData must not be null, because Length is taken from it.
			Length		= msgData.Length;
		}

		public Int32 Deserialize( BinaryReader br, MessageVersion version )
		{
			Int32 bytesRead = 0;

			LogicalUnitID fromUnit;
			fromUnit.NetworkNumber = br.ReadInt16();
			bytesRead += 2;
			fromUnit.Priority = br.ReadInt16();
			bytesRead += 2;

			FromUnit = fromUnit;

			LogicalUnitID toUnit;
			toUnit.NetworkNumber = br.ReadInt16();
			bytesRead += 2;
			toUnit.Priority = br.ReadInt16();
			bytesRead += 2;
			ToUnit = toUnit;

			Length = br.ReadInt32();
			bytesRead += 4;

			// Rejects a negative length and, on a seekable stream, a length past the remaining
			// bytes. For example, at Position 100 of 110, a length of 20 throws before ReadBytes
			// could return a short array.
			CheckLength( br, Length );
			Data = br.ReadBytes( Length );
			bytesRead += Length;

			return bytesRead;
		}

		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
			Int32 bytesWritten = 0;

			bw.Write( FromUnit.NetworkNumber );
			bytesWritten += 2;
			bw.Write( FromUnit.Priority );
			bytesWritten += 2;
			bw.Write( ToUnit.NetworkNumber );
			bytesWritten += 2;
			bw.Write( ToUnit.Priority );
			bytesWritten += 2;

			bw.Write( Length );
			bytesWritten += 4;
			bw.Write( Data );
			bytesWritten += Length;

			return bytesWritten;
		}

		private static void CheckLength( BinaryReader br, Int32 length )
		{
			Stream stream = br.BaseStream;
			if( length < 0 || ( stream.CanSeek && length > stream.Length - stream.Position ) )
			{
				throw new InvalidDataException( "PeerDriverMessage data length " + length + " is not valid." );
			}
		}

		public int Size( MessageVersion version )
		{
			// Four Int16 unit fields make 8 bytes, plus 4 for the Int32 length.
			const int extraFields = 12;

			return extraFields + Length;
		}
	}
}
