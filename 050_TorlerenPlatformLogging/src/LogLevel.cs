namespace Torleren.Platform.Logging
{
    /// <summary>
    /// Priorities of log entries: the lower the number, the more important the entry.
    /// </summary>
    public static class LogLevel
    {
        public const int L0_SysFatal = 0;
        public const int Error = 0;
        public const int Basic = 10;
        public const int L30_Detail5 = 30;
        public const int Debug = 40;
    }

    /// <summary>
    /// Priorities named after trace levels.
    /// </summary>
    public static class TraceLevel
    {
        public const int Info = 20;
    }

    /// <summary>
    /// Priorities named after the kind of message.
    /// </summary>
    public static class LogCategories
    {
        public const int None = 0;
        public const int Warning = 10;
    }

    /// <summary>
    /// Priorities of detailed traces.
    /// </summary>
    public enum LogSeverity
    {
        Trace = 30,
        Debug = 40
    }
}
