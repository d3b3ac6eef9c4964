/*
 * Covers zipping and extracting with and without a password, refusal of entries that resolve
 * outside the target folder, string compression, and saving upgrade messages to XML. Each test
 * instance works in its own temporary folder. The constructor creates that folder and Dispose
 * deletes it recursively, and xUnit disposes the instance after every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Torleren.Common;
using Torleren.Common.Compression;
using Torleren.Common.UpgradeServices;
using Xunit;

namespace Torleren.Common.Tests
{
    public class ZipAndUpgradeTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CommonTests.zip." + Guid.NewGuid().ToString("N"));

        public ZipAndUpgradeTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Fact]
        public void FoldersZipWithAPasswordAndExtractOnlyWithIt()
        {
            string source = Path.Combine(folder, "source");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "beta");
            File.WriteAllText(Path.Combine(source, "skip.log"), "not zipped");

            // Zips the source tree recursively with the "*.txt" filter, so skip.log is left out.
            // The first byte is 'P', as a zip local file header starts.
            byte[] zip = ZipUtility.AddFilesToZip(source, "*.txt", true, "pw");
            Assert.Equal((byte)'P', zip[0]);

            // Extracting with the wrong password must fail; any exception type passes.
            Assert.ThrowsAny<Exception>(() => ZipUtility.ExtractZip(zip, Path.Combine(folder, "wrong"), true, "other", true));

            string target = Path.Combine(folder, "target");
            ZipUtility.ExtractZip(zip, target, true, "pw", true);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.Equal("beta", File.ReadAllText(Path.Combine(target, "sub", "b.txt")));
            Assert.False(File.Exists(Path.Combine(target, "skip.log")));

            byte[] single = ZipUtility.AddFilesToZip(Path.Combine(source, "a.txt"), null, false, null);
            // For a single-file zip the file name in the target path is ignored. The entry lands
            // in that folder under its own name, a.txt.
            ZipUtility.ExtractZip(single, Path.Combine(folder, "one", "ignored.txt"), false, null, false);
            Assert.Equal("alpha", File.ReadAllText(Path.Combine(folder, "one", "a.txt")));

            // A missing source must throw exactly System.Exception, because Assert.Throws does not
            // accept subtypes.
            Assert.Throws<Exception>(() => ZipUtility.AddFilesToZip(Path.Combine(folder, "absent"), "*", true, null));
        }

        [Fact]
        public void EntriesThatEscapeTheTargetFolderAreRefused()
        {
            byte[] zip;
            using (Ionic.Zip.ZipFile archive = new Ionic.Zip.ZipFile())
            using (MemoryStream stream = new MemoryStream())
            {
                // The entry name starts with "..", which would resolve to the test folder.
                // Extraction must throw with "outside" in its message and write nothing there.
                archive.AddEntry("../escaped.txt", new byte[] { 1 });
                archive.Save(stream);
                zip = stream.ToArray();
            }
            Exception error = Assert.Throws<Exception>(() => ZipUtility.ExtractZip(zip, Path.Combine(folder, "target"), true, null, true));
            Assert.Contains("outside", error.Message);
            Assert.False(File.Exists(Path.Combine(folder, "escaped.txt")));
        }

        [Fact]
        public void LongStringsAreCompressedAndRestored()
        {
            // 1500 repeated characters followed by the numbers 0 to 199 give a long, repetitive
            // text that must come out shorter once compressed.
            string text = new string('x', 1500) + string.Join(",", new string[200].Select((s, i) => i.ToString()));
            string compressed = CompressStringHelper.Compress(text);
            Assert.StartsWith("!Compressed:", compressed);
            Assert.True(compressed.Length < text.Length);
            Assert.True(CompressStringHelper.IsCompressedString(compressed));
            Assert.Equal(text, CompressStringHelper.Decompress(compressed));

            // A short string and the None scheme both come back unchanged, and Decompress returns
            // text without the compressed prefix as it is.
            Assert.Equal("short", CompressStringHelper.Compress("short"));
            Assert.Equal(text, CompressStringHelper.Compress(text, OptimizationScheme.None));
            Assert.Equal("plain", CompressStringHelper.Decompress("plain"));
        }

        [Fact]
        public void UpgradeMessagesAreSavedToXml()
        {
            UpgradeMessageCollection messages = new UpgradeMessageCollection();
            messages.Add(UpgradeMessageLevel.Information, "Upgraded {0} items", 3);
            // Adding with an exception makes the message Error level, which Contains then finds.
            messages.Add(new InvalidOperationException("bad row", new FormatException("inner")), "Row {0} failed", 7);
            Assert.True(messages.Contains(UpgradeMessageLevel.Error));
            Assert.False(messages.Contains(UpgradeMessageLevel.CatastrophicError));
            Assert.Equal(System.Diagnostics.TraceLevel.Info, messages[0].TraceLevel);
            // The collection refuses Clear with NotSupportedException.
            Assert.Throws<NotSupportedException>(() => messages.Clear());

            string file = Path.Combine(folder, "upgrade.xml");
            messages.SaveToXml(file);
            XmlDocument document = new XmlDocument();
            document.Load(file);
            XmlNodeList rows = document.SelectNodes("/UpgradeMessages/UpgradeMessage");
            Assert.Equal(2, rows.Count);
            Assert.Equal("Information", rows[0].Attributes["messageLevel"].Value);
            Assert.Equal("Upgraded 3 items", rows[0].Attributes["message"].Value);
            Assert.Equal("Error", rows[1].Attributes["messageLevel"].Value);
            // The exception is written as an Exception child element with a type attribute, and
            // its inner exception is nested one level deeper.
            Assert.Equal("System.InvalidOperationException", rows[1].SelectSingleNode("Exception/@type").Value);
            Assert.Equal("inner", rows[1].SelectSingleNode("Exception/Exception/@message").Value);
        }
    }
}
