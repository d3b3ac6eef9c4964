/*
 * Tests the identity module, which reads an identity XML file from a res folder. That file fills
 * the about box and drives the splash screen, and the module also picks a culture-specific file,
 * parses RGB colours and orders licence term files. Each test writes its own files into res, which
 * the constructor creates and Dispose deletes. The constructor also fixes the thread culture to
 * en-GB, and Dispose closes any splash screen and restores the saved culture. The culture is set
 * per test because both file choice and term ordering depend on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Torleren.PelnoVik.ZalvoTo;
using Xunit;

namespace ZalvoTo.Tests
{
    // The test stands in for the native host of the module: it writes the module's res folder
    // beside the assembly and calls the module as its native half did.
    public class IdentityTests : IDisposable
    {
        /// <summary>
        /// Namespace every identity file is written in; WriteIdentity puts it on the root element.
        /// </summary>
        const string Ns = "http://www.torleren.com/SCADA/Identity/";
        /// <summary>
        /// Only this option gets a registry key, which makes it the one installed option the about
        /// box should list.
        /// </summary>
        const string OptionKey = @"Software\ZalvoToTests\OptionA";
        /// <summary>
        /// Resolved once per instance; it is also the folder Dispose deletes along with everything
        /// in it.
        /// </summary>
        readonly string _res = Module1.GetFullFilePath("res");
        /// <summary>
        /// Saved before the constructor changes it, so Dispose can put it back.
        /// </summary>
        readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public IdentityTests()
        {
            Directory.CreateDirectory(_res);
            // A fixed culture makes the file choice predictable, so tests that write only
            // Identity.xml get that file.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
        }

        public void Dispose()
        {
            // Closes any splash screen a test left open before the res folder holding its images
            // is removed.
            SplashScreenZallanex.CloseForm();
            Thread.CurrentThread.CurrentCulture = _culture;
            Directory.Delete(_res, true);
        }

        void WriteIdentity(string name, string body)
        {
            File.WriteAllText(Path.Combine(_res, name), "<IdentityParameters xmlns=\"" + Ns + "\">" + body + "</IdentityParameters>");
        }

        static string IdentityFile()
        {
            // Resolves whichever file GetIdentityXml picks for the current culture to a full path
            // beside the assembly.
            return Module1.GetFullFilePath(Module1.GetIdentityXml());
        }

        [Fact]
        public void AboutBoxDataComesFromTheIdentityFile()
        {
            // Created and closed at once; only the key's existence matters for the
            // installed-option check.
            Registry.LocalMachine.CreateSubKey(OptionKey).Close();
            try
            {
                WriteIdentity("Identity.xml",
                    "<AboutBox><Icon location=\"res\\about.ico\"/>" +
                    "<EULAs><EULA language=\"English\" cultureName=\"en\" location=\"res\\eula.rtf\"/><EULA language=\"Deutsch\" cultureName=\"de\" location=\"res\\eula.de.rtf\"/></EULAs>" +
                    "<CountrySpecificClauses><CountrySpecificClause country=\"France\" cultureName=\"fr\" location=\"res\\clause.fr.rtf\"/></CountrySpecificClauses>" +
                    "<Caption value=\"Plant runtime\"/><UrlLink value=\"http://localhost/plant\"/><BrandLabelLogo location=\"res\\logo.png\"/>" +
                    "<InstalledOptions><InstalledOption name=\"Option A\" registry=\"" + OptionKey + "\"/><InstalledOption name=\"Option B\" registry=\"Software\\ZalvoToTests\\OptionB\"/></InstalledOptions>" +
                    "</AboutBox>");

                var about = new Aboutbox(IdentityFile(), SplashScreenZallanex.IdentitySchema);

                // _validFlag is static, so it reports the most recent Aboutbox load, here a file
                // that follows the schema.
                Assert.True(Aboutbox._validFlag);
                Assert.Equal("res\\about.ico", about.IconLoc);
                Assert.Equal("res\\logo.png", about.BrandLogoLoc);
                Assert.Equal("Plant runtime", about.Caption);
                Assert.Equal("http://localhost/plant", about.UrlLink);
                // Option B names a key that was never created, so it is left out.
                Assert.Equal(new[] { "Option A" }, about.InstalledOptions.Cast<string>());
                // Eulas and CountrySpecificClauses are keyed by cultureName, not by the language
                // or country label.
                Assert.Equal("Deutsch", about.Eulas["de"]._termName);
                Assert.Equal("res\\clause.fr.rtf", about.CountrySpecificClauses["fr"]._location);
            }
            finally
            {
                // Removes both test keys and their parent in one call, even when an assertion
                // failed.
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\ZalvoToTests");
            }
        }

        [Fact]
        public void AFileOutsideTheSchemaIsMarkedInvalidAndShowsNoSplash()
        {
            // The colour attribute is not in the schema, which makes the file invalid.
            WriteIdentity("Identity.xml", "<AboutBox><Caption value=\"x\" colour=\"red\"/></AboutBox><SplashScreen/>");

            var about = new Aboutbox(IdentityFile(), SplashScreenZallanex.IdentitySchema);
            Assert.False(Aboutbox._validFlag);
            // Values are still read from an invalid file; only the flag records the failure.
            Assert.Equal("x", about.Caption);

            // After the invalid load, ShowForm is expected to open no splash form.
            SplashScreenZallanex.ShowForm();
            Assert.Empty(Application.OpenForms.OfType<SplashScreenZallanex>());
        }

        [Fact]
        public void TheCultureFileIsTakenWhenItExists()
        {
            WriteIdentity("Identity.xml", "");
            // With de-DE and only the neutral file present, the choice falls back to Identity.xml.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal("res\\Identity.xml", Module1.GetIdentityXml());

            WriteIdentity("Identity.de.xml", "");
            // Once Identity.de.xml exists, it wins over the neutral file.
            Assert.Equal("res\\Identity.de.xml", Module1.GetIdentityXml());

            Thread.CurrentThread.CurrentCulture = new CultureInfo("zh-TW");
            WriteIdentity("Identity.zh.xml", "");
            // For zh-TW the file named after the language alone is not picked; the test expects
            // the neutral file until one named after the full culture exists.
            Assert.Equal("res\\Identity.xml", Module1.GetIdentityXml());
            WriteIdentity("Identity.zh-TW.xml", "");
            Assert.Equal("res\\Identity.zh-TW.xml", Module1.GetIdentityXml());
        }

        [Fact]
        public void SplashScreenShowsTheIdentityFileUntilClosed()
        {
            using (var bitmap = new Bitmap(16, 16))
            {
                // Writes one 16 by 16 image as both the logo and, through an icon handle, the
                // splash icon, so sizes can be checked on the form.
                bitmap.Save(Path.Combine(_res, "logo.png"), System.Drawing.Imaging.ImageFormat.Png);
                using (var icon = Icon.FromHandle(bitmap.GetHicon()))
                using (var file = File.Create(Path.Combine(_res, "splash.ico")))
                    icon.Save(file);
            }
            // textColor has a component of 300, which is out of range, so the text falls back to
            // black while the valid background colour is kept.
            WriteIdentity("Identity.xml",
                "<SplashScreen backgroundColor=\"10,20,30\" textColor=\"0,300,0\"><Icon location=\"res\\splash.ico\"/>" +
                "<Slogan value=\"Runs the plant\"/><BrandLabelLogo location=\"res\\logo.png\"/></SplashScreen>");

            SplashScreenZallanex.ShowForm();

            // Single fails if ShowForm opened no splash form or more than one.
            SplashScreenZallanex form = Application.OpenForms.OfType<SplashScreenZallanex>().Single();
            Assert.True(form.Visible);
            Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), form.BackColor.ToArgb());
            Assert.Equal(Color.Black.ToArgb(), form.ForeColor.ToArgb());
            // A width of 16 pixels shows the icon came from splash.ico.
            Assert.Equal(16, form.Icon.Width);
            Assert.Contains(form.Controls.OfType<Label>(), l => l.Text == "Runs the plant");
            Assert.Contains(form.Controls.OfType<PictureBox>(), p => p.Image != null && p.Image.Width == 16);

            SplashScreenZallanex.CloseForm();
            Assert.Empty(Application.OpenForms.OfType<SplashScreenZallanex>());
        }

        [Fact]
        public void RgbTextFallsBackToTheDefaultOfItsColour()
        {
            // Only the first three parts are used, so a fourth part does not cause a fallback; the
            // id picks the default used when parsing fails.
            Assert.Equal(Color.FromArgb(10, 20, 30), Module1.ParseColor("10,20,30,40", SplashScreenZallanex.TextColorId));
            // 256 is past the byte range, so the background default White is returned.
            Assert.Equal(Color.White, Module1.ParseColor("256,0,0", SplashScreenZallanex.BackgroundColorId));
            // A part that is not a number fails, and the text default is Black.
            Assert.Equal(Color.Black, Module1.ParseColor("10,x,30", SplashScreenZallanex.TextColorId));
            // Fewer than three parts also falls back to the default.
            Assert.Equal(Color.White, Module1.ParseColor("10,20", SplashScreenZallanex.BackgroundColorId));
        }

        [Fact]
        public void TermFilesOfTheCurrentCultureComeFirstAndMissingOnesAreNull()
        {
            File.WriteAllText(Path.Combine(_res, "eula.rtf"), "");
            File.WriteAllText(Path.Combine(_res, "eula.de.rtf"), "");
            // Only the English and German files exist; the French entry points at a file that was
            // never written.
            var terms = new Dictionary<string, TermFileInfo>
            {
                { "en", new TermFileInfo { _termName = "English", _location = "res\\eula.rtf" } },
                { "fr", new TermFileInfo { _termName = "Francais", _location = "res\\eula.fr.rtf" } },
                { "de", new TermFileInfo { _termName = "Deutsch", _location = "res\\eula.de.rtf" } },
            };
            // de-AT has the language de, which is the key of the German entry.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-AT");

            Dictionary<string, string> files = Module1.CreateTermFileDictionary(terms);

            // Keys are term names, with the current culture's entry first and the others after it.
            Assert.Equal(new[] { "Deutsch", "English", "Francais" }, files.Keys);
            // Values are full paths built with GetFullFilePath.
            Assert.Equal(Module1.GetFullFilePath("res\\eula.de.rtf"), files["Deutsch"]);
            // A term whose file does not exist keeps its key with a null path.
            Assert.Null(files["Francais"]);
        }
    }
}
