/*
 * Filters log entries against LogOptions and hands the ones that pass to an Enterprise Library
 * LogWriter, which is built once from the program's configuration. ShouldLog does the filtering.
 * Every Write and Trace overload funnels into the six-argument Write, which checks ShouldLog
 * before it builds a LogEntry. The filter and the writer are static and created on first use, so
 * every caller in the process shares them. Overloads that take a Category turn it into a string
 * with ToString, so the logged category is the member's name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace Torleren.Platform.Logging
{
    /// <summary>
    /// The platform's log. An entry that passes the filter of <see cref="LogOptions"/> goes to
    /// the logging block, which hands it to the trace listeners that the loggingConfiguration
    /// section of the program's configuration file names for its category.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Two priority numbers on the same scale as LogLevel, where lower means more important.
        /// With a Level of 10, High passes and Medium is held back.
        /// </summary>
        public enum Priority
        {
            High = 10,
            Medium = 20
        }

        private const string DataProperty = "data";

        private static LogOptions logOptions;
        private static LogWriter writer;

        /// <summary>
        /// The filter; until it is set, it is read from <see cref="LoggerSettings"/>.
        /// </summary>
        public static LogOptions LogOptions
        {
            get
            {
                // Settings are read on the first get while no filter is set. The Categories string
                // is split on commas and semicolons and empty pieces are dropped, so
                // "Network;;Setup" gives two categories, and an empty string gives an empty list,
                // which logs every category.
                if (logOptions == null)
                {
                    LoggerSettings settings = LoggerSettings.Default;
                    logOptions = new LogOptions(settings.Level,
                        settings.Categories.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
                }
                return logOptions;
            }
            set { logOptions = value; }
        }

        private static LogWriter Writer
        {
            get
            {
                if (writer == null)
                {
                    // If two threads get here at once, each may build a LogWriter, but
                    // CompareExchange stores only the first, and both return that stored one.
                    Interlocked.CompareExchange(ref writer, new LogWriter(new SystemConfigurationSource()), null);
                }
                return writer;
            }
        }

        public static bool ShouldLog(int priority, TraceEventType severity, string category)
        {
            LogOptions options = LogOptions;
            // Only priority and category decide; severity takes no part. With Level 10, priority
            // 20 is held back. Categories are compared without regard to case, and a null category
            // is looked up as the empty string.
            return priority <= options.Level
                && (options.Categories.Count == 0 || options.Categories.Contains(category ?? string.Empty));
        }

        public static void Write(string title, object message, int priority, TraceEventType severity, string category, params object[] data)
        {
            if (!ShouldLog(priority, severity, category))
            {
                return;
            }

            LogEntry entry = new LogEntry();
            entry.TimeStamp = DateTime.UtcNow;
            entry.Win32ThreadId = Thread.CurrentThread.ManagedThreadId;
            entry.Title = title ?? string.Empty;
            entry.Message = message == null ? string.Empty : message.ToString();
            entry.Priority = priority;
            entry.Severity = severity;
            entry.Categories.Add(category ?? string.Empty);
            // Data goes into the entry's extended properties under "data" only when at least one
            // item is given.
            if (data != null && data.Length > 0)
            {
                entry.ExtendedProperties[DataProperty] = data;
            }
            Writer.Write(entry);
        }

        public static void Write(object message, int priority, TraceEventType severity, string category)
        {
            Write(string.Empty, message, priority, severity, category);
        }

        public static void Trace(int priority, TraceEventType severity, string category, string title, params object[] data)
        {
            Write(title, string.Empty, priority, severity, category, data);
        }

        // The old calls name a Category and either a priority (logged as Verbose) or a severity
        // (logged at priority 0).

        public static bool ShouldLog(int priority, Category category)
        {
            // Category.Network becomes the string "Network", the same name a caller would pass to
            // the string overload.
            return ShouldLog(priority, TraceEventType.Verbose, category.ToString());
        }

        public static bool ShouldLog(TraceEventType severity, Category category)
        {
            return ShouldLog(0, severity, category.ToString());
        }

        public static bool ShouldLog(int priority, TraceEventType severity, Category category)
        {
            return ShouldLog(priority, severity, category.ToString());
        }

        /// <summary>
        /// Here the Category's number is used as the priority and the string as the category, so
        /// Category.Error becomes priority 2.
        /// </summary>
        public static bool ShouldLog(Category priority, TraceEventType severity, string category)
        {
            return ShouldLog((int)priority, severity, category);
        }

        public static void Trace(int priority, Category category, string title, params object[] data)
        {
            Write(title, string.Empty, priority, TraceEventType.Verbose, category.ToString(), data);
        }

        public static void Trace(TraceEventType severity, Category category, string title, params object[] data)
        {
            Write(title, string.Empty, 0, severity, category.ToString(), data);
        }

        public static void Trace(int priority, TraceEventType severity, Category category, string title, params object[] data)
        {
            Write(title, string.Empty, priority, severity, category.ToString(), data);
        }

        public static void Write(object message, TraceEventType severity, Category category)
        {
            Write(string.Empty, message, 0, severity, category.ToString());
        }

        public static void Write(object message, int priority, TraceEventType severity, Category category)
        {
            Write(string.Empty, message, priority, severity, category.ToString());
        }

        public static void Write(object message, Category priority, TraceEventType severity, string category)
        {
            Write(string.Empty, message, (int)priority, severity, category);
        }

        public static void Write(object message, LoggingCategory priority, TraceEventType severity, string category)
        {
            Write(string.Empty, message, (int)priority, severity, category);
        }
    }
}
