/*
 * Checks how upgrade script tags parse and sort. Tags come in underscore and comma forms. After
 * sorting, the list must be ordered first by framework version, then by reference version, then by
 * order number.
 */
using System;
using System.Collections.Generic;
using Torleren.Vellelia.UpgradeScripts;
using Xunit;

namespace Torleren.Common.Tests
{
    public class UpgradeScriptVersionTests
    {
        [Fact]
        public void ScriptTagsParseAndSortByFrameworkThenReferenceThenOrder()
        {
            string[] tags = { "7001_40002", "6.32,4.0,0", "40001", "6320_41001", "6320_40011" };
            List<UpgradeScriptVersion> versions = new List<UpgradeScriptVersion>();
            foreach (string tag in tags)
            {
                Assert.True(UpgradeScriptVersion.CanParse(tag) || tag == "40001");
                versions.Add(UpgradeScriptVersion.Parse(tag));
            }
            versions.Sort();

            Assert.Equal(new Version(0, 0), versions[0].FrameworkVersion);
            Assert.Equal(new Version(4, 0, 0, 0), versions[0].ReferenceVersion);
            Assert.Equal(1, versions[0].Order);
            Assert.Equal(new Version(6, 32), versions[1].FrameworkVersion);
            Assert.Equal(new Version(6, 32, 0, 0), versions[2].FrameworkVersion);
            Assert.Equal(1, versions[2].Order);
            Assert.Equal(new Version(4, 0, 1, 0), versions[2].ReferenceVersion);
            Assert.Equal(new Version(4, 10, 0, 0), versions[3].ReferenceVersion);
            Assert.Equal(2, versions[4].Order);
            Assert.Equal("7.0.1.0 4.0.0.0", versions[4].FrameworkAndReference);
        }

        [Fact]
        public void ShortTagsGiveNullAndShortVersionsThrow()
        {
            // A one-character tag makes Parse return null rather than throw, while
            // VersionFromString throws FormatException on the three-digit "632".
            Assert.Null(UpgradeScriptVersion.Parse("1"));
            Assert.False(UpgradeScriptVersion.CanParse("40001"));
            Assert.Throws<FormatException>(() => UpgradeScriptVersion.VersionFromString("632"));
        }
    }
}
