/*
 * Appends text to one file under a lock and tracks the file's size in bytes, so it can roll the
 * file before a write would cross maxFileSize. Write does all the work: it opens the file on first
 * use, rolls it when needed, writes, and flushes unless a timer does the flushing. WriteLine and
 * TraceData both end up in Write. Open and Roll run only inside that lock, and each reset size
 * from the new file's length.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.Practices.EnterpriseLibrary.Logging;
using Microsoft.Practices.EnterpriseLibrary.Logging.Formatters;

namespace Torleren.Platform.Logging.TraceListeners
{
    /// <summary>
    /// Writes formatted log entries to a file. A line that would take the file past
    /// maxFileSize bytes (when above 0) first rolls the file over: it is kept as
    /// "name.N.ext" (the first free N) when rollFile is set, else dropped. Lines are buffered
    /// and flushed every flushPeriod milliseconds and at process exit, or at once when
    /// flushPeriod is 0 or less.
    /// </summary>
    public class LogFileTraceListener : TraceListener
    {
        /// <summary>
        /// UTF-8 without a byte order mark, so the bytes counted for each message are exactly the
        /// bytes added to the file.
        /// </summary>
        private static readonly Encoding FileEncoding = new UTF8Encoding(false);

        private readonly object sync = new object();
        private readonly string fileName;
        private readonly ILogFormatter formatter;
        private readonly int maxFileSize;
        private readonly bool rollFile;
        private readonly int flushPeriod;
        private readonly Timer flushTimer;
        private StreamWriter writer;
        private long size;

        public LogFileTraceListener(string fileName, ILogFormatter formatter, int maxFileSize, bool rollFile, int flushPeriod)
        {
            // A relative name is resolved against the application's base directory; an absolute
            // name is kept, because Path.Combine returns it unchanged.
            this.fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName);
            this.formatter = formatter;
            this.maxFileSize = maxFileSize;
            this.rollFile = rollFile;
            this.flushPeriod = flushPeriod;
            if (flushPeriod > 0)
            {
                // The timer and the exit handler both just call Flush, which takes the same lock
                // as Write.
                flushTimer = new Timer(state => Flush(), null, flushPeriod, flushPeriod);
                AppDomain.CurrentDomain.ProcessExit += (sender, e) => Flush();
            }
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data)
        {
            LogEntry entry = data as LogEntry;
            if (entry == null)
            {
                // Other data goes through the base TraceListener formatting, which writes through
                // WriteLine below.
                base.TraceData(eventCache, source, eventType, id, data);
            }
            else
            {
                WriteLine(formatter != null ? formatter.Format(entry) : entry.Message);
            }
        }

        public override void Write(string message)
        {
            lock (sync)
            {
                int count = FileEncoding.GetByteCount(message);
                if (writer == null)
                {
                    Open();
                }
                else if (maxFileSize > 0 && size > 0 && size + count > maxFileSize)
                {
                    Roll();
                }
                writer.Write(message);
                size += count;
                if (flushPeriod <= 0)
                {
                    writer.Flush();
                }
            }
        }

        public override void WriteLine(string message)
        {
            Write(message + Environment.NewLine);
        }

        public override void Flush()
        {
            lock (sync)
            {
                if (writer != null)
                {
                    writer.Flush();
                }
            }
        }

        private void Open()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(fileName));
            FileStream stream = new FileStream(fileName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            size = stream.Length;
            writer = new StreamWriter(stream, FileEncoding);
        }

        private void Roll()
        {
            // The writer is closed before the file is moved or deleted. If app.log, app.1.log and
            // app.2.log exist, the old file becomes app.3.log.
            writer.Dispose();
            if (rollFile)
            {
                string name = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName));
                string extension = Path.GetExtension(fileName);
                int number = 1;
                while (File.Exists(name + "." + number + extension))
                {
                    number++;
                }
                File.Move(fileName, name + "." + number + extension);
            }
            else
            {
                File.Delete(fileName);
            }
            Open();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (flushTimer != null)
                {
                    flushTimer.Dispose();
                }
                // The writer is set to null under the lock, so a later timer tick or the exit
                // handler finds nothing to flush.
                lock (sync)
                {
                    if (writer != null)
                    {
                        writer.Dispose();
                        writer = null;
                    }
                }
            }
            base.Dispose(disposing);
        }
    }
}
