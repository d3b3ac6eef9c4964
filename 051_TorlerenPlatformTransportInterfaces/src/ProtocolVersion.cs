/*
 * Packs a protocol version into one short, so that equality, hashing and ordering all work on that
 * single number.
 */
using System;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Version of the packet protocol. On the wire it is one 16-bit value, the major number in the
    /// high byte and the minor number in the low byte (2.1 is 0x0201).
    /// </summary>
    public struct ProtocolVersion : IEquatable<ProtocolVersion>, IComparable<ProtocolVersion>
    {
        private readonly short _value;

        public ProtocolVersion(short major, short minor)
        {
            // Major 2 and minor 1 give 0x0201. The minor is cut to its low byte, so a minor of
            // 0x101 is stored as 1.
            _value = (short)((major << 8) | (minor & 0xff));
        }

        public short Major { get { return (short)((_value >> 8) & 0xff); } }

        public short Minor { get { return (short)(_value & 0xff); } }

        public static explicit operator short(ProtocolVersion version) { return version._value; }

        /// <summary>
        /// Splits the wire value back into its two bytes, so converting to short and back gives the
        /// same value; for example, 0x0201 gives 2.1.
        /// </summary>
        public static explicit operator ProtocolVersion(short value) { return new ProtocolVersion((short)((value >> 8) & 0xff), (short)(value & 0xff)); }

        /// <summary>
        /// Because the major sits in the high byte, ordering compares majors first: 2.0 (0x0200) is
        /// above 1.255 (0x01FF).
        /// </summary>
        public int CompareTo(ProtocolVersion other) { return _value.CompareTo(other._value); }

        public bool Equals(ProtocolVersion other) { return _value == other._value; }

        public override bool Equals(object obj) { return obj is ProtocolVersion && Equals((ProtocolVersion)obj); }

        public override int GetHashCode() { return _value; }

        public override string ToString() { return Major + "." + Minor; }

        public static bool operator ==(ProtocolVersion a, ProtocolVersion b) { return a._value == b._value; }
        public static bool operator !=(ProtocolVersion a, ProtocolVersion b) { return a._value != b._value; }
        public static bool operator <(ProtocolVersion a, ProtocolVersion b) { return a._value < b._value; }
        public static bool operator >(ProtocolVersion a, ProtocolVersion b) { return a._value > b._value; }
        public static bool operator <=(ProtocolVersion a, ProtocolVersion b) { return a._value <= b._value; }
        public static bool operator >=(ProtocolVersion a, ProtocolVersion b) { return a._value >= b._value; }
    }
}
