/*
 * Tests the trace formatter, the configured console listener, the rolling log file listener built
 * by LogFileTraceListenerAssembler, and Logger's filtering. Entry builds a log entry with fixed
 * fields, and Head builds the matching expected line prefix, so any formatted line can be compared
 * exactly. Read opens log files with full sharing, so a listener can keep them open while they are
 * read. File tests delete their files under the logs folder first, so each run starts from empty
 * files. LoggerSettings and Logger.LogOptions are reset in finally blocks so later tests see the
 * defaults.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration;
using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Torleren.Platform.Logging;
using Torleren.Platform.Logging.Formatters;
using Torleren.Platform.Logging.TraceListeners;
using Xunit;

// Logger and LoggerSettings are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torleren.Platform.Logging.Tests
{
    public class LoggingTests
    {
        /// <summary>
        /// The listeners' relative file names, such as logs/assembled.log, are expected to resolve
        /// under this base directory.
        /// </summary>
        private static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory;

        private static LogEntry Entry(string message, params object[] data)
        {
            // Every field the formatter prints is fixed, so the output is deterministic. Head must
            // change whenever these values change.
            var entry = new LogEntry
            {
                TimeStamp = new DateTime(2026, 3, 4, 5, 6, 7, 89, DateTimeKind.Utc),
                Win32ThreadId = 42,
                Priority = 30,
                Severity = TraceEventType.Warning,
                Title = "Title",
                Message = message
            };
            entry.Categories.Add("Transport");
            // The data items are only added when given. The formatter prints each one after the
            // message with a leading space, and prints null as "null".
            if (data.Length > 0)
            {
                entry.ExtendedProperties["data"] = data;
            }
            return entry;
        }

        private static string Head()
        {
            // The formatter prints local time, so the expected stamp converts the same UTC value.
            // The other fields show the padding rules. Thread 42 becomes "0042", priority 30
            // becomes " 30", and the category is right-aligned in 10 characters (" Transport").
            string time = string.Format(TraceLogFormatter.TimeFormat, new DateTime(2026, 3, 4, 5, 6, 7, 89, DateTimeKind.Utc).ToLocalTime());
            return time + "\t0042\t 30\tWarning\t Transport\tTitle\t";
        }

        private static string Read(string path)
        {
            // ReadWrite and Delete sharing allow reading while the listener holds the file open
            // for writing or renames it during roll-over.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void TraceLogFormatter_FormatsEntryAsTabSeparatedLines()
        {
            string text = new TraceLogFormatter(new NameValueCollection()).Format(Entry("first\r\nsecond", "a", null, 7));

            // Each line of a multi-line message gets its own head, and continuation lines are
            // indented by two spaces. For "first\r\nsecond" with data "a", null, 7, the output is
            // Head+"first", a newline, then Head+"  second a null 7", with no trailing newline.
            Assert.Equal(Head() + "first" + Environment.NewLine + Head() + "  second a null 7", text);
        }

        [Fact]
        public void ConsoleTraceListener_WritesFormattedEntries()
        {
            // Console output is captured in a StringWriter and restored in finally so later tests
            // write to the real console.
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The block builds the console listener of the "Console" category with its formatter.
                using (var writer = new LogWriter(new SystemConfigurationSource()))
                {
                    LogEntry entry = Entry("hello");
                    entry.Categories.Clear();
                    entry.Categories.Add("Console");
                    writer.Write(entry);
                    // The same entry is written again at Information severity. The expected output
                    // holds only the Warning line.
                    entry.Severity = TraceEventType.Information;
                    writer.Write(entry);
                }
            }
            finally
            {
                Console.SetOut(console);
            }

            // "   Console" replaces " Transport" because both fill the 10-character category
            // column.
            Assert.Equal(Head().Replace(" Transport", "   Console") + "hello" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void LogFileTraceListenerAssembler_BuildsRollingListenerThatFlushesOnItsPeriod()
        {
            string file = Path.Combine(Dir, "logs", "assembled.log");
            string archive = Path.Combine(Dir, "logs", "assembled.1.log");
            File.Delete(file);
            File.Delete(archive);
            // A limit of lineSize + 5 lets one line fit but not two, so the second write must roll
            // the file.
            int lineSize = (Head() + "line 1" + Environment.NewLine).Length;
            var data = new LogFileTraceListenerData
            {
                FileName = "logs/assembled.log", Formatter = "Trace", MaxFileSize = 100000, ArchiveFile = false, FlushPeriod = 0
            };
            // The settings override the listener's size, archiving and flush period.
            LoggerSettings.Default.MaxFileSize = lineSize + 5;
            LoggerSettings.Default.ArchiveFiles = 1;
            LoggerSettings.Default.FlushPeriod = 200;
            TraceListener listener;
            try
            {
                listener = new LogFileTraceListenerAssembler().Assemble(null, data, new SystemConfigurationSource(), new ConfigurationReflectionCache());
            }
            finally
            {
                LoggerSettings.Default.Reset();
            }

            using (listener)
            {
                listener.TraceData(new TraceEventCache(), "Transport", TraceEventType.Warning, 0, Entry("line 1"));
                // With a 200 ms flush period, nothing reaches the file right after the write.
                // After 600 ms it has been flushed.
                Assert.Equal("", Read(file));
                Thread.Sleep(600);
                Assert.Equal(Head() + "line 1" + Environment.NewLine, Read(file));

                listener.TraceData(new TraceEventCache(), "Transport", TraceEventType.Warning, 0, Entry("line 2"));
                listener.Flush();
                Assert.Equal(Head() + "line 1" + Environment.NewLine, Read(archive));
                Assert.Equal(Head() + "line 2" + Environment.NewLine, Read(file));
            }
        }

        [Fact]
        public void LogFileTraceListenerAssembler_UnsetSettingsLeaveTheListenersOwnValues()
        {
            string file = Path.Combine(Dir, "logs", "own.log");
            File.Delete(file);
            int lineSize = (Head() + "line 1" + Environment.NewLine).Length;
            var data = new LogFileTraceListenerData
            {
                FileName = "logs/own.log", Formatter = "Trace", MaxFileSize = lineSize + 5, ArchiveFile = false, FlushPeriod = 0
            };

            // With no overrides set, the data's own values apply. FlushPeriod 0 writes each line
            // at once, and the small MaxFileSize forces a roll-over. ArchiveFile false discards
            // the old line, so no own.1.log appears.
            using (TraceListener listener = new LogFileTraceListenerAssembler().Assemble(null, data, new SystemConfigurationSource(), new ConfigurationReflectionCache()))
            {
                listener.TraceData(new TraceEventCache(), "Transport", TraceEventType.Warning, 0, Entry("line 1"));
                Assert.Equal(Head() + "line 1" + Environment.NewLine, Read(file));

                listener.TraceData(new TraceEventCache(), "Transport", TraceEventType.Warning, 0, Entry("line 2"));
                Assert.Equal(Head() + "line 2" + Environment.NewLine, Read(file));
                Assert.False(File.Exists(Path.Combine(Dir, "logs", "own.1.log")));
            }
        }

        [Fact]
        public void Logger_LetsThroughAndHoldsBackByLevelAndCategory()
        {
            string file = Path.Combine(Dir, "logs", "logger.log");
            File.Delete(file);
            // Level 10 and two categories. An entry passes only with priority at most 10 and a
            // listed category.
            Logger.LogOptions = new LogOptions(10, new[] { "Transport", "Network" });
            try
            {
                // The first call passes (priority 10, Transport), the second is too detailed (30),
                // and the third has a category, Tasks, that is not listed. Trace passes at 10
                // under Network. The ShouldLog calls are checked against level 11 and the unlisted
                // NetStream category.
                Logger.Write("Title", "passes", 10, TraceEventType.Error, "Transport", "x");
                Logger.Write("too detailed", 30, TraceEventType.Verbose, "Transport");
                Logger.Write("other category", 0, TraceEventType.Error, "Tasks");
                Logger.Trace(10, Category.Network, "HostSession.Send", 5);
                Assert.False(Logger.ShouldLog(11, TraceEventType.Error, "Transport"));
                Assert.False(Logger.ShouldLog(0, Category.NetStream));
            }
            finally
            {
                Logger.LogOptions = null;
            }

            string[] lines = Read(file).Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("\t 10\tError\t Transport\tTitle\tpasses x", lines[0]);
            // Trace writes at Verbose severity, with the method name as title, an empty message
            // and " 5" from its data item.
            Assert.EndsWith("\t 10\tVerbose\t   Network\tHostSession.Send\t 5", lines[1]);
        }
    }
}
