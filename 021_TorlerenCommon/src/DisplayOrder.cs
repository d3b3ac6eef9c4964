using System;
using System.Text.RegularExpressions;

namespace Torleren.Common
{
	/// <summary>
	/// This class contains a dotted display order value made up of up to four numeric sections.
	/// </summary>
	/// <remarks>
	/// Display order class holds a value where the maximum depth is
	/// four and maximum value of each section is 9999.
	/// </remarks>
	public class DisplayOrder : IComparable, IComparable<DisplayOrder>
	{
		#region Fields

		/// <summary>
		/// Regex match primarily regulates display order allowable format. This allows for a maximum display order
		/// value of 9999 and maximum depth of four. Saves the display order in the form of a string concatenation
		/// of all relevant display order multipliers.
		/// </summary>
		const string regexMatch = @"^\s*((((?<a>\d{1,4})\s*\.\s*)?(?<b>\d{1,4})\s*\.\s*)?(?<c>\d{1,4})\s*\.\s*)?(?<d>\d{1,4})\s*$";

		/// <summary>
		/// The display value of the display order.
		/// </summary>
		readonly string value;

		/// <summary>
		/// The numeric persistence value of the display order.
		/// </summary>
		readonly long persistenceValue;

		/// <summary>
		/// Regex value
		/// </summary>
		private static Regex regex;

		#endregion

		#region Constructor

		/// <summary>
		/// Generates a new instance of <see cref="DisplayOrder"/>.
		/// </summary>
		/// <param name="value">A display value made up of one to four dot-separated numbers, each of at most four digits.</param>
		/// <remarks>
		/// Throws an exception if the value is null, empty or invalid.
		/// </remarks>
		public DisplayOrder(string value)
		{
			// The display text is kept exactly as given, with any whitespace, while equality uses
			// only the persistence value, so "1.2" and " 1 . 2" are equal.
			this.value = value;
			this.persistenceValue = GetPersistenceValue(value);
		}

		/// <summary>
		/// Generates a new instance of <see cref="DisplayOrder"/>.
		/// </summary>
		/// <param name="persistenceValue">The value to create a display order for.</param>
		/// <remarks>
		/// Throws an exception if the value is negative.
		/// </remarks>
		public DisplayOrder(long persistenceValue)
		{
			this.persistenceValue = persistenceValue;
			// Throws for a negative value through GetDisplayValue.
			this.value = GetDisplayValue(persistenceValue);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the persistence value.
		/// </summary>
		public long PersistenceValue
		{
			get { return this.persistenceValue; }
		}

		/// <summary>
		/// Gets the value. 
		/// </summary>
		public string DisplayValue
		{
			get { return this.value; }
		}

		#endregion

		#region Private Properties

		/// <summary>
		/// Gets regex value.
		/// </summary>
		static Regex displayOrderRegex
		{
			get
			{
				// Lazily created and not locked; concurrent first calls may each build a Regex,
				// and either result works the same.
				if (regex == null)
				{
					regex = new Regex(regexMatch);
				}

				return regex;
			}
		}

		#endregion

		#region Operators

		/// <summary>
		/// Calculates the result of whether the left side is equal to the right side. 
		/// </summary>
		/// <param name="displayOrderA">The operand on the left hand side of the operator.</param>
		/// <param name="displayOrderB">The value on the right hand side of the operator.</param>
		/// <returns> A <see cref="Boolean"/> value indicating whether <paramref name="displayOrderA"/> is equal to <paramref name="displayOrderB"/>.</returns>
		public static bool operator ==(DisplayOrder displayOrderA, DisplayOrder displayOrderB)
		{
			return Object.Equals(displayOrderA, displayOrderB);
		}

		/// <summary>
		/// Calculates whether the left side is notequal to the right side.
		/// </summary>
		/// <param name="displayOrderA">The value on the left side of the operator.</param>
		/// <param name="displayOrderB">The operand on the right hand side of the operator.</param>
		/// <returns>>A boolean result indicating whether the values are not equal.</returns>
		public static bool operator !=(DisplayOrder displayOrderA, DisplayOrder displayOrderB)
		{
			return !Object.Equals(displayOrderA, displayOrderB);
		}

		/// <summary>
		/// Calculates whether the left is less than the right.
		/// </summary>
		/// <param name="displayOrderA">The value on the left side of the operator.</param>
		/// <param name="displayOrderB">The operand on the right hand side of the operator.</param>
		/// <returns>A <see cref="Boolean"/> result indicating <paramref name="displayOrderA"/> is less than the <paramref name="displayOrderB"/>.</returns>
		public static bool operator <(DisplayOrder displayOrderA, DisplayOrder displayOrderB)
		{
			// Swapping the operands reuses operator >, which also handles a null left operand.
			return displayOrderB > displayOrderA;
		}

		/// <summary>
		/// Calculates whether the left is less than or equal to the right.
		/// </summary>
		/// <param name="displayOrderA">The value on the left side of the operator.</param>
		/// <param name="displayOrderB">The operand on the right hand side of the operator.</param>
		/// <returns>A <see cref="Boolean"/> result indicating <paramref name="displayOrderA"/> is less than or equal to the <paramref name="displayOrderB"/>.</returns>
		public static bool operator <=(DisplayOrder displayOrderA, DisplayOrder displayOrderB)
		{
			// With a null left operand, > is false, so null <= anything is true.
			return !(displayOrderA > displayOrderB);
		}

		/// <summary>
		/// Calculates whether the left is greater than or equal to the right.
		/// </summary>
		/// <param name="displayOrderA">The value on the left side of the operator.</param>
		/// <param name="displayOrderB">The operand on the right hand side of the operator.</param>
		/// <returns>A <see cref="Boolean"/> result indicating <paramref name="displayOrderA"/> is greater than or equal to the <paramref name="displayOrderB"/>.</returns>
		public static bool operator >=(DisplayOrder displayOrderA, DisplayOrder displayOrderB)
		{
			return !(displayOrderA < displayOrderB);
		}

		/// <summary>
		/// Calculates whether the left is greater than the right.
		/// </summary>
		/// <param name="displayOrderA">The value on the left side of the operator.</param>
		/// <param name="displayOrderB">The operand on the right hand side of the operator.</param>
		/// <returns>A <see cref="Boolean"/> result indicating <paramref name="displayOrderA"/> is greater than the <paramref name="displayOrderB"/>.</returns>
		public static bool operator >(DisplayOrder displayOrderA, DisplayOrder displayOrderB)
		{
			// A null left operand is never greater; a null right operand makes any non-null left
			// greater, because CompareTo returns 1 for null.
			return (!(displayOrderA == (DisplayOrder)null) && displayOrderA.CompareTo(displayOrderB) > 0);
		}

		/// <summary>
		/// Converts from string to display order.
		/// </summary>
		/// <param name="value">The value being converted.</param>
		/// <returns>A <see cref="DisplayOrder"/> object.</returns>
		public static implicit operator DisplayOrder(string value)
		{
			return new DisplayOrder(value);
		}

		/// <summary>
		/// Converts from int to display order.
		/// </summary>
		/// <param name="value">The int being converted.</param>
		/// <returns>A <see cref="DisplayOrder"/> object.</returns>
		public static implicit operator DisplayOrder(int value)
		{
			// Goes through the string form, so an int above 9999 or a negative int fails
			// validation.
			return new DisplayOrder(value.ToString());
		}

		#endregion

		#region Overriden Methods

		/// <summary>
		/// Calculates whether the object is equal to the class.
		/// </summary>
		/// <param name="obj">The object to compare with the class instance.</param>
		/// <returns><see langword="True"/> if the object is a display order with the same persistence value as the
		/// class instance. Otherwise
		/// <see langword="false"/>.</returns>
		public override bool Equals(object obj)
		{
			// Any object that is not a DisplayOrder becomes null and compares as greater, so
			// Equals returns false for it.
			return this.CompareTo(obj) == 0;
		}

		/// <summary>
		/// Gets the hash code for the class instance.
		/// </summary>
		/// <returns>An <see cref="Int32"/> value indicating hash code of this instance.</returns>
		public override int GetHashCode()
		{
			return this.persistenceValue.GetHashCode();
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>An <see cref="String"/> value that indicates the string representation of the object.</returns>
		public override string ToString()
		{
			return this.value;
		}

		#endregion

		#region Static methods

		/// <summary>
		/// Gets the display value for a persistence value.
		/// </summary>
		/// <param name="persistenceValue">The persistence value to get the value for.</param>
		/// <returns>a value as defined in <see cref="DisplayOrder"/></returns>
		public static string GetDisplayValue(long persistenceValue)
		{
			// Each group of four decimal digits becomes one section; for example 10002 gives "1.2"
			// and 100020003 gives "1.2.3".
			ArgumentCheck.GreaterOrEqual(persistenceValue, (long)0, "persistenceValue");

			string value = "";
			long persistenceVal = persistenceValue;
			while (true)
			{
				// Groups are produced from the least significant end, so sections are prepended to
				// build the text left to right.
				long val = persistenceVal % 10000;
				persistenceVal = (persistenceVal - val) / 10000;
				value = val + value;
				// Zero produces "0", and leading zero sections are dropped, so "0.5" and "5" have
				// the same persistence value.
				if (persistenceVal <= 0)
					break;
				value = "." + value;
			}

			return value;
		}

		/// <summary>
		/// Gets the persistence value for a display value.
		/// </summary>
		/// <param name="value">The value to get the persistence value for.</param>
		/// <returns>a numeric value.</returns>
		/// <remarks>
		/// Throws an exception if the value is null, empty or invalid.
		/// </remarks>
		public static long GetPersistenceValue(string value)
		{
			ArgumentCheck.IsNotNullOrEmpty(value, "value");
			// The pattern allows one to four sections of one to four digits with optional
			// whitespace around the dots.
			ArgumentCheck.IsTrue(displayOrderRegex.IsMatch(value), "value", "The specified display order of '{0}' is invalid.", value);

			// Uses the field directly, which the IsMatch call above has just made sure is
			// initialised.
			Match match = regex.Match(value);
			long persistenceVal = 0;

			// Absent leading groups count as zero; for example "1.2" gives 0,0,1,2 and a value of
			// 10002.
			persistenceVal = getPersistenceValue(match, "a", persistenceVal);
			persistenceVal = getPersistenceValue(match, "b", persistenceVal);
			persistenceVal = getPersistenceValue(match, "c", persistenceVal);
			persistenceVal = getPersistenceValue(match, "d", persistenceVal);

			return persistenceVal;
		}

		/// <summary>
		/// Gets the new display value after modifying one of the values stored.
		/// </summary>
		/// <param name="value">The value to modify.</param>
		/// <param name="position">The position to modify [0,3].</param>
		/// <param name="sectionValue">The new value [0,9999].</param>
		/// <returns>a display value as defined in <see cref="DisplayOrder"/>.</returns>
		public static string ModifyDisplayValue(string value, int position, short sectionValue)
		{
			ArgumentCheck.IsNotNullOrEmpty(value, "value");
			ArgumentCheck.IsTrue(displayOrderRegex.IsMatch(value), "value", "The specified display order of '{0}' is invalid.", value);

			Match match = regex.Match(value);
			// Positions count from the right: 0 is the last section and 3 the first, four sections
			// in all, with a to d taken from left to right.
			long persistenceVal = (position == 3) ? sectionValue : getPersistenceValue(match, "a");
			// A sectionValue above 9999 would carry into the neighbouring section; a negative one
			// makes the total negative, and GetDisplayValue then throws.
			persistenceVal = persistenceVal * 10000 + ((position == 2) ? sectionValue : getPersistenceValue(match, "b"));
			persistenceVal = persistenceVal * 10000 + ((position == 1) ? sectionValue : getPersistenceValue(match, "c"));
			persistenceVal = persistenceVal * 10000 + ((position == 0) ? sectionValue : getPersistenceValue(match, "d"));

			return GetDisplayValue(persistenceVal);
		}

		/// <summary>
		/// Gets the persistence value from a value group.
		/// </summary>
		/// <param name="match">the match group.</param>
		/// <param name="index">the index to use.</param>
		/// <param name="persistenceVal">the persistence value.</param>
		/// <returns>a numeric value.</returns>
		static long getPersistenceValue(Match match, string index, long persistenceVal)
		{
			// Shifts the previous sections up by four decimal digits before adding the next
			// section.
			persistenceVal *= 10000;
			persistenceVal += getPersistenceValue(match, index);

			return persistenceVal;
		}

		/// <summary>
		/// Gets the persistence value from a value group.
		/// </summary>
		/// <param name="match">the match group.</param>
		/// <param name="index">the index to use.</param>
		/// <returns>a numeric value.</returns>
		static short getPersistenceValue(Match match, string index)
		{
			Group group = match.Groups[index];
			// Groups for missing leading sections match nothing, and an unmatched group has an
			// empty value, which counts as zero.
			if (group != null && !String.IsNullOrEmpty(group.Value))
				return short.Parse(group.Value);

			return 0;
		}
    
		#endregion

		#region IComparable<DisplayOrder> Members

        /// <summary>
        /// Compare the display order.
        /// </summary>
        /// <param name="other">The display order to compare to.</param>
        /// <returns>A integer represent whether the specified object is greater, equal or less.</returns>
        public int CompareTo(DisplayOrder other)
        {
            // A null argument sorts before every instance.
            if ((object)other == null)
                return 1;
            return this.persistenceValue.CompareTo(other.persistenceValue);
        }

		#endregion

		#region IComparable Members

        /// <summary>
        /// Compare the display order.
        /// </summary>
        /// <param name="obj">The display order to compare to.</param>
        /// <returns>A integer represent whether the specified object is greater, equal or less.</returns>
        public int CompareTo(object obj)
        {
            DisplayOrder displayOrder = obj as DisplayOrder;

            return this.CompareTo(displayOrder);
        }

		#endregion
	}
}
