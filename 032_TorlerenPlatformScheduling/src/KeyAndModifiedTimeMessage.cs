using System;
using System.Collections.Generic;

using Torleren.Platform.PSI;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling
{
	/// <summary>
	/// Wire format: a one-byte last flag, a 4-byte record count, then per record the key and, when
	/// SerialiseModifiedTime allows it, an 8-byte modified time.
	/// </summary>
	public abstract class KeyAndModifiedTimeMessage<TKeyType> : IMessage, ISelfSerializable
	{
		private int _records;
		private IEnumerable<ISynchronisable<TKeyType>> _list;
		private bool _last;

		public abstract bool SerialiseModifiedTime(MessageVersion version);

		/// <summary>
		/// The count is written as given and is not checked against the list, so it must match the
		/// number of elements the list yields.
		/// </summary>
		public KeyAndModifiedTimeMessage(IEnumerable<ISynchronisable<TKeyType>> list, int count, bool last)
		{
			_list = list;
			_records = count;
			_last = last;
		}

		/// <summary>
		/// Gets whether this message is the last one
		/// </summary>
		public bool Last
		{
			get
			{
				return _last;
			}
		}

		/// <summary>
		/// Gets the number of records in the message
		/// </summary>
		public int Records
		{
			get
			{
				return _records;
			}
		}

		public IEnumerable<ISynchronisable<TKeyType>> List
		{
			get
			{
				return _list;
			}
		}

		/// <summary>
		/// Returns a string description of this message
		/// </summary>
		/// <returns>The string description</returns>
		public override string ToString()
		{
			string message = String.Format("#_, Type={0:x}", GetType());
			return message;
		}

		/// <summary>
		/// Serializes the values in to a message ready to be send to a stream
		/// </summary>
		/// <param name="bw">Writer representing the data stream to write this message to</param>
		/// <returns>The number of bytes written to bw</returns>
		public virtual int Serialize(System.IO.BinaryWriter bw, MessageVersion version)
		{
			int bytesWritten = 0;

			bw.Write(_last);
			// BinaryWriter writes a bool as one byte.
			bytesWritten++;

			bw.Write(_records);
			// The count is an int, but sizeof(uint) gives the same 4 bytes.
			bytesWritten += sizeof(uint);

			// The list is enumerated again here after Size, so it has to yield the same elements
			// each time.
			foreach (ISynchronisable<TKeyType> element in _list)
			{
				bytesWritten += SerializeKey(bw, version, element);
				if (SerialiseModifiedTime(version))
				{
					bw.Write((long)element.GetModifiedTime());
					bytesWritten += 8;
				}
			}

			return bytesWritten;
		}

		/// <summary>
		/// The default writes no key; derived classes override this to put a key on the wire.
		/// </summary>
		public virtual int SerializeKey(System.IO.BinaryWriter bw, MessageVersion version, ISynchronisable<TKeyType> element)
		{
			return 0;
		}

		/// <summary>
		/// Unserialize a message from a datastream
		/// </summary>
		/// <param name="br">Reader respresenting a data stream to read from </param>
		/// <returns>The number of bytes read from br</returns>
		public virtual int Deserialize(System.IO.BinaryReader br, MessageVersion version)
		{
			int bytesRead = 0;

			List<ISynchronisable<TKeyType>> elements = new List<ISynchronisable<TKeyType>>();

			_last = br.ReadBoolean();
			bytesRead++;

			// The record count comes from the stream and bounds the loop; a negative value reads
			// no records.
			_records = br.ReadInt32();
			bytesRead += sizeof(uint);

			for (int n = 0; n < _records; ++n)
			{
				Synchronisable<TKeyType> element = new Synchronisable<TKeyType>();
				bytesRead += DeserializeKey(br, version, element);

				if (SerialiseModifiedTime(version))
				{
					long modifiedTime = br.ReadInt64();
					bytesRead += 8;

					// Read and write must agree on SerialiseModifiedTime for the same version, or
					// the records fall out of step.
					element.SetModifiedTime((Timestamp)modifiedTime);					
				}
				elements.Add(element);
			}

			// Replaces any list passed to the constructor with the elements just read.
			_list = elements;

			return bytesRead;
		}

		public virtual int DeserializeKey(System.IO.BinaryReader br, MessageVersion version, ISynchronisable<TKeyType> element)
		{
			return 0;
		}

		/// <summary>
		/// Returns the number of bytes that this message will occupy when serialized
		/// </summary>
		/// <returns>The size of the Message once serialized </returns>
		public virtual int Size(MessageVersion version)
		{
			int size = 0;

			size++; // last;
			size += sizeof(uint); // records;

			foreach (ISynchronisable<TKeyType> element in _list)
			{
				size += SizeKey(version, element);
			}

			if (SerialiseModifiedTime(version))
			{
				// Uses the stored count, not the list length; both have to agree for the size to
				// match Serialize. For example, 3 records with int keys give 1 + 4 + 3×4 + 3×8 =
				// 41 bytes.
				size += 8 * _records;
			}

			return size;
		}

		public virtual int SizeKey(MessageVersion version, ISynchronisable<TKeyType> element)
		{
			return 0;
		}
	}
}
