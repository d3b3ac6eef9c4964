/*
 * Unit tests for script source handling, without a server. They cover writing a source file
 * collection to disk, mapping a file line back to its snippet, removing a snippet, and telling
 * compile warnings from errors.
 */
using System;
using System.IO;
using Torleren.Vellelia.Runtime.Remoting.Scripting;
using Xunit;

namespace RuntimeRemoting.Tests
{
	public class ScriptingTests
	{
		[Fact]
		public void PersistSourceFilesWritesEachFileFromItsSnippets()
		{
			var files = new SourceFileCollection();
			var pump = new SourceFile("Pump.cs");
			pump.CodeSnippets.Add("Plant.Pump", null, "public class Pump {");
			pump.CodeSnippets.Add("Plant.Pump", "Speed", "  public int Speed() { return 3; }\r\n}");
			files.Add(pump);
			files.Add(new SourceFile("Empty.cs"));
			string dir = Path.Combine(Path.GetTempPath(), "scripts-" + Guid.NewGuid().ToString("N"));

			try
			{
				string[] written = files.PersistSourceFiles(dir);

				Assert.Equal(new[] { Path.Combine(dir, "Pump.cs"), Path.Combine(dir, "Empty.cs") }, written);
				// Each snippet is followed by Environment.NewLine, while line breaks inside a
				// snippet are written unchanged, as the embedded \r\n shows.
				Assert.Equal("public class Pump {" + Environment.NewLine + "  public int Speed() { return 3; }\r\n}" + Environment.NewLine,
					File.ReadAllText(written[0]));
				// A file with no snippets is still written, as an empty file, and its path is
				// returned in collection order.
				Assert.Equal("", File.ReadAllText(written[1]));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void CompileErrorsMapToTheirSnippetsAndWarningsAreNoErrors()
		{
			SourceFile file = new SourceFile("Tank.cs");
			file.CodeSnippets.Add("Plant.Tank", null, "class Tank {\n\n");
			CodeSnippet level = file.CodeSnippets.Add("Plant.Tank", "Level", "int Level;\n}");
			int relativeLine;

			Assert.Same(level, file.FindCodeSnippet(5, out relativeLine));
			Assert.Equal(2, relativeLine);
			Assert.Throws<ArgumentOutOfRangeException>(() => file.FindCodeSnippet(6, out relativeLine));

			CodeSnippet end = file.CodeSnippets.Add("Plant.Tank", null, "}");
			// Removing the snippet just added leaves the original two in their order.
			file.CodeSnippets.Remove(end);
			Assert.Equal(2, file.CodeSnippets.Count);
			Assert.Same(level, file.CodeSnippets[1]);

			CodeCompileErrorCollection errors = new CodeCompileErrorCollection();
			errors.Add(new CodeCompileError("Plant.Tank", "Level", 1, 5, 1, 5, "The field is never used", "CS0169", true));
			// An entry whose last argument is true is a warning and does not count as an error;
			// the second entry, marked false, does.
			Assert.False(errors.ContainsErrors);
			errors.Add(new CodeCompileError("Plant.Tank", "Level", 2, 1, 2, 1, "Type expected", "CS1031", false));
			Assert.True(errors.ContainsErrors);
		}
	}
}
