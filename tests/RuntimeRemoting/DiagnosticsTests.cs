/*
 * Checks that a diagnostics subscription on the remote server delivers only messages up to its
 * trace level. Starting the project yields an Info message, which arrives at Info level. The first
 * data read is not received at Info level; the second is received only after the level is raised
 * to Verbose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Torleren.Common;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Remoting;
using Xunit;

namespace RuntimeRemoting.Tests
{
	public class DiagnosticsTests
	{
		[Fact]
		public void TraceMessagesArriveUpToTheSubscribedLevel()
		{
			using (RuntimeServerProcess server = new RuntimeServerProcess())
			{
				RemoteServerDiagnostics diagnostics = server.Connection.RemoteServerDiagnostics;
				List<DiagnosticMessage> messages = new List<DiagnosticMessage>();
				MessageReceivedEventHandler handler = (sender, e) => { lock (messages) messages.Add(e.DiagnosticMessage); };
				diagnostics.Subscribe(handler, TraceLevel.Info);
				// A second subscription for the same handler is rejected even with another level,
				// so ChangeTraceLevel is how the level is moved later.
				Assert.Throws<ArgumentException>(() => diagnostics.Subscribe(handler, TraceLevel.Error));

				server.Connection.RemoteServerProjectData.Read();
				server.Connection.RemoteServerProject.Start(RunContext.Normal);
				diagnostics.ChangeTraceLevel(handler, TraceLevel.Verbose);
				server.Connection.RemoteServerProjectData.Read();
				diagnostics.Unsubscribe(handler);
				// Stop runs after Unsubscribe, so any message it produces must not appear in the
				// list.
				server.Connection.RemoteServerProject.Stop(RunContext.Normal);

				lock (messages)
				{
					Assert.Equal(new[] { TraceLevel.Info, TraceLevel.Verbose }, messages.ConvertAll(m => m.Level).ToArray());
					Assert.Contains("Project started", messages[0].ToString());
					Assert.Contains("Project data read", messages[1].ToString());
				}
			}
		}
	}
}
