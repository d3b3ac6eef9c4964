using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Remoting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RuntimeRemoting.Tests
{
	/// <summary>
	/// Runs the runtime server stand-in in its own process on a free loopback port, with a
	/// project file of its own, and a client connection opened to it.
	/// </summary>
	sealed class RuntimeServerProcess : IDisposable
	{
		public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

		readonly int port;
		Process process;

		public RuntimeServerProcess()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			ProjectFile = Path.Combine(Path.GetTempPath(), "project-" + Guid.NewGuid().ToString("N") + ".xml");
			Start();
			Connection = new ServerConnection();
			Connection.Open(Uri);
		}

		public Uri Uri
		{
			get { return new Uri("http://127.0.0.1:" + port + "/"); }
		}

		public string ProjectFile { get; private set; }

		public ServerConnection Connection { get; private set; }

		public void Start()
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VelleliaRuntimeServer.exe") + "\" " + port + " \"" + ProjectFile + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			process = Process.Start(info);
			string line = null;
			Thread reader = new Thread(() => line = process.StandardOutput.ReadLine());
			reader.Start();
			Assert.True(reader.Join(Timeout) && line != null && line.Contains("listening"), "The server did not start: " + line);
		}

		/// <summary>
		/// Ends the server process at once, as a crash would.
		/// </summary>
		public void Kill()
		{
			process.Kill();
			process.WaitForExit();
		}

		public void Dispose()
		{
			Connection.Dispose();
			try { Kill(); } catch (InvalidOperationException) { }
			File.Delete(ProjectFile);
		}

		/// <summary>
		/// Adds an item, with its properties, to the project data of the server.
		/// </summary>
		public Guid AddItem(string name, Guid parentID, PersistenceMode persistenceMode, params string[] propertyNames)
		{
			ProjectDataSet data = Connection.RemoteServerProjectData.Read();
			Guid id = Guid.NewGuid();
			List<RowChange> changes = new List<RowChange>();
			changes.Add(new RowChange(data.Tables["Item"].Rows.Add(id, parentID, name)));
			foreach (string propertyName in propertyNames)
				changes.Add(new RowChange(data.Tables["Property"].Rows.Add(id, propertyName, null, null)));
			Connection.RemoteServerProjectData.Update(Guid.NewGuid(), changes.ToArray(), persistenceMode, UpdateMode.NotifyAll);
			return id;
		}

		/// <summary>
		/// Waits until the condition holds, at most the test timeout.
		/// </summary>
		public static void WaitFor(Func<bool> condition, string what)
		{
			DateTime end = DateTime.Now + Timeout;
			while (!condition())
			{
				Assert.True(DateTime.Now < end, "Timed out waiting for " + what);
				Thread.Sleep(20);
			}
		}
	}
}
