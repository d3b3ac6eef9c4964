/*
 * Runs the engine in each process mode over the same small tables and checks what variable.dbf
 * holds afterwards. Tables gives an existing tag for P1, a tag A1_P9_PV in the group with no pump
 * behind it, and a B2 tag outside the group. Run builds them in a fresh workspace, runs the pump
 * template and returns the rows.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Torleren.PelnoVik.TagGen;
using Xunit;

namespace TagGen.Tests
{
	/// <summary>
	/// Runs from an input table into an output table, as the native tool does: the pump rows of
	/// equip.dbf become tags "area_name_PV" in variable.dbf, whose records starting with A1_ are
	/// the template's group.
	/// </summary>
	public class RunTests
	{
		/// <summary>
		/// The filter drops V1, so only P1 and P2 generate tags.
		/// </summary>
		private static readonly string Pumps = Workspace.Template(string.Empty,
			@"<field name=""tag"">{p.area}_{in.name}_PV</field>
			  <field name=""comment"">{in.name} running</field>",
			@"filter=""{in.type}=PUMP""");

		private static void Tables(Workspace aSpace)
		{
			aSpace.Table("equip.dbf", new[] { "NAME:8", "TYPE:8" },
				new[] { "P1", "PUMP" }, new[] { "V1", "VALVE" }, new[] { "P2", "PUMP" });
			aSpace.Table("variable.dbf", new[] { "TAG:16", "COMMENT:20" },
				new[] { "A1_P1_PV", "old comment" }, new[] { "A1_P9_PV", "gone pump" }, new[] { "B2_X_PV", "other area" });
		}

		private static List<string> Run(ProcessMode aMode, out Engine rEngine, string aTemplate = null)
		{
			using (Workspace space = new Workspace())
			{
				Tables(space);
				rEngine = new Engine();
				string log;
				Assert.True(space.Run(rEngine, aTemplate ?? Pumps, aMode, out log), log);
				return space.Rows("variable.dbf");
			}
		}

		[Fact]
		public void AddInsertsOnlyNewKeys()
		{
			Engine engine;
			// Add inserts only A1_P2_PV; A1_P1_PV keeps its old comment and A1_P9_PV stays.
			Assert.Equal(new List<string> { "A1_P1_PV|old comment", "A1_P2_PV|P2 running", "A1_P9_PV|gone pump", "B2_X_PV|other area" },
				Run(ProcessMode.Add, out engine));
		}

		[Fact]
		public void MergeUpdatesInsertsAndDeletesWithinTheGroup()
		{
			Engine engine;
			// Merge rewrites P1's comment, inserts P2 and deletes A1_P9_PV, which the group holds
			// but no input produces; B2_X_PV lies outside the group.
			Assert.Equal(new List<string> { "A1_P1_PV|P1 running", "A1_P2_PV|P2 running", "B2_X_PV|other area" },
				Run(ProcessMode.Merge, out engine));
		}

		[Fact]
		public void DeleteRemovesTheGroupOnly()
		{
			Engine engine;
			Assert.Equal(new List<string> { "B2_X_PV|other area" }, Run(ProcessMode.Delete, out engine));
		}

		[Fact]
		public void UnlinkBlanksTheDataHashFieldOfTheGroup()
		{
			using (Workspace space = new Workspace())
			{
				space.Table("equip.dbf", new[] { "NAME:8", "TYPE:8" }, new[] { "P1", "PUMP" });
				space.Table("variable.dbf", new[] { "TAG:16", "LINK:32" },
					new[] { "A1_P1_PV", "0123456789abcdef0123456789abcdef" }, new[] { "B2_X_PV", "fedcba9876543210fedcba9876543210" });
				string template = Workspace.Template(string.Empty,
					@"<field name=""tag"">{p.area}_{in.name}_PV</field>
					  <field name=""link"">{DataHash({in})}</field>", string.Empty, @"hash=""true""");
				string log;
				Assert.True(space.Run(new Engine(), template, ProcessMode.Unlink, out log), log);
				// Only the group's link field is blanked; the B2 row keeps its hash.
				Assert.Equal(new List<string> { "A1_P1_PV|", "B2_X_PV|fedcba9876543210fedcba9876543210" }, space.Rows("variable.dbf"));
			}
		}

		[Fact]
		public void MergeXorReturnsTheDifferencesAndWritesNothing()
		{
			using (Workspace space = new Workspace())
			{
				Tables(space);
				Engine engine = new Engine();
				string log;
				Assert.True(space.Run(engine, Pumps, ProcessMode.MergeXor, out log), log);
				// The differences hold the update, the insert and the deleted row with its old
				// comment, while the file keeps its three rows.
				DataTable differences = engine.GetOutputData("vars");
				Assert.Equal(new[] { "A1_P1_PV|P1 running", "A1_P2_PV|P2 running", "A1_P9_PV|gone pump" },
					differences.Rows.Cast<DataRow>().Select(r => r["tag"] + "|" + r["comment"]).ToArray());
				Assert.Equal(3, space.Rows("variable.dbf").Count);
				Assert.Contains("vars: 1 inserted, 1 updated, 1 deleted.", log);
			}
		}

		[Fact]
		public void RunWithoutValidatedTemplateFails()
		{
			using (Engine engine = new Engine())
			{
				// Run without a path needs a template validated earlier, and this engine has none.
				Assert.False(engine.Run(ProcessMode.Add));
				Assert.NotEmpty(engine.LastErrorMessage);
			}
		}

		[Fact]
		public void OutputFieldMissingFromTheTableFailsAndWritesNothing()
		{
			using (Workspace space = new Workspace())
			{
				Tables(space);
				string template = Workspace.Template(string.Empty,
					@"<field name=""tag"">{p.area}_{in.name}_PV</field>
					  <field name=""unit"">rpm</field>");
				string log;
				Assert.False(space.Run(new Engine(), template, ProcessMode.Merge, out log));
				Assert.Contains("The field unit of t.vars is not a column of the data source", log);
				// The failed check leaves all three rows untouched.
				Assert.Equal(3, space.Rows("variable.dbf").Count);
			}
		}

		[Fact]
		public void DuplicateGeneratedKeysFail()
		{
			using (Workspace space = new Workspace())
			{
				Tables(space);
				// With no filter and no name in the tag, P1, V1 and P2 all give A1_PV.
				string template = Workspace.Template(string.Empty, @"<field name=""tag"">{p.area}_PV</field>");
				string log;
				Assert.False(space.Run(new Engine(), template, ProcessMode.Add, out log));
				Assert.Equal(3, space.Rows("variable.dbf").Count);
			}
		}
	}
}
