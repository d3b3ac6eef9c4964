/*
 * Checks what the engine does with a template before it runs. The tests cover validation and its
 * error messages, the information given about template, input, output and parameter, setting
 * parameters, comparing two template files and saving one. Each test writes its template into a
 * temporary workspace; the name t, the description, the input file and the area parameter come
 * from Workspace.Template.
 */
using System.IO;
using System.Linq;
using Torleren.PelnoVik.TagGen;
using Xunit;

namespace TagGen.Tests
{
	/// <summary>
	/// Validation, template information and parameters, matching and saving.
	/// </summary>
	public class TemplateTests
	{
		private static readonly string Pumps = Workspace.Template(string.Empty,
			@"<field name=""tag"" desc=""Tag name"">{p.area}_{in.name}_PV</field>", @"desc=""Variable tags""");

		[Fact]
		public void ValidTemplateValidatesAndGivesItsInformation()
		{
			using (Workspace space = new Workspace())
			using (Engine engine = new Engine())
			{
				// No information is available until a template has been validated.
				Assert.Null(engine.GetTemplateInfo());
				Assert.True(engine.ValidateTemplate(space.Write("t.xml", Pumps)), engine.LastErrorMessage);

				ElementInfo template = engine.GetTemplateInfo();
				Assert.Equal("t", template.Name);
				Assert.Equal("Test template", template.Description);
				Assert.Equal("equip.dbf", engine.GetInputInfo().Attributes["file"]);
				ElementInfo output = engine.GetOutputInfo().Single();
				Assert.Equal("vars", output.Name);
				Assert.Equal("Variable tags", output.Description);
				Assert.Equal("variable.dbf", output.Attributes["file"]);
				ElementInfo parameter = engine.GetParameterInfo().Single();
				Assert.Equal("area", parameter.Name);
				Assert.Equal("Plant area", parameter.Description);
				Assert.Equal("A1", parameter.Value);
			}
		}

		[Fact]
		public void BadExpressionIsReportedWithElementAndAttribute()
		{
			using (Workspace space = new Workspace())
			using (Engine engine = new Engine())
			{
				string template = Workspace.Template(string.Empty, @"<field name=""tag"">{in.name}</field>", @"filter=""{in.nothing}=PUMP""");
				Assert.False(engine.ValidateTemplate(space.Write("t.xml", template)));
				// The message names the attribute and the element by its path, gives the reason
				// and quotes the text near the fault.
				Assert.Contains("attribute 'filter' of element 't.vars'", engine.LastErrorMessage);
				Assert.Contains("Undefined variable reference.", engine.LastErrorMessage);
				Assert.Contains("around 'in.nothing'", engine.LastErrorMessage);
				// A failed validation leaves no template behind.
				Assert.Null(engine.GetTemplateInfo());
			}
		}

		[Fact]
		public void BadElementTextIsReportedWithTheElement()
		{
			using (Workspace space = new Workspace())
			using (Engine engine = new Engine())
			{
				// SubString gets only two arguments here, and the error names the field by its
				// path t.vars.tag.
				string template = Workspace.Template(string.Empty, @"<field name=""tag"">{SubString('{in.name}', '1')}</field>");
				Assert.False(engine.ValidateTemplate(space.Write("t.xml", template)));
				Assert.Contains("element 't.vars.tag'", engine.LastErrorMessage);
			}
		}

		[Fact]
		public void TemplateBreakingTheSchemaIsRejected()
		{
			using (Workspace space = new Workspace())
			using (Engine engine = new Engine())
			{
				string template = Workspace.Template(@"<field name=""x"" colour=""red""/>", @"<field name=""tag"">{in.name}</field>");
				Assert.False(engine.ValidateTemplate(space.Write("t.xml", template)));
				// The unknown attribute colour is rejected and named in the message.
				Assert.Contains("colour", engine.LastErrorMessage);
			}
		}

		[Fact]
		public void SetParameterChangesTheGeneratedTags()
		{
			using (Workspace space = new Workspace())
			{
				space.Table("equip.dbf", new[] { "NAME:8", "TYPE:8" }, new[] { "P1", "PUMP" });
				space.Table("variable.dbf", new[] { "TAG:16" });
				Engine engine = new Engine();
				// No parameter can be set before a template is validated.
				Assert.False(engine.SetParameter("area", "B2"));
				Assert.True(engine.ValidateTemplate(space.Write("t.xml", Pumps)), engine.LastErrorMessage);
				Assert.False(engine.SetParameter("nothing", "B2"));
				Assert.Contains("parameter not found", engine.LastErrorMessage);
				// AREA sets area, so parameter names are matched without regard to case.
				Assert.True(engine.SetParameter("AREA", "B2"), engine.LastErrorMessage);
				Assert.Equal("B2", engine.GetParameterInfo().Single().Value);

				engine.DataPath = space.Folder;
				// With DataPath set, Run without a path uses the template validated above, now
				// with area B2.
				Assert.True(engine.Run(ProcessMode.Add), engine.LastErrorMessage);
				Assert.Equal(new[] { "B2_P1_PV" }, space.Rows("variable.dbf"));
			}
		}

		[Fact]
		public void MatchTemplatesComparesDefinitions()
		{
			using (Workspace space = new Workspace())
			using (Engine engine = new Engine())
			{
				string first = space.Write("a.xml", Pumps);
				string same = space.Write("b.xml", Pumps);
				string other = space.Write("c.xml", Pumps.Replace("_PV<", "_SP<"));
				string more = space.Write("d.xml", Pumps.Replace("</output>", @"<field name=""comment"">x</field></output>"));
				// Identical files match; a changed expression, an added field or a missing file
				// each give false.
				Assert.True(engine.MatchTemplates(first, same));
				Assert.False(engine.MatchTemplates(first, other));
				Assert.False(engine.MatchTemplates(first, more));
				Assert.False(engine.MatchTemplates(first, space.PathOf("missing.xml")));
			}
		}

		[Fact]
		public void SavedTemplateValidatesAndMatchesTheOriginal()
		{
			using (Workspace space = new Workspace())
			using (Engine engine = new Engine())
			{
				string original = space.Write("t.xml", Pumps);
				// Saving fails while no template has been validated.
				Assert.False(engine.SaveTemplate(space.PathOf("saved.xml")));
				Assert.True(engine.ValidateTemplate(original), engine.LastErrorMessage);
				Assert.True(engine.SaveTemplate(space.PathOf("saved.xml")), engine.LastErrorMessage);

				string saved = File.ReadAllText(space.PathOf("saved.xml"));
				Assert.Contains("{p.area}_{in.name}_PV", saved);
				Assert.True(engine.ValidateTemplate(space.PathOf("saved.xml")), engine.LastErrorMessage);
				// The saved file validates again and matches the file it came from.
				Assert.True(engine.MatchTemplates(original, space.PathOf("saved.xml")));
			}
		}
	}
}
