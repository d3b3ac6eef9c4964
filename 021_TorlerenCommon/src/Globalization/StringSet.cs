using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Torleren.Common.Globalization
{
	#region StringSet class

	/// <summary>
	/// Encapsulates a collection of localised strings.
	/// </summary>
	[Serializable]
	[TypeConverter(typeof(StringSetConverter))]
    [PersistenceTypeConverter(typeof(StringSetPersistenceConverter))]
	public class StringSet : ICloneable
	{
		#region Private fields

		/// <summary>
		/// A static instance of a comparer used to sort <see cref="DisplayLanguageInfo"/> instances.
		/// </summary>
		static readonly IComparer displayLanguageInfoComparer = new DisplayLanguageInfoComparer();

		/// <summary>
		/// The set of <see cref="DisplayLanguageInfo"/> which the <see cref="StringSet"/> has an entry for.
		/// </summary>
		readonly DisplayLanguageInfo[] displayLanguages;

		/// <summary>
		/// A collection of string values for different <see cref="DisplayLanguageInfo"/> instances.
		/// </summary>
		readonly Hashtable entries = new Hashtable();

		/// <summary>
		/// A collection of runtime attached resource string values for different <see cref="DisplayLanguageInfo"/> instances.
		/// </summary>
		readonly Hashtable resources = new Hashtable();

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="StringSet"/>.
		/// </summary>
		/// <param name="displayLanguages">The display languages and order which the <see cref="StringSet"/> will contain
		/// entries for.</param>
		public StringSet(params DisplayLanguageInfo[] displayLanguages)
		{
			// An empty or null list is replaced by the invariant language alone, so the set always
			// has at least one display language.
			if (displayLanguages == null || displayLanguages.Length == 0)
				displayLanguages = new DisplayLanguageInfo[] {DisplayLanguageInfo.InvariantDisplayLanguage};
			this.displayLanguages = displayLanguages;
		}

		#endregion

		#region Public indexers

		/// <summary>
		/// Gets or sets a string value by <see cref="DisplayLanguageInfo"/>.
		/// </summary>
		public string this[DisplayLanguageInfo criteria]
		{
			get 
			{
				// Search for exact match of string display language; not exact culture but satisfying equals condition for
				// display format (with culture: default/other, locale specific: ignore); see DisplayInformation.Equals description.
				while (!this.entries.Contains(criteria) && !this.resources.Contains(criteria) && !criteria.Culture.Equals(DisplayLanguageInfo.InvariantDisplayLanguage.Culture))
					criteria = criteria.Parent;

				// User-defined entries take precedence over runtime resources for the same
				// language.
				if (entries.Contains(criteria))  // Entry has been defined by the user.
					return (string)this.entries[criteria];

				return (string)this.resources[criteria];  // Return a runtime resource, or null if resource does not exist.
			}
			set
			{
				// Assigning null or empty removes the entry, so an empty string is never stored
				// and lookup falls back to parents.
				if (string.IsNullOrEmpty(value))
					entries.Remove(criteria);
				else
					entries[criteria] = value;
			}
		}

		/// <summary>
		/// Gets or sets a string value by <see cref="CultureInfo"/>.
		/// </summary>
		public string this[CultureInfo criteria]
		{
			get { return this[new DisplayLanguageInfo(criteria)]; }
			set { this[new DisplayLanguageInfo(criteria)] = value; }
		}

		/// <summary>
		/// Gets or sets a string value by culture identifier.
		/// </summary>
		public string this[string criteria]
		{
			get { return this[new CultureInfo(criteria)]; }
			set { this[new CultureInfo(criteria)] = value; }
		}

		#endregion

		#region Operators

		/// <summary>
		/// Implicitly converts a string to a <see cref="StringSet"/>.
		/// </summary>
		public static implicit operator StringSet(string value)
		{
			StringSet result = new StringSet(DisplayLanguageInfo.InvariantDisplayLanguage);
			result.Add(CultureInfo.InvariantCulture, value);
			return result;
		}

        /// <summary>
        /// Equality operator.
        /// </summary>
        public static bool operator ==(StringSet value1, StringSet value2)
        {
            // Null on both sides compares equal; null on one side only compares unequal.
            if (!object.Equals(value1, null))
                return value1.Equals(value2);
			return object.Equals(value2, null);
        }
        
        /// <summary>
        /// Inequality operator.
        /// </summary>
		public static bool operator !=(StringSet value1, StringSet value2)
        {
            return !(value1 == value2);
		}
        
		#endregion

		#region Public methods and properties

		/// <summary>
		/// Gets the display languages which the <see cref="StringSet"/> has entries for.
		/// </summary>
		/// <remarks>
		/// As the order of the display languages represents a sense of importance, this property always
		/// returns a shallow copy of the display languages array.  The returned array may not be in the
		/// same order as the display languages specified during the construction of the instance.
		/// </remarks>
		public DisplayLanguageInfo[] DisplayLanguages
		{
			get
			{
				// Sorted by culture name, so callers see an order that is alphabetical rather than
				// the construction order.
				ArrayList sortedDisplayLanguages = new ArrayList(this.displayLanguages);
				sortedDisplayLanguages.Sort(displayLanguageInfoComparer);
				return (DisplayLanguageInfo[])sortedDisplayLanguages.ToArray(typeof(DisplayLanguageInfo));
			}
		}

		/// <summary>
		/// Gets a collection of entries in the string set.
		/// </summary>
		/// <remarks>
		/// The returned collection maps <see cref="DisplayLanguageInfo"/> to strings.
		/// </remarks>
		public IDictionary Entries
		{
			get { return this.entries; }
		}

		/// <summary>
		/// Gets a collection of resource entries in the string set.
		/// </summary>
		/// <remarks>
		/// The returned collection maps <see cref="DisplayLanguageInfo"/> to strings.
		/// </remarks>
        public IDictionary Resources
		{
            get { return this.resources; }
		}

		/// <summary>
		/// Adds a string entry for a display language.
		/// </summary>
		/// <remarks>
		/// It is important to realize that the display information is not checked with the display languages specified during construction;
		/// this method will work regardless of whether the display language is supported.  Also, the culture is used in the equality
		/// comparison and not the display language.</remarks>
		public void Add(DisplayLanguageInfo key, string value)
		{
			// Hashtable.Add throws if an entry for an equal display language already exists; the
			// indexer setter overwrites instead.
			entries.Add(key, value);
		}
		
		/// <summary>
		/// Adds a string entry for a culture.
		/// </summary>
		/// <remarks>
		/// It is important to realize that the culture is not checked with the display languages specified during construction; this
		/// method will work regardless of the supported cultures.
		/// </remarks>
		public void Add(CultureInfo key, string value)
		{
			Add(new DisplayLanguageInfo(key), value);
		}
		
		/// <summary>
		/// Adds a string entry for a culture identifier.
		/// </summary>
		/// <remarks>
		/// It is important to realize that the culture is not checked with the display languages specified during construction; this
		/// method will work regardless of the supported cultures.
		/// </remarks>
		public void Add(string key, string value)
		{
			Add(new CultureInfo(key), value);
		}

        /// <summary>
        /// Determines whether the specified object is a <see cref="StringSet"/> with the same number of display languages
        /// and the same entries and resources.
        /// </summary>
        public override bool Equals(object obj)
        {
            StringSet value = obj as StringSet;

            // Cast to StringSet so the overloaded operator is used; a non-StringSet argument gives
            // false.
            if (value != (StringSet)null)
            {
                // Only the number of display languages is compared, not which languages they are.
                if (value.displayLanguages.Length != this.displayLanguages.Length) return false;
                if (value.entries.Count != this.entries.Count) return false;
                if (value.resources.Count != this.resources.Count) return false;

                foreach (DictionaryEntry entry in this.entries)
                {
                    if (!value.entries.Contains(entry.Key) || value.entries[entry.Key].ToString() != entry.Value.ToString())
                        return false;
                }

                foreach (DictionaryEntry entry in this.resources)
                {
                    if (!value.resources.Contains(entry.Key) || value.resources[entry.Key].ToString() != entry.Value.ToString())
                        return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// The hash code calculation calculates the entry and resource object once.
        /// </summary>
        public override int GetHashCode()
        {
            int code = 0;

            // Addition makes the hash independent of Hashtable enumeration order, matching Equals,
            // which ignores order.
            foreach (DictionaryEntry entry in this.entries)
            {
                code += entry.Key.GetHashCode();
                code += entry.Value.GetHashCode();
            }
            foreach (DictionaryEntry entry in this.resources)
            {
                code += entry.Key.GetHashCode();
                code += entry.Value.GetHashCode();
            }

            return code;
        }

        /// <summary>
		/// Returns the persistence string representation of this string set;
		/// </summary>
		/// <remarks>
		/// There is no culture aware string representation method as a string set represents a set of culture
		/// aware instance localisations.
		/// </remarks>
        public override string ToString()
        {

            TypeConverter converter = new StringSetPersistenceConverter();
            return converter.ConvertToInvariantString(this);
        }

		/// <summary>
		/// Joins one or more sets of strings with a specified separator.
		/// </summary>
		/// <param name="separator">The string containing the characters to use as a separator.</param>
		/// <param name="append">The collection of strings to concatenate.</param>
		/// <returns>The joined strings.</returns>
		/// <remarks>
		/// If a display language is missing from a particular string collection, the value of the invariant language resource or
		/// entry will be used; this allows a string collection for a particular language to fall back to the invariant language
		/// string where it is not defined.
		/// <para>
		/// The resultant string collection will only contain strings to satisfy each
		/// display language in <paramref name="append"/>; there is no fall-through to contain the invariant language if it does
		/// not appear in the language list.
		/// </para>
		/// </remarks>
		public static StringSet Join(string separator, params StringSet[] append)
		{
			ArrayList displayLanguages = new ArrayList();

			// Languages are gathered across all inputs without duplicates, in first-seen order.
			foreach (StringSet stringSet in append)  // Assemble unique display languages from input string sets.
			{
				foreach (DisplayLanguageInfo displayLanguage in stringSet.DisplayLanguages)
				{
					if (!displayLanguages.Contains(displayLanguage))  // Note that equality is a function of the display language not culture.
						displayLanguages.Add(displayLanguage);
				}
			}

			StringSet result = new StringSet((DisplayLanguageInfo[])displayLanguages.ToArray(typeof(DisplayLanguageInfo)));

			// The invariant language is inserted only into the iteration list after the result was
			// created, so it is joined for lookups but not added to the result's language list.
			if (!displayLanguages.Contains(DisplayLanguageInfo.InvariantDisplayLanguage))
				displayLanguages.Insert(0, DisplayLanguageInfo.InvariantDisplayLanguage);

			foreach (DisplayLanguageInfo displayLanguage in displayLanguages)
			{
				bool assigned = false;
				string[] strings = new string[append.Length];

				for (int index = 0; index < append.Length; index++)
				{
					StringSet stringSet = append[index];

					// Each input is read through its indexer, so a language missing in one input
					// takes that input's parent or invariant text, or null.
					strings[index] = stringSet[displayLanguage];

					if (stringSet.Entries.Contains(displayLanguage) || stringSet.Resources.Contains(displayLanguage))
						assigned = true;  // Indicate that the string set resultant from these strings will have an entry for this display language.
				}

				// A language is written only if at least one input defines it directly; pure
				// fallbacks produce no entry.
				if (assigned)  // Join the strings and put it into the result string set.
					result[displayLanguage] = string.Join(separator, strings);
			}

			return result;
		}

		/// <summary>
		/// Combines an array of string sets in left-to-right order.
		/// </summary>
		/// <param name="displayLanguages">The display languages to be present in the combined string set.</param>
		/// <param name="inputs">The values to be combined.</param>
		/// <returns>A string set containing the combined values of the input string sets.</returns>
		public static StringSet Combine(DisplayLanguageInfo[] displayLanguages, params StringSet[] inputs)
		{
			StringSet output = new StringSet(displayLanguages);

			foreach (StringSet stringSet in inputs)
			{
				// Null inputs are skipped rather than causing an exception.
				if (stringSet != null)
				{
					foreach (DictionaryEntry entry in stringSet.entries)
					{
						DisplayLanguageInfo displayLanguage = (DisplayLanguageInfo)entry.Key;
						String value = (String)entry.Value;
						// Later inputs overwrite earlier ones for the same language, which gives
						// the left-to-right order.
						output.entries[displayLanguage] = value;
					}
					foreach (DictionaryEntry resource in stringSet.resources)
					{
						DisplayLanguageInfo displayLanguage = (DisplayLanguageInfo)resource.Key;
						String value = (String)resource.Value;
						output.resources[displayLanguage] = value;
					}
				}
			}

			return output;
		}

		/// <summary>
		/// Performs a deep copy of the <see cref="StringSet"/> instance.
		/// </summary>
		public object Clone()
		{
			// The clone shares the language array; entries and resources are copied into new
			// tables, but the strings themselves are shared.
			StringSet clone = new StringSet(this.displayLanguages);  // Must pass through the display languages, as from which we will be cloning the entry collection.

			foreach (DictionaryEntry entry in this.entries)
				clone.entries.Add(entry.Key, entry.Value);
			foreach (DictionaryEntry resource in this.resources)
				clone.resources.Add(resource.Key, resource.Value);

			return clone;
		}

		#endregion

		#region DisplayLanguageInfoComparer class

		/// <summary>
		/// A comparer which sorts <see cref="DisplayLanguageInfo"/> instances.
		/// </summary>
		class DisplayLanguageInfoComparer : IComparer
		{
			public int Compare(object x, object y)
			{
				DisplayLanguageInfo displayFormat1 = (DisplayLanguageInfo)x;
				DisplayLanguageInfo displayFormat2 = (DisplayLanguageInfo)y;
				// Compares culture names ordinally by current-culture rules, so the invariant
				// culture with its empty name sorts first.
				return String.Compare(displayFormat1.Culture.Name, displayFormat2.Culture.Name);
			}
		}

		#endregion
	}

	#endregion
}
