/*
 * Holds one tag reading (a value, its quality and a timestamp) and writes it to or reads it from a
 * binary stream in one of two layouts, chosen by comparing the message version with
 * VERSION_V720_REV_0. From that version on, the layout carries the full quality word. Older
 * versions get a 32-bit quality, with some uncertain limit states sent as good. Serialize,
 * Deserialize and Size share the same version test and header widths, so each gives the same byte
 * count for a given version and value.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI
{
    [Serializable]
    [XmlRoot(ElementName = "tagValueLight", Namespace = "http://schemas.vendor.example/Platform/PSI/DataSource/PersistenceCache/V1/")]
    public struct TagValueLight : ISelfSerializable, IEquatable<TagValueLight>
    {
        private Quality _quality;
        private Timestamp _timestamp;
        private IPSIValue _value;

        public TagValueLight(IPSIValue value, Quality quality, Timestamp timestamp)
        {
            _value = value;
            _quality = quality;
            _timestamp = timestamp;
        }

        public IPSIValue Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public Quality Quality
        {
            get { return _quality; }
            set { _quality = value; }
        }

        public Timestamp Timestamp
        {
            get { return _timestamp; }
            set { _timestamp = value; }
        }
        #region Comparison Methods
        /// <summary>
        /// A boxed TagValueLight goes to the typed Equals; any other object falls back to the base
        /// value-type comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is TagValueLight)
            {
                TagValueLight val = (TagValueLight)obj;
                return this.Equals(val);
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// The value's hash is mixed in only when a value is set; quality and timestamp are always
        /// XORed in.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = base.GetHashCode();
            if (_value != null) hashCode ^= _value.GetHashCode();
            hashCode ^= _quality.GetHashCode();
            hashCode ^= _timestamp.GetHashCode();
            return hashCode;         }

        public static bool operator ==(TagValueLight valueL, TagValueLight valueR)
        {
            if ((object)valueL == null)
                return (object)valueR == null;
            return valueL.Equals(valueR);
        }

        public static bool operator !=(TagValueLight valueL, TagValueLight valueR)
        {
            if ((object)valueL == null)
                return (object)valueR != null;
            return !valueL.Equals(valueR);        
        }

        public override string ToString()
        {
            return string.Format("Value {0}, Quality {1}, Timestamp {2}", _value, _quality, _timestamp);
        }
        #endregion

        #region IEquatable<TagValueLight> Members

        /// <summary>
        /// Value is compared with == on an interface type, which is reference equality, so two
        /// separate value objects with the same content make the readings unequal; quality and
        /// timestamp are compared with !=.
        /// </summary>
        public bool Equals(TagValueLight other)
        {
            if ((object)other == null)
                return false;
            if (_value != other._value ||
                _quality != other._quality ||
                _timestamp != other._timestamp)
                return false;

            return true;
        }

        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            int size = 0;
            // In the newer layout the quality is read back as a UInt64 and followed by an 8-byte
            // timestamp, counted together as a 16-byte header ahead of the value bytes.
            if (version >= ProductVersion.VERSION_V720_REV_0)
            {
                bw.Write(this.Quality.QualityValue);
                bw.Write((long)this.Timestamp);
                size = 16 + IPSIValue.SerializePSIValue(bw, this.Value);
            }
            else
            {
                // An uncertain quality whose limit is AboveHigh or BelowLow is rewritten as Good,
                // keeping its substatus and limit, before its Generic form is written as 4 bytes.
                if (this.Quality.GeneralStatus == QualityGeneral.Uncertain 
                    && (this.Quality.LimitStatus == QualityLimit.AboveHigh || this.Quality.LimitStatus == QualityLimit.BelowLow))
                {
                    bw.Write((UInt32)(new Quality(QualityGeneral.Good
                                                , (UInt16)this.Quality.Substatus
                                                , this.Quality.LimitStatus)
                                    ).Generic);
                }
                else
                {
                    bw.Write((UInt32)this.Quality.Generic);
                }

                bw.Write((long)this.Timestamp);
                // 4 bytes of quality plus 8 of timestamp give the 12; a value taking 9 bytes makes
                // this return 21, against 25 in the newer layout.
                size = 12 + IPSIValue.SerializePSIValue(bw, Value);
            }
            return size;
        }

        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            int size = 0;
            if (version >= ProductVersion.VERSION_V720_REV_0)
            {
                //UInt64 in Quality
                _quality = new Quality(br.ReadUInt64());
                _timestamp = (Timestamp)br.ReadInt64();
                IPSIValue psiValue;
                size = 16 + IPSIValue.DeserializePSIValue(br, out psiValue);
                Value = psiValue;
            }
            else
            {
                // Only the low 16 bits of the 32-bit word are kept, and the quality is rebuilt
                // with a zero tag status and a zero last field, so the upper 16 bits of that word
                // are discarded.
                UInt32 quality = br.ReadUInt32();
                _quality = new Quality((UInt16)(quality & 0xFFFF)
                                        , (TagStatus)(byte)0
                                        , (UInt32)0);
                _timestamp = (Timestamp)br.ReadInt64();
                IPSIValue psiValue;
                size = 12 + IPSIValue.DeserializePSIValue(br, out psiValue);
                Value = psiValue;
            }
            return size;
        }

        /// <summary>
        /// Gives the count Serialize would return for the same version, without writing, using
        /// IPSIValue.Size of the current value.
        /// </summary>
        public int Size(MessageVersion version)
        {
            int size = 0;
            if (version >= ProductVersion.VERSION_V720_REV_0)
                size = 16 + IPSIValue.Size(_value);
            else
                size = 12 + IPSIValue.Size(_value);
            return size;
        }
        #endregion
    }
}
