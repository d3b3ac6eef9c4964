/*
 * Converts a StringSet to and from a single string of the form name={text}, name={text}, where
 * each name is a culture name or the <invariant> marker. Parsing turns each regex match into a
 * DisplayLanguageInfo and its translation; text with no match becomes a one-entry invariant set.
 * Writing does the reverse, except that a set holding only the invariant entry is written as bare
 * text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Torleren.Common.Globalization
{
    public class StringSetPersistenceConverter : TypeConverter
    {
        private const string invariant = "<invariant>";
        /// <summary>
        /// A name runs up to "=" and cannot contain "," or "=". The value is matched lazily up to
        /// the first "}" that ends the text or is followed by the next ", name={", so a translation
        /// containing "}" is read whole.
        /// </summary>
        private const string extractPattern = @"(?<name>[^=,]*)={(?<value>.*?)}(?=,[^=,]*={|\s*$)";

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            // Null is not a string, so it skips this branch and returns null at the next check
            // instead of reaching the base class.
            if (value is string)
            {
                return extractFromString(value.ToString());
            }
            if (value == null)
            {
                return null;
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return convertToString((StringSet)value);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        private static StringSet extractFromString(string stringRepresentation)
        {
            if (string.IsNullOrEmpty(stringRepresentation))
            {
                // Null or empty text gives null, not an empty set.
                return null;
            }
            List<DisplayLanguageInfo> displayLanguages = new List<DisplayLanguageInfo>();
            // displayLanguages keeps the match order. translations holds one entry per language,
            // so a later match for an equal language overwrites the earlier one.
            Dictionary<DisplayLanguageInfo, string> translations = new Dictionary<DisplayLanguageInfo, string>();
            Regex regex = new Regex(extractPattern);
            MatchCollection matches = regex.Matches(stringRepresentation);

            if (matches.Count > 0)
            {
                // For "fr={Bonjour}, de={Hallo}" the first match gives name "fr" and value
                // "Bonjour". The second match starts at the space, giving name " de" before
                // trimming and value "Hallo".
                foreach (Match match in matches)
                {
                    string cultureName = match.Groups["name"].Value.Trim();
                    string translated = match.Groups["value"].Value.Trim();

                    // Only an exact "<invariant>" after trimming selects the invariant language.
                    // Any other name goes to the CultureInfo constructor.
                    DisplayLanguageInfo displayLanguage = (cultureName == invariant)
                                    ? DisplayLanguageInfo.InvariantDisplayLanguage
                                    : new DisplayLanguageInfo(new CultureInfo(cultureName));
                    displayLanguages.Add(displayLanguage);
                    translations[displayLanguage] = translated;
                }

                // The set is created with its full language list before any Add.
                StringSet ss = new StringSet(displayLanguages.ToArray());
                foreach (var translation in translations)
                {
                    ss.Add(translation.Key, translation.Value);
                }
                return ss;
            }

            // Text with no name={...} match, such as "Hello", becomes a set whose only language is
            // invariant and whose translation is the whole untrimmed text.
            StringSet result = new StringSet(DisplayLanguageInfo.InvariantDisplayLanguage);
            result.Add(DisplayLanguageInfo.InvariantDisplayLanguage, stringRepresentation);

            return result;
        }


        private static string convertToString(StringSet value)
        {
            // This is the inverse of the fallback in extractFromString: a lone invariant entry is
            // written as plain text.
            if (value.Entries.Count == 1 && value.Entries.Contains(DisplayLanguageInfo.InvariantDisplayLanguage))
            {
                return value[CultureInfo.InvariantCulture];
            }
            List<string> strings = new List<string>();

            // Walking DisplayLanguages keeps the set's language order and skips languages that
            // have no translation.
            foreach (DisplayLanguageInfo dl in value.DisplayLanguages)
            {
                if (value.Entries.Contains(dl))
                {
                    string name = dl.Culture.Equals(DisplayLanguageInfo.InvariantDisplayLanguage.Culture) ? invariant : dl.Culture.Name;
                    strings.Add(string.Format("{0}={{{1}}}", name, value.Entries[dl]));
                }
            }

            // Pairs are joined with ", ", the separator that extractPattern's lookahead expects.
            return string.Join(", ", strings.ToArray());
        }
    }

}
