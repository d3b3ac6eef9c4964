using System;
using System.IO;
using Torleren.Platform.Transport;
using Torleren.Platform.Logging;

namespace Torleren.Platform.PSI
{
	/// <summary>
	///	A structure describing the status of a write operation.
	/// </summary>
	[Serializable]
	public struct TagWriteStatus : ISelfSerializable
	{
		/// <summary>
		/// The general status for the write operation.
		/// </summary>
		/// <remarks>
		/// This property indicates whether the write was applied successfully. 
		/// Even if this property is set to OperationSucceeded, which is a positive response that the write
		/// request was successfully sent to the tag's device driver, the write is not guaranteed to complete 
		/// successfully. The reason for this is the fact that PSI writes are fundamentally asynchronous - 
		/// therefore this call will return successfully before the write request actually arrives at the device.
		/// The tag's device driver could then reject the write. When the status of a tag changes you should 
		/// call IPSIDataSource::GetTagStatus() to validate whether the write was successful.
		/// </remarks>
		public OperationStatus GeneralStatus;

		/// <summary>
		/// The device-specific status value returned during the write submission process.
		/// </summary>
		/// <remarks>
		/// The device-specific write status is an indicator of whether the write was successfully submitted
		/// to the device, and if not, it specifies any errors with the write that the device may have detected.
		/// The status contained in this property should not be confused with the tag's current status. This write 
		/// status data item identifies the status of the current write operation only. When the new value arrives
		/// at the device, the device may notify PSI that it either applied the write successfully, or that it rejected it.
		/// You must select the write status structure as an explicit part of your read operation - reading the tags
		/// status does not return the write status and vice versa.
		/// </remarks>
		public IPSIValue DeviceStatus;

		/// <summary>
		/// This is serialized after GeneralStatus and counts one byte in Size.
		/// </summary>
		public bool LogWrite;

		/// <summary>
		/// Constructor to initialize the different members of the class.
		/// </summary>
		/// <param name="GeneralStatus">The general status for the write operation.</param>
		/// <param name="DeviceStatus">The device-specific status value returned during the write submission process.</param>
		/// <param name="LogWrite">Whether the write is to be logged.</param>
        /// <summary>
        /// A status with no device status, not logged.
        /// </summary>
        public TagWriteStatus(OperationStatus GeneralStatus)
            : this(GeneralStatus, null, false)
        {
        }

        public TagWriteStatus(OperationStatus GeneralStatus, IPSIValue DeviceStatus, bool LogWrite)
		{
			this.GeneralStatus = GeneralStatus;
			this.DeviceStatus = DeviceStatus;
			this.LogWrite = LogWrite;
		}

		public override string ToString()
		{
			return GeneralStatus.ToString();
		}
        #region ISelfSerializable Members

        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            //  Both 'DeviceStatus' and 'GeneralStatus' are serialized. 'DeviceStatus' is substituted by the actual 
            //  value of the status of the write.
            //
            int result = IPSIValue.SerializePSIValue(bw, this.DeviceStatus);

            bw.Write((UInt16)this.GeneralStatus);
            bw.Write(this.LogWrite);

            // sizeof(UInt16) + sizeof(Boolean) is 2 + 1, adding 3 bytes to the device status size.
            result += sizeof(UInt16) + sizeof(Boolean);

            return result;
        }

        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            //  Both 'DeviceStatus' and 'GeneralStatus' are deserialized. 'DeviceStatus' is substituted by the actual
            //  value of the status of the write read from the stream.
            //
            int result = IPSIValue.DeserializePSIValue(br, out this.DeviceStatus);

            this.GeneralStatus = (OperationStatus) br.ReadUInt16();
            this.LogWrite = br.ReadBoolean();

            result += sizeof(UInt16) + sizeof(Boolean);

            return result;
        }

        public int Size(MessageVersion version)
        {
            // The total must match the bytes written by Serialize: the device status size plus 3.
            int result = IPSIValue.Size(DeviceStatus);

            //  'GeneralStatus' is serialized as a UInt16 ==> sizeof(UInt16)
            //  'LogWrite' is serialized as a Boolean ==> sizeof(Boolean)
            //
            result += sizeof(UInt16) + sizeof(Boolean);

            return result;
        }

        #endregion
    }
}
