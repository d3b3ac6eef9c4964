namespace Torleren.Common
{
    using System;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Date bomb functionality for nightly builds
    /// </summary>
    public static class TimeBomb
    {
        /// <summary>
        /// Name of the assmbly to load attributes from
        /// </summary>
        private const string attributedAssemblyName = "Torleren.Vellelia.General.Common";

        /// <summary>
        /// Type of the build
        /// </summary>
        private static readonly BuildType buildType;

        /// <summary>
        /// The expiration date for the nightly build
        /// </summary>
        private static readonly DateTime expirationDate;

        /// <summary>
        /// Initializes static members of the TimeBomb class
        /// </summary>
        static TimeBomb()
        {
            // Release with no expiry is the fallback kept whenever the attribute is missing or the
            // assembly cannot be loaded, so a load failure never expires the build.
            buildType = BuildType.Release;
            expirationDate = DateTime.MaxValue;

            try
            {
                Assembly currentAssembly = Assembly.Load(attributedAssemblyName);
                // SingleOrDefault throws if the assembly carries more than one BuildTypeAttribute;
                // that lands in the catch below and leaves the Release defaults.
                BuildTypeAttribute buildTypeAttribute = currentAssembly.GetCustomAttributes(typeof(BuildTypeAttribute), true).Cast<BuildTypeAttribute>().SingleOrDefault();

                if (buildTypeAttribute == null)
                {
                    return;
                }

                buildType = buildTypeAttribute.BuildType;

                // Only nightly builds get a real expiration date; every other build type keeps
                // DateTime.MaxValue, so CheckForExpiration never throws for them.
                if (buildType == BuildType.Nightly)
                {
                    // The stored ticks are read as local time, matching the DateTime.Now
                    // comparison in CheckForExpiration.
                    expirationDate = new DateTime(buildTypeAttribute.ExpirationDateTicks, DateTimeKind.Local);
                }
            }
            catch (Exception ex)
            {
                // Load failures are only traced, never rethrown, because an exception escaping a
                // static constructor would make the whole type unusable.
                string errorMessage = string.Format("Unable to load the '{0}' assembly to retrieve the '{1}':{2}{3}", attributedAssemblyName, typeof(BuildTypeAttribute).FullName, Environment.NewLine, ex);
                System.Diagnostics.Trace.WriteLine(errorMessage);
            }
        }

        /// <summary>
        /// Gets the current build type
        /// </summary>
        public static BuildType BuildType
        {
            get
            {
                return buildType;
            }
        }

        /// <summary>
        /// Gets the expiration date for nightly builds
        /// </summary>
        public static DateTime ExpirationDate
        {
            get
            {
                return expirationDate;
            }
        }

        /// <summary>
        /// Checks the current date against the expiration date and throws an InvalidOperationException
        /// if the date has expired
        /// </summary>
        public static void CheckForExpiration()
        {
            // Expiry is inclusive: the build is expired from the exact expiration instant onward.
            if (DateTime.Now < expirationDate)
            {
                return;
            }

            const string Message = "The installed version of {0} has past its expiration date of {1}. Please install an official release build.";

            string exceptionMessage = string.Format(Globalization.DisplayFormatInfo.InvariantDisplayFormat, Message, "Vellelia", expirationDate.ToLongDateString());
            throw new InvalidOperationException(exceptionMessage);
        }
    }
}
