using Microsoft.Practices.EnterpriseLibrary.Common.Configuration.ObjectBuilder;
using Microsoft.Practices.EnterpriseLibrary.Logging.Configuration;

namespace Torleren.Platform.Logging.TraceListeners
{
    /// <summary>
    /// Configuration of a <see cref="LogFileTraceListener"/>: the file, the formatter's name,
    /// the size in bytes at which the file rolls, whether a rolled file is kept, and the flush
    /// period in milliseconds.
    /// </summary>
    [Assembler(typeof(LogFileTraceListenerAssembler))]
    public class LogFileTraceListenerData : TraceListenerData
    {
        public string FileName { get; set; }

        public string Formatter { get; set; }

        public int MaxFileSize { get; set; }

        public bool ArchiveFile { get; set; }

        public int FlushPeriod { get; set; }
    }
}
