/*
 * Converts PERIOD values written in French or German day, month and ordinal wording into the
 * English form. The constructor builds case-insensitive lookup maps for the given language code.
 * UpgradeTables walks every row of each table, can re-decode the stored text, passes it to
 * UpgradePeriod, and writes each accepted result through the row indexer, which updates the file
 * at once. Progress is reported through the optional OnOpen, OnStep and OnClose callbacks, and
 * every table is disposed at the end.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using Torleren.PelnoVik.Dbf;

namespace Torleren.PelnoVik.Migration
{
    public class PeriodUpgrader
    {
        /// <summary>
        /// OnOpen receives a table's row count before its rows are read, OnStep fires after each
        /// row, and OnClose fires after the table is finished.
        /// </summary>
        public VoidEvent OnStep { get; set; }
        public IntEvent OnOpen { get; set; }
        public VoidEvent OnClose { get; set; }

        private Dictionary<string, string> _localDaysToEnglish;
        private Dictionary<string, string> _localMonthsToEnglish;
        private Dictionary<string, string> _localOrdinalSuffixesToEnglish;
        private string _twoLetterISOLanguageName;

        public PeriodUpgrader(string twoLetterISOLanguageName)
        {
            // The code is compared case-sensitively with "fr" and "de"; any other value keeps only
            // the English maps.
            _twoLetterISOLanguageName = twoLetterISOLanguageName;

            _localDaysToEnglish = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            _localMonthsToEnglish = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            _localOrdinalSuffixesToEnglish = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

            // build English mappings
            _localMonthsToEnglish["January"] = "January";
            // English month names and suffixes map to themselves, so periods that are already in
            // English are accepted. No English day names are added, so a single English weekday is
            // never converted.
            _localMonthsToEnglish["February"] = "February";
            _localMonthsToEnglish["March"] = "March";
            _localMonthsToEnglish["April"] = "April";
            _localMonthsToEnglish["May"] = "May";
            _localMonthsToEnglish["June"] = "June";
            _localMonthsToEnglish["July"] = "July";
            _localMonthsToEnglish["August"] = "August";
            _localMonthsToEnglish["September"] = "September";
            _localMonthsToEnglish["October"] = "October";
            _localMonthsToEnglish["November"] = "November";
            _localMonthsToEnglish["December"] = "December";
            _localOrdinalSuffixesToEnglish["st"] = "st";
            _localOrdinalSuffixesToEnglish["nd"] = "nd";
            _localOrdinalSuffixesToEnglish["rd"] = "rd";
            _localOrdinalSuffixesToEnglish["th"] = "th";

            if ("fr" == twoLetterISOLanguageName)
            {
                // build French mappings
                _localDaysToEnglish["Dimanche"] = "Sunday";
                _localDaysToEnglish["Lundi"] = "Monday";
                _localDaysToEnglish["Mardi"] = "Tuesday";
                _localDaysToEnglish["Mercredi"] = "Wednesday";
                _localDaysToEnglish["Jeudi"] = "Thursday";
                _localDaysToEnglish["Vendredi"] = "Friday";
                _localDaysToEnglish["Samedi"] = "Saturday";

                _localMonthsToEnglish["Janvier"] = "January";
                _localMonthsToEnglish["Février"] = "February";
                _localMonthsToEnglish["Mars"] = "March";
                _localMonthsToEnglish["Avril"] = "April";
                _localMonthsToEnglish["Mai"] = "May";
                _localMonthsToEnglish["Juin"] = "June";
                _localMonthsToEnglish["Juillet"] = "July";
                _localMonthsToEnglish["Août"] = "August";
                _localMonthsToEnglish["Septembre"] = "September";
                _localMonthsToEnglish["Octobre"] = "October";
                _localMonthsToEnglish["Novembre"] = "November";
                // The comparer ignores case but not accents, so both spellings are listed.
                _localMonthsToEnglish["Decembre"] = "December";
                _localMonthsToEnglish["décembre"] = "December";

                _localOrdinalSuffixesToEnglish["er"] = "st";
                _localOrdinalSuffixesToEnglish["e"] = "th";
                _localOrdinalSuffixesToEnglish["eme"] = "th";

            }
            else if ("de" == twoLetterISOLanguageName)
            {
                // build German mappings
                _localDaysToEnglish["Sonntag"] = "Sunday";
                _localDaysToEnglish["Montag"] = "Monday";
                _localDaysToEnglish["Dienstag"] = "Tuesday";
                _localDaysToEnglish["Mittwoch"] = "Wednesday";
                _localDaysToEnglish["Donnerstag"] = "Thursday";
                _localDaysToEnglish["Freitag"] = "Friday";
                _localDaysToEnglish["Samstag"] = "Saturday";

                _localMonthsToEnglish["Januar"] = "January";
                _localMonthsToEnglish["Februar"] = "February";
                _localMonthsToEnglish["März"] = "March";
                _localMonthsToEnglish["April"] = "April";
                _localMonthsToEnglish["Mai"] = "May";
                _localMonthsToEnglish["Juni"] = "June";
                _localMonthsToEnglish["Juli"] = "July";
                _localMonthsToEnglish["August"] = "August";
                _localMonthsToEnglish["September"] = "September";
                _localMonthsToEnglish["Oktober"] = "October";
                _localMonthsToEnglish["November"] = "November";
                _localMonthsToEnglish["Dezember"] = "December";

                // German ordinals such as "2." or "2ter" are recognized as suffixes;
                // UpgradeDaySpec uses only whether the key is present, not this value.
                _localOrdinalSuffixesToEnglish["."] = "th";
                _localOrdinalSuffixesToEnglish["ter"] = "th";
            }
        }

        public bool IsMapBuilt()
        {
            // True only for "fr" and "de", because only those branches fill the day map.
            return _localDaysToEnglish.Count > 0;
        }

        public int UpgradeTables(ICollection<GenericTable> tables)
        {
            int numUpgraded = 0;

            // Older databases were stored in ANSI format, newer converted to the OEM code page
            // Create encodings for both
        	Encoding ansiEncoding = Encoding.GetEncoding(1252);
            // The OEM code page of the current culture is used.
            Encoding oemEncoding = Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage);

            try
            {
                foreach (GenericTable table in tables)
                {
                    NotifyOpen(table.Count);
                    foreach (GenericRow row in table)
                    {
                        // Read through StringValue, so a null or DBNull PERIOD becomes "".
                        string period = row["PERIOD"];

                        // If the file is already in OEM mode no need to re-map
                        if (!TorlerenIni.ANSIToOEM)
                        {
                            // Use the two encodings to map the strings stored in the db back
                            // into the correct UNICODE equivalent
                            byte[] itemInBytes = oemEncoding.GetBytes(period.ToCharArray());
                            period = ansiEncoding.GetString(itemInBytes);
                        }

                        String upgradedPeriod = UpgradePeriod(period);
                        if (upgradedPeriod != null)
                        {
                            // Writing through the row indexer runs an immediate UPDATE keyed by
                            // the table's primary keys. It throws unless exactly one record
                            // matches, and that ends the loop.
                            row["PERIOD"] = upgradedPeriod;
                            Logger.Log(table.GetTableName(), "Upgraded: '" + period + "' to '" + upgradedPeriod + "'");
                            ++numUpgraded;
                        }
                        else
                        {
                            Logger.Log(table.GetTableName(), "Not upgraded: '" + period + "'");
                        }
                        NotifyStep();

                    }
                    NotifyClose();
                }
            }
            finally
            {
                // Every table in the collection is disposed, even after an exception and even if
                // it was never reached. GenericTable.Dispose restores the .inf file and may
                // reindex.
                foreach (GenericTable table in tables)
                {
                    table.Dispose();
                }
            }
            return numUpgraded;
        }

        private String UpgradePeriod(String input)
        {
            String upgraded = null;
            
            
            // Only single spaces separate words, so a double space produces an empty word. For
            // example, "1er  Mars" splits into three words and is rejected.
            String[] words = input.Split(_wordSeparators);
            if (words.Length == 1 && _localDaysToEnglish.ContainsKey(words[0]))
            {
                // no timespec in period, single word is a weekday
                upgraded = _localDaysToEnglish[words[0]];
            }
            else if (words.Length == 1 || words.Length == 2) // do not accept strings > 2 words
            {
                StringBuilder builder = new StringBuilder(input.Length * 2);
                // Traces: in French "1er Janvier" gives "1st" and then "1st January"; in German
                // "2. März" gives "2nd March". An empty input fails here and returns null.
                if (UpgradeDaySpec(words[0], ref builder))
                {
                    if (words.Length == 2)
                    {
                        // first word is day spec, test the second as a timespec
                        if (_localMonthsToEnglish.ContainsKey(words[1]))
                        {
                            // timespec is a month name
                            builder.Append(" " + _localMonthsToEnglish[words[1]]);
                            upgraded = builder.ToString();
                        }
                        else if (_localMonthsToEnglish.ContainsValue(words[1]))
                        {
                            // timespec already in English
                            builder.Append(" " + words[1]);
                            upgraded = builder.ToString();
                        }
                    }
                    else // only one word, timespec is missing
                    {
                        // day spec alone is not valid, digit append to prevent false positive on projects already converted
                        if (!Char.IsDigit(builder[builder.Length - 1]))
                        {
                            upgraded = builder.ToString();
                        }
                        
                    }
                }
                
            }
            return upgraded;
        }

        private bool UpgradeDaySpec(String word, ref StringBuilder upgraded)
        {
            // Leading digits are copied, and the word is valid only if there is at least one. Any
            // remaining text must be a known suffix, or the word is invalid. For German a known
            // suffix is replaced by "nd"; for other languages except French it is accepted but not
            // copied.
            bool valid = false;
            int i = 0;
            while (i < word.Length && Char.IsDigit(word[i]))
            {
                upgraded.Append(word[i++]);
                valid = true;
            }
            if (upgraded.Length > 0 && i < word.Length)
            {
                String suffix = word.Substring(i);
                if (!_localOrdinalSuffixesToEnglish.ContainsKey(suffix))
                {
                    valid = false;
                }
                else if ("de" == _twoLetterISOLanguageName)
                {
                    upgraded.Append("nd");
                }
                else if ("fr" == _twoLetterISOLanguageName)
                {
                    // In French only the single digit 1 takes "st"; any other number, such as 12,
                    // takes "nd".
                    if (upgraded.Length == 1 && int.Parse(upgraded[0].ToString()) == 1)
                    {
                        upgraded.Append("st");
                    }
                    else
                    {
                        upgraded.Append("nd");
                    }
                }
            }
            return valid;
        }

        private void NotifyStep()
        {
            // Each callback is optional and is skipped when not set.
            if (OnStep != null)
            {
                OnStep();
            }
        }

        private void NotifyOpen(int count)
        {
            if (OnOpen != null)
            {
                OnOpen(count);
            }
        }

        private void NotifyClose()
        {
            if (OnClose != null)
            {
                OnClose();
            }
        }

        /// <summary>
        /// A single space is the only separator.
        /// </summary>
        private char[] _wordSeparators = new char[] { ' ' };
    }
}
