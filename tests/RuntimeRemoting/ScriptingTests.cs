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
				Assert.Equal("public class Pump {" + Environment.NewLine + "  public int Speed() { return 3; }\r\n}" + Environment.NewLine,
					File.ReadAllText(written[0]));
				Assert.Equal("", File.ReadAllText(written[1]));
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
