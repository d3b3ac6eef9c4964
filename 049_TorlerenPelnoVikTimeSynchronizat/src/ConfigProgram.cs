/*
 * Looks up the service's localized strings by name in this assembly's Strings resources, for the
 * current UI culture; GetString returns null when no string has that name.
 */
using System;
using System.Globalization;
using System.Resources;

namespace Torleren.PelnoVik.TimeSynchronization.Service {
    /// <summary>
    /// The localized texts of the time synchronization service (Strings.resx).
    /// </summary>
    internal static class ConfigProgram {
        private static readonly ResourceManager _strings = new ResourceManager(
            "Torleren.PelnoVik.TimeSynchronization.Service.Strings", typeof(ConfigProgram).Assembly);

        public static String GetLocalizedString(String name) {
            return _strings.GetString(name, CultureInfo.CurrentUICulture);
        }
    }
}
