/*
 * Checks the engine's log file at different levels, and the progress function it calls through a
 * native pointer. Both tests run the same two-pump template over a fresh workspace: one reads back
 * the log, the other records each progress call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Torleren.PelnoVik.TagGen;
using Xunit;

namespace TagGen.Tests
{
	/// <summary>
	/// Logging levels and the progress function, as the native tool sets them.
	/// </summary>
	public class LogTests
	{
		private static readonly string Pumps = Workspace.Template(string.Empty, @"<field name=""tag"">{p.area}_{in.name}_PV</field>");

		private static void Tables(Workspace aSpace)
		{
			aSpace.Table("equip.dbf", new[] { "NAME:8", "TYPE:8" }, new[] { "P1", "PUMP" }, new[] { "P2", "PUMP" });
			aSpace.Table("variable.dbf", new[] { "TAG:16" });
		}

		[Fact]
		public void LogLevelChoosesWhatIsWritten()
		{
			using (Workspace space = new Workspace())
			{
				Tables(space);
				Engine engine = new Engine();
				// At Summary the totals are written, but not the per-record lines or the generated
				// tags.
				Assert.True(engine.SetLogInfo(space.PathOf("run.log"), LogLevel.Summary));
				engine.DataPath = space.Folder;
				Assert.True(engine.Run(space.Write("t.xml", Pumps), ProcessMode.Add));
				// SetLogLevel returns the level it replaces.
				Assert.Equal(LogLevel.Summary, engine.SetLogLevel(LogLevel.Extended));
				engine.Log(LogLevel.Extended, "extended line");
				engine.Log(LogLevel.Error, "error line");
				engine.SetLogLevel(LogLevel.None);
				// At None even an error is kept out of the file, yet LastErrorMessage still takes
				// it.
				engine.Log(LogLevel.Error, "hidden error");
				engine.Dispose();

				string log = File.ReadAllText(space.PathOf("run.log"));
				Assert.Contains("Tag generation finished.", log);
				Assert.Contains("vars: 2 inserted, 0 updated, 0 deleted.", log);
				Assert.DoesNotContain("Generating tags", log);
				Assert.DoesNotContain("A1_P1_PV", log);
				Assert.Contains("\t\textended line", log);
				Assert.Contains("[E]\t\terror line", log);
				Assert.DoesNotContain("hidden error", log);
				Assert.Equal("hidden error", engine.LastErrorMessage);

				// A log file that cannot be opened leaves no closed writer for the next close.
				Assert.True(engine.SetLogInfo(space.PathOf("run.log"), LogLevel.Summary));
				Assert.True(engine.SetLogInfo(space.PathOf("missing/run.log"), LogLevel.Summary));
				engine.Dispose();
			}
		}

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate int Progress(IntPtr aCookie, int aPos, int aTotal, [MarshalAs(UnmanagedType.LPWStr)] string aText);

		[Fact]
		public void ProgressCallBackFollowsGenerationAndUpdate()
		{
			using (Workspace space = new Workspace())
			using (Engine engine = new Engine())
			{
				Tables(space);
				List<string> calls = new List<string>();
				// The folder is replaced by "data" so the expected texts do not depend on the
				// temporary path.
				Progress progress = (cookie, pos, total, text) =>
				{
					calls.Add(string.Format("{0} {1}/{2} {3}", cookie.ToInt32(), pos, total, text.Replace(space.Folder, "data")));
					return 0;
				};
				Assert.True(engine.SetProgressCallBack(Marshal.GetFunctionPointerForDelegate(progress), new IntPtr(7)));
				engine.DataPath = space.Folder;
				Assert.True(engine.Run(space.Write("t.xml", Pumps), ProcessMode.Add), engine.LastErrorMessage);
				// Native code calls the delegate through its pointer, so the delegate is kept
				// alive until Run has returned.
				GC.KeepAlive(progress);

				string table = "Updating data table " + Path.Combine("data", "variable.dbf");
				// Cookie 7 comes back on each call: three calls for two records, then the update
				// of the one table with an inner count.
				Assert.Equal(new List<string>
				{
					"7 0/2 Generating tags", "7 1/2 Generating tags", "7 2/2 Generating tags",
					"7 0/1 Updating data tables", "7 1/2 " + table, "7 2/2 " + table, "7 1/1 Updating data tables",
				}, calls);
			}
		}
	}
}
