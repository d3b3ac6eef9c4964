/*
 * Tests the relational tag definition source against a _locvar table, written as a dBASE file in
 * the project folder that the ini file names, with a memory datasource resolving its tags through
 * that source. Entries writes the table and the ini before the job runs. The job initialises the
 * runtime configuration, then checks each row's type, comment, units, ranges, formats, array size
 * and slider scale. It also checks that a row of an unknown type defines no tag.
 */
using System.IO;
using System.Linq;
using System.Text;
using NetSession;
using SocialExplorer.IO.FastDBF;
using Torleren.PelnoVik.RuntimeConfiguration;
using Torleren.Platform.DatasourceDevelopmentKit;
using Torleren.Platform.PluginFramework;
using Torleren.Platform.PSI;
using Xunit;

namespace Datasources
{
    /// <summary>
    /// Tag definitions of the project's _locvar table (028), for a memory datasource (020) as the
    /// runtime's configuration names them.
    /// </summary>
    public class TagDefinitionTests
    {
        private static string[] Entries(string ini)
        {
            // The project folder sits under the test folder, which Host.Run deletes after the job.
            string project = Path.Combine(Host.Folder, "project");
            Directory.CreateDirectory(project);
            // The source asks for "_locvar"; the table file is found whatever the case of its name.
            WriteLocvar(Path.Combine(project, "_LOCVAR.DBF"),
                new[] { "Level", "REAL", "", "Tank level", "0", "100", "m", "2563" },
                new[] { "Count", "LONG", "", "Counter", "0", "0", "", "0" },
                new[] { "Table", "INT", "3,4", "", "0", "10", "", "0" },
                new[] { "Odd", "QUAD", "", "", "0", "0", "", "0" });
            // The RUN entry of the CTEDIT section points at the project folder, and the extra ini
            // text is appended after it.
            string iniPath = Host.WriteFile("Torleren.ini", "[CTEDIT]\nRUN=" + project + "\n" + ini);
            // LocalTags reads the ini named here, and Mem checks and resolves through LocalTags at
            // priority 1 with no value storer named.
            return new[]
            {
                Domain.Entry("LocalTags", typeof(ITagExistsCheckerAndResolver), "Torleren.Platform.DatasourceDevelopmentKit.RdbTagDefinitionSource.dll", "TorlerenIni=\"" + iniPath + "\""),
                Domain.Entry("Mem", typeof(IDatasource), "Torleren.Platform.DatasourceDevelopmentKit.MemoryDatasource.dll",
                    "DatasourceName=\"Mem\" TagExistsCheckers=\"LocalTags,1\" TagResolvers=\"LocalTags,1\" TagValueStorer=\"\""),
            };
        }

        private static void WriteLocvar(string path, params string[][] rows)
        {
            // The table uses code page 1252, and every column is character data named and sized
            // from its name:width pair, so NAME:32 gives column NAME of width 32.
            DbfFile file = new DbfFile(Encoding.GetEncoding(1252));
            file.Open(path, FileMode.Create);
            string[] fields = { "NAME:32", "TYPE:16", "ASIZE:8", "COMMENT:48", "ZERO:11", "FULL:11", "UNITS:8", "FORMAT:8" };
            foreach (string field in fields)
                file.Header.AddColumn(new DbfColumn(field.Split(':')[0], DbfColumn.DbfColumnType.Character, int.Parse(field.Split(':')[1]), 0));
            foreach (string[] row in rows)
            {
                DbfRecord record = new DbfRecord(file.Header);
                // Values fill the columns in order, so each row gives NAME, TYPE, ASIZE, COMMENT,
                // ZERO, FULL, UNITS and FORMAT.
                for (int i = 0; i < row.Length; i++)
                    record[i] = row[i];
                file.Write(record);
            }
            file.Close();
        }

        private static double Property(TagDefinition definition, PropertyId id)
        {
            return definition.ReadProperty(id).Value.ToDouble(null);
        }

        [Fact]
        public void DefinitionsComeFromTheLocvarTableForTheDatasource()
        {
            Host.Run(ReadDefinitions, Entries(""));
        }

        /// <summary>
        /// The runtime sets up its configuration before it hosts the plug-ins.
        /// </summary>
        private static ITagExistsCheckerAndResolver LocalTags()
        {
            Assert.True(RuntimeConfigurationWrapper.Initialise(Host.PathOf("Torleren.ini"), ""));
            return PluginHost.Instance.GetServiceByName<ITagExistsCheckerAndResolver>("LocalTags");
        }

        private static void ReadDefinitions()
        {
            ITagExistsCheckerAndResolver source = LocalTags();
            Assert.True(source.TagExists(new TagReference("Level")));
            // Odd has type QUAD, which the source does not take as a tag.
            Assert.False(source.TagExists(new TagReference("Odd")));

            TagDefinition level = source.GetTagDefinition(new TagReference("Level"), "Mem");
            Assert.Equal(System.TypeCode.Double, level.Type.ValueType);
            Assert.Equal("Tank level", level.ReadProperty(ExtendedPropertyIds.Comment).Value.ToString());
            Assert.Equal("m", level.ReadProperty(ExtendedPropertyIds.EngineeringUnits).Value.ToString());
            // A FULL of 100 gives both the SCADA high and the engineering high.
            Assert.Equal(100, Property(level, ExtendedPropertyIds.SCADARangeHigh));
            Assert.Equal(100, Property(level, ExtendedPropertyIds.EngineeringRangeHigh));
            Assert.Equal(5, Property(level, TagPropertyIds.Type));
            Assert.Equal(3, Property(level, NumericFormatIds.NumericFormatProperty));
            Assert.Equal(10, Property(level, NumericFormatIds.FormatWidthProperty));

            // No range of its own: the slider scale stands in its place.
            TagDefinition count = source.GetTagDefinition(new TagReference("Count"));
            Assert.DoesNotContain(ExtendedPropertyIds.EngineeringRangeLow, count.Properties);
            // Count's ZERO and FULL are both 0, and it gets a slider high of 32000.
            Assert.Equal(32000, Property(count, SliderScalePropertyIds.SCADAHighScaleProperty));

            TagDefinition table = source.GetTagDefinition(new TagReference("Table"));
            Assert.True(table.Type.IsArray);
            // ASIZE 3,4 makes an array of 3 × 4 = 12 elements.
            Assert.Equal(12, table.Type.ArraySize);

            // The memory datasource resolves its tags through the source.
            IDatasource datasource = PluginHost.Instance.GetServiceByName<IDatasource>("Mem");
            ITag tag = datasource.ResolveTag(new TagReference("Level"));
            Quality quality;
            Assert.Equal("Tank level", tag.EndReadProperties(tag.BeginReadProperties(new[] { PropertyId.Comment }, null), out quality).Single().Value.ToString());
            // Odd resolves to null in the datasource as well.
            Assert.Null(datasource.ResolveTag(new TagReference("Odd")));
        }

        [Fact]
        public void DefaultSliderScaleFollowsTheTypeWhenTheIniAsks()
        {
            // DefaultSliderScale=1 under General is appended to the ini that names the same table.
            Host.Run(ReadTypeScale, Entries("[General]\nDefaultSliderScale=1\n"));
        }

        private static void ReadTypeScale()
        {
            ITagExistsCheckerAndResolver source = LocalTags();
            TagDefinition count = source.GetTagDefinition(new TagReference("Count"));
            // With that setting, the slider scale of Count, a LONG, spans the full int range.
            Assert.Equal(int.MinValue, Property(count, SliderScalePropertyIds.SCADALowScaleProperty));
            Assert.Equal(int.MaxValue, Property(count, SliderScalePropertyIds.SCADAHighScaleProperty));
        }
    }
}
