/*
 * Turns an Enterprise Library LogEntry into tab-separated text. Each message line gets a header
 * with local time, thread id, priority, severity, first category and title, and later lines are
 * indented. Any items stored under the "data" extended property are appended at the end.
 */
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;
using System;
using System.Collections.Specialized;
using System.Text;

namespace Torleren.Platform.Logging.Formatters
{
    [ConfigurationElementType(typeof(CustomFormatterData))]
    public class TraceLogFormatter : LogFormatter
    {
        private NameValueCollection _attributes;
        private const string _dataLabel = "data";

        public const string TimeFormat = "{0:yyyy-MM-dd HH:mm:ss.fff\tzzz}";
        /// <summary>
        /// The thread id is zero-padded to four digits, so thread 42 prints as "0042". Priority,
        /// severity and category are right-aligned to widths 3, 5 and 10.
        /// </summary>
        public const string DisplayFormat = "{0}\t{1:D04}\t{2,3}\t{3,5}\t{4,10}\t{5}\t";

        public TraceLogFormatter(NameValueCollection attributes)
        {
            _attributes = attributes;
        }

        public override string Format(LogEntry log)
        {
            if (log == null)
            {
                return string.Empty;
            }

            var result = new StringBuilder();

            var time = String.Format(TimeFormat, log.TimeStamp.ToLocalTime());
            var threadid = log.Win32ThreadId;
            var priority = log.Priority.ToString();
            var severity = log.Severity.ToString();
            // Only the first category is written, and it is empty when the entry has none.
            var category = log.CategoriesStrings.Length > 0 ? log.CategoriesStrings[0].ToString() : string.Empty;
            var title = log.Title;
            var detailFormat = "{0}";

            // Splitting on both characters turns "\r\n" into an empty piece, so "a\r\nb" yields
            // "a", "", "b" and prints two lines.
            var lines = log.Message.Split(new[] { '\n', '\r' });
            for (int i = 0; i < lines.Length; i++)
            {
                var line = lines[i];

                // An empty first line is still written with its header. Only later empty pieces
                // are dropped.
                if (i > 0)
                {
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    result.AppendLine();
                    detailFormat = "  {0}";
                }

                result.AppendFormat(DisplayFormat,
                    time,
                    threadid,
                    priority,
                    severity,
                    category,
                    title);

                result.AppendFormat(detailFormat, line);
            }

            if (log.ExtendedProperties.ContainsKey(_dataLabel))
            {
                // The value must be an object[]. Its items go on the last line, separated by
                // spaces, and null items print as "null".
                foreach (var part in ((object[])log.ExtendedProperties[_dataLabel]))
                {
                    string value = part != null ? part.ToString() : "null";

                    result.AppendFormat(" {0}", value);
                }
            }

            return result.ToString();
        }
    }
}
