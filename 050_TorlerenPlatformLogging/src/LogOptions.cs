using System;
using System.Collections.Generic;

namespace Torleren.Platform.Logging
{
    /// <summary>
    /// The filter of the <see cref="Logger"/>: entries with a priority above <see cref="Level"/>
    /// are held back, and so are entries of a category outside <see cref="Categories"/>, unless
    /// that list is empty.
    /// </summary>
    public class LogOptions
    {
        public LogOptions(int level, IEnumerable<string> categories)
        {
            Level = level;
            Categories = new HashSet<string>(categories, StringComparer.OrdinalIgnoreCase);
        }

        public int Level { get; }

        public ICollection<string> Categories { get; }
    }
}
