// Stand-in for the Vellelia runtime server, another program of the product that serves a
// project to remote clients. See RuntimeServer.cs.
using System;
using System.Configuration;
using System.Net;
using System.Net.Sockets;

namespace VelleliaRuntimeServer
{
	static class Program
	{
		/// <summary>
		/// VelleliaRuntimeServer.exe [port [projectFile]]: the port comes from the command line, else
		/// from the appSetting "Port", else a free one; the project data is read from, and persisted
		/// updates written to, the project file (appSetting "ProjectFile") when one is given.
		/// The server runs until its standard input ends.
		/// </summary>
		static int Main(string[] args)
		{
			string port = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"];
			string projectFile = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["ProjectFile"];

			using (RuntimeServer server = new RuntimeServer(string.IsNullOrEmpty(port) ? freePort() : int.Parse(port), projectFile))
			{
				Console.WriteLine("Vellelia runtime server listening on " + server.Uri);
				while (Console.In.ReadLine() != null)
				{
				}
			}
			return 0;
		}

		static int freePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
