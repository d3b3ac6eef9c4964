/*
 * Holds the time synchronization service's settings, kept in two places: values under a fixed
 * LocalMachine registry key, and an XML file with the poll time and the time sources.
 * LoadRegistrySettings and SaveRegistrySettings cover only the registry values; LoadFileSettings
 * reads whatever file path it is given and nothing writes the file. Every load starts from the
 * current values and keeps them where a value is missing. Equals and GetHashCode compare only what
 * changes synchronization, and Clone gives a copy with its own list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using Microsoft.Win32;
using Torleren.PelnoVik.TimeSynchronization.Service;

namespace Torleren.PelnoVik.TimeSynchronization.Configuration
{
    /// <summary>
    /// The service's settings. The registry key HKLM\System\CurrentControlSet\Services\TimeSyncService\Config
    /// holds ConfigFilePath, LogInformationEvents, LastSyncTime, TimeClientEnabled and ServicePort (the
    /// installer seeds them); the settings file that ConfigFilePath names holds the poll time and the time
    /// sources in order:
    /// <code>
    /// &lt;TimeSyncSettings&gt;
    ///   &lt;PollTimeMinutes&gt;60&lt;/PollTimeMinutes&gt;
    ///   &lt;TimeSource&gt;timeserver1&lt;/TimeSource&gt;
    ///   &lt;TimeSource&gt;timeserver2&lt;/TimeSource&gt;
    /// &lt;/TimeSyncSettings&gt;
    /// </code>
    /// </summary>
    public class ServiceSettings : ICloneable
    {
        public const string RegistryKeyName = @"System\CurrentControlSet\Services\TimeSyncService\Config";
        public const int DefaultServicePort = 2088;
        public const int DefaultPollTimeMinutes = 60;

        public ServiceSettings()
        {
            // Defaults: no file path, file time zero as last sync, port 2088, poll every 60
            // minutes, no time sources, and both flags false.
            ConfigFilePath = String.Empty;
            LastSyncTime = DateTime.FromFileTime(0);
            ServicePort = DefaultServicePort;
            PollTimeMinutes = DefaultPollTimeMinutes;
            TimeSources = new List<string>();
        }

        public ServiceSettings(ServiceSettings settings)
        {
            ConfigFilePath = settings.ConfigFilePath;
            LogInformationEvents = settings.LogInformationEvents;
            LastSyncTime = settings.LastSyncTime;
            TimeClientEnabled = settings.TimeClientEnabled;
            ServicePort = settings.ServicePort;
            PollTimeMinutes = settings.PollTimeMinutes;
            // A new list, so changing the copy's time sources leaves the original's alone.
            TimeSources = new List<string>(settings.TimeSources);
        }

        public string ConfigFilePath { get; set; }

        public bool LogInformationEvents { get; set; }

        public DateTime LastSyncTime { get; set; }

        public bool TimeClientEnabled { get; set; }

        public int ServicePort { get; set; }

        public int PollTimeMinutes { get; set; }

        public List<string> TimeSources { get; set; }

        /// <summary>
        /// Reads the registry values; a value or key that is missing leaves the setting as it is.
        /// </summary>
        /// <exception cref="LoadSettingsException">A value is not of its setting's form.</exception>
        public void LoadRegistrySettings()
        {
            // Opened read-only; a missing key leaves every setting unchanged.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryKeyName))
            {
                if (key == null)
                {
                    return;
                }

                try
                {
                    // Each value defaults to the current setting, so a missing value keeps it;
                    // flags are stored as integers and any nonzero number is true, so 2 gives
                    // true.
                    ConfigFilePath = Convert.ToString(key.GetValue("ConfigFilePath", ConfigFilePath), CultureInfo.InvariantCulture);
                    LogInformationEvents = Convert.ToInt32(key.GetValue("LogInformationEvents", LogInformationEvents ? 1 : 0), CultureInfo.InvariantCulture) != 0;
                    // Stored as a file time, the form SaveRegistrySettings writes.
                    LastSyncTime = DateTime.FromFileTime(Convert.ToInt64(key.GetValue("LastSyncTime", LastSyncTime.ToFileTime()), CultureInfo.InvariantCulture));
                    TimeClientEnabled = Convert.ToInt32(key.GetValue("TimeClientEnabled", TimeClientEnabled ? 1 : 0), CultureInfo.InvariantCulture) != 0;
                    ServicePort = Convert.ToInt32(key.GetValue("ServicePort", ServicePort), CultureInfo.InvariantCulture);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
                {
                    // A value of the wrong form, such as ServicePort held as the text "abc", is
                    // rethrown with the key's name; settings read before it keep their new values.
                    throw new LoadSettingsException(String.Format(CultureInfo.CurrentCulture,
                        ConfigProgram.GetLocalizedString("SettingsNotLoaded"), key.Name, ex.Message), ex);
                }
            }
        }

        public void SaveRegistrySettings()
        {
            // CreateSubKey opens the key for writing and creates it when missing.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RegistryKeyName))
            {
                key.SetValue("ConfigFilePath", ConfigFilePath, RegistryValueKind.String);
                // Flags are written as DWORD 0 or 1 and the last sync time as a QWORD file time,
                // matching what LoadRegistrySettings reads; ToFileTime throws for a time before
                // the file-time epoch.
                key.SetValue("LogInformationEvents", LogInformationEvents ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue("LastSyncTime", LastSyncTime.ToFileTime(), RegistryValueKind.QWord);
                key.SetValue("TimeClientEnabled", TimeClientEnabled ? 1 : 0, RegistryValueKind.DWord);
                key.SetValue("ServicePort", ServicePort, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Reads the poll time and the time sources from the settings file.
        /// </summary>
        /// <exception cref="LoadSettingsException">The file cannot be read or holds a bad value.</exception>
        public void LoadFileSettings(string path)
        {
            try
            {
                var document = new XmlDocument();
                // An empty or badly formed file throws XmlException, which becomes
                // LoadSettingsException below.
                document.Load(path);
                // Both paths are relative to the root element, so only its direct children with
                // these names count.
                XmlNode pollTime = document.DocumentElement.SelectSingleNode("PollTimeMinutes");
                if (pollTime != null)
                {
                    // A missing element keeps the current value; text that is not a number, or is
                    // beyond Int32, fails with the path in the message.
                    PollTimeMinutes = Int32.Parse(pollTime.InnerText, CultureInfo.InvariantCulture);
                }

                // Replaces the list in file order with each text trimmed, so " timeserver1 "
                // becomes "timeserver1"; a file with no TimeSource element gives an empty list.
                TimeSources = document.DocumentElement.SelectNodes("TimeSource").Cast<XmlNode>()
                    .Select(timeSource => timeSource.InnerText.Trim()).ToList();
            }
            catch (Exception ex) when (ex is IOException || ex is XmlException || ex is FormatException || ex is OverflowException
                || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                throw new LoadSettingsException(String.Format(CultureInfo.CurrentCulture,
                    ConfigProgram.GetLocalizedString("SettingsNotLoaded"), path, ex.Message), ex);
            }
        }

        /// <summary>
        /// Settings are equal when they would synchronize alike; the last sync time and the logging
        /// choice do not count.
        /// </summary>
        public override bool Equals(object obj)
        {
            var settings = obj as ServiceSettings;
            // The file path compares case-sensitively, the time sources in order but ignoring
            // case: A, b equals a, B but not b, a.
            return settings != null
                && settings.ConfigFilePath == ConfigFilePath
                && settings.TimeClientEnabled == TimeClientEnabled
                && settings.ServicePort == ServicePort
                && settings.PollTimeMinutes == PollTimeMinutes
                && settings.TimeSources.SequenceEqual(TimeSources, StringComparer.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Uses only values that Equals compares exactly, so equal settings hash alike: port
            // 2088, poll 60 and two sources give 2088 ^ 60 ^ 2.
            return ServicePort ^ PollTimeMinutes ^ TimeSources.Count;
        }

        public object Clone()
        {
            return new ServiceSettings(this);
        }
    }
}
