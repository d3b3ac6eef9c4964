using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Diagnostics.CodeAnalysis;

namespace Torleren.Common.ConfigurationFileManagement
{
    /// <summary>
    /// Provides application configuration information.
    /// </summary>
    public static class PlatformConfiguration
    {
        #region Fields
        /// <summary>
        /// Stays null until the first read of InstalledReferences. An empty array (no matching
        /// files) is also cached, so the folder is scanned at most once per process.
        /// </summary>
        static string[] installedReferences = null;
        static readonly ApplicationConfig applicationConfig = new ApplicationConfig();
        #endregion

        #region Constants

        /// <summary>
        /// References for Vellelia installed on the local machine.
        /// </summary>
        public static readonly string InstalledReferencesConfigFileSuffix = ".InstalledReferences.config";

        #region Character Sets

        /// <summary>
        /// The current mostly supported character sets.
        /// </summary>
        /// <remarks>
        /// Item can be added to this collection as they are tested.
        /// </remarks>
        public static readonly ReadOnlyCollection<UnicodeCharacterSet> SupportedCharacterSets = new ReadOnlyCollection<UnicodeCharacterSet>(new List<UnicodeCharacterSet>
        {
            new UnicodeCharacterSet("ASCII", '\u0000', '\u007F'),
            new UnicodeCharacterSet("ANSI Mapped", '\u0080', '\u009F'),
            new UnicodeCharacterSet("Extended ASCII", '\u0080', '\u00FF'),
            new UnicodeCharacterSet("Latin Extended", '\u0100', '\u02AF'),
            new UnicodeCharacterSet("Hangul", '\u1100', '\u11FF'),
            new UnicodeCharacterSet("Mongolian", '\u1800', '\u18AF'),
            new UnicodeCharacterSet("Hiragana", '\u3040', '\u309F'),
            new UnicodeCharacterSet("Katakana", '\u30A0', '\u30FF'),
            new UnicodeCharacterSet("CJK Unified", '\u4E00', '\u9FBB'),
            new UnicodeCharacterSet("CJK Unified Extension A", '\u3400', '\u4DB5'),
            new UnicodeCharacterSet("CJK Compatibility v1.1", '\uF900', '\uFA2D'),
            new UnicodeCharacterSet("CJK Compatibility v3.2", '\uFA30', '\uFA6A'),
            new UnicodeCharacterSet("CJK Compatibility v4.1", '\uFA70', '\uFAD9'),
            new UnicodeCharacterSet("Cyrillic", '\u0400', '\u04FF')
        });
        #endregion
        #endregion

        #region Properties

        /// <summary>
        /// Gets the Vellelia references which are installed on the local machine.
        /// </summary>
        /// <exception cref="DirectoryNotFoundException">
        /// The path encapsulated in the current instance can not be found.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// One or more of the Installed Reference files can not be found.
        /// </exception>
        public static string[] InstalledReferences
        {
            get
            {
                // The result is kept for the life of the process. Config files added or edited
                // after the first read are not picked up.
                if (installedReferences == null)
                {
                    installedReferences = getInstalledReferences();
                }
                return installedReferences;
            }
        }

        /// <summary>
        /// Gets the ApplicationConfig.
        /// </summary>
        public static ApplicationConfig ApplicationConfig
        {
            get
            {
                return PlatformConfiguration.applicationConfig;
            }
        }

        #endregion

        #region Methods
        /// <summary>
        /// Determines if the supplied character is defined in a supported character set.
        /// </summary>
        /// <param name="character">The character to check.</param>
        /// <returns>True if the character is defined in a supported character set.</returns>
        public static bool CharacterIsSupported(char character)
        {
            // Returns true at the first set that claims the character. The listed ranges overlap
            // (ANSI Mapped lies inside Extended ASCII), so the order of the list does not change
            // the answer.
            foreach (UnicodeCharacterSet characterSet in SupportedCharacterSets)
            {
                if (characterSet.IsDefined(character))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Merges the names from every "*.InstalledReferences.config" file in the application
        /// folder. Directory.GetFiles errors, and errors from loading a file, are not caught here.
        /// No matching files gives an empty array.
        /// </summary>
        static string[] getInstalledReferences()
        {
            // Prepare the list to be returned.
            List<string> returnValue = new List<string>();

            // Find the installed references files in the application folder.
            string[] fileNames = Directory.GetFiles(
                VelleliaEnvironment.ApplicationBase,
                "*" + InstalledReferencesConfigFileSuffix);


            foreach (string file in fileNames)
            {
                // Load the installed references file.
                InstalledReferencesOptionsManager installedReferencesFile
                    = new InstalledReferencesOptionsManager(file);

                // Duplicates are dropped and the first occurrence keeps its position.
                // List<string>.Contains uses case-sensitive equality, so "Name" and "name" are
                // both kept.
                foreach (string name in installedReferencesFile.InstalledReferences.Names)
                {
                    // Add the items to a list ensuring no duplicates.
                    if (!returnValue.Contains(name))
                        returnValue.Add(name);
                }
            }

            // Return the list as an array.
            return returnValue.ToArray();
        }
        #endregion
    }
}
