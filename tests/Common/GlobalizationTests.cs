/*
 * Checks the globalization helpers by their results: display formats format numbers in their own
 * culture, the supported languages start in a fixed order, the UI culture comes from
 * configuration, string sets fall back to parent languages and survive their persistence
 * converter, and assembly resources fall back to the key.
 */
using System;
using System.Globalization;
using System.Linq;
using Torleren.Common;
using Torleren.Common.Globalization;
using Xunit;

namespace Torleren.Common.Tests
{
    public class GlobalizationTests
    {
        [Fact]
        public void DisplayFormatsFormatWithTheirCulture()
        {
            Assert.Equal("1,234.5", string.Format(DisplayFormatInfo.InvariantDisplayFormat, "{0:#,##0.0}", 1234.5));
            // The same format gives opposite separators: invariant groups with a comma and uses a
            // point for decimals, de-DE does the reverse.
            Assert.Equal("1.234,5", string.Format(new DisplayFormatInfo("de-DE"), "{0:#,##0.0}", 1234.5));
            Assert.Equal(CultureInfo.InvariantCulture, RegionalSettings.InvariantRegionalSettings.DisplayLanguage.Culture);
        }

        [Fact]
        public void SupportedLanguagesAndTheirParents()
        {
            DisplayLanguageInfo[] languages = Internationalization.SupportedLanguages;
            // Only the first seven names are compared, so more languages may follow them.
            Assert.Equal(new[] { "en", "de", "fr", "zh-CHS", "pt-BR", "es", "ru" },
                Array.ConvertAll(languages, language => language.Culture.Name).Take(7));
            Assert.Equal(new DisplayLanguageInfo("pt"), new DisplayLanguageInfo("pt-BR").Parent);
        }

        [Fact]
        public void UICultureIsOverriddenFromTheConfigurationFile()
        {
            // Holds only when the test host's configuration file sets de-DE; the machine's own
            // culture does not count.
            Assert.Equal("de-DE", Culture.Instance.CurrentUICulture.Name);
            Assert.Equal("de-DE", Culture.Instance.CurrentDisplayLanguage.Culture.Name);
        }

        [Fact]
        public void StringSetFallsBackToParentLanguagesAndJoins()
        {
            StringSet start = new StringSet(new DisplayLanguageInfo("en"), new DisplayLanguageInfo("de"));
            start.Add(CultureInfo.InvariantCulture, "Start");
            start.Add("de", "Starten");
            StringSet end = "End";

            // de-AT has no entry, so lookup falls back to its parent de; fr-FR has no entry for
            // itself or its parent and reaches the invariant "Start".
            Assert.Equal("Starten", start["de-AT"]);
            Assert.Equal("Start", start["fr-FR"]);

            StringSet joined = StringSet.Join(" - ", start, end);
            // The joined set is built per language: "End" is a plain string, so it serves every
            // language.
            Assert.Equal("Starten - End", joined["de"]);
            Assert.Equal("Start - End", joined[CultureInfo.InvariantCulture]);

            Assert.Equal("de={Starten}", start.ToString());
            StringSet restored = (StringSet)new StringSetPersistenceConverter().ConvertFromInvariantString(start.ToString());
            Assert.Equal("Starten", restored["de"]);
        }

        [Fact]
        public void StringSetKeepsTranslationsWithClosingBraces()
        {
            StringSet set = new StringSet(new DisplayLanguageInfo("en"), new DisplayLanguageInfo("de"));
            set.Add("en", "{0} units");
            set.Add("de", "{0} Einheiten");
            // Each text is wrapped in braces in the persisted form, so braces inside a translation
            // must come back unchanged.
            StringSet restored = (StringSet)new StringSetPersistenceConverter().ConvertFromInvariantString(set.ToString());
            Assert.Equal("{0} units", restored["en"]);
            Assert.Equal("{0} Einheiten", restored["de"]);
        }

        [Fact]
        public void AssemblyResourcesGiveTheCallersStringsAndFallBackToTheKey()
        {
            Assert.Equal("Unknown.Key", AssemblyResources.GetString("Unknown.Key"));
            // With arguments the key is used as a format string: "Unknown {0}" with 5 gives
            // "Unknown 5".
            Assert.Equal("Unknown 5", AssemblyResources.GetString("Unknown {0}", 5));
            StringSet set = AssemblyResources.GetStringSet("Some.Key", new DisplayLanguageInfo("en"));
            Assert.Equal("Some.Key", set["en"]);
            Assert.Null(AssemblyResources.GetIconBytes("Absent.ico"));
        }
    }
}
