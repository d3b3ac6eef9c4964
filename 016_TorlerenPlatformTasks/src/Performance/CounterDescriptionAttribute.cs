using System;
using System.Diagnostics;

namespace Torleren.Platform.Tasks.Performance
{
    /// <summary>
    /// Describes the counter that a member of a counter-names enum stands for: its help text and its
    /// type (NumberOfItems32 when not given).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class CounterDescriptionAttribute : Attribute
    {
        public CounterDescriptionAttribute(string description)
            : this(description, PerformanceCounterType.NumberOfItems32)
        { }

        public CounterDescriptionAttribute(string description, PerformanceCounterType counterType)
        {
            Description = description;
            CounterType = counterType;
        }

        public string Description { get; }

        public PerformanceCounterType CounterType { get; }
    }
}
