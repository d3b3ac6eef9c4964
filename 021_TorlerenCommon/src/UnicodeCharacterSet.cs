using System;
using System.Globalization;

namespace Torleren.Common
{
    /// <summary>
    /// Represents the character ranges for Unicode character sets.
    /// </summary>
    public struct UnicodeCharacterSet
    {
        private readonly string name;
        private readonly char start;
        private readonly char end;


        /// <summary>
        /// Initializes a new instance of the <see cref="UnicodeCharacterSet"/> structure to the specified 
        /// name, starting Unicode character and ending Unicode character.
        /// </summary>
        /// <param name="name">The name of the Unicode character set.</param>
        /// <param name="start">The Unicode value of the first character in the set.</param>
        /// <param name="end">The Unicode value of the last character in the set.</param>
        /// <exception cref="System.ArgumentException">The <paramref name="name"/> was null or empty.</exception>
        /// <exception cref="System.ArgumentOutOfRangeException">
        /// <para>The <paramref name="start"/> is less than zero.</para>
        /// <para>-or-</para>
        /// <para>The <paramref name="end"/> is less than or equal to the <paramref name="start"/>.</para>
        /// </exception>
        public UnicodeCharacterSet(string name, char start, char end)
        {
            ArgumentCheck.IsNotNullOrEmpty(name, "name");
            // A char can never be less than zero, so this check always passes.
            ArgumentCheck.IsTrue(start >= 0, "start", "value cannot be negative");
            // The end must be strictly greater than the start, so a set holds at least two
            // characters. For example, 'A' to 'B' is allowed but 'A' to 'A' throws.
            ArgumentCheck.IsTrue(end > start, "end", "value must be greater than start of {0}", start);
            this.name = name;
            this.start = start;
            this.end = end;
        }


        /// <summary>
        /// Gets the name of this <see cref="UnicodeCharacterSet"/>.
        /// </summary>
        public string Name
        {
            get { return name; }
        }


        /// <summary>
        /// Gets the Unicode value of the first character in this character set.
        /// </summary>
        public char Start
        {
            get { return start; }
        }


        /// <summary>
        /// Gets the Unicode value of the last character in this character set.
        /// </summary>
        public char End
        {
            get { return end; }
        }


        /// <summary>
        /// Compares two <see cref="UnicodeCharacterSet"/> objects. The result specifies whether the values of 
        /// the <see cref="Name"/>, <see cref="Start"/> and <see cref="End"/> properties of the two <see cref="UnicodeCharacterSet"/> objects are equal.
        /// </summary>
        /// <param name="characterSet1">A character set.</param>
        /// <param name="characterSet2">A character set to compare with characterSet1.</param>
        /// <returns>
        /// <see langword="true"/>, if the two character sets are equal; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator ==(UnicodeCharacterSet characterSet1, UnicodeCharacterSet characterSet2)
        {
            return characterSet1.equals(characterSet2);
        }


        /// <summary>
        /// Compares two <see cref="UnicodeCharacterSet"/> objects. The result specifies whether the values of 
        /// the <see cref="Name"/>, <see cref="Start"/> and <see cref="End"/> properties of the two <see cref="UnicodeCharacterSet"/> objects are inequal.
        /// </summary>
        /// <param name="characterSet1">A character set.</param>
        /// <param name="characterSet2">A character set to compare with characterSet1.</param>
        /// <returns>
        /// <see langword="true"/>, if the two character sets are not equal; otherwise, <see langword="false"/>.
        /// </returns>
        public static bool operator !=(UnicodeCharacterSet characterSet1, UnicodeCharacterSet characterSet2)
        {
            return !(characterSet1 == characterSet2);
        }


        /// <summary>
        /// Indicates whether the specified character is in this Unicode character set.
        /// </summary>
        /// <param name="character">The character to evaluate.</param>
        /// <returns>
        /// <see langword="true"/>, if the character is defined in this Unicode character set; otherwise, 
        /// <see langword="false"/>.
        /// </returns>
        public bool IsDefined(char character)
        {
            // Both bounds are included: a set from 0x41 to 0x5A covers 26 characters.
            return (character >= start && character <= end);
        }


        /// <summary>
        /// Determines whether this instance is equal to the specified <see cref="object"/>.
        /// </summary>
        /// <param name="obj">The <see cref="object"/> to compare with the current instance.</param>
        /// <returns>
        /// <c>true</c> if this instance is equal to the specified <see cref="object"/>; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // A boxed UnicodeCharacterSet is needed; any other type, or null, is simply unequal.
            if (!(obj is UnicodeCharacterSet))
            {
                return false;
            }
            return equals((UnicodeCharacterSet) obj);
        }


        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash 
        /// table.
        /// </returns>
        public override int GetHashCode()
        {
            // Hashing the name ignores case under the invariant culture, matching equality.
            // A default instance has a null name, which hashes to zero.
            return (name == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(name)) ^ start.GetHashCode() ^ end.GetHashCode();
        }


        private bool equals(UnicodeCharacterSet characterSet)
        {
            // Names are compared ignoring case under the invariant culture, as in GetHashCode.
            // Two default instances compare equal because both names are null.
            return (string.Compare(characterSet.Name, Name, true, CultureInfo.InvariantCulture) == 0) 
                && (characterSet.start == Start) 
                && (characterSet.End == End);
        }
    }
}
