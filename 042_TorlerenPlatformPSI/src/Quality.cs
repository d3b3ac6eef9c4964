using System;

namespace Torleren.Platform.PSI
{
	/// <summary>
	/// Data Quality indicators for communication link quality and quality of the underlaying device.
	/// Implementation of the OPC Quality Enums and structs.
	/// </summary>
	[System.Serializable]
	public struct Quality : IEquatable<Quality>
	{
		/// <summary>
		/// Startbit of the general quality bits inside the generic.
		/// </summary>
		private const ushort generalQualityStartBit = 6;

		private ushort _generic;
		private TagStatus _tagStatus;
		private byte _reserved;
		private uint _datasourceErrorCode;
		private static ushort limitMask =		0x0003;
		private static ushort substatusMask =	0x003C;
		private static ushort generalMask =		0x00C0;
		private static ushort extendedMask =	0xFF00;


        /// <summary>
        /// A constructor based on the generic quality bits and the nonGeneric quality bits.
        /// </summary>
		public Quality(QualityGeneral general, ushort substatus, QualityLimit limit)
		{
			// Limit fills bits 0-1 without a shift, so it is written first and the other fields
			// are ORed on top.
			_generic = (ushort)limit;
			_generic |= GeneralQualityAsValue(general);
			// Substatus fills bits 2-5. Only the low 4 bits are kept, so 3 becomes 0x000C and 0x13
			// also ends up as 3.
			_generic |= (ushort)((substatus & 0x000F) << 2);
			_tagStatus = TagStatus.None;
			// The reserved byte stays 0 here and in every other constructor except the ulong one,
			// and no property can change it.
			_reserved = 0;
			_datasourceErrorCode = 0;
		}

		/// <summary>
		/// A constructor based on the generic quality bits and the nonGeneric quality bits.
		/// </summary>
		public Quality(QualityGeneral general, ushort substatus)
			: this(general, substatus, QualityLimit.NotLimited)
		{
		}

		public Quality(QualityGeneral general, ushort substatus, QualityLimit limit, uint datasourceErrorCode)
			: this(general, substatus, limit)
		{
			_datasourceErrorCode = datasourceErrorCode;
		}

		public Quality(QualityGeneral general, ushort substatus, QualityExtendedSubstatus extendedSubstatus)
		{
			_generic = GeneralQualityAsValue(general);
			_generic |= (ushort)((substatus & 0x000F) << 2);
			// Extended substatus fills the high byte, bits 8-15. A nonzero value here makes
			// IsSubstatusExtended true, whatever the other bits hold.
			_generic |= (ushort)(((ushort)extendedSubstatus & 0x00FF) << 8);
			_tagStatus = TagStatus.None;
			_reserved = 0;
			_datasourceErrorCode = 0;
		}

		/// <summary>
		/// Constructor based on the generic quality bits and the tagstatus.
		/// </summary>
		/// <param name="generic"></param>
		/// <param name="tagStatus"></param>
		/// <param name="datasourceErrorCode"></param>
		public Quality(ushort generic, TagStatus tagStatus, uint datasourceErrorCode)
		{
			// The generic word is taken as is, with no masking. Any combination of limit,
			// substatus, general and extended bits is accepted.
			_generic = generic;
			_tagStatus = tagStatus;
			_reserved = 0;
			_datasourceErrorCode = datasourceErrorCode;
		}

		/// <summary>
		/// Constructor based on only the generic quality to allow easy copying of OPC Quality().
		/// </summary>
		/// <param name="generic"></param>
		public Quality(ushort generic)
			: this(generic, 0, 0)
		{
		}

		/// <summary>
		/// This constructor assembles the quality from the raw value. Filling all members of the struct.
		/// </summary>
		public Quality(ulong qualityValue)
		{
			_generic = (ushort)(qualityValue & 0x000000000000FFFF);
			_tagStatus = (TagStatus)((qualityValue & 0x0000000000FF0000) >> 16);
			_reserved = (byte)((qualityValue & 0x00000000FF000000) >> 24);
			// The top 32 bits become the error code, the byte below them the reserved field and
			// the byte below that the tag status. This is the only constructor that can set the
			// reserved byte.
			_datasourceErrorCode = (uint)((qualityValue & 0xFFFFFFFF00000000) >> 32);
		}

		/// <summary>
		/// A reading function from general quality bits to a value enum.
		/// </summary>
		/// <param name="generalQualityValue"></param>
		/// <returns>General quality value enum.</returns>
		private static QualityGeneral GeneralQualityAsBits(ushort generalQualityValue)
		{
			// General quality fills bits 6-7 and is shifted down to the range 0-3 before the cast
			// to the enum.
			return (QualityGeneral)((generalQualityValue & generalMask) >> generalQualityStartBit);
		}

		/// <summary>
		/// A reading function from an QualityGeneral enum to general quality bits.
		/// </summary>
		/// <param name="generalQuality"></param>
		private static ushort GeneralQualityAsValue(QualityGeneral generalQuality)
		{
			// This is the inverse of GeneralQualityAsBits. The predefined general qualities pass
			// its result to the ushort constructor as a complete generic word.
			return (ushort)((ushort)generalQuality << generalQualityStartBit);
		}

		/// <summary>
		/// General property to get/set the raw 16 bits wide generic quality.
		/// </summary>
		public ushort Generic
		{
			get { return _generic; }
			set { _generic = value; }
		}

		/// <summary>
		/// Property to read/write the general status bits from the generic.
		/// </summary>
		public QualityGeneral GeneralStatus
		{
			get { return GeneralQualityAsBits(_generic); }
			set
			{
				// The old general bits must be cleared first, otherwise ORing the new value would
				// merge with them. Substatus, extended substatus and limit use the same
				// clear-then-set order.
				_generic &= (ushort)~generalMask;
				_generic |= GeneralQualityAsValue(value);
			}
		}

		/// <summary>
		/// Property to read/write the substatus bits from the generic.
		/// </summary>
		public byte Substatus
		{
			get { return (byte)((_generic & substatusMask) >> 2); }
			set 
			{
				_generic &= (ushort)~substatusMask;
				// As in the constructors, only the low 4 bits of the value are stored, so values
				// above 15 wrap around.
				_generic |= (ushort)((value & 0x000F) << 2);
			}
		}

		/// <summary>
		/// Property to read/write the extended substatus bits from the generic.
		/// </summary>
		public byte ExtendedSubstatus
		{
			get { return (byte)((_generic & extendedMask) >> 8);  }
			set 
			{
				_generic &= (ushort)~extendedMask;
				_generic |= (ushort)((value & 0x00FF) << 8); 
			}
		}

		/// <summary>
		/// Property to read/write the limit bits from the generic.
		/// </summary>
		public QualityLimit LimitStatus
		{
			get { return (QualityLimit)((ushort)(_generic & limitMask)); }
			set 
			{
				_generic &= (ushort)~limitMask;
				_generic |= (ushort)value; 
			}
		}

		/// <summary>
		/// A property telling whether the extended substatus is meant in this quality object or not.
		/// </summary>
		public bool IsSubstatusExtended { get { return (_generic & extendedMask) > 0;  } }

		/// <summary>
		/// Property to read/write of the tag status bits.
		/// </summary>
		public TagStatus TagStatus
		{
			get { return _tagStatus; }
			set { _tagStatus = value; }
		}


		/// <summary>
		/// Convenience Property to read/write to in the tag status the override bit.
		/// </summary>
		public bool IsOverride
		{
			get { return 0 != (_tagStatus & TagStatus.OverrideActive); }
			set 
			{
				if (value) {
                    _tagStatus |= TagStatus.OverrideActive;
                } else {
                    _tagStatus &= ~TagStatus.OverrideActive;
				}
			}
		}

		/// <summary>
		/// Convenience Property to read/write to in the tag status the control inhibit bit.
		/// </summary>
		public bool IsControlInhibit
		{
			get { return 0 != (_tagStatus & TagStatus.ControlInhibited); }
			set
			{
                if (value) {
                    _tagStatus |= TagStatus.ControlInhibited;
				} else {
					_tagStatus &= ~TagStatus.ControlInhibited;
				}
			}
		}

		/// <summary>
		/// Property for the datasource error code bits of the quality.
		/// </summary>
		public uint DatasourceErrorCode
		{
			get { return _datasourceErrorCode; }
			set { _datasourceErrorCode = value; }
		}

        public ulong QualityValue
        {
			get
			{
				// Inverse of the ulong constructor. Bits 0-15 hold the generic word, 16-23 the tag
				// status, 24-31 the reserved byte and 32-63 the error code. Generic 0x0040 with
				// tag status 0x01, reserved 0 and error code 5 gives 0x0000000500010040.
				ulong completeQuality = (ulong)_generic;
				completeQuality &= 0x000000000000FFFF;
				// The cast to byte keeps only the low 8 bits of the tag status, since only bits
				// 16-23 are set aside for it.
				ulong tagstatus =  (ulong)(byte)_tagStatus & 0x00000000000000FF;
				tagstatus <<= 16;
				ulong reserved = (ulong)_reserved & 0x00000000000000FF;
				reserved <<= 24;
				ulong datasourceErrorCode = (uint)_datasourceErrorCode & 0x00000000FFFFFFFF;
				datasourceErrorCode <<= 32;
				completeQuality |= tagstatus;
				completeQuality |= reserved;
				completeQuality |= datasourceErrorCode;
				return completeQuality;
			}
        }



		/// <summary>
		/// Bad general quality without substatus information, so it is "bad non specific".
		/// </summary>
		public static readonly Quality BadGeneral = new Quality(GeneralQualityAsValue(QualityGeneral.Bad));

		/// <summary>
		/// Means Good Quality General.
		/// </summary>
		public static readonly Quality GoodGeneral = new Quality(GeneralQualityAsValue(QualityGeneral.Good));

		/// <summary>
		/// Means Bad Quality General with extended substatus waiting for initial data.
		/// </summary>
		public static readonly Quality BadWaitingForInitialData = new Quality(QualityGeneral.Bad, 8, QualityExtendedSubstatus.WaitingForInitialData);

		/// <summary>
		/// The same quality as BadWaitingForInitialData, under the name some callers use.
		/// </summary>
		public static readonly Quality BadWaitingForInitalData = BadWaitingForInitialData;

		// Substatus numbers (QualitySubstatusBad, QualitySubstatusUncertain) by the names that
		// clients use.
		public const ushort BadSubstatusNonspecific = (ushort)QualitySubstatusBad.NonSpecific;
		public const ushort BadSubstatusLastUsableValue = (ushort)QualitySubstatusBad.LastKnownValue;
		public const ushort BadSubstatusInitialValue = (ushort)QualitySubstatusBad.WaitingForInitialData;
		public const ushort UncertainSubstatusLastUsableValue = (ushort)QualitySubstatusUncertain.LastUsableValue;

		/// <summary>
		/// Means Bad Quality General with substatus out of service.
		/// </summary>
		public static readonly Quality BadOutOfService = new Quality(QualityGeneral.Bad, 7, QualityExtendedSubstatus.OutOfService);

		/// <summary>
		/// This quality asks for an uncertain quality caused by "NotReplicated"
		/// </summary>
		public static readonly Quality UncertainNotReplicated = new Quality(QualityGeneral.Uncertain, 0, QualityExtendedSubstatus.NotReplicated);

		/// <summary>
		/// Means Bad Quality General with substatus failure, in this case its related to the underlaying device.
		/// </summary>
		public static readonly Quality BadDeviceFailure = new Quality(QualityGeneral.Bad, 3, QualityLimit.None);

		/// <summary>
		/// Means Bad Quality General with substatus configuration error, in this case the underlaying device is not known to the comm link.
		/// </summary>
		public static readonly Quality BadCommNotInit = new Quality(QualityGeneral.Bad, 0, QualityExtendedSubstatus.CommunicationNotInitialised);

		/// <summary>
		/// Means Bad Quality General with substatus configuration error, in this case the underlaying device is known but the communcation to it does not work as expected.
		/// </summary>
		public static readonly Quality BadCommBad = new Quality(QualityGeneral.Bad, 0, QualityExtendedSubstatus.CommunicationBad);

		/// <summary>
		/// Means Bad Quality general with substatus configuration error and in this case the tag URI failed to resolve cluster because of missing cluster name.
		/// </summary>
		public static readonly Quality BadNoClusterSpecified = new Quality(QualityGeneral.Bad, 0, QualityExtendedSubstatus.NoClusterSpecified);

		/// <summary>
		/// Means Bad Quality general with substatus configuration error and in this case the tag URI failed to resolve cluster because of bad cluster name..
		/// </summary>
		public static readonly Quality BadClusterNotFound = new Quality(QualityGeneral.Bad, 0, QualityExtendedSubstatus.ClusterNotFound);

		/// <summary>
		/// Means Bad Quality general with substatus configuration error and in this case the tag URI failed to resolve cluster because of disabled cluster.
		/// </summary>
		public static readonly Quality BadClusterDisabled = new Quality(QualityGeneral.Bad, 0, QualityExtendedSubstatus.ClusterDisabled);

		/// <summary>
		/// Means Bad Quality General with substatus config error, in this case the whole session is not connected.
		/// </summary>
		public static readonly Quality SessionNotConnected = new Quality(QualityGeneral.Bad, 0, QualityExtendedSubstatus.SessionNotConnected);

		/// <summary>
		/// Means Bad Quality General with substatus config error, in this case the remote tag resolve timed out.
		/// </summary>
		public static readonly Quality BadTagResolveTimeout = new Quality(QualityGeneral.Bad, 0, QualityExtendedSubstatus.ResolveTagTimeout);

		/// <summary>
		/// Means Bad Quality general with substatus configuration error and in this case the tag URI failed to resolve because of bad item name.
		/// </summary>
		public static readonly Quality BadInvalidTag = new Quality(QualityGeneral.Bad, 0, QualityExtendedSubstatus.InvalidTag);

		/// <summary>
		/// Means Bad Quality General with substatus last known value, tag is in service.
		/// </summary>
		public static readonly Quality BadLastKnown = new Quality(QualityGeneral.Bad, 5, QualityLimit.None);

		/// <summary>
		/// Means Bad Quality General with substatus configuration error, in this case the input argument (can be value or quality) is invalid..
		/// </summary>
		public static readonly Quality BadInvalidArgument = new Quality(QualityGeneral.Bad, 0, QualityExtendedSubstatus.InvalidArgument);

		/// <summary>
		/// Means Bad Quality General with substatus error, in this case the received data is invalid (e.g. exception).
		/// </summary>
		public static readonly Quality BadInvalidData = new Quality(QualityGeneral.Bad, 0, QualityExtendedSubstatus.InvalidData);

		/// <summary>
		/// Means Uncertain Quality General.
		/// </summary>
		public static readonly Quality UncertainGeneral = new Quality(GeneralQualityAsValue(QualityGeneral.Uncertain));

		/// <summary>
		/// Means Invalid Quality General.
		/// </summary>
		public static readonly Quality InvalidGeneral = new Quality(GeneralQualityAsValue(QualityGeneral.Invalid));

        public override bool Equals(object other)
        {
            // A null argument or a boxed value of another type gives false instead of throwing.
            return other is Quality && Equals((Quality)other);
        }

        public static bool operator ==(Quality lhs, Quality rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Quality lhs, Quality rhs)
        {
            return !lhs.Equals(rhs);
        }

        /// <summary>
        /// Get a string date for the Quality
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Get a string date for the quality, possibly as a short string
        /// </summary>
        /// <param name="shortMode">Use a short version</param>
        /// <returns>STring version of the data</returns>
        public string ToString(bool shortMode)
        {
            // The short form gives fixed-width hex fields so that the columns line up, and it ends
            // with a trailing space. Limit values without their own symbol, None among them, are
            // shown as "N".
            if (shortMode)
            {
                string limit = "N";
                switch (LimitStatus)
                {
                    case QualityLimit.AboveHigh:    limit = ">"; break;
                    case QualityLimit.BelowLow:     limit = "<"; break;
                    case QualityLimit.Constant:     limit = "="; break;
                }

                // "??" appears only when the general status matches none of the four cases below.
                string quality = "??";
                switch (GeneralStatus)
                {
                    case QualityGeneral.Bad:        quality = "BD"; break;
                    case QualityGeneral.Good:       quality = "GD"; break;
                    case QualityGeneral.Invalid:    quality = "IN"; break;
                    case QualityGeneral.Uncertain:  quality = "UN"; break;
                }

                string format = "{0} {1:X2} {2} {3:X2} {4:X2} {5:X8} ";
                return string.Format(format, quality, Substatus, limit, ExtendedSubstatus, (ushort)TagStatus, _datasourceErrorCode);
            }
            else
            {
                // The long form prints the general and limit status as enum names rather than
                // numbers.
                string format = "QQ:{0} SSSS:0x{1:X} LL:{2} EXTS:0x{3:X} TS:0x{4:X2} DSC:0x{5:X8}";
                return string.Format(format, GeneralStatus, Substatus, LimitStatus, ExtendedSubstatus, (ushort)TagStatus, _datasourceErrorCode);

            }
        }

        /// <summary>
        /// Get the hash code for the object, for consistency with Equals
        /// </summary>
        /// <returns>Integer hascode for the object</returns>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        public bool Equals(Quality other)
        {
            // Equality compares the packed 64-bit value, so the reserved byte and the error code
            // count as well. Two qualities with the same status bits but different error codes are
            // not equal.
            return this.QualityValue == other.QualityValue;
        }
    }
}
