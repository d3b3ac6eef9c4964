using System.Configuration;

namespace Torleren.Platform.Logging
{
    /// <summary>
    /// Settings of the logger, read from the applicationSettings section
    /// "Torleren.Platform.Logging.LoggerSettings" of the program's configuration file.
    /// The file settings override those of each log-file listener; -1 leaves them unset.
    /// </summary>
    public sealed class LoggerSettings : ApplicationSettingsBase
    {
        private static LoggerSettings defaultInstance = (LoggerSettings)Synchronized(new LoggerSettings());

        public static LoggerSettings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// Size in bytes at which a log file rolls over.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("-1")]
        public int MaxFileSize
        {
            get { return (int)this["MaxFileSize"]; }
            set { this["MaxFileSize"] = value; }
        }

        /// <summary>
        /// 1 keeps a rolled log file as an archive, 0 or more otherwise drops it.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("-1")]
        public int ArchiveFiles
        {
            get { return (int)this["ArchiveFiles"]; }
            set { this["ArchiveFiles"] = value; }
        }

        /// <summary>
        /// Period in milliseconds at which log files are flushed.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("-1")]
        public int FlushPeriod
        {
            get { return (int)this["FlushPeriod"]; }
            set { this["FlushPeriod"] = value; }
        }

        /// <summary>
        /// Highest priority number that is logged.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("10")]
        public int Level
        {
            get { return (int)this["Level"]; }
            set { this["Level"] = value; }
        }

        /// <summary>
        /// Comma-separated categories that are logged; empty logs all.
        /// </summary>
        [ApplicationScopedSetting]
        [DefaultSettingValue("")]
        public string Categories
        {
            get { return (string)this["Categories"]; }
            set { this["Categories"] = value; }
        }
    }
}
