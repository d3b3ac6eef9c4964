/*
 * Tests the remote project through a running server. The first test starts and stops the project
 * in simulation, then validates a script assembled from snippets. A typo is reported against its
 * snippet and line, and the corrected version compiles to an assembly. The second test backs up
 * the project with one item and a permission, then adds another item. After a restore, only the
 * original item and its permission remain.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using Torleren.Common.UpgradeServices;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Remoting;
using Torleren.Vellelia.Runtime.Remoting.Scripting;
using Xunit;

namespace RuntimeRemoting.Tests
{
	public class ProjectTests
	{
		[Fact]
		public void ProjectStartsStopsAndValidatesScripts()
		{
			using (RuntimeServerProcess server = new RuntimeServerProcess())
			{
				RemoteServerProject project = server.Connection.RemoteServerProject;

				project.Start(RunContext.Simulation);
				Assert.Equal("Running", project.GetProperty("State"));
				Assert.Equal(RunContext.Simulation, project.GetProperty("RunContext"));
				project.Stop(RunContext.Simulation);
				Assert.Equal("Stopped", project.GetProperty("State"));

				SourceFileCollection files = new SourceFileCollection();
				SourceFile file = new SourceFile("Pump.cs");
				file.CodeSnippets.Add("Plant.Pump", null, "using System.Xml;\n\npublic class Pump {");
				// The misspelled type on the second line of this snippet is the compile error that
				// validation must report.
				CodeSnippet speed = file.CodeSnippets.Add("Plant.Pump", "Speed", "  public XmlDocument Speed() {\n    return new XmlDocumnet();\n  }");
				file.CodeSnippets.Add("Plant.Pump", null, "}");
				files.Add(file);

				CodeCompileResults failed = project.ValidateScript(files, "System.dll;System.Xml.dll");
				Assert.Equal(CodeCompileResult.Failure, failed.Result);
				Assert.Null(failed.AssemblyFullFileName);
				CodeCompileError error = failed.Errors[0];
				// The error names the snippet's item and property, and StartLine 2 counts from the
				// start of that snippet, not the file. IsWarning is false, so it is a real error.
				Assert.Equal(new object[] { "Plant.Pump", "Speed", 2, false }, new object[] { error.ItemFullName, error.PropertyName, error.StartLine, error.IsWarning });

				file.CodeSnippets.Remove(speed);
				// Inserting at index 1 puts the corrected snippet back between the class opening
				// and its closing brace.
				file.CodeSnippets.Insert(1, new CodeSnippet("Plant.Pump", "Speed", "  public XmlDocument Speed() { return new XmlDocument(); }"));
				CodeCompileResults succeeded = project.ValidateScript(files, "System.dll;System.Xml.dll");
				Assert.Equal(CodeCompileResult.Success, succeeded.Result);
				Assert.False(succeeded.Errors.ContainsErrors);
				// Only a successful validation gives an assembly path, and the file exists there.
				Assert.True(File.Exists(succeeded.AssemblyFullFileName));
			}
		}

		[Fact]
		public void ProjectIsBackedUpRestoredAndSecured()
		{
			using (RuntimeServerProcess server = new RuntimeServerProcess())
			{
				RemoteServerProject project = server.Connection.RemoteServerProject;
				Guid tank = server.AddItem("Tank", Guid.Empty, PersistenceMode.Transient);
				DataSet data = server.Connection.RemoteServerProjectData.Read();
				// The Permission row grants Fill on Tank, which the security checks below rely on.
				server.Connection.RemoteServerProjectData.Update(Guid.NewGuid(), new[] { new RowChange(data.Tables["Permission"].Rows.Add(tank, "Fill")) },
					PersistenceMode.Transient, UpdateMode.None);

				MemoryStream backup = new MemoryStream();
				project.Backup(backup);
				server.AddItem("Pump", Guid.Empty, PersistenceMode.Transient);
				// The backup bytes are copied into a fresh stream for Restore, so the Pump added
				// after the backup should be gone.
				UpgradeResults restored = project.Restore(new MemoryStream(backup.ToArray()), true, new StringDictionary());

				// If the result is wrong, the first upgrade message, if any, becomes the failure
				// text.
				Assert.True(restored.Result == UpgradeResult.NotRequired, restored.Messages.Count > 0 ? restored.Messages[0].ToString() : "");
				Assert.Equal(new[] { "Tank" }, server.Connection.RemoteServerItemData.GetItemNames(server.Connection.RemoteServerItemData.GetChildItemIDs(Guid.Empty)));
				ISecurity security = project.GetSecurity();
				Assert.True(security.Authorize("Tank", "Fill"));
				Assert.False(security.Authorize("Tank", "Drain"));
				Assert.Equal(new[] { "Fill" }, server.Connection.RemoteServerItem.GetPermissions(tank).Operations);
			}
		}
	}
}
