/*
 * Defines a validation request that names a logical unit, an IO device and a driver, and its
 * acknowledgement, which carries the unit and an accept flag. Both messages write the unit as two
 * Int16 fields first. Serialize and Deserialize report their byte counts as the change in stream
 * position, so the base stream must support Position.
 */
using Torleren.Platform.Transport;
using System;
using System.IO;
using System.Text;

namespace Torleren.PelnoVik.PlatformMessages
{
	[Serializable]
	public class PeerValidation : IMessage, ISelfSerializable
	{
		public LogicalUnitID Unit { get; set; }

		/// <summary>
		/// The IODevice that we are trying to validate with.
		/// </summary>
		public String IODeviceName { get; set; }

		/// <summary>
		/// The Driver on the from end that we are trying to validate with.
		/// </summary>
		public String DriverName { get; set; }


		/// <summary>
		/// The arguments put the driver first, but the wire puts IODeviceName first.
		/// </summary>
		public PeerValidation( LogicalUnitID unit, String driverName, String ioDeviceName )
		{
			Unit			= unit;
			IODeviceName	= ioDeviceName;
			DriverName		= driverName;
		}

		public int Deserialize( BinaryReader br, MessageVersion version )
		{
			Int64 initialPosition = br.BaseStream.Position;

			LogicalUnitID unit;
			unit.NetworkNumber	= br.ReadInt16();
			unit.Priority		= br.ReadInt16();
			Unit = unit;

			// Read order must match Serialize: the device name comes before the driver name, and
			// each is a BinaryWriter length-prefixed string.
			IODeviceName	= br.ReadString();
			DriverName		= br.ReadString();

			return (int)(br.BaseStream.Position - initialPosition);
		}

		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
			Int64 initialPosition = bw.BaseStream.Position;

			bw.Write( Unit.NetworkNumber );
			bw.Write( Unit.Priority );
			// Neither name may be null, because BinaryWriter.Write(string) throws on null.
			bw.Write( IODeviceName );
			bw.Write( DriverName );

			return (int)(bw.BaseStream.Position - initialPosition);
		}

		public int Size( MessageVersion version )
		{
			// Adds the 4 bytes of the two Int16 unit fields to the count SerializationHelper gives
			// for each name.
			return SerializationHelper.GetByteCount( IODeviceName, Encoding.UTF8 ) +
				   SerializationHelper.GetByteCount( DriverName, Encoding.UTF8 ) + 2 + 2;
		}
	}

	[Serializable]
	public class PeerValidationAck : IMessage, ISelfSerializable
	{
		public LogicalUnitID Unit { get; set; }

		/// <summary>
		/// A flag to state whether or not the validation request was accepted or not.
		/// </summary>
		public Boolean Success { get; set; }

		public PeerValidationAck( LogicalUnitID unit, Boolean success )
		{
			Unit	= unit;
			Success	= success;
		}

		public int Deserialize( BinaryReader br, MessageVersion version )
		{
			Int64 initialPosition = br.BaseStream.Position;

			LogicalUnitID unit;
			unit.NetworkNumber	= br.ReadInt16();
			unit.Priority		= br.ReadInt16();
			Unit = unit;

			Success = br.ReadBoolean();

			return (int)(br.BaseStream.Position - initialPosition);
		}

		public int Serialize( BinaryWriter bw, MessageVersion version )
		{
			Int64 initialPosition = bw.BaseStream.Position;

			bw.Write( Unit.NetworkNumber );
			bw.Write( Unit.Priority );
			bw.Write( Success );

			return (int)(bw.BaseStream.Position - initialPosition);
		}

		public int Size( MessageVersion version )
		{
			// Two Int16 unit fields plus the single byte that BinaryWriter writes for a Boolean.
			return 2 + 2 + 1;
		}
	}
}
