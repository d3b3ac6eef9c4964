using System;
using System.IO;
using System.Security;
using Microsoft.Win32;

namespace Torleren.Common
{
    /// <summary>
    /// Static helper for product folders, service names and runtime settings read from the
    /// registry. All path fields are resolved once, when the type is first used.
    /// </summary>
    public static class VelleliaEnvironment
    {
        public static readonly String ServiceName = "Vellelia Server";
        public static readonly String WorkflowServiceName = "Vellelia Workflow Service";
        /// <summary>
        /// Upper bound for service start and stop waits.
        /// </summary>
        public static readonly TimeSpan ServiceControllerTimeout = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Machine-wide data folder shared by all users, where project folders live (see
        /// ProjectData).
        /// </summary>
        public static readonly String AllUsersApplicationData =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                         @"Torleren\Vellelia");

        /// <summary>
        /// Per-user data folder under the local, non-roaming profile.
        /// </summary>
        public static readonly String UserApplicationData =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                         @"Torleren\Vellelia");

        /// <summary>
        /// Folder the current AppDomain loaded from, which can differ from InstallPath.
        /// </summary>
        public static readonly String ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Fallback used by InstallPath when the registry holds no install path.
        /// </summary>
        public static readonly String DefaultInstallPath =
            Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                @"Torleren\Vellelia");

        private const String installPathKey = "InstallPath";

        private const String productPath = @"Torleren\Vellelia";

        private const String multilanguageSupportPropertyName = "MultilanguageSupport";

        public const String CompanyName = "Torleren";

        public const String ProductName = "Vellelia";

        public const String CopyrightMessage = "Copyright © Torleren, 2002-2008";

        /// <summary>
        /// Returns the current service pack level for .NET 4.
        /// </summary>
        /// <returns>Version of service pack applied to .Net 4.
        /// Returns 0 if none detected or unable to access registry.</returns>
        public static Int32 EnvironmentServicePackLevel
        {
            // Reads the Servicing value only when the Install flag under the .NET 4 Full key is 1.
            // A missing key or a denied read leaves the result at 0.
            get
            {
                Int32 result = 0;

                // Only SecurityException is caught. A registry value of another type would fail
                // the Int32 cast and throw out of the getter.
                try //to read the registry for SP level
                {
                    using (RegistryKey Sp1RegKey =
                        Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\NET Framework Setup\NDP\v4\Full"))
                    {
                        if (Sp1RegKey != null &&
                            (Int32)Sp1RegKey.GetValue("Install", 0) == 1)
                        {
                            result = (Int32)Sp1RegKey.GetValue("Servicing", 0);
                        }
                    }
                }
                catch (SecurityException)
                {
                }

                return result;
            }
        }

        /// <summary>
        /// Returns the version of .NET installed.
        /// </summary>
        /// <returns>Version of .NET installed, or returns Environment.Version if unable to access registry.</returns>
        public static Version NetFrameworkVersion
        {
            // Starts from the running CLR version and replaces it only when the .NET 4 Full key
            // reports Install = 1.
            get
            {
                Version result = Environment.Version;

                try //to read the registry for version
                {
                    using (
                        RegistryKey ndpVersionKey =
                            Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
                    {
                        if (ndpVersionKey != null &&
                            (Int32)ndpVersionKey.GetValue("Install", 0) == 1)
                        {
                            // A missing Version value or a malformed string makes the Version
                            // constructor throw, and that exception is not caught here.
                            String version = (String)ndpVersionKey.GetValue("Version");
                            result = new Version(version);
                        }
                    }
                }
                catch (SecurityException)
                {
                }

                return result;
            }
        }

        /// <summary>
        /// Gets the installation path of the product.
        /// </summary>
        public static String InstallPath
        {
            // The registry value wins, and DefaultInstallPath is the fallback.
            get { return (String)RegistrySettings.GetVelleliaValue(installPathKey, DefaultInstallPath); }
        }

        public static bool MultilanguageSupport
        {
            get  // specify the default value to be used when configuration settings are not available
            {
                // Exactly "1" enables the feature. Any other stored text, including "true", reads
                // as false.
                string multilanguageSupportValue = (string)RegistrySettings.GetVelleliaValue(multilanguageSupportPropertyName, "0");

                return (multilanguageSupportValue == "1");  // true if multilanguageSupportValue is one, else false
            }
        }

        /// <summary>
        /// A null value means not yet computed. The setter can force the result either way.
        /// </summary>
        private static Boolean? unitTesting;

        public static Boolean UnitTesting
        {
            get
            {
                if (!unitTesting.HasValue)
                {
                    // Detected from the AppDomain name, so a host whose domain name contains
                    // "testing." or "performancetests" is treated as a unit test. The check is
                    // case-insensitive.
                    String friendlyName = AppDomain.CurrentDomain.FriendlyName.ToLower();
                    unitTesting = friendlyName.Contains("testing.") || friendlyName.Contains("performancetests");
                }

                return unitTesting.Value;
            }
            set { unitTesting = value; }
        }

        /// <summary>
        /// Returns the Vellelia Projects folder in the AllUsersApplicationData.  
        /// This is used rather then the InstallPath as the Projects folder now resides in ProgramData 
        /// </summary>
        public static string ProjectData(string projectName)
        {
            // Throws for a null or empty name before any path is built.
            ArgumentCheck.IsNotNullOrEmpty(projectName, "projectName");

            return Path.Combine(Path.Combine(AllUsersApplicationData, "Projects"), projectName);
        }
    }
}
