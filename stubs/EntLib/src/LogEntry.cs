// Stand-in for the Enterprise Library 3.1 logging block (not served by any package registry):
// the log entry that the block hands to formatters and trace listeners.
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Microsoft.Practices.EnterpriseLibrary.Logging
{
    public class LogEntry
    {
        private readonly List<string> categories = new List<string>();
        private readonly Dictionary<string, object> extendedProperties = new Dictionary<string, object>();

        public DateTime TimeStamp { get; set; }

        public int Win32ThreadId { get; set; }

        public int Priority { get; set; }

        public TraceEventType Severity { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public ICollection<string> Categories
        {
            get { return categories; }
        }

        public string[] CategoriesStrings
        {
            get { return categories.ToArray(); }
        }

        public IDictionary<string, object> ExtendedProperties
        {
            get { return extendedProperties; }
        }
    }
}
