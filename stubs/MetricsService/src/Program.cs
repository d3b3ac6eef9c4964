// Stand-in for the Metrics web service host, another program of the product. Starts the
// MetricsServer on a server name given on the command line.
using System;

namespace MetricsService
{
	public static class Program
	{
		/// <summary>
		/// MetricsService.exe DATAFILE SERVERNAME, for example "metrics.xml 127.0.0.1:8888": serves
		/// http://SERVERNAME/b1/general and http://SERVERNAME/b1/metrics until Enter is pressed (or for
		/// ever when there is no console input).
		/// </summary>
		public static int Main(string[] args)
		{
			if (args.Length != 2)
			{
				Console.Error.WriteLine("usage: MetricsService DATAFILE HOST:PORT");
				return 2;
			}

			using (MetricsServer server = new MetricsServer(args[0]))
			{
				server.Start(args[1]);
				Console.WriteLine("Serving {0} on http://{1}/b1/ (Enter stops)", args[0], args[1]);
				if (Console.ReadLine() == null)
					System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
			}
			return 0;
		}
	}
}
