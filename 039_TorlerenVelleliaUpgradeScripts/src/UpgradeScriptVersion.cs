/*
 * Turns upgrade script version strings into a framework version, a reference version and an
 * execution order, and sorts them by comparing those three values in turn. CanParse only checks
 * that a separator is present. Parse then picks the comma form or the underscore form, and uses
 * VersionFromString to decode the packed digit groups of the underscore form. No members change
 * the fields after the constructor sets them.
 */
namespace Torleren.Vellelia.UpgradeScripts
{
    using System;
    using Torleren.Common.Globalization;

    /// <summary>
    /// Provides version comparison and parsing for upgrade scripts.
    /// Class is immutable.
    /// </summary>
    /// <SecurityClassification>NotForUsersForm</SecurityClassification>
    public class UpgradeScriptVersion : IComparable
    {
        private const char separator = '_';
        private const char commaSeparator = ',';

        private Version frameworkVersion;
        private Version referenceVersion;
        private int order;

        public UpgradeScriptVersion(Version frameworkVersion, Version referenceVersion, int order)
        {
            this.frameworkVersion = frameworkVersion;
            this.referenceVersion = referenceVersion;
            this.order = order;
        }

        public string FrameworkAndReference
        {
            get
            {
                return string.Format(DisplayFormatInfo.InvariantDisplayFormat, "{0} {1}", this.FrameworkVersion, this.ReferenceVersion);
            }
        }

        public Version FrameworkVersion
        {
            get
            {
                return this.frameworkVersion;
            }
        }

        public Version ReferenceVersion
        {
            get
            {
                return this.referenceVersion;
            }
        }

        public int Order
        {
            get
            {
                return this.order;
            }
        }

        public static bool CanParse(string format)
        {
            // This only checks that a separator appears somewhere, so Parse can still throw or
            // return null for a string this accepts.
            return format.IndexOf(separator) >= 0 || format.IndexOf(commaSeparator) >= 0;
        }

        public static UpgradeScriptVersion Parse(string format)
        {
            UpgradeScriptVersion version = null;
            // Because the test is > 0, a string that starts with a comma skips this branch and is
            // parsed as the underscore form.
            if (format.IndexOf(commaSeparator) > 0)
            {
                // Old style format - "6.32,4.0,0"
                // Framework version "6.32", reference version "4.0", order "0"
                string[] info = format.Split(commaSeparator);
                int order = 0;
                // The order field is optional, so "6.32,4.0" yields 6.32, 4.0 and order 0.
                if (info.Length > 2)
                {
                    order = int.Parse(info[2], DisplayFormatInfo.InvariantDisplayFormat);
                }

                version = new UpgradeScriptVersion(new Version(info[0]), new Version(info[1]), order);
            } 
            else if (format.Length > 1)
            {
                // The last character is the order of execution
                string order = format.Substring(format.Length - 1);
                // Only the final character is taken as the order, so the order is a single digit
                // from 0 to 9.
                string rest = format.Substring(0, format.Length - 1);
                int index = rest.IndexOf(separator);
                // Because the test is > 0, the framework part can't be empty. With a leading
                // underscore the whole rest goes to VersionFromString, and its int.Parse calls
                // then fail.
                if (index > 0)
                {
                    // Framework version first, then reference version
                    string frameworkVersion = rest.Substring(0, index);
                    string referenceVersion = rest.Substring(index + 1);
                    version = new UpgradeScriptVersion(VersionFromString(frameworkVersion), VersionFromString(referenceVersion), int.Parse(order, DisplayFormatInfo.InvariantDisplayFormat));
                }
                else
                {
                    // Only a reference version is given
                    string referenceVersion = rest;
                    // Version(0,0) has no build part, so it compares lower than every four-part
                    // version that VersionFromString returns, including 0.0.0.0.
                    version = new UpgradeScriptVersion(new Version(0, 0), VersionFromString(referenceVersion), int.Parse(order, DisplayFormatInfo.InvariantDisplayFormat));
                }
            }

            return version;
        }

        /// <summary>
        /// For example, "632015" gives 6.32.15.0. Input shorter than four characters throws, either
        /// from Substring or from parsing an empty remainder.
        /// </summary>
        public static Version VersionFromString(string version)
        {
            // First digit is the major version, next two digits the minor version, the remainder the build
            int major = int.Parse(version.Substring(0, 1), DisplayFormatInfo.InvariantDisplayFormat);
            int minor = int.Parse(version.Substring(1, 2), DisplayFormatInfo.InvariantDisplayFormat);
            int build = int.Parse(version.Substring(3), DisplayFormatInfo.InvariantDisplayFormat);
            int revision = 0;
            return new Version(major, minor, build, revision);
        }

        int IComparable.CompareTo(object obj)
        {
            // A null argument or one of another type leaves 1, so this instance sorts after it.
            int result = 1;
            UpgradeScriptVersion upgradeScriptVersion = obj as UpgradeScriptVersion;

            if (upgradeScriptVersion != null)
            {
                result = this.FrameworkVersion.CompareTo(upgradeScriptVersion.FrameworkVersion);

                if (result == 0)
                {
                    result = this.ReferenceVersion.CompareTo(upgradeScriptVersion.ReferenceVersion);
                }

                if (result == 0)
                {
                    result = this.Order.CompareTo(upgradeScriptVersion.Order);
                }
            }

            return result;
        }
    }
}
