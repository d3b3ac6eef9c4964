using System.Collections.Generic;
using Torleren.PelnoVik.TagGen;
using Xunit;

namespace TagGen.Tests
{
	public class RunTests
	{
		internal const string Pumps = @"<?xml version=""1.0""?>
<template name=""pumps"" desc=""Pump tags"">
  <param name=""p"">
    <string name=""area"" desc=""Plant area"">A1</string>
  </param>
  <input name=""in"" file=""equip.dbf"">
    <field name=""name""/>
    <field name=""type""/>
  </input>
  <output name=""vars"" file=""variable.dbf"" key=""tag"" filter=""{in.type}=PUMP"">
    <field name=""tag"">{p.area}_{in.name}_PV</field>
    <field name=""comment"">{in.name} running</field>
  </output>
</template>";

		internal static void Tables(Workspace aSpace)
		{
			aSpace.Table("equip.dbf", new[] { "NAME:8", "TYPE:8" },
				new[] { "P1", "PUMP" }, new[] { "V1", "VALVE" }, new[] { "P2", "PUMP" });
			aSpace.Table("variable.dbf", new[] { "TAG:16", "COMMENT:20" },
				new[] { "A1_P1_PV", "old comment" }, new[] { "A1_P9_PV", "gone pump" }, new[] { "B2_X_PV", "other area" });
		}

		[Fact]
		public void AddInsertsOnlyNewKeys()
		{
			using (Workspace space = new Workspace())
			using (Engine engine = new Engine())
			{
				Tables(space);
				engine.DataPath = space.Folder;
				engine.SetLogInfo(space.PathOf("log.txt"), LogLevel.Extended);
				bool ok = engine.Run(space.Write("pumps.xml", Pumps), ProcessMode.Add);
				engine.Dispose();
				Assert.True(ok, System.IO.File.ReadAllText(space.PathOf("log.txt")));
				Assert.Equal(new List<string> { "A1_P1_PV|old comment", "A1_P2_PV|P2 running", "A1_P9_PV|gone pump", "B2_X_PV|other area" },
					space.Rows("variable.dbf"));
			}
		}
	}
}
